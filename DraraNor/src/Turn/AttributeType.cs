/*
 * Adds the TURN attribute type codes to the STUN attribute type and maps a type code read from a
 * buffer to the attribute class that parses it. CreateAttribute reads a 16-bit type at
 * bufferIndex, then hands the buffer and the index just past the type to the matching constructor,
 * which reads the length and the value. Codes it does not handle give null.
 */
using System;
using DraraNor.Stun;
using System.Net.Sockets;

//everything under here is only used by turn so it does not really need to be it's on file.

namespace DraraNor.Turn {
	public class AttributeType : DraraNor.Stun.AttributeType {
		const ushort CHANNEL_NUMBER = 0x000C;
		const ushort LIFETIME = 0x000D;
		const ushort XOR_PEER_ADDRESS = 0x0012;
		const ushort DATA = 0x0013;
		const ushort XOR_RELAYED_ADDRESS = 0x0016;
		const ushort EVEN_PORT = 0x0018;
		const ushort REQUESTED_TRANSPORT = 0x0019;
		const ushort DONT_FRAGMENT = 0x001A;
		const ushort RESERVATION_TOKEN = 0x0022;
		const ushort SESSION_GUID = 0x0023;

		public static readonly AttributeType ChannelNumber = new AttributeType(CHANNEL_NUMBER);
		public static readonly AttributeType Lifetime = new AttributeType(LIFETIME);
		public static readonly AttributeType XORPeerAddress = new AttributeType(XOR_PEER_ADDRESS);
		public static readonly AttributeType Data = new AttributeType(DATA);
		public static readonly AttributeType XORRelayedAddress = new AttributeType(XOR_RELAYED_ADDRESS);
		public static readonly AttributeType EvenPort = new AttributeType(EVEN_PORT);
		public static readonly AttributeType RequestedTransport = new AttributeType(REQUESTED_TRANSPORT);
		public static readonly AttributeType DontFragment = new AttributeType(DONT_FRAGMENT);
		public static readonly AttributeType ReservationToken = new AttributeType(RESERVATION_TOKEN);
		public static readonly AttributeType SessionGUID = new AttributeType(SESSION_GUID);

		public AttributeType(ushort value) : base(value) {

		}
		/// <summary>
		/// Lets a TURN attribute type be used wherever a raw ushort code is expected.
		/// </summary>
		public static implicit operator ushort(AttributeType a) {
			return a.value;
		}
		/// <summary>
		/// Each cast builds a new instance rather than returning one of the static fields above.
		/// </summary>
		public static explicit operator AttributeType(ushort a) {
			return new AttributeType(a);
		}

		/// <summary>
		/// Because bufferIndex is taken by value, the offset moved by the parsing constructors is
		/// not returned to the caller.
		/// </summary>
		public static DraraNor.Stun.Attribute CreateAttribute(byte[] buffer, int bufferIndex) {
			// For example, bytes 00 16 at bufferIndex give 0x0016, the relayed address, which is
			// parsed as an XOR mapped address.
			AttributeType attributeType = (AttributeType)NetworkUtil.ToUShort(buffer, ref bufferIndex);
			DraraNor.Stun.Attribute attribute = null;
			// The switch uses the ushort constants because the static instances are not
			// compile-time constants.
			switch (attributeType.value) {
				case CHANNEL_NUMBER:
					attribute = new AttributeChannelNumber(attributeType, buffer, ref bufferIndex);
					break;
				case EVEN_PORT:
				case DONT_FRAGMENT:
				case RESERVATION_TOKEN:
					// One byte, no value and eight bytes: each is kept as its raw value.
					attribute = new AttributeRaw(attributeType, buffer, ref bufferIndex);
					break;
				case LIFETIME:
					attribute = new AttributeInt(attributeType, buffer, ref bufferIndex);
					break;
				case DATA:
					attribute = new AttributeData(attributeType, buffer, ref bufferIndex);
					break;
				case XOR_PEER_ADDRESS:
				case XOR_RELAYED_ADDRESS:
					attribute = new AttributeXORMappedAddress(attributeType, buffer, ref bufferIndex);
					break;
				case REQUESTED_TRANSPORT:
					attribute = new AttributeProtocol(attributeType, buffer, ref bufferIndex);
					break;
				// These codes are listed with no action, so, like any code not named here, they
				// leave attribute null.
				case 0x000E:
					break;
				case 0x000F:
					break;
				case 0x0010:
					break;
				case 0x0011:
					break;
				case 0x0014:
					break;
				case 0x0015:
					break;
				case 0x0017:
					break;
			}
			return attribute;
		}
	}
}
