/*
 * Checks localization lookups: button and key texts per culture with fallback to the neutral
 * resources, the "Key: " text for a missing key, enum resource key naming and text coverage,
 * listing and switching the current culture, and formatting and parsing of lengths and file sizes.
 */
using System;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Localization
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel; this matters because one test
    /// changes the global current culture.
    /// </summary>
    [Collection("Localization")]
    public class LocalizationTests
    {
        private static readonly CultureInfo English = CultureInfo.GetCultureInfo("en");
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

        [Fact]
        public void ButtonTextComesFromTheCultureAskedFor()
        {
            Assert.Equal("Cancel", English.GetLocalizedStringForButton(LantavoLocalizationButton.Cancel, LantavoLocalizationPurpose.Label, LantavoLocalizationContext.General));
            Assert.Equal("Abbrechen", German.GetLocalizedStringForButton(LantavoLocalizationButton.Cancel, LantavoLocalizationPurpose.Label, LantavoLocalizationContext.General));
            // A key that German does not translate falls back to the neutral resources.
            Assert.Equal("Connection attempts", German.GetLocalizedStringForKey("_EditorString_ConnectionAttempts"));
        }

        [Fact]
        public void MissingKeyShowsTheKey()
        {
            // A missing key comes back as "Key: " plus the key, the marker the coverage test below
            // searches for.
            Assert.Equal("Key: NoSuchKey_Anywhere_Label", English.GetLocalizedStringForKey("NoSuchKey_Anywhere_Label"));
        }

        [Fact]
        public void EnumKeyDropsTheWholeProductPrefix()
        {
            // The key is the enum type name without its "Lantavo" prefix, then the value and the
            // purpose; the General context adds nothing.
            Assert.Equal("LocalizationButton_Cancel_Name", LantavoLocalization.GetResourceKeyForEnum(LantavoLocalizationButton.Cancel, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General));
        }

        [Fact]
        public void EveryValueOfTheEnumsShownByNameHasItsText()
        {
            // Values with several names (aliases) take the name that has a resource key.
            var shownByName = new[] { typeof(LantavoRotation), typeof(LantavoScaleBy), typeof(LantavoColorMode), typeof(LantavoProcessingStatuses), typeof(LantavoAnchorPage), typeof(LantavoAnchorRoll), typeof(LantavoCorner), typeof(LantavoColorManagementColorSpace) };
            // Looks up every value of each type in both cultures and keeps only the texts that
            // start with "Key: ", meaning no resource was found.
            var missing = shownByName.SelectMany(t => Enum.GetValues(t).Cast<Enum>())
                .SelectMany(v => new[] { English, German }.Select(c => c.GetLocalizedStringForEnum(v, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General)))
                .Where(text => text.StartsWith("Key: ", StringComparison.Ordinal)).ToList();
            Assert.Empty(missing);
            // The text may differ from the value's name: Rotation90 is shown as "Rotate90".
            Assert.Equal("Rotate90", English.GetLocalizedStringForEnum(LantavoRotation.Rotation90, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General));
            Assert.Equal("Automatisch", German.GetLocalizedStringForEnum(LantavoRotation.Auto, LantavoLocalizationPurpose.Name, LantavoLocalizationContext.General));
        }

        [Fact]
        public void CulturesAreListedAndSwitched()
        {
            Assert.Contains(LantavoLocalization.AvailableCultures, c => c.Culture.Name == "de");
            Assert.Contains(LantavoLocalization.AvailableCultures, c => c.Culture.Name == "en");
            Assert.DoesNotContain(LantavoLocalization.AvailableCultures, c => c.Culture.Equals(CultureInfo.InvariantCulture));
            var before = LantavoLocalization.CurrentCulture;
            try
            {
                Assert.True(LantavoLocalization.SetCurrentCulture("de-AT", true));
                // "de-AT" is not listed itself and resolves to the listed "de" culture.
                Assert.Equal("de", LantavoLocalization.CurrentCulture.Culture.Name);
                Assert.False(LantavoLocalization.CurrentCulture.IsImperial);
                Assert.False(LantavoLocalization.SetCurrentCulture("de-AT", false));
                // A null culture name returns null rather than false.
                Assert.Null(LantavoLocalization.SetCurrentCulture((string)null, true));
                // Setting a culture that is not listed throws.
                Assert.Throws<ArgumentException>(() => LantavoLocalization.CurrentCulture = new LantavoCultureWrapper(CultureInfo.GetCultureInfo("fr")));
            }
            finally
            {
                // Restored in finally because the current culture is global state shared by other
                // tests.
                LantavoLocalization.CurrentCulture = before;
            }
        }

        [Fact]
        public void LengthsAreConvertedAndFormatted()
        {
            var us = CultureInfo.GetCultureInfo("en-US");
            // 50.8 mm is exactly 2 inches, shown with two decimals and the double prime sign.
            Assert.Equal("2.00″", LantavoConversionTools.MakeLengthString(us, LantavoUnitsInfo.InchBased, false, 50.8));
            // 1500 mm is shown as 1,5 m, with the German decimal comma.
            Assert.Equal("1,5 m", LantavoConversionTools.MakeLargeLengthString(German, LantavoUnitsInfo.MillimeterBased, false, 1500));
            // 1025 bytes is just over 1 KB and is shown rounded up to 2 KB.
            Assert.Equal("2 KB", LantavoConversionTools.MakeFileSizeString(us, 1025));
            Assert.Equal(25.4, LantavoUnitsInfo.InchBased.Length.ParseValueStringToStandard("1″", us), 6);
        }

        [Fact]
        public void ParsingRejectsWhatTheUnitDoesNotAllow()
        {
            // A fractional KB value is rejected with a FormatException.
            Assert.Throws<FormatException>(() => LantavoConversionTools.ParseFileSizeString("1.5 KB"));
            Assert.False(LantavoConversionTools.TryParseLengthString("twelve", out var standard));
            // A failed parse leaves the out value at 0.
            Assert.Equal(0d, standard);
        }
    }
}
