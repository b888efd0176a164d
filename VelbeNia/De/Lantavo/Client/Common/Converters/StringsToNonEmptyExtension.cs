/*
 * Picks the first bound string that is neither null nor empty, skipping values that are not
 * strings, and falls back to an empty string.
 */
using System.Linq;

namespace De.Lantavo.Client.Common.Converters
{
	public sealed class StringsToNonEmptyExtension : LantavoGenericMultiConverterMarkupExtension<StringsToNonEmptyExtension, string>
	{
		public StringsToNonEmptyExtension() : base(StringsToNonEmpty, null) { }

		private static string StringsToNonEmpty(object[] values)
		{
			return values.OfType<string>().FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? string.Empty;
		}
	}
}
