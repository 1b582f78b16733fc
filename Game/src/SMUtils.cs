/*
 * Static helpers that turn a visual effect on at once, then queue turning it off after a given
 * number of frames through the event manager's frame delay, plus a camera shake wrapper.
 */
using UnityEngine;


public static class SMUtils
{
    public static void EnableObjectsForFrames(GameObject[] objects, int frames)
    {
        ArrayExtensions.ForEach(objects, obj => obj.SetActive(true));
        Manager<EventManager>.Inst.DelayByFrames(() => ArrayExtensions.ForEach(objects, obj => obj.SetActive(false)), frames);
    }

    public static void FireParticlesForFrames(ParticleSystem[] particles, int frames)
    {
        ArrayExtensions.ForEach(particles, ps => ps.enableEmission(true));
        Manager<EventManager>.Inst.DelayByFrames(() => ArrayExtensions.ForEach(particles, ps => ps.enableEmission(false)), frames);
    }

    /// <summary>
    /// With zero strength, this will not change the current strength.
    /// </summary>
    public static void ShakeForFrames(int frames, float strength)
    {
        // Relies on the camera tagged as main carrying a Shaker component.
        Shaker shaker = Camera.main.GetComponent<Shaker>();
        
        // Zero or negative strength keeps whatever strength the shaker already has.
        if (strength > 0)
        {
            shaker.Strength = strength;
        }

        shaker.ShakeForFrames(frames);
    }
}
