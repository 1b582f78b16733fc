// Stand-in for Mirror: the code-generator attributes as plain markers (a Command or ClientRpc call runs at once,
// a SyncVar is a plain field), SyncList as a plain list, and the serializer types its overrides name.
using System;
using System.Collections.Generic;
using System.IO;

namespace Mirror
{
	public class CommandAttribute : Attribute
	{
	}

	public class ClientRpcAttribute : Attribute
	{
	}

	public class SyncVarAttribute : Attribute
	{
	}

	public class SyncEventAttribute : Attribute
	{
	}

	public abstract class SyncList<T> : List<T>
	{
		public abstract void SerializeItem(NetworkWriter writer, T item);
		public abstract T DeserializeItem(NetworkReader reader);
	}

	public class NetworkWriter
	{
		readonly MemoryStream stream = new MemoryStream();
		readonly BinaryWriter writer;

		public NetworkWriter()
		{
			writer = new BinaryWriter(stream);
		}

		public byte[] ToArray() => stream.ToArray();

		public void WriteString(string value)
		{
			writer.Write(value != null);
			if (value != null)
				writer.Write(value);
		}

		public void WriteInt32(int value) => writer.Write(value);
	}

	public class NetworkReader
	{
		readonly BinaryReader reader;

		public NetworkReader(byte[] bytes)
		{
			reader = new BinaryReader(new MemoryStream(bytes));
		}

		public string ReadString() => reader.ReadBoolean() ? reader.ReadString() : null;
		public int ReadInt32() => reader.ReadInt32();
	}
}

namespace Mirror.Authenticators
{
	public class BasicAuthenticator
	{
	}
}
