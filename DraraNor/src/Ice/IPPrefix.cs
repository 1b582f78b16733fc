/*
 * Holds fixed IPv6 prefixes, each kept as 16 address bytes plus a bit length, and picks the
 * longest one an address falls under. Matching compares only the leading length bits, so the
 * zero-length :: prefix matches every 16-byte address and the search never returns null for IPv6.
 * The loopback ::1 matches ::/0, ::/96 and ::1/128, and the 128-bit one wins.
 */
using System.Linq;
using System.Net;

namespace DraraNor.Ice
{
	// The prefixes of the RFC 6724 policy table (section 2.1).
	public class IPPrefix
	{
		public static readonly IPPrefix IPv6_LINK_LOCAL = new IPPrefix("::1", 128);
		public static readonly IPPrefix IPv6_ANY = new IPPrefix("::", 0);
		public static readonly IPPrefix IPv6_IPv4_MAPPED = new IPPrefix("::ffff:0:0", 96);
		public static readonly IPPrefix IPv6_6_TO_4 = new IPPrefix("2002::", 16);
		public static readonly IPPrefix IPv6_IPv4_COMPAT = new IPPrefix("::", 96);
		public static readonly IPPrefix IPv6_TEREDO = new IPPrefix("2001::", 32);
		public static readonly IPPrefix IPv6_UNIQUE_LOCAL = new IPPrefix("fc00::", 7);
		public static readonly IPPrefix IPv6_SITE_LOCAL = new IPPrefix("fec0::", 10);
		public static readonly IPPrefix IPv6_SITE_LOCAL_OLD = new IPPrefix("3ffe::", 16);
		static readonly IPPrefix[] all = { IPv6_LINK_LOCAL, IPv6_ANY, IPv6_IPv4_MAPPED, IPv6_6_TO_4, IPv6_IPv4_COMPAT, IPv6_TEREDO, IPv6_UNIQUE_LOCAL, IPv6_SITE_LOCAL, IPv6_SITE_LOCAL_OLD };

		public readonly byte[] asBytes;
		readonly int length;

		IPPrefix(string address, int length)
		{
			asBytes = IPAddress.Parse(address).GetAddressBytes();
			this.length = length;
		}

		bool Matches(byte[] address)
		{
			// Bit i sits in byte i / 8 under mask 0x80 >> (i % 8): for fc00::/7, bits 0 to 6 are
			// all in byte 0, so fd12:: matches because it differs from fc00:: only in bit 7.
			for(int i = 0; i < length; i++)
				if(((address[i / 8] ^ asBytes[i / 8]) & (0x80 >> (i % 8))) != 0)
					return false;
			return true;
		}

		// The matching prefix with the most bits; null for an address that is not IPv6.
		public static IPPrefix GetLongestCommonPrefix(IPAddress address)
		{
			byte[] bytes = address.GetAddressBytes();
			return bytes.Length != 16 ? null : all.Where(p => p.Matches(bytes)).OrderByDescending(p => p.length).FirstOrDefault();
		}
	}
}
