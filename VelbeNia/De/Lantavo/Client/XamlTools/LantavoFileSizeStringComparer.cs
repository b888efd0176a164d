using System;
using System.Collections;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools
{
	/// <summary>
	/// Sorts file-size text by the parsed byte count. Nulls sort first.
	/// </summary>
	public class LantavoFileSizeStringComparer : IComparer
	{
		/// <summary>
		/// Compare two objects.
		/// </summary>
		/// <param name="x">Source.</param>
		/// <param name="y">Target.</param>
		/// <returns>If x &lt; y returns - 1, if x = y returns 0 and if x &gt; y returns 1.</returns>
		public int Compare(object x, object y)
		{
			if (x == null)
			{
				return y == null ? 0 : -1;
			}

			if (y == null)
			{
				return 1;
			}

			// -1 marks text that cannot be parsed. It sorts before any parsed size, and two
			// unparsable texts compare equal. Only format and overflow errors are caught.
			long fileSizeX = -1;
			long fileSizeY = -1;

			try
			{
				fileSizeX = LantavoConversionTools.ParseFileSizeString(x.ToString());
			}
			catch (FormatException)
			{
				LantavoTracer.TraceInfo("Can't parse file size string {0}.", x.ToString());
			}
			catch (OverflowException)
			{
				LantavoTracer.TraceInfo("Can't parse file size string {0}.", x.ToString());
			}

			try
			{
				fileSizeY = LantavoConversionTools.ParseFileSizeString(y.ToString());
			}
			catch (FormatException)
			{
				LantavoTracer.TraceInfo("Can't parse file size string {0}.", y.ToString());
			}
			catch (OverflowException)
			{
				LantavoTracer.TraceInfo("Can't parse file size string {0}.", y.ToString());
			}

			return fileSizeX < fileSizeY ? -1 : fileSizeX > fileSizeY ? 1 : 0;
		}
	}
}
