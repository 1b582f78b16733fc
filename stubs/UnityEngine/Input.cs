// Stand-in for UnityEngine: Input reads a key state that the host sets; edges are per frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> wanted = new HashSet<KeyCode>(), now = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();

		// Stand-in only: the host presses or releases a key; the change shows from the next frame on.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down) wanted.Add(key);
			else wanted.Remove(key);
		}

		public static bool GetKey(KeyCode key) => now.Contains(key);
		public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !before.Contains(key);

		internal static void BeginFrame()
		{
			before.Clear();
			before.UnionWith(now);
			now.Clear();
			now.UnionWith(wanted);
		}

		internal static void Reset()
		{
			wanted.Clear();
			now.Clear();
			before.Clear();
		}
	}
}
