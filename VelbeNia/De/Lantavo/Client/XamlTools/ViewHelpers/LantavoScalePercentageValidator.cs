/*
 * Checks text entered as a scale percentage. Trailing percent signs are trimmed, the rest is
 * parsed with LantavoLocalization's current culture rather than the cultureInfo argument, and the
 * value passes only from 1 to 999.99 percent.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    public class LantavoScalePercentageValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var validationSucceded = false;

            if (value is string stringValue && string.IsNullOrWhiteSpace(stringValue) == false)
            {
                var percentSign = LantavoLocalization.CurrentCulture.Culture.NumberFormat.PercentSymbol;
                stringValue = stringValue.TrimEnd(percentSign.ToCharArray());

                if (double.TryParse(stringValue, NumberStyles.Any, LantavoLocalization.CurrentCulture.Culture, out var valueAsDoubleInPercent))
                {
                    var valueAsDouble = valueAsDoubleInPercent / 100;
                    // For example "150%" gives 150, then 1.5, which passes, while "0.5" gives
                    // 0.005 and fails; null, non-string or blank input fails as well.
                    validationSucceded = valueAsDouble >= 0.01 && valueAsDouble <= 9.9999;
                }
            }

            return new ValidationResult(validationSucceded, "Input is not a correct percentage format.");
        }
    }
}
