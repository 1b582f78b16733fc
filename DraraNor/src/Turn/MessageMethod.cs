/*
 * Adds the TURN method codes to the STUN message method type, with a name lookup for ToString and
 * a check for whether a code is one of the six TURN methods.
 */
using System;
using System.Collections.Generic;

//https://tools.ietf.org/html/rfc5766#section-13
namespace DraraNor.Turn {
	public class MessageMethod : DraraNor.Stun.MessageMethod {
		//TURN style STUN message methods

		// operations for the TURN protocol
		public const ushort ALLOCATE = 0x003; //request
		public const ushort REFRESH = 0x004; //(Section 7);
		public const ushort SEND = 0x006; //(Section 10);
		public const ushort DATA = 0x007; //(Section 10);
		public const ushort CREATE_PERMISSION = 0x008; //(Section 9);
		public const ushort CHANNEL_BIND = 0x009; //(Section 11);

		public static readonly MessageMethod Allocate = new MessageMethod(ALLOCATE);
		public static readonly MessageMethod Refresh = new MessageMethod(REFRESH);
		public static readonly MessageMethod Send = new MessageMethod(SEND);
		public static readonly MessageMethod Data = new MessageMethod(DATA);
		public static readonly MessageMethod CreatePermission = new MessageMethod(CREATE_PERMISSION);
		public static readonly MessageMethod ChannelBind = new MessageMethod(CHANNEL_BIND);

		/// <summary>
		/// Indexed by method code, so entry 3 is ALLOCATE; codes with an empty entry fall back to
		/// the base ToString.
		/// </summary>
		static readonly string[] methodNames = new string[]{
			"", //0x000
			"", //0x001
			"", //0x002
			"ALLOCATE",
			"REFRESH",
			"", //0x005
			"SEND",
			"DATA",
			"CREATE_PERMISSION",
			"CHANNEL_BIND"
		};

		static readonly List<int> validValues = new List<int>(){
			ALLOCATE, REFRESH, SEND, DATA, CREATE_PERMISSION, CHANNEL_BIND
		};

		public MessageMethod(ushort value) : base(value) {
		}

		public override string ToString() {
			// Codes at or past the table's ten entries, such as 0x00A, get an empty name and go to
			// the base class.
			string name = (int)value < methodNames.Length ? methodNames[(int)value] : "";
			if (name != "") {
				return name;
			} else {
				return base.ToString();
			}
		}

		public static bool IsValidMethod(ushort value) {
			// The ushort is widened to int for the comparison, so this is true only for the six
			// listed codes; for example, 0x005 gives false.
			return validValues.Contains(value);
		}
	}
}
