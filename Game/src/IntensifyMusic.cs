/*
 * Plays a jingle once, then switches to intense music, or back to the previous clip if none is
 * set.
 */
using System.Collections;
using UnityEngine;

public class IntensifyMusic : MonoBehaviour
{
    public AudioClip Jingle;
    public AudioClip IntenseMusic;
    public bool HasIntensified;

    AudioSource music;

    void Awake()
    {
        music = GetComponent<AudioSource>();
    }

    public void Intensify(bool force = false)
    {
        if (!HasIntensified || force)
        {
            HasIntensified = true;
            // Stopping first means a forced repeat restarts the jingle instead of running two
            // transitions.
            StopAllCoroutines();
            StartCoroutine(TransitionToIntenseMusic());
        }
    }

    IEnumerator TransitionToIntenseMusic()
    {
        var previousMusic = music.clip;
        music.clip = Jingle;
        music.time = 0;
        music.Play();
        yield return new WaitForSeconds(Jingle.length);
        music.clip = IntenseMusic ? IntenseMusic : previousMusic;
        music.time = 0;
        music.Play();
    }
}
