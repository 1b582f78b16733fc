/*
 * Only holds data: a sound name and a ReplaceOriginal flag.
 */
using UnityEngine;

public class OnCollideWithBallSound : MonoBehaviour
{
    public string Sound;
    public bool ReplaceOriginal = true;
}
