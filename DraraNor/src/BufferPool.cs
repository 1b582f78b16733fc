/*
 * Hands out fixed-size slices of larger byte blocks and takes them back on a stack, so the slice
 * freed last is the next one handed out. A slice that is out keeps its block alive through its own
 * Array reference, even after Dispose empties the stack.
 */
using System;
using System.Collections.Generic;

namespace DraraNor {
	public class PoolBuffer {
		public readonly byte[] Array;
		public readonly int Offset;
		public readonly int Count;

		public PoolBuffer(byte[] array, int offset, int count) {
			Array = array;
			Offset = offset;
			Count = count;
		}
	}

	// Thread-safe pool of equal slices of shared blocks; grows by growBy slices when empty.
	public class BufferPool : IDisposable {
		readonly Stack<PoolBuffer> free = new Stack<PoolBuffer>();
		readonly int bufferSize;
		readonly int growBy;

		public BufferPool(int initialCount, int bufferSize, int growBy) {
			this.bufferSize = bufferSize;
			this.growBy = growBy;
			Grow(initialCount);
		}

		void Grow(int count) {
			// One block backs count slices: with bufferSize 1500 and count 4, a 6000-byte block
			// yields slices at offsets 0, 1500, 3000 and 4500, and 4500 is popped first.
			var block = new byte[count * bufferSize];
			for (int i = 0; i < count; i++)
				free.Push(new PoolBuffer(block, i * bufferSize, bufferSize));
		}

		public PoolBuffer GetFreeBuffer() {
			lock (free) {
				if (free.Count == 0)
					Grow(growBy);
				return free.Pop();
			}
		}

		public void FreeBuffer(ref PoolBuffer buffer) {
			if (buffer == null)
				return;
			lock (free)
				free.Push(buffer);
			// Clearing the caller's variable keeps that variable from handing the slice back a
			// second time.
			buffer = null;
		}

		public void Dispose() {
			lock (free)
				free.Clear();
		}
	}
}
