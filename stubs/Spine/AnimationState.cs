// Stand-in for the Spine runtime: named animations with an event timeline, played per track.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class EventData
	{
		public string Name { get; }

		public EventData(string name)
		{
			Name = name;
		}
	}

	public class Event
	{
		public float Time { get; }
		public EventData Data { get; }
		public int Int;
		public float Float;

		public Event(float time, string name)
		{
			Time = time;
			Data = new EventData(name);
		}
	}

	public class Animation
	{
		public string Name { get; }
		public float Duration { get; }
		internal readonly Event[] Timeline;

		public Animation(string name, float duration, params Event[] timeline)
		{
			Name = name;
			Duration = duration;
			Timeline = timeline;
		}
	}

	public class SkeletonData
	{
		public readonly List<Animation> Animations = new List<Animation>();

		public Animation FindAnimation(string name)
		{
			return Animations.Find(animation => animation.Name == name);
		}
	}

	public class AnimationStateData
	{
		public readonly SkeletonData skeletonData;

		public AnimationStateData(SkeletonData skeletonData)
		{
			this.skeletonData = skeletonData;
		}
	}

	public class Skeleton
	{
		readonly Dictionary<string, string> attachments = new Dictionary<string, string>();

		public void SetAttachment(string slotName, string attachmentName)
		{
			// This stub stores any slot and attachment name, unlike the Spine runtime, which
			// throws when the slot or attachment is not found.
			attachments[slotName] = attachmentName;
		}
	}

	public class TrackEntry
	{
		public Animation Animation { get; }
		internal readonly bool Loop;
		internal float TrackTime;

		internal TrackEntry(Animation animation, bool loop)
		{
			Animation = animation;
			Loop = loop;
		}

		public float AnimationTime => Loop && Animation.Duration > 0 ? TrackTime % Animation.Duration : Math.Min(TrackTime, Animation.Duration);
	}

	public class AnimationState
	{
		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public AnimationState(AnimationStateData data)
		{
			Data = data;
		}

		public AnimationStateData Data { get; }
		public event Action<TrackEntry, Event> Event;
		public event Action<TrackEntry> End;
		public event Action<TrackEntry> Complete;

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var animation = Data.skeletonData.FindAnimation(animationName)
				?? throw new ArgumentException("Animation not found: " + animationName);
			return Replace(trackIndex, new TrackEntry(animation, loop));
		}

		public void ClearTrack(int trackIndex)
		{
			Replace(trackIndex, null);
		}

		TrackEntry Replace(int trackIndex, TrackEntry entry)
		{
			var old = GetCurrent(trackIndex);
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			tracks[trackIndex] = entry;
			if (old != null)
				End?.Invoke(old);
			return entry;
		}

		// Drops every track without callbacks (the skeleton was rebuilt).
		internal void Discard()
		{
			tracks.Clear();
		}

		// Fires the timeline's events passed in [from, to), Complete at each loop end or at the end of a one-shot.
		public void Update(float delta)
		{
			// Timeline events and Complete fire here during Update, unlike the Spine runtime,
			// where Update only advances time and Apply dispatches them; this stub has no Apply.
			for (int i = 0; i < tracks.Count; i++) {
				var entry = tracks[i];
				if (entry == null || delta <= 0)
					continue;
				float duration = entry.Animation.Duration, from = entry.TrackTime, to = from + delta;
				entry.TrackTime = to;
				if (!entry.Loop || duration <= 0) {
					if (from < duration || from == 0)
						if (Fire(i, entry, from, Math.Min(to, duration), to >= duration) && to >= duration)
							Complete?.Invoke(entry);
					continue;
				}
				int cycle = (int)(from / duration), lastCycle = (int)(to / duration);
				from -= cycle * duration;
				for (; cycle < lastCycle; cycle++, from = 0) {
					if (!Fire(i, entry, from, duration, true))
						break;
					Complete?.Invoke(entry);
					if (GetCurrent(i) != entry)
						break;
				}
				if (cycle == lastCycle)
					Fire(i, entry, from, to - lastCycle * duration, false);
			}
		}

		// False once a callback has replaced the entry.
		bool Fire(int trackIndex, TrackEntry entry, float from, float to, bool toInclusive)
		{
			foreach (var e in entry.Animation.Timeline) {
				if (GetCurrent(trackIndex) != entry)
					return false;
				if (e.Time >= from && (e.Time < to || toInclusive && e.Time == to))
					Event?.Invoke(entry, e);
			}
			return GetCurrent(trackIndex) == entry;
		}
	}
}
