/*
 * Collects the values of a multi-binding into a new array, one-way only.
 */
using System.Linq;

namespace De.Lantavo.Client.Common.Converters
{
	public sealed class ValuesToArrayExtension : LantavoGenericMultiConverterMarkupExtension<ValuesToArrayExtension, object[]>
	{
		public ValuesToArrayExtension() : base(values => values.ToArray(), null) { }
	}
}
