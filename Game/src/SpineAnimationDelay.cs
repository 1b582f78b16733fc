/*
 * Holds a Spine skeleton animation at timescale 0 for a delay and then restores the timescale the
 * component had in Awake.
 */
using UnityEngine;
using Spine.Unity;

// Requirements: Set time scale to 0 for a random x amount of time, then enable any animations.
[RequireComponent(typeof(SkeletonAnimation))]
public class SpineAnimationDelay : MonoBehaviour
{
    [Range(0f, 20f)]
    public float MinDelay;
    [Range(0f, 20f)]
    public float MaxDelay;
    public float CurrentDelay;
    SkeletonAnimation anim;
    float originalTimescale;

    private void Awake()
    {
        anim = GetComponent<SkeletonAnimation>();
        originalTimescale = anim.timeScale;
    }

    private void Start()
    {
        // Zero means the delay is picked between MinDelay and MaxDelay. For example, 2 and 6 with
        // a random value of 0.25 gives 3 seconds. A preset positive delay is kept.
        if (CurrentDelay == 0)
            CurrentDelay = Mathf.Lerp(MinDelay, MaxDelay, Random.value);

        if (CurrentDelay > 0)
            anim.timeScale = 0f;
    }

    private void FixedUpdate()
    {
        if (CurrentDelay > 0)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the countdown runs in
            // physics ticks.
            CurrentDelay -= Time.deltaTime;
            if (CurrentDelay <= 0)
                anim.timeScale = originalTimescale;
        }
    }
}
