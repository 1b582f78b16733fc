// Stand-in for UnityEngine: the player loop (lifecycle messages, frame order, deferred destroy), driven by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
		internal static int suspend;
		static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();

		// Runs one frame: scene load, Start, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Update,
		// coroutines, LateUpdate, destroys, WaitForEndOfFrame.
		public static void Frame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			SceneManagement.SceneManager.LoadPending();
			StartPass();
			while (Time.fixedTimeAsDouble + Time.fixedDeltaTime <= Time.timeAsDouble + 1e-9)
			{
				Time.inFixedStep = true;
				Time.fixedTimeAsDouble += Time.fixedDeltaTime;
				StartPass();
				Pass(0);
				Physics2D.Simulate(Time.fixedDeltaTime);
				Resume(Coroutine.Wait.Fixed);
				Time.inFixedStep = false;
			}
			StartPass();
			Pass(1);
			Resume(Coroutine.Wait.Frame);
			Pass(2);
			ProcessDestroys();
			Resume(Coroutine.Wait.EndOfFrame);
			ProcessDestroys();
			coroutines.RemoveAll(c => c.done);
		}

		// Runs frames until the simulated (unscaled) time has advanced by the given seconds.
		public static void Run(float seconds)
		{
			var end = Time.unscaledTimeAsDouble + seconds - 1e-9;
			while (Time.unscaledTimeAsDouble < end) Frame();
		}

		// Destroys every object (prefabs too) and clears the stand-ins' static state, for a fresh boot.
		public static void Reset()
		{
			foreach (var go in objects.ToArray()) if (go.transform.parent == null && !go.destroyed) DestroyNow(go);
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			suspend = 0;
			Time.Reset();
			Input.Reset();
			Random.InitState(0);
			PlayerPrefs.Reset();
			SceneManagement.SceneManager.Reset();
			Application.quitRequested = false;
			Analytics.Analytics.Sent.Clear();
			Mirror.NetworkServer.Reset();
			InControl.InputManager.Reset();
		}

		static void StartPass()
		{
			foreach (var c in components.ToArray())
				if (c.live && !c.started && !c.destroyed)
				{
					c.started = true;
					if (Call(c, "Start") is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
				}
		}

		static readonly string[] ticks = { "FixedUpdate", "Update", "LateUpdate" };

		static void Pass(int tick)
		{
			// Components run in the order they were registered. Unity guarantees no order between
			// scripts beyond the project's script execution order.
			foreach (var c in components.ToArray())
				if (c.live && c.started && !c.destroyed)
				{
					c.ticks ??= ticks.Select(n => Tick(c, n)).ToArray();
					var a = c.ticks[tick];
					if (a == null) continue;
					try { a(); }
					catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
				}
		}

		static Action Tick(Component c, string message)
		{
			var m = Method(c.GetType(), message, null);
			if (m == null || m.GetParameters().Length != 0) return null;
			return m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), c) : () => m.Invoke(c, null);
		}

		static void Resume(Coroutine.Wait point)
		{
			foreach (var co in coroutines.ToArray())
				if (co.Due(point)) co.Step();
		}

		static void ProcessDestroys()
		{
			var due = destroyQueue.Where(d => d.due <= Time.timeAsDouble + 1e-9).ToArray();
			destroyQueue.RemoveAll(d => d.due <= Time.timeAsDouble + 1e-9);
			foreach (var d in due) if (!d.obj.destroyed) DestroyNow(d.obj);
		}

		// Brings a component's lifecycle in step with its state: Awake on first activation, then OnEnable/OnDisable.
		internal static void Refresh(Component c)
		{
			if (suspend > 0 || c.destroyed || c is Transform) return;
			var go = c.gameObject;
			if (!c.awoken && go.activeInHierarchy && !c.destroying)
			{
				c.awoken = true;
				Call(c, "Awake");
			}
			var live = c.awoken && !c.destroying && go.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
			if (live != c.live)
			{
				c.live = live;
				Call(c, live ? "OnEnable" : "OnDisable");
			}
			if ((!go.activeInHierarchy || c.destroying) && c is MonoBehaviour mb) mb.StopAllCoroutines();
		}

		internal static void Refresh(GameObject go)
		{
			if (suspend > 0) return;
			foreach (var c in go.components.ToArray()) Refresh(c);
			foreach (Transform child in go.transform) Refresh(child.gameObject);
		}

		/// <summary>
		/// A Transform passed here on its own is passed over without any message. Unity also
		/// refuses to destroy a Transform, but it logs an error saying to destroy the game object
		/// instead.
		/// </summary>
		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
				go.destroying = true;
				Refresh(go);
				foreach (var g in all)
					foreach (var c in g.components) if (c.awoken) { c.awoken = false; Call(c, "OnDestroy"); }
				go.transform.SetParent(null, false);
				foreach (var g in all)
				{
					g.destroyed = true;
					objects.Remove(g);
					foreach (var c in g.components) { c.destroyed = true; components.Remove(c); }
				}
			}
			else if (obj is Component c && !(c is Transform))
			{
				c.destroying = true;
				Refresh(c);
				if (c.awoken) Call(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				components.Remove(c);
			}
			else if (!(obj is Transform)) obj.destroyed = true;
		}

		internal static object Call(Component c, string message)
		{
			var m = Method(c.GetType(), message, null);
			return m == null || m.GetParameters().Length != 0 ? null : Invoke(c, m, null);
		}

		internal static object Invoke(Component c, MethodInfo m, object[] args)
		{
			try { return m.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		// The instance method of that name, public or not, declared in the type or a base, taking no
		// parameter or one that the argument fits.
		internal static MethodInfo Method(Type type, string name, object arg)
		{
			var key = (type, name, arg?.GetType());
			if (methods.TryGetValue(key, out var found)) return found;
			for (var t = type; t != null && found == null && t != typeof(Component); t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name)
					.OrderBy(m => m.GetParameters().Length)
					.FirstOrDefault(m => m.GetParameters().Length == 0 || m.GetParameters().Length == 1 && (arg == null
						? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)));
			return methods[key] = found;
		}
	}
}
