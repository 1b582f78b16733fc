/*
 * Holds a cup prefix string set on a level option.
 */
using UnityEngine;

public class CupLevelOption : MonoBehaviour
{
    public string CupPrefix;
}
