/*
 * Shows a Double as a whole-number percentage when it lies within Minimum..Maximum, which is 0..1
 * by default. Otherwise it shows the text for LocalizationKey, or null when no key is set.
 */
using System;

namespace De.Lantavo.Common.Localization
{
    public sealed class FractionToStringBinding : LantavoPathBaseBinding
    {
        private const Double _defaultMinimum = 0;
        private const Double _defaultMaximum = 1;

        public String LocalizationKey { get; set; }
        public Double Minimum { get; set; }
        public Double Maximum { get; set; }

        public FractionToStringBinding()
        : base(null, CurrentCultureBindingOneWay)
        {
            Converter = new LantavoGenericSimpleMultiConverter<Object, String>(GetLocalizedFraction, null);

            LocalizationKey = null;
            Minimum = _defaultMinimum;
            Maximum = _defaultMaximum;
        }

        private String GetLocalizedFraction(Object value)
        {
            if(value == null || !(value is Double fraction))
                return LocalizationKey == null ? null : LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(LocalizationKey);

            if(fraction < Minimum || fraction > Maximum)
                return LocalizationKey == null ? null : LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(LocalizationKey);

            // The 0% section multiplies by 100 and rounds, so 0.256 gives "26%". The second
            // section formats negative values as a blank.
            return LantavoLocalization.Format("{0:0%; }", fraction);
        }

    }
}
