/*
 * Extracts the manufacturer and model fields from an IEEE 1284 device ID string, which CreateAgent
 * then matches against its manufacturer list.
 */
using System;
using System.Globalization;

namespace De.Lantavo.BroadcastSearch
{
	internal sealed class LantavoDecodeIEEE1284
	{
		/// <summary>
		/// Returns the text between the first case-sensitive match of prefix and the next
		/// semicolon, so "MFG:X;MDL:Y;" with "MDL:" gives Y. It returns null when the prefix is
		/// missing or no semicolon follows it.
		/// </summary>
		private static string ExtractPart(string IEEE1284, string prefix)
		{
			string value = null;
			var startOfPart = IEEE1284.IndexOf(prefix, StringComparison.Ordinal);
			if (startOfPart != -1)
			{
				startOfPart += prefix.Length;
				var indexOfSemicolonInValue = IEEE1284.IndexOf(';', startOfPart);
				if (indexOfSemicolonInValue != -1)
				{
					value = IEEE1284.Substring(startOfPart, indexOfSemicolonInValue - startOfPart);
				}
			}

			return value;
		}

		/// <summary>
		/// The short keys are tried before the long ones. Blank input leaves both properties null,
		/// and a model that is found is uppercased and given a fixed prefix.
		/// </summary>
		public void ExtractAll(string Ieee1284)
		{
			if (!string.IsNullOrWhiteSpace(Ieee1284))
			{
				this.Mfg = ExtractPart(Ieee1284, "MFG:");
				string prefixOfMfg;
				if (this.Mfg == null)
				{
					this.Mfg = prefixOfMfg = ExtractPart(Ieee1284, "MANUFACTURER:");
				}

				this.Model = ExtractPart(Ieee1284, "MDL:");
				if (this.Model == null)
				{
					this.Model = prefixOfMfg = ExtractPart(Ieee1284, "MODEL:");
				}

				if (this.Model != null)
				{
					this.Model = this.Model.ToUpperInvariant();
					this.Model = "KIP " + this.Model;
				}
			}
		}

		public string Mfg
		{
			get;
			private set;
		}

		public string Model
		{
			get;
			private set;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Mfg={0}, Model={1}", this.Mfg, this.Model);
		}
	}
}
