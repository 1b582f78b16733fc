/*
 * Turns an address into a local preference for candidate priorities. IPv4 addresses are first
 * mapped to IPv6 form, then the longest matching known prefix is looked up in the values table.
 */
using System.Runtime.CompilerServices;
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace DraraNor.Ice
{
	public class IPPrecedenceTable
	{
		// rfc6724 (formerly rfc3484)
		public Dictionary<IPPrefix, ushort> values = new Dictionary<IPPrefix, ushort>()
        {
            { IPPrefix.IPv6_LINK_LOCAL, 50 },
            { IPPrefix.IPv6_ANY, 40 },
            { IPPrefix.IPv6_IPv4_MAPPED, 35 },
            { IPPrefix.IPv6_6_TO_4, 30 },
            { IPPrefix.IPv6_IPv4_COMPAT, 20 },
            { IPPrefix.IPv6_TEREDO, 5 },
            { IPPrefix.IPv6_UNIQUE_LOCAL, 3 },
            { IPPrefix.IPv6_SITE_LOCAL, 1 },
            { IPPrefix.IPv6_SITE_LOCAL_OLD, 1 }
        };

		public ushort GetPrecedence(IPAddress ipAddress)
		{
			if(ipAddress.AddressFamily == AddressFamily.InterNetwork)
			{
				ipAddress = NetworkUtil.MapToIPv6(ipAddress);
			}
			
			// An exception is thrown when no prefix matches, or when a matched prefix has no entry
			// in values. The caller's priority calculation gets no fallback value.
			IPPrefix ipPrefix = IPPrefix.GetLongestCommonPrefix(ipAddress);
			if(ipPrefix == null)
				throw new Exception("No matching prefix for: " + ipAddress.ToString());
			
			ushort precedence;
			bool found = values.TryGetValue(ipPrefix, out precedence);
			if(!found)
				throw new Exception("Prefix not found in IP Precedence table: " + NetworkUtil.ToByteString(ipPrefix.asBytes));
			
			return precedence;
		}
	}
}
