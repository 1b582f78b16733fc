/*
 * Counts down TimeRemaining and, at the threshold, crossfades from StartMusic to FinalMusic.
 */
using UnityEngine;

public class MusicAtTimeRemaining : MonoBehaviour
{
    public AudioSource StartMusic;
    public AudioSource FinalMusic;

    AudioSource currentMusic;
    AudioSource previousMusic;

    [Range(0, 180)] public float TimeRemaining = 60;
    [Range(0, 180)] public float TimeRemainingToPlayFinalMusic;
    [Range(0, 5)] public float TimeToFade = 1.5f;

    float volume;

    void Start()
    {
        currentMusic = StartMusic;
        previousMusic = FinalMusic;
        currentMusic.Play();
        // FinalMusic starts silent and stopped; StartMusic keeps its inspector volume, which
        // becomes the fade target for both.
        previousMusic.Stop();
        volume = StartMusic.volume;
        FinalMusic.volume = 0;
    }

    void Update()
    {
        if (TimeRemaining > TimeRemainingToPlayFinalMusic)
        {
            TimeRemaining -= Time.deltaTime;
            if (TimeRemaining <= TimeRemainingToPlayFinalMusic)
            {
                // Runs once, in the frame the countdown crosses the threshold.
                currentMusic = FinalMusic;
                previousMusic = StartMusic;
                FinalMusic.time = 0;
                FinalMusic.Play();
            }
        }

        // The step scales with the target volume, so a full fade always takes TimeToFade seconds.
        // For example, volume 0.8 and TimeToFade 1.5 give about 0.53 per second.
        var amount = volume * Time.deltaTime / TimeToFade;
        currentMusic.volume = Mathf.Min(volume, currentMusic.volume + amount);
        previousMusic.volume = Mathf.Max(0, previousMusic.volume - amount);
    }
}
