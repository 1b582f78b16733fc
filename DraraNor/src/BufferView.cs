using System;
using System.Collections.Generic;

namespace DraraNor {
	// A gather list: segments are kept by reference and copied out in order.
	public class BufferView {
		readonly List<ArraySegment<byte>> segments = new List<ArraySegment<byte>>();
		int length;

		public int Length {
			get { return length; }
		}

		public void Add(byte[] bytes) {
			Add(new ArraySegment<byte>(bytes));
		}

		public void Add(ArraySegment<byte> segment) {
			segments.Add(segment);
			length += segment.Count;
		}

		// Copies at most count bytes (-1: all) into destination at offset; returns the bytes copied.
		public int CopyToArray(byte[] destination, int offset, int count) {
			if (count < 0 || count > length)
				count = length;
			int copied = 0;
			foreach (var s in segments) {
				int n = Math.Min(s.Count, count - copied);
				Array.Copy(s.Array, s.Offset, destination, offset + copied, n);
				copied += n;
				if (copied == count)
					break;
			}
			return copied;
		}
	}
}
