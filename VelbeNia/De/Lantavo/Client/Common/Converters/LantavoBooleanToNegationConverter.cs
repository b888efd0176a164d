/*
 * Sets the inherited TrueValue and FalseValue the other way round: false for true, and true for
 * false.
 */
using System.Windows.Data;

namespace De.Lantavo.Client.Common.Converters
{
	public class LantavoBooleanToNegationConverter : LantavoGenericBooleanConverter<bool>, IValueConverter
	{
		public LantavoBooleanToNegationConverter()
		{
			TrueValue = false;
			FalseValue = true;
		}

	}
}
