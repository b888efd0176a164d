using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using SolraNia;

namespace De.Lantavo.Common.Localization
{
    /// <summary>
    /// Provides extension methods for localization.
    /// </summary>
    public static partial class LantavoLocalizationExtensions
    {
        /// <summary>
        /// Gets a localized <see cref="string"/> for the specified <paramref name="resourceKey"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="resourceKey">The resource key to provide localization for.</param>
        /// <param name="resourceKeyHint">Hint for better identification of missing resource keys.</param>
        /// <returns>The localized <see cref="string"/>.</returns>
        public static string GetLocalizedStringForKeyWithHint(this CultureInfo culture, string resourceKey, string resourceKeyHint)
        {
            // Null culture and null or empty keys are handled by GetLocalizedString, which never
            // returns null.
            return LantavoLocalization.GetLocalizedString(culture, resourceKey, resourceKeyHint);
        }

        /// <summary>
        /// Gets a localized <see cref="string"/> for the specified <paramref name="resourceKey"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="resourceKey">The resource key to provide localization for.</param>
        /// <returns>The localized <see cref="string"/>.</returns>
        [SuppressMessage("OptimumCode.TestMethodsStructure", "CR1002:TestMethodShouldContainAssertions", Justification = "To avoid checking asserts in tests, no assert is added if some will be checked later in the method under test.")]
        public static string GetLocalizedStringForKey(this CultureInfo culture, string resourceKey)
        {
            return LantavoLocalization.GetLocalizedString(culture, resourceKey, null);
        }

        /// <summary>
        /// Gets a localized <see cref="string"/> for the specified <paramref name="button"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>.
        /// Composes the resource key from specified <paramref name="button"/>, <paramref name="purpose"/>, and <paramref name="context"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="button">The resource key to provide localization for.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The localized <see cref="string"/>.</returns>
        [SuppressMessage("OptimumCode.Readability", "CR0704:PassParametersInExistingOrder", Justification = "Hint shall be passed as another number.")]
        public static string GetLocalizedStringForButton(this CultureInfo culture, LantavoLocalizationButton button, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            var key = LantavoLocalization.GetResourceKeyForButton(button, purpose, context);
            var hint = LantavoLocalizationReport.GetResourceKeyHintForButton(button, purpose, context);
            return LantavoLocalization.GetLocalizedString(culture, key, hint);
        }

        /// <summary>
        /// Gets a localized <see cref="string"/> for the specified <paramref name="button"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>.
        /// Composes the resource key from specified <paramref name="button"/>, <paramref name="purpose"/>, and <paramref name="context"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="button">The resource key to provide localization for.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The localized <see cref="string"/>.</returns>
        [SuppressMessage("OptimumCode.Readability", "CR0704:PassParametersInExistingOrder", Justification = "Hint shall be passed as another number.")]
        public static string GetLocalizedStringForSpecialButton(this CultureInfo culture, LantavoLocalizationSpecialButton button, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            // Resolves to the SpecialButton overload, so keys are prefixed "SpecialButton", not
            // "Button".
            var key = LantavoLocalization.GetResourceKeyForButton(button, purpose, context);
            var hint = LantavoLocalizationReport.GetResourceKeyHintForButton(button, purpose, context);
            return LantavoLocalization.GetLocalizedString(culture, key, hint);
        }

        /// <summary>
        /// Gets a localized <see cref="string"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>.
        /// Composes the resource key from specified <paramref name="root"/>, <paramref name="path"/>, <paramref name="purpose"/>, and <paramref name="context"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="root">The root type to be used. Remark: root type's name and declaring type's name shall be part of the resource key.</param>
        /// <param name="path">The name of the property or field to be used. Remark: this shall be part of the resource key.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The localized <see cref="string"/>.</returns>
        [SuppressMessage("OptimumCode.Readability", "CR0704:PassParametersInExistingOrder", Justification = "Hint shall be passed as another number.")]
        public static string GetLocalizedStringForMember(this CultureInfo culture, Type root, string path, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            var key = LantavoLocalization.GetResourceKeyForMember(root, path, purpose, context);
            var hint = LantavoLocalizationReport.GetResourceKeyHintForMember(root, path, purpose, context);
            return LantavoLocalization.GetLocalizedString(culture, key, hint);
        }

        /// <summary>
        /// Gets a localized <see cref="string"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>.
        /// Composes the resource key from specified <paramref name="enumerator"/>, <paramref name="purpose"/>, and <paramref name="context"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="enumerator">The enumerator to be used. Remark: enumerated value composition shall depend on type's namespace.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The localized <see cref="string"/>.</returns>
        [SuppressMessage("OptimumCode.Readability", "CR0704:PassParametersInExistingOrder", Justification = "Hint shall be passed as another number.")]
        public static string GetLocalizedStringForEnum(this CultureInfo culture, Enum enumerator, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            var key = LantavoLocalization.GetResourceKeyForEnum(enumerator, purpose, context);
            var hint = LantavoLocalizationReport.GetResourceKeyHintForEnum(enumerator, purpose, context);
            return LantavoLocalization.GetLocalizedString(culture, key, hint);
        }

        /// <summary>
        /// Gets a localized <see cref="string"/> for the specified <see cref="FlagsAttribute"/> <paramref name="value"/> of our default <see cref="Language">resource</see> file in the specified <paramref name="culture"/>, <paramref name="purpose"/>, and <paramref name="context"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="value">The <see cref="FlagsAttribute"/> <paramref name="value"/> to be localized. All the flags are looked up for at first, then the flags are combined with <code>", "</code> as separator.</param>
        /// <param name="purpose">The <see cref="LantavoLocalizationPurpose"/> to be used.</param>
        /// <param name="context">The <see cref="LantavoLocalizationContext"/> to be used.</param>
        /// <returns>The localized <see cref="string"/>.</returns>
        public static string GetLocalizedStringForFlagsEnum(this CultureInfo culture, Enum value, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            if (value == null)
            {
                // A null value goes through the enum path so it is traced and reported the same
                // way as in GetLocalizedStringForEnum.
                return GetLocalizedStringForEnum(culture, null, purpose, context);
            }

            // Each single flag is localized separately and the results are joined with ", ". For
            // example, Read|Write gives "Lesen, Schreiben".
            var enums = LantavoCommonToolsForLocalization.GetSingleFlags(value);
            var localizedEnums = enums.Select(enumerator => GetLocalizedStringForEnum(culture, enumerator, purpose, context));
            return string.Join(", ", localizedEnums);
        }

        /// <summary>
        /// Gets the localized <see cref="string"/> of the specified <paramref name="localizationKey"/>, if <see cref="CultureInfo"/>'s <see cref="string"/> is not empty; the specified <paramref name="displayName"/> otherwise.
        /// NOTE: this is a helper to display a string somehow with help from info typically found in <see cref="DisplayAttribute"/>'s <see cref="DisplayAttribute.Name"/> and <see cref="DisplayAttribute.ResourceType"/>.
        /// <see cref="DisplayAttribute.GetName"/> shall not be used at all - rather use "localizationKey" and "displayName" and corresponding <see cref="LantavoLocalization"/> methods (eg <see cref="GetLocalizedStringForKey"/>).
        /// This will behave like <see cref="DisplayAttribute.GetName"/> if "localizationKey" and "displayName" have meaningful content.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="localizationKey">The <see cref="string"/> that might lead to the localized <see cref="string"/>.</param>
        /// <param name="displayName">A string that shall only be used if there is no further information (on how to display a <see cref="string"/>).</param>
        /// <returns>The <see cref="string"/> to be used.</returns>
        public static string GetLocalizedStringOrDisplayName(this CultureInfo culture, string localizationKey, string displayName)
        {
            // The display name is used only when no key exists. With a key, the display name
            // serves as the hint, and a missing translation still yields "Key: ..." rather than
            // the display name.
            if (string.IsNullOrWhiteSpace(localizationKey))
            {
                return displayName;
            }

            return GetLocalizedStringForKeyWithHint(culture, localizationKey, displayName);
        }

        /// <summary>
        /// Formats the specified <paramref name="args"/> before using them with the <see cref="string"/> resulting from localization of the specified <paramref name="resourceKey"/> in the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="resourceKey">The .resx resource key representing the <see cref="string"/> to be localized. May not be <see langword="null"/>.</param>
        /// <param name="resourceKeyHint">Hint for better identification of missing resource keys.</param>
        /// <param name="args">An <see cref="Array"/> of <see cref="object"/>s that shall be placed within the localized <see cref="string"/>.</param>
        /// <returns>The localized <see cref="string"/> with placeholders filled with <paramref name="args"/> content.</returns>
        public static string GetLocalizedStringForFormatKeyWithHint(this CultureInfo culture, string resourceKey, string resourceKeyHint, params object[] args)
        {
            // The culture is resolved here once, so lookup and formatting use the same culture
            // even if the current culture changes in between.
            if (culture == null)
            {
                culture = LantavoLocalization.CurrentCulture.Culture;
            }

            // The null-coalesce is defensive only: GetLocalizedString never returns null. A
            // translated text whose placeholders do not match args makes string.Format throw.
            var format = LantavoLocalization.GetLocalizedString(culture, resourceKey, resourceKeyHint) ?? string.Empty;
            return Format(culture, format, args ?? Array.Empty<object>());
        }

        /// <summary>
        /// Formats the specified <paramref name="args"/> before using them with the <see cref="string"/> resulting from localization of the specified <paramref name="resourceKey"/> in the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/> for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="resourceKey">The .resx resource key representing the <see cref="string"/> to be localized. May not be <see langword="null"/>.</param>
        /// <param name="args">An <see cref="Array"/> of <see cref="object"/>s that shall be placed within the localized <see cref="string"/>.</param>
        /// <returns>The localized <see cref="string"/> with placeholders filled with <paramref name="args"/> content.</returns>
        [SuppressMessage("OptimumCode.Readability", "CR0705:AvoidDefaultParameterValues", Justification = "Scenario shall work.")]
        public static string GetLocalizedStringForFormatKey(this CultureInfo culture, string resourceKey, params object[] args)
        {
            return GetLocalizedStringForFormatKeyWithHint(culture, resourceKey, null, args);
        }

        /// <summary>
        /// Formats the value of specified <paramref name="format"/> string by replacing each format item with the textual representation of the corresponding objects' values at the specified <paramref name="culture"/>.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to use for formatting. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="format">The composite format <see cref="string"/>. May be <see langword="null"/>, which will cause this method to behave like <see cref="string.Empty"/> was passed instead.</param>
        /// <param name="args">The <see cref="object"/>s to format. May be <see langword="null"/>, which will cause this method to behave like an empty array was passed instead.</param>
        /// <returns>The formatted <see cref="string"/>.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Just pass the information.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Handled here within another tier.")]
        public static string Format(this CultureInfo culture, string format, params object[] args)
        {
            if (culture == null)
            {
                culture = LantavoLocalization.CurrentCulture.Culture;
            }

            return string.Format(culture, format ?? string.Empty, args ?? Array.Empty<object>());
        }

        /// <summary>
        /// Adds the messages for the specified <paramref name="code"/> to the specified <paramref name="messages"/>, localized if <paramref name="localizationKeyPrefix"/> is given.
        /// </summary>
        /// <param name="culture">The <see cref="CultureInfo"/> to determine the localized <see cref="string"/>s for. Uses <see cref="LantavoLocalization.CurrentCulture"/> if <see langword="null"/>.</param>
        /// <param name="messages">The collection to add the messages to. May not be <see langword="null"/>.</param>
        /// <param name="code">The code to create messages for.</param>
        /// <param name="prefix">The prefix of each code message.</param>
        /// <param name="splitCode">Determines whether each set bit of <paramref name="code"/> gets its own message.</param>
        /// <param name="localizationKeyPrefix">The prefix of the resource keys. May be <see langword="null"/>, which adds the plain code messages.</param>
        public static void AddLocalizedOpenApiCodeMessage(this CultureInfo culture, ICollection<string> messages, long code, char prefix, bool splitCode, string localizationKeyPrefix)
        {
            if (messages == null)
            {
                // messages is the only argument checked; a null culture means the current culture.
                throw new ArgumentNullException(nameof(messages));
            }

            if (localizationKeyPrefix != null)
            {
                // The key format "(P-1A)" is stripped of "(", ")" and "-", giving for example
                // prefix "Err" plus "P1A" = "ErrP1A". Hex "X" has no padding, so keys hold no
                // leading zeros.
                var resourceKeys = GetCodeList(code, prefix, splitCode, "X").Select(item => localizationKeyPrefix + item.Replace("(", string.Empty).Replace(")", string.Empty).Replace("-", string.Empty)).ToList();
                // The key prefix is applied after the code list is built, so one message is added
                // per code or per set bit, in bit order.
                foreach (var localizedMessage in resourceKeys.Select(culture.GetLocalizedStringForKey))
                {
                    messages.Add(localizedMessage);
                }
            }
            else
            {
                // Without a prefix, the plain messages are padded to 4 hex digits, for example
                // "(P-001A)".
                foreach (var message in GetCodeList(code, prefix, splitCode, "X4"))
                {
                    messages.Add(message);
                }
            }
        }

        /// <summary>
        /// Defines tracing used by all <see langword="extension"/> methods to provide useful access for debugging.
        /// </summary>
        /// <param name="traceAction"><see cref="Action{T1,T2,T3,T4}"/> performing the actual tracing. May be <see langword="null"/> which removes the tracing function. Remark: first parameter is the tracing level, second is exception-dedicated, third is the "format" and fourth containing remaining objects for "placement".</param>
        public static void DefineTracing(Action<LantavoLocalizationTracingLevel, Exception, string, object[]> traceAction)
        {
            LantavoCommonToolsForLocalization.DefineTracing(traceAction);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Not required here.")]
        [SuppressMessage("OptimumCode.Readability", "CR0667:DeclareClassesImplicitly", Justification = "This is for a specific format like \"(P-1234)\".")]
        private static IList<string> GetCodeList(long code, char prefix, bool splitCode, string hexFormat)
        {
            var messages = new List<string>();
            // A zero code adds no messages at all.
            if (code != 0)
            {
                // For example, prefix 'P', flag 16 and "X4" give "(P-0010)".
                var format = "({0}-{1:" + hexFormat + "})";
                if (splitCode)
                {
                    var currentFlags = code;
                    var currentFlag = 1L;
                    // Flags are taken from the lowest bit upward. For example, code 5 with "X"
                    // gives "(P-1)" and "(P-4)". A negative code is shifted as unsigned, so the
                    // sign bit is cleared and this loop ends.
                    while (currentFlags != 0)
                    {
                        if (currentFlags % 2 != 0)
                        {
                            messages.Add(string.Format(CultureInfo.InvariantCulture, format, prefix, currentFlag));
                        }

                        currentFlags = (long)((ulong)currentFlags >> 1);
                        currentFlag = currentFlag << 1;
                    }
                }
                else
                {
                    // Without splitting, the whole code forms one message. For example, code 26
                    // with "X4" gives "(P-001A)".
                    messages.Add(string.Format(CultureInfo.InvariantCulture, format, prefix, code));
                }
            }

            return messages;
        }
    }
}
