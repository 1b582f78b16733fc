/*
 * Grows or shrinks its ProximityTarget's radius over Duration, then releases its game object.
 */
using UnityEngine;

public class ProximityFlash : MonoBehaviour
{
    [Range(0, 3)] public float InitialRadius = 1;
    [Range(0, 3)] public float FinalRadius = 1;
    [Range(0, 5)] public float Duration = 1;

    float time;
    ProximityTarget target;

    void Awake()
    {
        target = GetComponent<ProximityTarget>();
    }

    void Update()
    {
        time += Time.deltaTime;
        var lerp = time / Duration;

        target.Radius = Mathf.Lerp(InitialRadius, FinalRadius, lerp);
        if (lerp >= 1) gameObject.Release();
    }

    void OnObtain()
    {
        // Resets the timer on obtain so a reused object replays from the start.
        time = 0;
    }
}
