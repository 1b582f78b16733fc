/*
 * Two TURN attributes, a channel number and a requested transport protocol. Each is built either
 * from a value or by reading a buffer at a ref offset, and each is written as a fixed 4-byte
 * value.
 */
using DraraNor.Stun;
using System;
using System.Text;
using System.Net.Sockets;

namespace DraraNor.Turn {
	class AttributeChannelNumber : DraraNor.Stun.Attribute {
		public readonly UInt16 channelNumber = 0;

		public AttributeChannelNumber(AttributeType attributeType, UInt16 channelNumber) : base(attributeType) {
			this.channelNumber = channelNumber;
		}

		/// <summary>
		/// The length is read but ignored; the reader takes the two value bytes and skips the two
		/// reserved bytes.
		/// </summary>
		public AttributeChannelNumber(AttributeType type, byte[] buffer, ref int offset) : base(type) {
			UInt16 length = DeserializeLength(buffer, ref offset);
			channelNumber = NetworkUtil.ToUShort(buffer, ref offset);
			offset += 2;
		}

		public override void SerializeValues(BufferView buffer) {
			byte[] number = NetworkUtil.GetBytes(channelNumber);
			// The number fills the first two bytes and the last two are zero, matching the size of
			// 4 from GetValueSize.
			byte[] bytes = new byte[]{number[0], number[1], 0x00, 0x00};
			buffer.Add(new ArraySegment<byte>(bytes));
		}

		public override UInt16 GetValueSize() {
			return 4;
		}
	}

	class AttributeProtocol : DraraNor.Stun.Attribute {
		public readonly ProtocolType protocol = ProtocolType.Udp;

		public AttributeProtocol(AttributeType attributeType, ProtocolType protocol) : base(attributeType) {
			this.protocol = protocol;
		}

		public AttributeProtocol(AttributeType type, byte[] buffer, ref int offset) : base(type) {
			UInt16 length = DeserializeLength(buffer, ref offset);
			// Only the first value byte holds the protocol number; the offset then moves past all
			// 4 value bytes plus any padding the length calls for.
			protocol = (ProtocolType)buffer[offset];
			offset += 4;
			offset += GetNumPaddingBytes(length);
		}

		public override void SerializeValues(BufferView buffer) {
			// A new array starts as all zeros, so only the first byte carries the protocol and the
			// three after it stay zero.
			byte[] p = new byte[4];
			p[0] = (byte)protocol;
			buffer.Add(new ArraySegment<byte>(p));
		}

		public override UInt16 GetValueSize() {
			return 4;
		}
	}
}
