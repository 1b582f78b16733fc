/*
 * Wraps a private copy of a byte array so it can serve as a dictionary or set key, with equality
 * and hash taken over the contents.
 */
using System;
using System.Linq;

namespace DraraNor {
	// Immutable bytes compared by value, e.g. the 96-bit STUN transaction ID.
	public class ReadOnlyByteArray {
		readonly byte[] bytes;

		public ReadOnlyByteArray(byte[] bytes) {
			// Cloned both ways, so no caller can change the stored bytes.
			this.bytes = (byte[])bytes.Clone();
		}

		public byte[] ToArray() {
			return (byte[])bytes.Clone();
		}

		public override bool Equals(object obj) {
			var other = obj as ReadOnlyByteArray;
			return other != null && bytes.SequenceEqual(other.bytes);
		}

		public override int GetHashCode() {
			var hash = new HashCode();
			hash.AddBytes(bytes);
			return hash.ToHashCode();
		}
	}
}
