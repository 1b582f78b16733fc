/*
 * Marks an object as attracted by black holes by keeping it in a static list from Awake until
 * OnDestroy. GravityModifier scales its pull, and ClampSpeed preserves its rigidbody speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SMBlackHoleVulnerable : MonoBehaviour
{
    public static List<SMBlackHoleVulnerable> AllInCurrentScene = new List<SMBlackHoleVulnerable>(100);

    private void Awake()
    {
        AllInCurrentScene.Add(this);
    }

    private void OnDestroy()
    {
        AllInCurrentScene.Remove(this);
    }

    public string Note = "This object will be attracted to Black Holes";
    [SplitRange(0f, 1f, 10f)]
    public float GravityModifier = 1f;
    public bool ClampSpeed;
}
