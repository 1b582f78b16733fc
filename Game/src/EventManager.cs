using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions later, after seconds of scaled time or after a number of frames, and raises
/// OnUpdate every frame for objects that have no Update of their own (e.g. while inactive).
/// </summary>
public class EventManager : Manager<EventManager>
{
	public event Action OnUpdate = () => { };

	class Pending
	{
		public Action Action;
		public float Seconds;
		public int Frame;
	}

	readonly List<Pending> pending = new List<Pending>();
	readonly List<Action> due = new List<Action>();

	public void Delay(Action action, float seconds)
	{
		pending.Add(new Pending { Action = action, Seconds = seconds });
	}

	/// <summary>
	/// A delay of 1 runs the action in the next frame.
	/// </summary>
	public void DelayByFrames(Action action, int delay)
	{
		pending.Add(new Pending { Action = action, Frame = Time.frameCount + delay });
	}

	/// <summary>
	/// Drops every pending call of the action.
	/// </summary>
	public void ClearAction(Action action)
	{
		pending.RemoveAll(p => p.Action == action);
	}

	void Update()
	{
		OnUpdate();
		due.Clear();
		for (int i = 0; i < pending.Count; i++)
		{
			var p = pending[i];
			p.Seconds -= Time.deltaTime;
			if (p.Seconds > 0 || p.Frame > Time.frameCount) continue;
			due.Add(p.Action);
			pending.RemoveAt(i--);
		}
		// Actions run after the scan, so they may schedule or clear delays themselves.
		foreach (var action in due) action();
	}
}
