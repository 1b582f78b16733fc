/*
 * Keeps a static list of every ProximityTarget that has woken and not yet been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProximityTarget : MonoBehaviour
{
    public static List<ProximityTarget> AllInCurrentScene = new List<ProximityTarget>(100);

    /// <summary>
    /// Read as the circle radius by ProximityFader.
    /// </summary>
    [SplitRange(0, 1, 10)] public float Radius = 1;

    void Awake()
    {
        AllInCurrentScene.Add(this);
    }

    void OnDestroy()
    {
        AllInCurrentScene.Remove(this);
    }
}
