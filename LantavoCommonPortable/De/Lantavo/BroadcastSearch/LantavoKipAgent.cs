/*
 * Holds one discovered SNMP agent and converts its unique ID to and from dash-separated text.
 * UniqueString writes each 5-byte block as 8 characters of a 32-character alphabet, and
 * GetIdFromIdString reverses it. Byte-array properties are copied on both get and set, so callers
 * can't change the stored arrays.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace De.Lantavo.BroadcastSearch
{
	public class LantavoKipAgent
	{
		#region Private Fields

		private byte[] _macAddress;
		private byte[] _uniqueId;

		#endregion Private Fields

		#region Public Properties

		public byte[] MacAddress
		{
			get => CreateCopyOfArray(_macAddress);
			set => _macAddress = CreateCopyOfArray(value);
		}

		public byte[] UniqueId
		{
			get => CreateCopyOfArray(_uniqueId);
			set => _uniqueId = CreateCopyOfArray(value);
		}

		public string SnmpCommunity
		{
			get;
			set;
		}

		public string IpAddress
		{
			get;
			set;
		}

		public AddressFamily AddressFamily
		{
			get;
			set;
		}

		public string HostName
		{
			get;
			set;
		}

		public string FullQualifiedDomainName
		{
			get;
			set;
		}

		public string Model
		{
			get;
			set;
		}

		public string DisplayName
		{
			get;
			set;
		}

		public bool IsColor
		{
			get;
			set;
		}

		public string SoftwareVersion
		{
			get;
			set;
		}

		#endregion Public Properties

		#region Public Constructors

		public LantavoKipAgent()
		{
			// Uses the common default SNMP read community until a caller sets another.
			this.SnmpCommunity = "public";
		}

		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// Each block of up to 5 bytes is read little-endian into a ulong and written 5 bits at a
		/// time, lowest first. A full block gives (40+4)/5 = 8 characters and a 1-byte tail gives
		/// (8+4)/5 = 2, so a 21-byte ID becomes 8-8-8-8-2 with dashes between. A null ID gives
		/// "null" and an empty one an empty string.
		/// </summary>
		public string UniqueString()
		{
			char[] _base32 = { 'K', 'J', 'P', '7', '0', '1', '2', 'T', '3', '4', '5', '6', '8', '9', 'A',
				'C', 'D', 'E', 'F', 'G', 'H', 'L', 'M', 'N', 'R', 'S', 'U', 'V', 'W', 'X', 'Y', 'Z' };

			if (_uniqueId == null)
				return "null";

			var ret = string.Empty;

			// cut into 5 byte blocks
			for (var j = 0; _uniqueId.Length > j; j += 5)
			{
				// concatenate 5 byte block to ID
				ulong id = 0;
				var i = 0;
				for (; i < 5 && _uniqueId.Length > j + i; i++)
				{
					id += (((ulong)_uniqueId[j + i]) << (i * 8));
				}

				// write 8 groups
				var groups = ((i * 8) + 4) / 5;

				for (var k = 0; k < groups; k++)
				{
					var v = (int)((id >> (k * 5)) & 31);
					ret += _base32[v].ToString();
				}

				// add - between the blocks!
				if (_uniqueId.Length > j + 5)
				{
					ret += "-";
				}
			}

			return ret;
		}

		/// <summary>
		/// Maps each upper-case letter or digit to its 5-bit value through the two tables. Dashes
		/// are skipped wherever they appear; any other character, or a letter whose entry is 255,
		/// returns null. Eight characters fill one 5-byte block, and two leftover characters (10
		/// bits) give one byte, so 34 characters decode to 21 bytes.
		/// </summary>
		public static byte[] GetIdFromIdString(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			byte[] base32conversionLetter = { 14, 255, 15, 16, 17, 18, 19, 20, 255, 1, 0, 21, 22, 23, 255, 2, 255, 24, 25, 7, 26, 27, 28, 29, 30, 31 };

			byte[] base32conversionNumber = { 4, 5, 6, 8, 9, 10, 11, 3, 12, 13 };

			var result = new byte[24];
			// convert string back to binary
			int position = 0;
			ulong value = 0;
			int j = 0;

			for (var i = 0; i < name.Length; i++)
			{
				var c = name.ElementAt(i);

				// check if letter or number and convert it
				int index;
				if (c >= 'A' && c <= 'Z')
				{
					var charIndex = c - 'A';
					index = base32conversionLetter[charIndex];
					if (index == 255)
					{
						return null;
					}
				}
				else if (c >= '0' && c <= '9')
				{
					var numberIndex = c - 48;
					index = base32conversionNumber[numberIndex];
				}
				else if (c == '-')
				{
					continue;
				}
				else
				{
					return null;
				}

				// add 5 bit of value to
				value += (((ulong)index) << (j * 5));
				j++;
				if (j == 8)
				{
					for (var l = 0; l < 5; l++)
					{
						result[position + l] = (byte)(value >> (l * 8) & 255);
					}
					// reset
					j = 0;
					value = 0;
					// next 5 byte block
					position += 5;
				}
			}

			// write left bits
			if (j != 0)
			{
				var bits = j * 5;
				var i = 0;
				for (; bits > 8; bits -= 8)
				{
					result[position + i] = (byte)(value >> (i * 8) & 255);
					i++;
				}
				// count extracted bytes
				position += i;
			}

			// resize data
			Array.Resize(ref result, position);

			return result;
		}

		public static void SendWakeupPacket(byte[] mac)

		{
			if (mac == null)
			{
				throw new ArgumentNullException("mac");
			}

			if (mac.Length < 6)
			{
				throw new ArgumentException("MAC-address is too short!", "mac");
			}

			using (var udpClient = new UdpClient())
			{
				udpClient.EnableBroadcast = true;
				// Connects to the limited broadcast address on UDP port 7, so the packet goes to
				// the local segment.
				udpClient.Connect(IPAddress.Broadcast, 7);

				// Wol packet construction
				int pos = 0;
				// Six 0xFF bytes followed by 16 copies of the MAC give 6 + 16 × 6 = 102 bytes.
				// Only the first six bytes of mac are used.
				var pkt = new byte[102];
				for (var i = 0; i < 6; i++)
				{
					pkt[pos++] = 0xff;
				}

				for (var i = 0; i < 16; i++)
				{
					for (var j = 0; j < 6; j++)
					{
						pkt[pos++] = mac[j];
					}
				}

				udpClient.Send(pkt, pos);
			}
		}

		public override string ToString()
		{
			// Returns null when no display name has been set.
			return this.DisplayName;
		}

		#endregion Public Methods

		#region Private Methods

		private static byte[] CreateCopyOfArray(byte[] source)
		{
			byte[] destination;
			if (source != null)
			{
				var length = source.Length;
				destination = new byte[length];
				Array.Copy(source, destination, length);
			}
			else
			{
				destination = null;
			}
			return destination;
		}

		#endregion Private Methods
	}
}
