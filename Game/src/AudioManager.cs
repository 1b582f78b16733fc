/*
 * Plays sounds by id through pooled AudioInstance objects. GetInstance picks a random
 * AudioDescription from the matching AudioMapping and applies its variance, and PlayInstance
 * queues the result. FixedUpdate counts down each queued delay, then starts the sound on a pooled
 * instance. If the request carries a name, it is recorded in NamedInstanceMap so StopInstance or a
 * later request with the same name can release it. Update applies full pauses to every instance in
 * AllInstances; InstantPause and InstantUnpause handle a separate snapshot of instances that
 * Update leaves alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : Manager<AudioManager>
{
    [Range(0, 1)] public float MasterVolume = 1;

    [Header("Master Control")]
    public GameObject AudioInstancePrefab;

    private ObjectPool audioInstancePool;
    public List<AudioInstance> AllInstances { get; private set; }

    /// <summary>
    /// While any live MonoBehaviour is in this list, instances are held paused. Update drops
    /// entries whose objects have been destroyed, so a requester's pause also ends when it is
    /// destroyed.
    /// </summary>
    public List<MonoBehaviour> FullPauseRequests = new List<MonoBehaviour>();
    public List<AudioInstance> InstantPausedInstances { get; private set; }

    [Space(10)] public List<AudioMapping> AudioMappings;

    readonly Dictionary<string, AudioDescription[]>
        audioMap = new Dictionary<string, AudioDescription[]>();

    readonly List<AudioInstanceData>
        InstancesToPlay = new List<AudioInstanceData>(32);

    /// <summary>
    /// Holds at most one instance per name, because starting a second sound under the same name
    /// releases the first.
    /// </summary>
    readonly ListDict<string, AudioInstance>
        NamedInstanceMap = new ListDict<string, AudioInstance>(32);

    //---------------------------------------------
    void Awake()
    {
        AllInstances = new List<AudioInstance>(40);
        InstantPausedInstances = new List<AudioInstance>(40);

        foreach (var mapping in AudioMappings) audioMap[mapping.Id] = mapping.Audios;

        audioInstancePool = AudioInstancePrefab.GetObjectPool(40, true);
        audioInstancePool.transform.parent = transform;
    }

    void FixedUpdate()
    {
        // Drops names whose instance is no longer active and enabled, so ContainsKey reports only
        // live sounds. Stepping the index back after RemoveAt keeps the next entry from being
        // skipped.
        for (var i = 0; i < NamedInstanceMap.Count; i++)
            if (!NamedInstanceMap.Values[i].isActiveAndEnabled)
            {
                NamedInstanceMap.RemoveAt(i);
                i--;
            }

        for (var i = 0; i < InstancesToPlay.Count; i++)
        {
            var instance = InstancesToPlay[i];
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so delays resolve in
            // fixed-step increments. A delay of 0 or less starts on the next fixed step after
            // queuing.
            instance.Delay -= Time.deltaTime;
            if (instance.Delay <= 0)
            {
                var audioInstance = audioInstancePool.Obtain<AudioInstance>(null);
                audioInstance.Play(instance.Clip, Vector3.zero,
                    instance.Volume, instance.Pitch, 0,
                    instance.Duration,
                    instance.IsAudioBalancing, instance.IsDynamicPanning,
                    instance.IsTimeScaled);
                AllInstances.AddOnce(audioInstance);
                if (!string.IsNullOrEmpty(instance.Name))
                {
                    // The old instance under this name is released before the map points at the
                    // new one.
                    if (NamedInstanceMap.ContainsKey(instance.Name))
                        NamedInstanceMap[instance.Name].gameObject.Release();
                    NamedInstanceMap[instance.Name] = audioInstance;
                }

                InstancesToPlay.RemoveAt(i);
                i--;
            }
        }
    }

    void Update()
    {
        for (var i = 0; i < FullPauseRequests.Count; i++)
            if (!FullPauseRequests[i])
            {
                FullPauseRequests.RemoveAt(i);
                i--;
            }

        var fullPause = FullPauseRequests.Count > 0;
        // Instances in the InstantPause snapshot are skipped, so a full pause ending doesn't
        // resume them. Otherwise playing instances pause while any request exists, and stopped
        // ones unpause once none do.
        foreach (var instance in AllInstances)
            if (!InstantPausedInstances.Contains(instance))
            {
                if (instance.audio.isPlaying && fullPause)
                    instance.audio.Pause();
                else if (!instance.audio.isPlaying && !fullPause) instance.audio.UnPause();
            }
    }

    public void InstantPause()
    {
        // Resumes and clears any earlier snapshot first, so the new snapshot lists only what is
        // playing now and has no duplicates.
        InstantUnpause();
        foreach (var instance in AllInstances)
            if (instance.audio.isPlaying)
            {
                instance.audio.Pause();
                InstantPausedInstances.Add(instance);
            }
    }

    public void InstantUnpause()
    {
        foreach (var instance in InstantPausedInstances) instance.audio.UnPause();
        InstantPausedInstances.Clear();
    }

    public class AudioInstanceData
    {
        public string MappingId;
        public string Name;
        public AudioClip Clip;
        public float Volume;
        public float Pitch;
        public float Delay;
        public float? Duration;
        public bool IsAudioBalancing;
        public bool IsDynamicPanning;
        public bool IsTimeScaled;
    }

    public AudioInstanceData GetInstance(string audioId,
        float? volume = null, float? pitch = null, float? delay = null,
        float? duration = null, string instanceNameForStopping = null, bool isTimeScaled = false)
    {
        // Linear search by id. An unknown or empty id returns null, which PlayInstance ignores;
        // only a non-empty unknown id logs an error.
        var audioMapping = AudioMappings.Find(audioId, (mapping, item) => mapping.Id == item);
        if (audioMapping != null)
        {
            var description = audioMapping.Audios.Random();

            // Each random term spans half the variance on either side. For example, Volume 0.8
            // with VolumeVariance 0.4 gives 0.6 to 1.0, and MasterVolume 0.5 then makes that 0.3
            // to 0.5. An explicit volume skips clamp and variance but is still scaled by
            // MasterVolume.
            return new AudioInstanceData
            {
                MappingId = audioId,
                Name = instanceNameForStopping,
                Clip = description.Clip,
                Volume = (volume ??
                          Mathf.Clamp01(description.Volume +
                                        (UnityEngine.Random.value - 0.5f) * description.VolumeVariance)) *
                         MasterVolume,
                Pitch = pitch ?? description.Pitch +
                    (UnityEngine.Random.value - 0.5f) * description.PitchVariance,
                Delay = delay ?? description.Delay +
                    (UnityEngine.Random.value - 0.5f) * description.DelayVariance,
                Duration = duration,
                IsAudioBalancing = description.BalanceAudioAmongInstances,
                IsDynamicPanning = description.DynamicallyPanInstances,
                IsTimeScaled = isTimeScaled
            };
        }
        else
        {
            if (!string.IsNullOrEmpty(audioId))
                Debug.LogError($"Audio '{audioId}' does not exist!\n" +
                               $"Add it to TheAudioManager in the Assets/Prefab folder and restart the game.");
            return null;
        }
    }

    public void PlayInstance(AudioInstanceData instanceData, bool ifNotAlreadyPlaying = false)
    {
        if (instanceData == null)
            return;

        // Only instances that have already started are checked. A request with the same name still
        // waiting in InstancesToPlay does not block this one.
        if (ifNotAlreadyPlaying)
            if (NamedInstanceMap.ContainsKey(instanceData.Name))
                return;

        InstancesToPlay.Add(instanceData);
    }

    public void Play(string audioId,
        float? volume = null, float? pitch = null, float? delay = null,
        float? duration = null, string instanceNameForStopping = null, bool ifNotAlreadyPlaying = false, bool isTimeScaled = false)
    {
        var instance = GetInstance(audioId, volume, pitch, delay, duration, instanceNameForStopping, isTimeScaled);
        PlayInstance(instance, ifNotAlreadyPlaying);
    }

    public void PlayLoop(string audioId, string instanceNameForStopping,
        float? volume = null, float? pitch = null, bool ifNotAlreadyPlaying = false, bool isTimeScaled = false)
    {
        // Starts with no delay and an infinite duration, so the sound only ends through
        // StopInstance or a replacement under the same name.
        Play(audioId, volume, pitch, 0, float.PositiveInfinity, instanceNameForStopping, ifNotAlreadyPlaying, isTimeScaled);
    }

    public void StopInstance(string instanceNameForStopping)
    {
        if (NamedInstanceMap.ContainsKey(instanceNameForStopping))
        {
            NamedInstanceMap[instanceNameForStopping].gameObject.Release();
            NamedInstanceMap.Remove(instanceNameForStopping);
        }
    }

    [Serializable]
    public class AudioMapping
    {
        public string Id;
        public AudioDescription[] Audios = {new AudioDescription()};
    }

    [Serializable]
    public class AudioDescription
    {
        public AudioClip Clip;
        [Range(0, 1.0f)] public float Volume = 1f;
        [Range(0, 1.0f)] public float VolumeVariance;
        [Range(-3, 3.0f)] public float Pitch = 1f;
        [Range(0, 3.0f)] public float PitchVariance;
        public float Delay;
        public float DelayVariance;
        public bool BalanceAudioAmongInstances = true;
        public bool DynamicallyPanInstances = true;
    }
}
