// Stand-in for UnityEngine: coroutines and their yield instructions (stateless, reusable).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Routine }

		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Wait wait;
		internal double until;
		internal int steppedFrame;
		Coroutine awaited;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		// Waits for a frame, seconds or another routine end after Update; the others at their own point.
		internal bool Due(Wait point)
		{
			if (done) return false;
			if (wait == Wait.Fixed || wait == Wait.EndOfFrame) return wait == point;
			if (point != Wait.Frame) return false;
			if (wait == Wait.Routine) return awaited.done;
			return steppedFrame != Time.frameCount && (wait != Wait.Seconds || Time.timeAsDouble >= until - 1e-9);
		}

		internal void Stop()
		{
			done = true;
			owner.routines.Remove(this);
		}

		internal void Step()
		{
			steppedFrame = Time.frameCount;
			while (!done)
			{
				var top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count != 0) continue;
					Stop();
					foreach (var c in Engine.coroutines.ToArray())
						if (c.awaited == this && c.wait == Wait.Routine && !c.done) c.Step();
					return;
				}
				switch (top.Current)
				{
					case IEnumerator nested: stack.Push(nested); continue;
					case Coroutine c when c.done: continue;
					case Coroutine c: wait = Wait.Routine; awaited = c; return;
					case WaitForSeconds w: wait = Wait.Seconds; until = Time.timeAsDouble + w.seconds; return;
					case WaitForFixedUpdate _: wait = Wait.Fixed; return;
					case WaitForEndOfFrame _: wait = Wait.EndOfFrame; return;
					default: wait = Wait.Frame; return;
				}
			}
		}
	}
}
