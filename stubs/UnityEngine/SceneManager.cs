// Stand-in for UnityEngine.SceneManagement: scenes are built by builders that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		static readonly List<string> buildOrder = new List<string>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static Action<string> fallback;
		static Scene active = new Scene { buildIndex = -1 };
		static string pending;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		// Stand-in only: the builder of a scene; scenes take build indexes in the order registered.
		public static void RegisterBuilder(string sceneName, Action build)
		{
			if (!buildOrder.Contains(sceneName)) buildOrder.Add(sceneName);
			builders[sceneName] = build;
		}

		// Stand-in only: builds any scene name without a builder of its own; such a scene takes the next build index.
		public static void RegisterFallbackBuilder(Action<string> build) => fallback = build;

		public static int sceneCount => 1;
		public static Scene GetActiveScene() => active;
		public static Scene GetSceneAt(int index) => active;
		internal static string PathAt(int index) => index >= 0 && index < buildOrder.Count ? "Assets/Scenes/" + buildOrder[index] + ".unity" : "";

		// Like Unity, the load happens at the start of the next frame.
		public static void LoadScene(string sceneName) => pending = sceneName;

		internal static void LoadPending()
		{
			var name = pending;
			pending = null;
			if (name == null) return;
			if (!builders.TryGetValue(name, out var build) && fallback != null) build = () => fallback(name);
			if (build == null)
			{
				Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			foreach (var go in Engine.objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.dontDestroy && !go.asset) Engine.DestroyNow(go);
			if (!buildOrder.Contains(name)) buildOrder.Add(name);
			active = new Scene { name = name, buildIndex = buildOrder.IndexOf(name) };
			Time.levelLoadTime = Time.timeAsDouble;
			Engine.suspend++;
			try { build(); }
			finally { Engine.suspend--; }
			foreach (var go in Engine.objects.ToArray())
				if (!go.destroyed && go.transform.parent == null) Engine.Refresh(go);
			try { sceneLoaded?.Invoke(active, LoadSceneMode.Single); }
			catch (Exception e) { Debug.LogException(e); }
		}

		internal static void Reset()
		{
			buildOrder.Clear();
			builders.Clear();
			fallback = null;
			active = new Scene { buildIndex = -1 };
			pending = null;
			sceneLoaded = null;
		}
	}

	// The build settings' scene paths, by build index ("" past the last).
	public static class SceneUtility
	{
		public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.PathAt(buildIndex);
	}
}
