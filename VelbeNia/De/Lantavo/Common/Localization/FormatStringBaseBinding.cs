/*
 * Turns one bound value into a localized string for the current culture. Each binding builds its
 * own converter because the conversion reads this instance's LocalizationKey. Subclasses supply an
 * override and a resource key hint, and a non-null override skips the lookup.
 */
using System;

namespace De.Lantavo.Common.Localization
{
    public abstract class FormatStringBaseBinding<T> : LantavoPathBaseBinding
    {
        public string LocalizationKey { get; set; }

        protected FormatStringBaseBinding()
        : base(null, CurrentCultureBindingOneWay)
        {
            Converter = new LantavoGenericSimpleMultiConverter<T, String>(ToLocalizedString, null);
        }

        private String ToLocalizedString(T value)
        {
            if (value == null || (Object)value == System.Windows.DependencyProperty.UnsetValue)
                return null;

            // An empty string from GetOverride also counts as an override, since only null lets
            // the lookup run.
            var overrideValue = GetOverride(value);
            if (overrideValue != null)
                return overrideValue;

            if (string.IsNullOrEmpty(LocalizationKey))
                return value.ToString();

            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKeyWithHint(LocalizationKey, GetResourceKeyHint(value), value);
        }

        protected abstract String GetOverride(T value);
        protected abstract String GetResourceKeyHint(T value);
    }

    public sealed class FormatStringBinding : FormatStringBaseBinding<Object>
    {
        public FormatStringBinding() { }

        protected override string GetOverride(object value) => null;
        protected override string GetResourceKeyHint(object value) => nameof(FormatStringBinding);
    }

    public sealed class FormatStringForIntegerBinding : FormatStringBaseBinding<Int32>
    {
        /// <summary>
        /// The default of Int32.MinValue blanks nothing. With Threshold 5, value 3 gives an empty
        /// string and value 7 goes on to the key lookup.
        /// </summary>
        public Int32 Threshold { get; set; } = Int32.MinValue;

        public FormatStringForIntegerBinding() { }

        protected override string GetOverride(int value) => value < Threshold ? String.Empty : null;
        protected override string GetResourceKeyHint(int value) => nameof(FormatStringForIntegerBinding);
    }
}
