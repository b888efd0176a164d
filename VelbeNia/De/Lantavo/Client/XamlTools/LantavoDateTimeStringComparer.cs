using System;
using System.Collections;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools
{
	/// <summary>
	/// Sorts date text by parsing it with Format in the current localization culture.
	/// </summary>
	public class LantavoDateTimeStringComparer : IComparer
	{
		public string Format { get; set; } = "G";

		/// <summary>
		/// Compare two objects.
		/// </summary>
		/// <param name="x">Source.</param>
		/// <param name="y">Target.</param>
		/// <returns>If x &lt; y returns - 1, if x = y returns 0 and if x &gt; y returns 1.</returns>
		public int Compare(object x, object y)
		{
			// Null sorts before any value; two nulls are equal.
			if (x == null)
			{
				return y == null ? 0 : -1;
			}

			if (y == null)
			{
				return 1;
			}

			var strFirstObject = x.ToString();
			var strSecondObject = y.ToString();

			// If either text does not parse, or Format is null, the code falls back to an ordinal
			// comparison of the text.
			try
			{
				DateTime dtFirstObject = DateTime.ParseExact(strFirstObject, Format, LantavoLocalization.CurrentCulture.Culture);
				DateTime dtSecondObject = DateTime.ParseExact(strSecondObject, Format, LantavoLocalization.CurrentCulture.Culture);

				return DateTime.Compare(dtFirstObject, dtSecondObject);
			}
			catch (FormatException fe)
			{
				LantavoTracer.TraceException(fe, "Wrong format to parse the DateTimeString back to DateTime.");
			}
			catch (ArgumentNullException ane)
			{
				LantavoTracer.TraceException(ane, "Format is null.");
			}

			return string.Compare(strFirstObject, strSecondObject, StringComparison.Ordinal);

		}
	}
}
