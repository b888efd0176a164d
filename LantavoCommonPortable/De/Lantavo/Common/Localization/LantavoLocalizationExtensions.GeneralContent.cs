using System;
using System.Globalization;

namespace De.Lantavo.Common.Localization
{
    // Overloads the WPF client (018) calls without purpose and context: content text in the general context.
    public static partial class LantavoLocalizationExtensions
    {
        public static string GetLocalizedStringForSpecialButton(this CultureInfo culture, LantavoLocalizationSpecialButton button)
            => GetLocalizedStringForSpecialButton(culture, button, LantavoLocalizationPurpose.Content, LantavoLocalizationContext.General);

        public static string GetLocalizedStringForEnum(this CultureInfo culture, Enum enumerator)
            => GetLocalizedStringForEnum(culture, enumerator, LantavoLocalizationPurpose.Content, LantavoLocalizationContext.General);
    }
}
