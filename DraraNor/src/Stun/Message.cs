/*
 * Models a STUN message as a 20-byte header (type, length, magic cookie, 96-bit transaction ID)
 * followed by attributes. It also packs and unpacks the 16-bit message type, in which 2 class bits
 * are interleaved with 12 method bits. An outgoing message is built from a header and an attribute
 * list and signed by AddCredentials, which appends MESSAGE-INTEGRITY. Serialize then writes the
 * header with the summed attribute length, followed by each attribute. A received message is
 * checked by HasValidIntegrity, which recomputes the HMAC over the raw bytes up to the integrity
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

// see: https://tools.ietf.org/html/rfc5389#section-6

namespace DraraNor.Stun {
	public class MessageClass {
		public static readonly MessageClass Request = new MessageClass(0, "REQUEST");
		public static readonly MessageClass Indication = new MessageClass(1, "INDICATION");
		public static readonly MessageClass SuccessResponse = new MessageClass(2, "SUCCESS RESPONSE");
		public static readonly MessageClass ErrorResponse = new MessageClass(3, "ERROR RESPONSE");
		/// <summary>
		/// Ordered by the 2-bit class value, so FromType can index straight into it.
		/// </summary>
		static readonly MessageClass[] all = { Request, Indication, SuccessResponse, ErrorResponse };

		public readonly ushort value;
		readonly string name;

		MessageClass(ushort value, string name) {
			this.value = value;
			this.name = name;
		}

		// The class bits C1 C0 sit at bits 8 and 4 of the message type.
		public static MessageClass FromType(ushort type) {
			// Example: the type 0x0101 gives (0x0101 >> 7 & 2) = 2 and (0x0101 >> 4 & 1) = 0, so
			// index 2 selects SuccessResponse.
			return all[(type >> 7 & 2) | (type >> 4 & 1)];
		}

		public override string ToString() {
			return name;
		}
	}

	public class MessageMethod {
		public const ushort BIND = 0x001;
		public static readonly MessageMethod Bind = new MessageMethod(BIND);

		public readonly ushort value;

		public MessageMethod(ushort value) {
			this.value = value;
		}

		// The method bits M11..M0 are the message type without the class bits.
		public static ushort FromType(ushort type) {
			// Example: the type 0x0101 keeps 1 from its low four bits, and both shifted parts are
			// 0, so the method is 0x001 (BIND).
			return (ushort)((type & 0x000F) | (type >> 1 & 0x0070) | (type >> 2 & 0x0F80));
		}

		public static bool operator ==(MessageMethod a, MessageMethod b) {
			// Compares by number, so a newly parsed method equals the shared Bind instance. Two
			// nulls are equal; a single null is not.
			return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.value == b.value);
		}

		public static bool operator !=(MessageMethod a, MessageMethod b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			return obj is MessageMethod && this == (MessageMethod)obj;
		}

		public override int GetHashCode() {
			return value;
		}

		public override string ToString() {
			// Methods other than BIND print as three hex digits, for example 0x003.
			return value == BIND ? "BIND" : "0x" + value.ToString("X3");
		}
	}

	public class MessageType {
		public readonly MessageClass messageClass;
		public readonly MessageMethod messageMethod;

		public MessageType(MessageClass messageClass, MessageMethod messageMethod) {
			this.messageClass = messageClass;
			this.messageMethod = messageMethod;
		}

		public ushort Value {
			get {
				int m = messageMethod.value, c = messageClass.value;
				// This is the inverse of the two FromType methods. Method bits 0-3 stay in place,
				// bits 4-6 move up one past C0, and bits 7-11 move up two past C1. Example: Bind
				// (0x001) with SuccessResponse (2) gives 0x001 | 2 << 7 = 0x0101.
				return (ushort)((m & 0x0F80) << 2 | (m & 0x0070) << 1 | (m & 0x000F) | (c & 2) << 7 | (c & 1) << 4);
			}
		}
	}

	public class MessageHeader {
		/// <summary>
		/// Type 2 bytes, length 2, cookie 4, transaction ID 12.
		/// </summary>
		public const int SIZE = 20;

		public readonly MessageType messageType;
		/// <summary>
		/// Counts only the attribute bytes after the header.
		/// </summary>
		public readonly ushort length;
		public readonly ReadOnlyByteArray transactionID;

		// A null transaction ID gets a new random 96-bit one.
		public MessageHeader(MessageType messageType, ushort length, ReadOnlyByteArray transactionID) {
			this.messageType = messageType;
			this.length = length;
			this.transactionID = transactionID ?? new ReadOnlyByteArray(RandomNumberGenerator.GetBytes(12));
		}

		// Reads from the length field on: length, magic cookie, transaction ID.
		public MessageHeader(MessageType messageType, byte[] buffer, ref int offset, int bufferLength) {
			this.messageType = messageType;
			// The caller has already consumed the 2-byte type, so offset arrives at the length
			// field and leaves just past the transaction ID.
			length = NetworkUtil.ToUShort(buffer, ref offset);
			// A wrong cookie throws rather than returning a value, so callers must be ready to
			// catch it.
			if ((uint)NetworkUtil.ToInt(buffer, ref offset) != Controller.COOKIE)
				throw new Exception("Missing magic cookie");
			var id = new byte[12];
			// The ID is copied into its own array, so it does not share the receive buffer.
			Array.Copy(buffer, offset, id, 0, 12);
			offset += 12;
			transactionID = new ReadOnlyByteArray(id);
		}

		public void Serialize(BufferView buffer, ushort valueLength) {
			// The length written is valueLength, not this header's length field. TurnExtension
			// creates headers with length 0 and relies on this.
			buffer.Add(NetworkUtil.GetBytes(messageType.Value));
			buffer.Add(NetworkUtil.GetBytes(valueLength));
			buffer.Add(NetworkUtil.GetBytes((int)Controller.COOKIE));
			buffer.Add(transactionID.ToArray());
		}
	}

	public class Message : IMessage {
		public readonly MessageHeader header;
		public readonly IReadOnlyList<Attribute> attributes;

		public Message(MessageHeader header, List<Attribute> attributes) {
			this.header = header;
			// A null list becomes empty. AsReadOnly wraps the given list, so later changes to it
			// show through.
			this.attributes = (attributes ?? new List<Attribute>()).AsReadOnly();
		}

		public ReadOnlyByteArray TransactionID {
			get { return header.transactionID; }
		}

		public MessageType MessageType {
			get { return header.messageType; }
		}

		public MessageClass MessageClass {
			get { return header.messageType.messageClass; }
		}

		public MessageMethod MessageMethod {
			get { return header.messageType.messageMethod; }
		}

		public T GetAttribute<T>(AttributeType type) where T : Attribute {
			// Returns the first attribute of that type, or null when there is none or it is not a
			// T.
			return attributes.FirstOrDefault(a => a.attributeType == type) as T;
		}

		public AttributeErrorCode GetErrorCode() {
			return GetAttribute<AttributeErrorCode>(AttributeType.ErrorCode);
		}

		public AttributeString GetUsername() {
			return GetAttribute<AttributeString>(AttributeType.Username);
		}

		public AttributeString GetRealm() {
			return GetAttribute<AttributeString>(AttributeType.Realm);
		}

		public AttributeString GetNonce() {
			return GetAttribute<AttributeString>(AttributeType.Nonce);
		}

		public AttributeXORMappedAddress GetXORMappedAddress() {
			return GetAttribute<AttributeXORMappedAddress>(AttributeType.XORMappedAddress);
		}

		public static ushort CalculateValueLength(IEnumerable<Attribute> attributes) {
			return (ushort)attributes.Sum(a => a.GetSize());
		}

		public void Serialize(BufferView buffer) {
			Serialize(buffer, header, attributes, CalculateValueLength(attributes));
		}

		public static void Serialize(BufferView buffer, MessageHeader header, IEnumerable<Attribute> attributes, ushort valueLength) {
			header.Serialize(buffer, valueLength);
			foreach (var a in attributes)
				a.Serialize(buffer);
		}

		// Signs the attributes with MESSAGE-INTEGRITY; credentials that are not yet valid (a
		// long-term key before the realm and nonce are known) add nothing.
		public static void AddCredentials(Credentials credentials, MessageHeader header, List<Attribute> attributes) {
			if (!credentials.IsValid())
				return;
			// Appended after all other attributes, because the HMAC covers only the attributes
			// that come before it.
			attributes.Add(credentials.GenerateMessageIntegrityAttribute(header, attributes));
		}

		// HMAC over the bytes before MESSAGE-INTEGRITY, with the length field counting up to its end.
		internal bool HasValidIntegrity(Credentials credentials, byte[] rawBytes) {
			var integrity = GetAttribute<AttributeRaw>(AttributeType.MessageIntegrity);
			// end is the offset where MESSAGE-INTEGRITY starts: the header plus the sizes of every
			// attribute before it.
			int end = MessageHeader.SIZE + CalculateValueLength(attributes.TakeWhile(a => a.attributeType != AttributeType.MessageIntegrity));
			// 24 is the size of MESSAGE-INTEGRITY: a 4-byte attribute header plus a 20-byte
			// HMAC-SHA1. Raw data too short to contain it fails.
			if (integrity == null || !credentials.IsValid() || rawBytes.Length < end + 24)
				return false;
			var signed = new byte[end];
			Array.Copy(rawBytes, signed, end);
			// The length field at byte 2 is set to end right after MESSAGE-INTEGRITY, so any later
			// attributes are excluded from the hash. Example: 36 attribute bytes give end 56 and a
			// length of 56 + 24 - 20 = 60.
			NetworkUtil.GetBytes((ushort)(end + 24 - MessageHeader.SIZE)).CopyTo(signed, 2);
			// Only the copy is altered; rawBytes keeps its original length field.
			return credentials.ComputeHash(signed).SequenceEqual(integrity.value);
		}
	}
}
