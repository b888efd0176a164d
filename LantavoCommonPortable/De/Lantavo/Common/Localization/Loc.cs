/*
 * Forwards each localization lookup to an extension method on CultureInfo.CurrentCulture, fixing
 * the purpose per method and the context to General. The culture is read anew on every call, so
 * results follow whatever culture the calling thread has at that moment; the class holds no state.
 * The formatting, file size and unit helpers pass that same culture to string.Format,
 * LantavoConversionTools and LantavoConversion.
 */
using System;
using System.Globalization;

namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// Facade for localization using the default culture of the current thread.
	/// </summary>
	/// <remarks>
	/// All methods are equivalent to those of <see cref="LantavoLocalizationExtensions"/>, 
	/// but omit the culture parameter in favor of <see cref="CultureInfo.CurrentCulture"/>.
	/// </remarks>
	public static class Loc {
		/// <summary>
		/// LocalizedDisplayNameAttribute.DisplayName calls this with the key and hint its
		/// constructor computed; the hint is passed through unchanged.
		/// </summary>
		public static string GetLocalizedStringWithHint(string resourceKey, string resourceKeyHint) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForKeyWithHint(resourceKey, resourceKeyHint);
		}

		public static string ValueFor(string resourceKey) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForKey(resourceKey);
		}

		/// <summary>
		/// Always uses Label purpose and General context; other purposes need the CultureInfo
		/// extension directly.
		/// </summary>
		public static string LabelForButton(LantavoLocalizationButton button) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForButton(button, LantavoLocalizationPurpose.Label, LantavoLocalizationContext.General);
		}

		public static string LabelForSpecialButton(LantavoLocalizationSpecialButton button) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForSpecialButton(button, LantavoLocalizationPurpose.Label, LantavoLocalizationContext.General);
		}

		/// <summary>
		/// The Header, Label, Tooltip and Watermark lookups differ only in the purpose passed with
		/// root and path.
		/// </summary>
		public static string HeaderFor(Type root, string path) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForMember(root, path, LantavoLocalizationPurpose.Header, LantavoLocalizationContext.General);
		}

		public static string LabelFor(Type root, string path) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForMember(root, path, LantavoLocalizationPurpose.Label, LantavoLocalizationContext.General);
		}

		public static string TooltipFor(Type root, string path) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForMember(root, path, LantavoLocalizationPurpose.Tooltip, LantavoLocalizationContext.General);
		}

		public static string WatermarkFor(Type root, string path) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForMember(root, path, LantavoLocalizationPurpose.Watermark, LantavoLocalizationContext.General);
		}

		public static string NameForEnum(Enum enumerator) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForEnum(enumerator, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General);
		}

		/// <summary>
		/// Same purpose and context as NameForEnum, but routed to GetLocalizedStringForFlagsEnum.
		/// </summary>
		public static string NameForFlagsEnum(Enum value) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForFlagsEnum(value, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General);
		}

		public static string MakeFileSizeString(long fileSizeInBytes) {
			return LantavoConversionTools.MakeFileSizeString(CultureInfo.CurrentCulture, fileSizeInBytes);
		}

		/// <summary>
		/// Format("{0:N1}", 1234.5) gives "1.234,5" under de-DE and "1,234.5" under en-US.
		/// </summary>
		public static string Format(string format, params object[] args) {
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}

		public static CultureInfo GetCurrentCulture() {
			return CultureInfo.CurrentCulture;
		}

		/// <summary>
		/// The unit system is derived from the current culture on each call; nothing is stored
		/// here.
		/// </summary>
		public static LantavoUnitsInfo GetCurrentSystem() {
			return LantavoConversion.GetFallbackSystem(CultureInfo.CurrentCulture);
		}

		public static string GetLocalizedStringOrDisplayName(string localizationKey, string displayName) {
			return CultureInfo.CurrentCulture.GetLocalizedStringOrDisplayName(localizationKey, displayName);
		}

		/// <summary>
		/// Reuses the On and Off button labels, so the text follows the current culture.
		/// </summary>
		public static string ConvertBooleanToOnOffText(bool value) {
			return CultureInfo.CurrentCulture.GetLocalizedStringForButton(value ? LantavoLocalizationButton.On : LantavoLocalizationButton.Off, LantavoLocalizationPurpose.Label, LantavoLocalizationContext.General);
		}
	}
}
