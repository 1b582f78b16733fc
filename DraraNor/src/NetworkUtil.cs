/*
 * Reads and writes big-endian integers and IPv4 addresses, and supplies random alphanumeric
 * strings, hex text and IPv4-to-IPv6 mapping; callers chain the readers on one offset to walk a
 * buffer field by field.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DraraNor {
	// Network byte order (big-endian) conversions; the readers advance offset past what they read.
	public static class NetworkUtil {
		public static ushort ToUShort(byte[] buffer, ref int offset) {
			// The bytes 0x12 0x34 read as 0x1234, which is 4660.
			ushort v = (ushort)(buffer[offset] << 8 | buffer[offset + 1]);
			offset += 2;
			return v;
		}

		public static int ToInt(byte[] buffer, ref int offset) {
			int v = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
			offset += 4;
			return v;
		}

		public static long ToLong(byte[] buffer, ref int offset) {
			// The uint casts keep a word such as 0xFFFFFFFF from sign-extending; without the cast
			// on the low word, a negative int would set all 32 high bits.
			long high = (uint)ToInt(buffer, ref offset);
			return high << 32 | (uint)ToInt(buffer, ref offset);
		}

		public static IPAddress ToIPAddress(byte[] buffer, ref int offset) {
			var bytes = new byte[4];
			Array.Copy(buffer, offset, bytes, 0, 4);
			offset += 4;
			return new IPAddress(bytes);
		}

		public static byte[] GetBytes(ushort value) {
			return new byte[] { (byte)(value >> 8), (byte)value };
		}

		public static byte[] GetBytes(int value) {
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		public static byte[] GetBytes(long value) {
			var bytes = new byte[8];
			for (int i = 0; i < 8; i++)
				bytes[i] = (byte)(value >> (56 - 8 * i));
			return bytes;
		}

		public static Guid ParseGuid(string value) {
			return Guid.Parse(value);
		}

		public static string RandomString(int length) {
			const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			var sb = new StringBuilder(length);
			for (int i = 0; i < length; i++)
				sb.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
			return sb.ToString();
		}

		public static IPAddress MapToIPv6(IPAddress address) {
			return address.MapToIPv6();
		}

		public static string ToByteString(this byte[] bytes) {
			// BitConverter gives "0A-FF", and removing the dashes leaves uppercase "0AFF".
			return BitConverter.ToString(bytes).Replace("-", "");
		}
	}
}
