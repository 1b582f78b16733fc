/*
 * Wraps one pooled AudioSource. It registers with AudioLevelManager from Start until OnDestroy, so
 * the manager can rebalance volume and spread panning. Play sets up a clip and a lifetime.
 * FixedUpdate applies time-scaled pitch and counts the lifetime down, then hands the object back
 * to its pool, where OnRelease stops and clears the source.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class <c>AudioInstance</c> is an AudioSource with extra features
/// </summary>
public class AudioInstance : MonoBehaviour
{
    public AudioSource audio { get; private set; }
    public AudioClip CurrentAudioClip => audio.clip;
    /// <summary>
    /// Base values kept apart from audio.pitch and audio.volume, which FixedUpdate and
    /// AudioLevelManager recompute from them.
    /// </summary>
    public float OriginalPitch;
    public float OriginalVolume;
    public bool IsVolumeBalancing;
    public bool IsDynamicPanning;
    public bool IsTimeScaled;
    public float DurationRemaining;

    private void Awake()
    {
        audio = GetComponent<AudioSource>();
    }

    private void Start()
    {
        Manager<AudioLevelManager>.Inst.AudioInstances.Add(this);
    }

    private void OnDestroy()
    {
        Manager<AudioLevelManager>.Inst.AudioInstances.Remove(this);
    }

    public void Play(AudioClip audioClip, Vector3? pos = null, float volume = 1f, float pitch = 1f, float pan = 0f, float? duration = null, bool isVolumeBalancing = false, bool isDynamicPanning = false, bool isTimeScaled = false)
    {
        // A missing clip leaves the instance completely unchanged.
        if (!audioClip)
        {
            return;
        }

        Vector3 persistedPosition = pos ?? Vector3.zero;
        // The scale is set to 1 during setup and restored to the saved value before returning.
        float persistedTimeScale = Time.timeScale;
        Time.timeScale = 1f;

        // Set audio up according to passed parameters
        audio.clip = audioClip;
        transform.position = persistedPosition;
        audio.volume = OriginalVolume = volume;
        audio.pitch = OriginalPitch = pitch;
        audio.panStereo = pan;
        // For example, a 1 s clip with duration 3 loops and is released after 3 s. With no
        // duration, it plays once and lives for the clip's length.
        audio.loop = duration != null && duration > audioClip.length;
        audio.Play();

        DurationRemaining = duration ?? audioClip.length;
        IsVolumeBalancing = isVolumeBalancing;
        IsDynamicPanning = isDynamicPanning;
        IsTimeScaled = isTimeScaled;
        Time.timeScale = persistedTimeScale;
    }

    private void FixedUpdate()
    {
        // Pitch audio according to Time.timeScale
        audio.pitch = OriginalPitch * (IsTimeScaled ? Time.timeScale : 1f);

        // Release the instance if it's time to do so
        DurationRemaining -= Time.deltaTime;
        // Reaching zero returns the object to its pool, which runs OnRelease.
        if (DurationRemaining <= 0f)
        {
            this.gameObject.Release();
        }
    }

    public void OnObtain()
    {
    }

    public void OnRelease()
    {
        // The pan is reset to 0 because AudioLevelManager assigns a pan zone only to panning
        // instances whose pan is 0.
        audio.Stop();
        audio.clip = null;
        audio.panStereo = 0f;
    }
}
