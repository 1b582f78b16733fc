// Stand-in for UnityEngine audio: sources record what plays and for how long, in simulated time; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; }

		// The start makes blank clips named after what the code asks for.
		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1;
	}

	public class AudioSource : Behaviour
	{
		static readonly List<string> started = new List<string>();
		public AudioClip clip;
		public float volume = 1, pitch = 1, panStereo, time;
		public bool loop, mute, playOnAwake;
		bool playing, paused;

		public bool isPlaying => playing && !paused;

		// Names of the clips started since the last call, for the start's text screen.
		public static string[] TakeStarted()
		{
			var names = started.ToArray();
			started.Clear();
			return names;
		}

		public void Play()
		{
			if (clip == null) return;
			if (playing || time >= clip.length) time = 0;
			playing = true;
			paused = false;
			started.Add(clip.name);
		}

		public void Stop()
		{
			playing = paused = false;
			time = 0;
		}

		public void Pause() => paused = playing;

		public void UnPause() => paused = false;

		void Update()
		{
			if (!isPlaying || clip == null) return;
			time += Time.unscaledDeltaTime * System.Math.Abs(pitch);
			if (time < clip.length) return;
			if (loop && clip.length > 0) time %= clip.length;
			else Stop();
		}

		// Unity's Play On Awake: the source plays each time it is enabled.
		void OnEnable() { if (playOnAwake) Play(); }

		void OnDisable() => Stop();
	}
}
