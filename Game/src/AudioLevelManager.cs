using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class <c>AudioLevelManager</c> handles the crazy volume + panning logic of AudioInstances
/// </summary>
public class AudioLevelManager : Manager<AudioLevelManager>
{
    public bool x;
    [Range(0f, 20f)] public float MaxVolume = 5f;
    [Range(-1f, 1f)] public float[] PanZones = new float[] { 0.001f, -0.2f, 0.2f, -0.4f, 0.4f };  // Default pan zones
    [Range(0, 50)] public int[] PanBucketCounts = new int[] { 2, 8, 16, 32 };  // Number of instances needed for upgrading to (2, 3, 4, 5) pan zoens
    public readonly List<AudioInstance> AudioInstances = new List<AudioInstance>();

    // Global audio stuff
    private readonly ListDict<AudioClip, List<AudioInstance>> volumeInstanceMap = new ListDict<AudioClip, List<AudioInstance>>(100);
    private readonly List<AudioInstance> panningInstances = new List<AudioInstance>(100);
    private readonly List<float> currentPanZones = new List<float>(5);
    private readonly PoolOfList<AudioInstance> instanceListPool = new PoolOfList<AudioInstance>(100);

    private void Awake()
    {
    }

    private void FixedUpdate()
    {
        // build a mapping from audio clip to list of audio instances playing that audio clip
        for (int i = 0; i < volumeInstanceMap.Count; i++)
        {
            // Last step's lists go back to the pool before the map is cleared, so rebuilding it
            // does not allocate new lists.
            instanceListPool.Release(volumeInstanceMap.Values[i]);
        }

        volumeInstanceMap.Clear();
        foreach (var instance in AudioInstances)
        {
            if (instance.CurrentAudioClip != null && instance.IsVolumeBalancing)
            {
                if (!volumeInstanceMap.ContainsKey(instance.CurrentAudioClip))
                {
                    volumeInstanceMap[instance.CurrentAudioClip] = instanceListPool.Obtain();
                }

                volumeInstanceMap[instance.CurrentAudioClip].Add(instance);
            }
        }

        // for each audio clip, reduce volume of all instances of that audio clip if total volume exceeds max volume
        for (int c = 0; c < volumeInstanceMap.Count; c++)
        {
            var instances = volumeInstanceMap.Values[c];
            float totalVolume = instances.Sum((instance) => instance.OriginalVolume);
            // For example, MaxVolume 5 and four instances at 2 give a total of 8 and a ratio of
            // 0.625, so each plays at 1.25. A total of 0 gives an infinite ratio. A total under
            // MaxVolume plays each at its original volume again.
            float volumeRatio = MaxVolume / totalVolume;
            if (volumeRatio < 1f)
            {
                foreach (var instance in instances)
                {
                    instance.audio.volume = instance.OriginalVolume * volumeRatio;
                }
            }
            else
            {
                foreach (var instance in instances)
                {
                    instance.audio.volume = instance.OriginalVolume;
                }
            }
        }

        // for each active audio instance, if number of instances >= num instances needed for extra pan zones,
        // increase number of pan zones
        panningInstances.Clear();
        foreach (var instance in AudioInstances)
        {
            if (instance.CurrentAudioClip != null && instance.IsDynamicPanning)
            {
                panningInstances.Add(instance);
            }
        }

        int numPanZones = 1;
        foreach (var c in PanBucketCounts)
        {
            if (panningInstances.Count < c)
            {
                break;
            }

            numPanZones++;
        }

        numPanZones = Mathf.Min(numPanZones, PanZones.Length);
        currentPanZones.Clear();
        // Cases 1 to 4 read PanZones up to index 4, so they need at least five entries. The
        // default case uses every entry.
        switch (numPanZones)
        {
            case 1:
                currentPanZones.Add(PanZones[0]);
                break;
            case 2:
                currentPanZones.Add(PanZones[1]);
                currentPanZones.Add(PanZones[2]);
                break;
            case 3:
                currentPanZones.Add(PanZones[0]);
                currentPanZones.Add(PanZones[3]);
                currentPanZones.Add(PanZones[4]);
                break;
            case 4:
                currentPanZones.Add(PanZones[1]);
                currentPanZones.Add(PanZones[2]);
                currentPanZones.Add(PanZones[3]);
                currentPanZones.Add(PanZones[4]);
                break;
            default:
                currentPanZones.AddRange(PanZones);
                break;
        }

        // assign each panning instance to a panning zone
        int panZoneIndex = 0;
        foreach (var instance in panningInstances)
        {
            // Only instances still at pan 0 get a zone, and they keep it until released. Zones are
            // dealt round-robin, so with three zones four new instances get zones 0, 1, 2, 0. The
            // default first zone is 0.001 rather than 0, so an instance placed there is not
            // reassigned.
            if (instance.audio.panStereo == 0)
            {
                instance.audio.panStereo = currentPanZones[panZoneIndex];
                panZoneIndex = (panZoneIndex + 1) % currentPanZones.Count;
            }
        }
    }
}
