using System.Collections.Generic;
using System.Linq;

namespace DraraNor.Sdp
{
	// One media block (RFC 4566, 5.14): "application <port> UDP -", then its "a=" lines.
	internal class SdpMedia
	{
		public ushort defaultPort;
		public Dictionary<string, List<string>> attributes = new Dictionary<string, List<string>>();

		public SdpMedia(ushort defaultPort)
		{
			this.defaultPort = defaultPort;
		}

		// Parses a block without its "m=".
		public SdpMedia(string block)
		{
			string[] lines = block.Split('\n');
			defaultPort = ushort.Parse(lines[0].Split(' ')[1]);
			foreach(string line in lines.Skip(1))
			{
				// Only the first colon ends the key: candidate values may hold IPv6 addresses.
				int colon = line.IndexOf(':');
				if(line.StartsWith("a=") && colon > 2)
					AddAttribute(line.Substring(2, colon - 2), line.Substring(colon + 1));
			}
		}

		public void AddAttribute(string key, string value)
		{
			List<string> values;
			if(!attributes.TryGetValue(key, out values))
				attributes[key] = values = new List<string>();
			values.Add(value);
		}

		public string Serialize()
		{
			string block = "application " + defaultPort + " UDP -\n";
			foreach(var attribute in attributes)
				foreach(string value in attribute.Value)
					block += "a=" + attribute.Key + ":" + value + "\n";
			return block;
		}
	}
}
