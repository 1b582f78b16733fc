// Stand-in for UnityEngine animation: named states play clips whose length and events are data the start registers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationEvent
	{
		public float time, floatParameter;
		public int intParameter;
		public string functionName, stringParameter;
		public Object objectReferenceParameter;
	}

	public class AnimationClip : Object
	{
		public float length;
		public bool isLooping;
		public AnimationEvent[] events = new AnimationEvent[0];

		// Moves the play time by dt and sends the events passed to the owner's object, like SendMessage;
		// stops early when a handler starts another play (version changes).
		internal static void Advance(Component owner, AnimationClip clip, ref float time, ref bool fresh, ref int version, float dt)
		{
			float from = time, to = time + dt;
			var start = fresh;
			int v = version, last = clip != null && clip.isLooping && clip.length > 0 ? (int)(to / clip.length) : 0;
			time = to;
			fresh = false;
			if (clip == null) return;
			for (var cycle = last > 0 ? (int)(from / clip.length) : 0; cycle <= last; cycle++)
				foreach (var e in clip.events)
				{
					var t = cycle * clip.length + e.time;
					if ((t > from || start && t == from) && t <= to)
					{
						var arg = e.objectReferenceParameter ? e.objectReferenceParameter
							: !string.IsNullOrEmpty(e.stringParameter) ? e.stringParameter
							: e.floatParameter != 0 ? (object)e.floatParameter
							: e.intParameter != 0 ? (object)e.intParameter : null;
						owner.gameObject.SendMessage(e.functionName, arg);
						if (version != v || !owner) return;
					}
				}
		}
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}

	public struct AnimatorStateInfo
	{
		internal string name;
		public int fullPathHash => name == null ? 0 : Animator.StringToHash("Base Layer." + name);
		public bool IsName(string n) => n == name || n == "Base Layer." + name;
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip;
	}

	// States are the controller's clips by name (the first is the default state); a name with no clip is an empty state of 1 s.
	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		RuntimeAnimatorController controller;
		public float speed = 1;
		string state;
		AnimationClip clip;
		float time;
		bool fresh;
		int version;

		// For the start's text screen.
		public string currentStateName => state;

		internal static int StringToHash(string name)
		{
			var h = 0;
			foreach (var ch in name) h = h * 31 + ch;
			names[h] = name;
			return h;
		}

		float length => clip != null ? clip.length : 1;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get => controller;
			set { controller = value; if (isActiveAndEnabled) OnEnable(); }
		}

		void OnEnable()
		{
			if (controller && controller.animationClips.Length > 0) Play(controller.animationClips[0].name, 0, 0);
		}

		void Update() => Update(Time.deltaTime);

		public void Update(float deltaTime) => AnimationClip.Advance(this, clip, ref time, ref fresh, ref version, deltaTime * speed);

		// Without a normalized time, playing the current state again leaves it running.
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (float.IsNegativeInfinity(normalizedTime) && stateName == state) return;
			state = stateName;
			clip = controller ? Array.Find(controller.animationClips, c => c.name == stateName) : null;
			time = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * length;
			fresh = true;
			version++;
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (names.TryGetValue(stateNameHash, out var n)) Play(n.StartsWith("Base Layer.") ? n.Substring(11) : n, layer, normalizedTime);
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
			new AnimatorStateInfo { name = state };

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer) =>
			clip != null ? new[] { new AnimatorClipInfo { clip = clip } } : new AnimatorClipInfo[0];
	}

	// The legacy player: clips added by name, Play() runs `clip` once (or looping) from its start.
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		AnimationClip playing;
		float time;
		bool fresh;
		int version;

		public void AddClip(AnimationClip c, string newName) => clips[newName] = c;

		public AnimationClip GetClip(string name) => clips.TryGetValue(name, out var c) ? c : null;

		public bool Play()
		{
			playing = clip;
			time = 0;
			fresh = true;
			version++;
			return clip != null;
		}

		void Update()
		{
			if (playing == null) return;
			AnimationClip.Advance(this, playing, ref time, ref fresh, ref version, Time.deltaTime);
			if (playing != null && !playing.isLooping && time >= playing.length) playing = null;
		}
	}
}
