using System;
using System.Collections.Concurrent;

namespace DraraNor {
	// Callbacks raised on socket and timer threads, held until Update runs them on the caller's thread.
	public class ActionQueue {
		readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

		public Action CreateActionWrapper(Action action) {
			return () => Enqueue(action);
		}

		public Action<T> CreateActionWrapper<T>(Action<T> action) {
			return a => Enqueue(action == null ? null : () => action(a));
		}

		public Action<T1, T2> CreateActionWrapper<T1, T2>(Action<T1, T2> action) {
			return (a, b) => Enqueue(action == null ? null : () => action(a, b));
		}

		void Enqueue(Action action) {
			if (action != null)
				actions.Enqueue(action);
		}

		public void Update() {
			Action action;
			while (actions.TryDequeue(out action))
				action();
		}
	}
}
