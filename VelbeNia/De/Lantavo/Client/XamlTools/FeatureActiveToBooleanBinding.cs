/*
 * Binding whose converter returns true only when the bound boolean is true and the inherited
 * FeatureActive() check also passes.
 */
using System;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools
{
    public sealed class FeatureActiveToBooleanBinding : LantavoFeatureActiveBindingBase
    {
        public FeatureActiveToBooleanBinding()
        {
            Converter = new LantavoGenericSimpleMultiConverter<bool, bool>(FeatureActiveToBoolean, null);
        }

        /// <summary>
        /// FeatureActive() is evaluated only when additionalValue is true.
        /// </summary>
        private bool FeatureActiveToBoolean(bool additionalValue) => additionalValue && FeatureActive();
    }
}
