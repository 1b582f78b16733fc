/*
 * Reads and writes STUN message attributes, each a type/length/value record whose value is padded
 * to a four-byte boundary. AttributeType.CreateAttribute reads the type field and picks a subclass
 * by its value. The subclass's buffer constructor then reads the length field, decodes the value
 * and moves the shared offset past it and any padding. Writing goes through Attribute.Serialize,
 * which emits the type, the unpadded length from GetValueSize, the subclass's SerializeValues
 * bytes and zero padding, so GetValueSize and SerializeValues must agree on the byte count.
 * AttributeData can also hand its payload to a socket through a pooled buffer.
 */
using System;
using System.Linq;

namespace DraraNor.Stun
{
    public class Attribute
    {
        public const int HEADER_SIZE = 4; // Num bytes in an attribute header

        /// <summary>
        /// The type is written first in the header by Serialize through the implicit conversion to
        /// ushort.
        /// </summary>
        public readonly AttributeType attributeType;

        /// <summary>
        /// Used when building an attribute to send; no buffer position is involved.
        /// </summary>
        public Attribute(AttributeType type) {
            attributeType = type;
        }

        /// <summary>
        /// For callers whose offset sits on the two-byte type field; afterwards the offset points
        /// at the length field.
        /// </summary>
        public Attribute(AttributeType type, ref int offset) {
            attributeType = type;
            offset += 2; //move offset past type
        }

        #region Deserialization

        /// <summary>
        /// Reads the two-byte length and checks it against the bytes left after the length field.
        /// Example: a 20-byte buffer with offset 8 after the read allows at most 12, so a length of
        /// 16 throws. Padding is not part of the check.
        /// </summary>
        public static ushort DeserializeLength(byte[] buffer, ref int offset) {
            ushort length = NetworkUtil.ToUShort(buffer, ref offset);
            if (length > buffer.Length - offset)
                throw new ArgumentOutOfRangeException("Received attribute length beyond end of data: " + length);
            return length;
        }
        
        /// <summary>
        /// Counts the zero bytes needed to reach the next multiple of four. Example: length 5 gives
        /// 5 % 4 = 1, so 3 bytes; lengths 0, 4 and 8 give 0.
        /// </summary>
        public static ushort GetNumPaddingBytes(int length) {
            int paddingBytes = 0;
            if (length % 4 != 0) paddingBytes = 4 - (length % 4);
            return (ushort) paddingBytes;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Subclasses write exactly GetValueSize() bytes here, with no padding. The base type has
        /// no value.
        /// </summary>
        public virtual void SerializeValues(BufferView buffer) {}

        /// <summary>
        /// Header order is type, then length. The length field carries the unpadded value size, and
        /// padding is written after the value.
        /// </summary>
        public void Serialize(BufferView buffer) {
            // Serialize Header
            ushort valueSize = GetValueSize();
            buffer.Add(NetworkUtil.GetBytes((ushort) attributeType));
            buffer.Add(NetworkUtil.GetBytes(valueSize));

            // Serialize Values
            SerializeValues(buffer);

            // Serialize padding
            int paddingBytes = GetNumPaddingBytes(valueSize);
            // The new array is all zeros, which supplies the padding bytes.
            if (paddingBytes != 0) buffer.Add(new byte[paddingBytes]);
        }
        
        /// <summary>
        /// Must match the byte count SerializeValues writes, because it fills the length field and
        /// feeds GetSize.
        /// </summary>
        public virtual ushort GetValueSize() {
            return 0;
        }

        /// <summary>
        /// Total bytes on the wire. Example: a 5-byte string value gives 4 + 5 + 3 = 12.
        /// </summary>
        public ushort GetSize() {
            ushort valueSize = GetValueSize();
            ushort numPaddingBytes = GetNumPaddingBytes(valueSize);
            return (ushort)(HEADER_SIZE + valueSize + numPaddingBytes);
        }

        #endregion

    }

    #region Change Address

    /// <summary>
    /// Four-byte value whose last byte carries the two flags; the first three bytes are written as
    /// zero.
    /// </summary>
    public class AttributeChangeRequest : Attribute
    {
        // Values are from left to right
        public readonly bool changeIP;
        public readonly bool changePort;

        public AttributeChangeRequest(bool changeIP, bool changePort) :
            base(AttributeType.ChangeRequest) {
            this.changeIP = changeIP;
            this.changePort = changePort;
        }

        public override void SerializeValues(BufferView buffer) {
            byte b = 0;
            // The IP flag sets 0x04 and the port flag sets 0x02. With both set, the last byte is
            // 6; with neither, the value is four zero bytes.
            if (changeIP) b |= 4;
            if (changePort) b |= 2;
            byte[] bytes = new byte[] { 0, 0, 0, b };
            buffer.Add(bytes);
        }
        
        /// <summary>
        /// Fixed at four, so no padding follows this value.
        /// </summary>
        public override ushort GetValueSize() {
            return 4;
        }
    }
    #endregion

    #region Data

    /// <summary>
    /// Holds a payload segment that points into a caller's or received buffer, rather than into an
    /// array of its own.
    /// </summary>
    public class AttributeData : Attribute
    {
        /// <summary>
        /// Read-only view built from the same array, offset and count as unsafePayload. Its Count
        /// gives the value size.
        /// </summary>
        public readonly ImmutableArraySegment<byte> payload;
        private readonly ArraySegment<byte> unsafePayload;
        
        /// <summary>
        /// Both fields are built from the segment passed in, so later writes to that array show
        /// through both of them.
        /// </summary>
        public AttributeData(AttributeType attributeType, ArraySegment<byte> payload) : base(attributeType)
        {
            this.payload = new ImmutableArraySegment<byte>(payload.Array, payload.Offset, payload.Count);
            this.unsafePayload = payload;
        }


        /// <summary>
        /// The offset arrives on the length field. The payload is referenced in place inside
        /// buffer, and the offset ends past the padding.
        /// </summary>
        public AttributeData(AttributeType type, byte[] buffer, ref int offset) : base(type)
        {
            ushort length = DeserializeLength(buffer, ref offset); 
            payload = new ImmutableArraySegment<byte>(buffer, offset, length);
            unsafePayload = new ArraySegment<byte>(buffer, offset, length);
            // Advancing by the length and then the padding leaves the offset on the next
            // attribute's type field.
            offset += length;
            offset += GetNumPaddingBytes(length);
        }

        /// <summary>
        /// Writes the payload bytes as they stand in the underlying array at serialization time.
        /// </summary>
        public override void SerializeValues(BufferView buffer) {
            buffer.Add(unsafePayload);
        }

        /// <summary>
        /// Sends only the payload bytes, not the attribute header. The payload is copied into a
        /// pooled buffer so the async send does not read from the segment's own array while it is
        /// in flight.
        /// </summary>
        public void SendTo(System.Net.Sockets.Socket socket, System.Net.EndPoint endPoint, BufferPool bufferPool) {
            // This is less efficient than it should be, but it is the only way to get around the async sending/receiving.
            PoolBuffer workerBuffer = bufferPool.GetFreeBuffer();
            SocketAndBuffer argument = new SocketAndBuffer() {
                socket = socket,
                buffer = workerBuffer,
                bufferPool = bufferPool
            };

            // The pooled buffer must hold at least unsafePayload.Count bytes from its offset, or
            // Array.Copy throws.
            Array.Copy(unsafePayload.Array, unsafePayload.Offset, workerBuffer.Array, workerBuffer.Offset, unsafePayload.Count); // Copy the message bytes to the buffer
            // If BeginSendTo throws, no callback will run, so the catch returns the buffer to the
            // pool itself.
            try {
                // Send the bytes to the endpoint
                socket.BeginSendTo(workerBuffer.Array, workerBuffer.Offset, unsafePayload.Count, System.Net.Sockets.SocketFlags.None, endPoint, EndSendTo, argument);
            } catch (Exception e) {
                Logger.Log("Fatal socket error: " + e.Message + "\n" + e.StackTrace, Logger.Level.Fatal);
                bufferPool.FreeBuffer(ref workerBuffer);
            }
        }
        /// <summary>
        /// Completion callback for BeginSendTo. A SocketException from EndSendTo is logged and the
        /// buffer is still freed afterwards.
        /// </summary>
        private void EndSendTo(System.IAsyncResult result) {
            SocketAndBuffer arguments = (SocketAndBuffer) result.AsyncState;
            try {
                arguments.socket.EndSendTo(result);
            } catch (System.Net.Sockets.SocketException e) {
                Logger.Log("Exception while sending data: " + e.Message + "\n" + e.StackTrace, Logger.Level.Error);
            }
            // Frees the pooled buffer once the send has finished, so it can be reused for the next
            // send.
            arguments.bufferPool.FreeBuffer(ref arguments.buffer); // Return buffer to pool.
        }
        /// <summary>
        /// Passed as the async state so the callback can reach the socket, the buffer to free, and
        /// the pool it came from.
        /// </summary>
        private class SocketAndBuffer {
            public System.Net.Sockets.Socket socket;
            public PoolBuffer buffer;
            public BufferPool bufferPool;
        }

        /// <summary>
        /// Returns a separate copy, so edits to the result do not reach the buffer the payload
        /// points into.
        /// </summary>
        public byte[] AsArray() {
            byte[] copy = new byte[unsafePayload.Count];
            Array.Copy(unsafePayload.Array, unsafePayload.Offset, copy, 0, unsafePayload.Count);
            return copy;
        }

        /// <summary>
        /// A payload over 65535 bytes would not fit in the ushort length field.
        /// </summary>
        public override ushort GetValueSize() {
            return (ushort) payload.Count;
        }
    }

    #endregion

    #region Error Code

    /// <summary>
    /// Value layout: two zero bytes, a class byte (low three bits), a number byte (0–99), then the
    /// UTF-8 reason text.
    /// </summary>
    public class AttributeErrorCode : Attribute
    {
        public readonly ushort errorCode;
        public readonly string errorMessage;

        public AttributeErrorCode(AttributeType attributeType, ushort errorCode, string errorMessage) :
            base(attributeType) {
            this.errorCode = errorCode;
            this.errorMessage = errorMessage;
        }

        /// <summary>
        /// The offset arrives on the length field. A value under four bytes cannot hold the class
        /// and number, so it is rejected before anything is read.
        /// </summary>
        public AttributeErrorCode(AttributeType type, byte[] buffer, ref int offset) : base(type) {
            int valueLength = DeserializeLength(buffer, ref offset);
            if (valueLength < 4)
                throw new ArgumentOutOfRangeException("Received invalid error code length: " + valueLength);
            // Skips the two leading bytes of the value.
            offset += 2;
            int errorClass = buffer[offset] & 7; // 7 = 0b0000_0111  thus we clear out the first 5 bits
            // Only classes 3 to 6 are accepted, so codes range from 300 to 699.
            if (errorClass < 3 || errorClass > 6)
                throw new ArgumentOutOfRangeException("Received unrecognized error class: " + errorClass);
            offset++;
            // The number byte is read before the offset moves on, then checked against 99 so that
            // class * 100 + number stays unambiguous.
            ushort errorNumber = buffer[offset];
            offset++;
            if (errorNumber > 99)
                throw new ArgumentOutOfRangeException("Received unrecognized error number: " + errorNumber);
            // Example: class byte 4 and number byte 20 give errorCode 420.
            errorCode = (ushort) (errorClass * 100 + errorNumber);
            // Whatever follows the four fixed bytes is the message. A valueLength of exactly 4
            // gives an empty string.
            ushort messageLength = (ushort) (valueLength - 4);
            errorMessage = System.Text.Encoding.UTF8.GetString(buffer, offset, messageLength);
            offset += messageLength;
            // Padding is computed from the whole value length, not from the message length.
            // Example: a 3-byte message gives valueLength 7 and 1 padding byte.
            offset += GetNumPaddingBytes(valueLength);
        }

        /// <summary>
        /// Splits the code back into class and number. Example: 420 becomes class 4 and number 20,
        /// written as {0, 0, 4, 20}.
        /// </summary>
        public override void SerializeValues(BufferView buffer) {
            // Serialize errorCode
            ushort errorClass = (ushort) (errorCode / 100);
            ushort errorNumber = (ushort) (errorCode % 100);
            // Only the low three bits of the class are kept, as the reader expects.
            byte[] headerBits = new byte[] {0, 0, (byte) (errorClass & 7), (byte) errorNumber};
            byte[] errorMessageBytes = System.Text.Encoding.UTF8.GetBytes(errorMessage);
            buffer.Add(headerBits); //add first 4 bytes
            buffer.Add(errorMessageBytes);
        }

        /// <summary>
        /// Encodes the message the same way as SerializeValues, so the length field matches the
        /// bytes written.
        /// </summary>
        public override ushort GetValueSize() {
            return (ushort) (4 + System.Text.Encoding.UTF8.GetBytes(errorMessage).Length);
        }
    }
    #endregion

    #region Int

    /// <summary>
    /// Four-byte integer value with no padding on write.
    /// </summary>
    public class AttributeInt : Attribute
    {
        public readonly int value;

        public AttributeInt(AttributeType attributeType, int value) :
            base(attributeType) {
            this.value = value;
        }

        /// <summary>
        /// The length read here is used only for padding, so the offset ends past the value only
        /// through ToInt advancing it.
        /// </summary>
        public AttributeInt(AttributeType type, byte[] buffer, ref int offset) : base(type) {
            ushort length = DeserializeLength(buffer, ref offset);
            value = NetworkUtil.ToInt(buffer, ref offset);
            // With a length of 4 this adds nothing.
            offset += GetNumPaddingBytes(length);
        }

        public override void SerializeValues(BufferView buffer) {
            buffer.Add(new ArraySegment<byte>(NetworkUtil.GetBytes(value)));
        }

        public override ushort GetValueSize() {
            return 4;
        }
    }

    #endregion

    #region Long

    /// <summary>
    /// Eight-byte integer value; eight is already aligned, so no padding is written.
    /// </summary>
    public class AttributeLong : Attribute
    {
        public readonly long value;

        public AttributeLong(AttributeType attributeType, long value) :
            base(attributeType) {
            this.value = value;
        }

        /// <summary>
        /// As with AttributeInt, the length only sets the padding, and the offset moves past the
        /// value through ToLong.
        /// </summary>
        public AttributeLong(AttributeType type, byte[] buffer, ref int offset) : base(type) {
            ushort length = DeserializeLength(buffer, ref offset);
            value = NetworkUtil.ToLong(buffer, ref offset);
            offset += GetNumPaddingBytes(length);
        }

        public override void SerializeValues(BufferView buffer) {
            buffer.Add(new ArraySegment<byte>(NetworkUtil.GetBytes(value)));
        }

        public override ushort GetValueSize() {
            return 8;
        }
    }
    #endregion

    #region MappedAddress

    /// <summary>
    /// Value layout: one ignored byte, a family byte (1 or 2), a two-byte port, then 4 or 16
    /// address bytes.
    /// </summary>
    public class AttributeMappedAddress : Attribute
    {
        public readonly ushort port;
        public readonly System.Collections.ObjectModel.ReadOnlyCollection<byte> addressBytes;
        public readonly System.Net.Sockets.AddressFamily addressFamily;

        /// <summary>
        /// Builds a new IPAddress from the stored bytes on each read.
        /// </summary>
        public System.Net.IPAddress IPAddress {
            get { return new System.Net.IPAddress(addressBytes.ToArray()); }
        }

        public System.Net.IPEndPoint IPEndPoint {
            get { return new System.Net.IPEndPoint(IPAddress, port); }
        }

        /// <summary>
        /// Keeps the address bytes and family taken from ipAddress. The family decides which layout
        /// SerializeValues writes.
        /// </summary>
        public AttributeMappedAddress(AttributeType attributeType, ushort port, System.Net.IPAddress ipAddress) :
            base(attributeType) {
            this.addressBytes = Array.AsReadOnly(ipAddress.GetAddressBytes());
            this.addressFamily = ipAddress.AddressFamily;
            this.port = port;
        }

        /// <summary>
        /// The offset arrives on the length field. The length is checked but not otherwise used;
        /// the offset moves by the fixed field sizes, and 8 or 20 value bytes need no padding.
        /// </summary>
        public AttributeMappedAddress(AttributeType type, byte[] buffer, ref int offset) : base(type) {
            // Deserialize value
            // The first byte is to be ignored
            DeserializeLength(buffer, ref offset);
            // Skips the ignored first byte of the value.
            offset += 1;
            byte ipFamilyByte = buffer[offset];
            offset += 1;
            port = DeserializePort(buffer, offset);
            offset += 2;
            System.Net.IPAddress ipAddress;
            // Family byte 1 selects a 4-byte address and 2 selects 16 bytes; any other value
            // throws.
            if (ipFamilyByte == 0x01) {
                addressFamily = System.Net.Sockets.AddressFamily.InterNetwork;
                ipAddress = DeserializeIP(buffer, offset);
                offset += 4;
            } else if (ipFamilyByte == 0x02) {
                addressFamily = System.Net.Sockets.AddressFamily.InterNetworkV6;
                ipAddress = DeserializeIPv6(buffer, offset);
                offset += 16;
            } else {
                throw new Exception("Received invalid IP Family");
            }
            // Stores the bytes of the decoded address.
            this.addressBytes = Array.AsReadOnly(ipAddress.GetAddressBytes());
        }

        /// <summary>
        /// Any family other than InterNetwork takes the second branch, with family byte 2.
        /// </summary>
        public override void SerializeValues(BufferView buffer) {
            if (addressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
                buffer.Add(new ArraySegment<byte>(new byte[] {0, 0x01}));
                SerializePort(buffer);
                SerializeIPAddress(buffer);
            } else {
                buffer.Add(new ArraySegment<byte>(new byte[] {0, 0x02}));
                SerializePort(buffer);
                SerializeIPv6Address(buffer);
            }
        }
        
        public static ushort DeserializePort(byte[] buffer, int offset) {
            return NetworkUtil.ToUShort(buffer, ref offset);
        }

        public static System.Net.IPAddress DeserializeIP(byte[] buffer, int offset) {
            return NetworkUtil.ToIPAddress(buffer, ref offset);
        }

        public static System.Net.IPAddress DeserializeIPv6(byte[] buffer, int offset) {
            return null;
        }

        public virtual void SerializePort(BufferView buffer) {
            buffer.Add(new ArraySegment<byte>(NetworkUtil.GetBytes(port)));
        }

        public virtual void SerializeIPAddress(BufferView buffer) {
            buffer.Add(new ArraySegment<byte>(addressBytes.ToArray()));
        }

        public virtual void SerializeIPv6Address(BufferView buffer) {
        }

        /// <summary>
        /// Example: for IPv4 this is 4 + 4 = 8 bytes, and for anything else 4 + 16 = 20 bytes. Both
        /// are multiples of four, so no padding follows.
        /// </summary>
        public override ushort GetValueSize() {
            ushort length = 4; // Family header and port
            if (addressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                length += 4; // IP
            else
                length += 16; // IP v6
            return length;
        }
    }

    #endregion

    #region Raw

    /// <summary>
    /// Keeps the value as opaque bytes. It is the fallback for types that have no specific decoder.
    /// </summary>
    public class AttributeRaw : Attribute
    {
        public readonly System.Collections.ObjectModel.ReadOnlyCollection<byte> value;

        public AttributeRaw(AttributeType attributeType, byte[] value) :
            base(attributeType) {
            this.value = Array.AsReadOnly(value);
        }

        /// <summary>
        /// Copies the value out of buffer into a new array, so later changes to buffer do not
        /// affect it.
        /// </summary>
        public AttributeRaw(AttributeType type, byte[] buffer, ref int offset) : base(type) {
            ushort length = DeserializeLength(buffer, ref offset);
            byte[] tempArray = new byte[length];
            // DeserializeLength has already checked that length bytes remain, so this copy stays
            // inside buffer.
            Array.Copy(buffer, offset, tempArray, 0, length);
            value = Array.AsReadOnly(tempArray);
            offset += length;
            offset += GetNumPaddingBytes(length);
        }

        public override void SerializeValues(BufferView buffer) {
            buffer.Add(new ArraySegment<byte>(value.ToArray()));
        }

        public override ushort GetValueSize() {
            return (ushort) value.Count();
        }
    }
    #endregion

    #region String

    /// <summary>
    /// UTF-8 text value; the length field counts bytes, not characters.
    /// </summary>
    public class AttributeString : Attribute
    {
        public readonly string value;

        public AttributeString(AttributeType attributeType, string value) :
            base(attributeType) {
            this.value = value;
        }

        /// <summary>
        /// Decodes exactly length bytes. A zero length gives an empty string, and the offset still
        /// moves past the padding.
        /// </summary>
        public AttributeString(AttributeType type, byte[] buffer, ref int offset) : base(type) {
            ushort length = DeserializeLength(buffer, ref offset);
            value = System.Text.Encoding.UTF8.GetString(buffer, offset, length);
            offset += length;
            offset += GetNumPaddingBytes(length);
        }

        public override void SerializeValues(BufferView buffer) {
            buffer.Add(new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// Multi-byte characters count once per byte. Example: a two-character text of one-byte
        /// characters gives 2, with 2 bytes of padding.
        /// </summary>
        public override ushort GetValueSize() {
            return (ushort) (System.Text.Encoding.UTF8.GetBytes(value).Length);
        }
    }
    #endregion

    #region XORMappedAddress

    /// <summary>
    /// Same layout as the plain mapped address, but the port and IPv4 address are stored XORed with
    /// the controller cookie. Both directions are undone here, so the fields hold plain values.
    /// </summary>
    public class AttributeXORMappedAddress : AttributeMappedAddress
    {
        public AttributeXORMappedAddress(AttributeType attributeType, ushort port, System.Net.IPAddress ipAddress) :
            base(attributeType, port, ipAddress) {
        }

        /// <summary>
        /// The offset arrives on the length field, so offset + 3 is the family byte, offset + 4 the
        /// port and offset + 6 the address. These reads are unqualified inside this class, so they
        /// resolve to the XOR-undoing versions before the base constructor stores the results.
        /// </summary>
        public AttributeXORMappedAddress(AttributeType type, byte[] buffer, ref int offset) : base(type, DeserializePort(buffer, offset + 4), (buffer[offset + 3] == 0x01)? DeserializeIP(buffer, offset + 6) : DeserializeIPv6(buffer, offset + 6)) {
            // The base constructor does not move the offset, so this step reads the length and
            // skips the value and its padding.
            int length = DeserializeLength(buffer, ref offset);
            offset += length;
            offset += GetNumPaddingBytes(length);
        }

        //XORing
        public override void SerializePort(BufferView buffer) {
            //XOR Port with most Significant 16 bits of cookie
            ushort xORPort = (ushort) (port ^ 0x2112);
            byte[] portBytes = NetworkUtil.GetBytes(xORPort);
            buffer.Add(new ArraySegment<byte>(portBytes));
        }

        /// <summary>
        /// XORs each address byte with the byte at the same index of
        /// BitConverter.GetBytes(COOKIE_N), so the byte order follows the host.
        /// </summary>
        public override void SerializeIPAddress(BufferView buffer) {
            // new array is needed as buffer cannot be modified
            byte[] xORIP = addressBytes.ToArray();
            // GetBytes uses the same host byte order as BitConverter.ToUInt32 in DeserializeIP, so
            // the XOR on write and read lines up byte for byte.
            byte[] controllerCookie = BitConverter.GetBytes(Controller.COOKIE_N);
            for (int i = 0; i < xORIP.Length; i++) {
                xORIP[i] = (byte) (xORIP[i] ^ controllerCookie[i]);
            }
            buffer.Add(new ArraySegment<byte>(xORIP));
        }

        //unXORing
        public static new ushort DeserializePort(byte[] buffer, int offset) {
            ushort xOR = NetworkUtil.ToUShort(buffer, ref offset);
            return (ushort) (xOR ^ 0x2112);
        }

        /// <summary>
        /// Reads the four address bytes as one host-order uint and XORs it with COOKIE_N in one
        /// step. This equals the per-byte XOR done in SerializeIPAddress.
        /// </summary>
        public static new System.Net.IPAddress DeserializeIP(byte[] buffer, int offset) {
            // Reads exactly four bytes, so only the IPv4 form is handled here.
            uint xOR = BitConverter.ToUInt32(buffer, offset);
            offset += 4; //offset moved past address now
            xOR = xOR ^ Controller.COOKIE_N;
            return new System.Net.IPAddress(xOR);
        }
    }
    #endregion

    /// <summary>
    /// These are the various attributes a STUN message can contain
    /// </summary>
    public class AttributeType
    {
        /// <summary>
        /// Width in bytes of the type field in an attribute header.
        /// </summary>
        public const ushort SIZE = 2;
        
        // Attribute type values
        private const ushort MAPPED_ADDRESS = 0x0001;
        public static readonly AttributeType MappedAddress = new AttributeType(MAPPED_ADDRESS);

        private const ushort USERNAME = 0x0006;
        public static readonly AttributeType Username = new AttributeType(USERNAME);

        private const ushort MESSAGE_INTEGRITY = 0x0008;
        public static readonly AttributeType MessageIntegrity = new AttributeType(MESSAGE_INTEGRITY);

        private const ushort ERROR_CODE = 0x0009;
        public static readonly AttributeType ErrorCode = new AttributeType(ERROR_CODE);
        
        private const ushort UNKNOWN_ATTRIBUTES = 0x000A;
        public static readonly AttributeType UnknownAttributes = new AttributeType(UNKNOWN_ATTRIBUTES);

        private const ushort REALM = 0x0014;
        public static readonly AttributeType Realm = new AttributeType(REALM);

        private const ushort NONCE = 0x0015;
        public static readonly AttributeType Nonce = new AttributeType(NONCE);

        private const ushort XOR_MAPPED_ADDRESS = 0x0020;
        public static readonly AttributeType XORMappedAddress = new AttributeType(XOR_MAPPED_ADDRESS);
        
        private const ushort SOFTWARE = 0x8022;
        public static readonly AttributeType Software = new AttributeType(SOFTWARE);

        private const ushort ALTERNATE_SERVER = 0x8023;
        public static readonly AttributeType AlternateServer = new AttributeType(ALTERNATE_SERVER);

        private const ushort FINGERPRINT = 0x8028;
        public static readonly AttributeType Fingerprint = new AttributeType(FINGERPRINT);

        //RFC 3489 attributes (deprecated)
        private const ushort CHANGE_REQUEST = 0x0003;
        public static readonly AttributeType ChangeRequest = new AttributeType(CHANGE_REQUEST);

        private const ushort PADDING = 0x0026;
        public static readonly AttributeType Padding = new AttributeType(PADDING);

        private const ushort RESPONSE_PORT = 0x0027;
        public static readonly AttributeType ResponsePort = new AttributeType(RESPONSE_PORT);
        
        private const ushort RESPONSE_ORIGIN = 0x802B;
        public static readonly AttributeType ResponseOrigin = new AttributeType(RESPONSE_ORIGIN);

        private const ushort OTHER_ADDRESS = 0x802c;
        public static readonly AttributeType OtherAddress = new AttributeType(OTHER_ADDRESS);
        
        private const ushort ORIGIN = 0x802F;
        public static readonly AttributeType Origin = new AttributeType(ORIGIN);
        
        /// <summary>
        /// The raw type number. Equality, hashing and the ushort conversion all use only this
        /// field.
        /// </summary>
        public readonly ushort value;
        public AttributeType(ushort value)
        {
            this.value = value;
        }

        /// <summary>
        /// This should be the single place to create an attribute from a message.
        /// This way we avoid creating generic attributes all over the place, as it is all done here.
        /// Note that some identification of the attribute value type must be defined. This is not in the specification, and so is specific to our implementation.
        /// </summary>
        public static Attribute CreateAttribute(byte[] buffer, int bufferIndex)
        {
            // bufferIndex is a copy, so every advance made by the constructors below stays inside
            // this call and is not seen by the caller.
            AttributeType type = (AttributeType) NetworkUtil.ToUShort(buffer, ref bufferIndex);
            // The switch matches the raw number against the private constants, since the static
            // instances are not constants.
            switch (type.value) {

                    // Our implementation defined types
                case USERNAME:
                case REALM:
                case NONCE:
                case SOFTWARE:
                case ORIGIN:
                    return new AttributeString(type, buffer, ref bufferIndex);
                case MESSAGE_INTEGRITY:
                case FINGERPRINT:
                    return new AttributeRaw(type, buffer, ref bufferIndex);

                    // Types from RFC 5389
                case XOR_MAPPED_ADDRESS:
                    return new AttributeXORMappedAddress(type, buffer, ref bufferIndex);
                
                    // IP Address types
                case MAPPED_ADDRESS:
                case ALTERNATE_SERVER:
                    return new AttributeMappedAddress(type, buffer, ref bufferIndex);
                
                case ERROR_CODE:
                    return new AttributeErrorCode(type, buffer, ref bufferIndex);
                
                case OTHER_ADDRESS:
                    return new AttributeMappedAddress(type, buffer, ref bufferIndex);
                    
                    // RFC 3489 Types
                case CHANGE_REQUEST:
                case PADDING:
                case RESPONSE_PORT:
                case RESPONSE_ORIGIN:
                case UNKNOWN_ATTRIBUTES:
                    return new AttributeRaw(type, buffer, ref bufferIndex);
            }
            // Unrecognised types are still decoded as raw bytes, so reading does not stop on them.
            Logger.Log("Unknown attribute type: " + type.value);
            return new AttributeRaw(type, buffer, ref bufferIndex);
        }
        
        /// <summary>
        /// Lets an attribute type be written directly as its two-byte number.
        /// </summary>
        public static implicit operator ushort(AttributeType a)
        {
            return a.value;
        }

        public static explicit operator AttributeType(ushort a)
        {
            return new AttributeType(a);
        }

        /// <summary>
        /// Compares by number, so separately created instances with the same value are equal.
        /// </summary>
        public static bool operator ==(AttributeType a, AttributeType b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(AttributeType a, AttributeType b)
        {
            return a.value != b.value;
        }

        /// <summary>
        /// Returns false for null or for a non-AttributeType argument. Otherwise it compares
        /// numbers, in line with ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            AttributeType a = obj as AttributeType;
            return (object) a != null && value == a.value;
        }

        /// <summary>
        /// Depends only on value, keeping it consistent with Equals.
        /// </summary>
        public override int GetHashCode() {
            return -1584136870 + value.GetHashCode();
        }
    }
}
