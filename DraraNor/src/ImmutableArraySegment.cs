namespace DraraNor {
	// A read-only view of part of an array.
	public struct ImmutableArraySegment<T> {
		readonly T[] array;
		readonly int offset;
		public readonly int Count;

		public ImmutableArraySegment(T[] array, int offset, int count) {
			this.array = array;
			this.offset = offset;
			Count = count;
		}

		public T this[int index] {
			get { return array[offset + index]; }
		}
	}
}
