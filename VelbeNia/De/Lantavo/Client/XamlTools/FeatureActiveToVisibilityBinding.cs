/*
 * Binding that shows an element only when the bound boolean is true and the inherited
 * FeatureActive() check passes; otherwise the element is collapsed.
 */
using System.Windows;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools
{
    public sealed class FeatureActiveToVisibilityBinding : LantavoFeatureActiveBindingBase
    {
        public FeatureActiveToVisibilityBinding()
        {
            Converter = new LantavoGenericSimpleMultiConverter<bool, Visibility>(FeatureActiveToVisibility, null);
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a switched-off element takes no layout space.
        /// </summary>
        private Visibility FeatureActiveToVisibility(bool additionalValue)
            => additionalValue && FeatureActive() ? Visibility.Visible : Visibility.Collapsed;
    }
}
