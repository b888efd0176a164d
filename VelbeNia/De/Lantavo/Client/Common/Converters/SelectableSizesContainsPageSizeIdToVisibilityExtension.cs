/*
 * Shows an element only when the bound media sizes include one whose Id equals the int parameter;
 * a null list collapses it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Converters
{
	public sealed class SelectableSizesContainsPageSizeIdToVisibilityExtension :
		LantavoGenericConverterMarkupExtension<SelectableSizesContainsPageSizeIdToVisibilityExtension, IEnumerable<LantavoMediaSize>, int, Visibility>
	{
		/// <summary>
		/// The parameter is cast, not parsed, so it must arrive as an int; null becomes 0.
		/// </summary>
		public SelectableSizesContainsPageSizeIdToVisibilityExtension() : base(
				(v, p) => v == null || !v.Any(m => m.Id == p) ? Visibility.Collapsed : Visibility.Visible,
				null
				)
		{
		}
	}
}
