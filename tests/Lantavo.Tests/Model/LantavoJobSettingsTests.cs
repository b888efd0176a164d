/*
 * Exercises job-setting model types through their public members and asserts what they do. It
 * covers simple checks that warn, can have a warning ignored or be switched off, and report into a
 * named collection, and preference collections that call an update callback when a check is
 * switched. It also covers output presets that build graphics-engine parameter strings,
 * print-quality filter chains, feeder info that matches loaded media against a list, stacked
 * rectangles that clip an image, and e-mail and folding settings. Each test builds its own
 * objects, so no state is shared and the tests can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Model
{
    /// <summary>Job settings (014): validation checks and preferences, output, quality, feeder, layout.</summary>
    public class LantavoJobSettingsTests
    {
        [Fact]
        public void AnIgnoredWarningBecomesInfoAndADisabledCheckIsOk()
        {
            var info = new LantavoSimpleCheckResultInformation("Clipped by the printer margins", "_Clipped");
            var check = new LantavoSimpleCheckClippingInPrinterMargins("Margins", "_Off", "Margins (panels)", "_On",
                new Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> { { LantavoSimpleCheckResult.Warning, info } }, true)
            {
                // A left border of 5 is greater than 0, so Function returns Warning; an all-zero
                // border would give Ok.
                Function = border => border.Left > 0 || border.Right > 0 ? LantavoSimpleCheckResult.Warning : LantavoSimpleCheckResult.Ok,
                Data = new LantavoMillimeterBorderPlain(5, 0, 0, 0),
                Enabled = true,
            };
            // The collection's element name "Page 1" shows up inside ResultString, as the later
            // asserts check.
            var page = new LantavoSimpleCheckCollection(owner: null, elementName: "Page 1");
            page.Add(check);

            // Update runs Function on Data; Result is only asserted after this call.
            check.Update();
            Assert.Equal(LantavoSimpleCheckResult.Warning, check.Result);
            Assert.True(check.CanIgnoreWarning);
            Assert.Same(info, check.ResultInformation);
            Assert.StartsWith("Warning: Page 1: Margins-", check.ResultString);

            // Setting IgnoreWarning turns Warning into Info without another Update, and the string
            // prefix changes from "Warning:" to "Ignored:".
            check.IgnoreWarning = true;
            Assert.Equal(LantavoSimpleCheckResult.Info, check.Result);
            Assert.StartsWith("Ignored: Page 1: Margins", check.ResultString);

            // Disabling the check gives Ok for the check and also for the page collection that
            // holds it.
            check.Enabled = false;
            Assert.Equal(LantavoSimpleCheckResult.Ok, check.Result);
            Assert.Equal(LantavoSimpleCheckResult.Ok, page.Result);
        }

        [Fact]
        public void AWarningForNewDataShowsTheNewData()
        {
            // Function always returns Warning here, so only Data differs between the two updates.
            var check = new LantavoSimpleCheckClippingInPrinterMargins("Margins", "_Off", "Margins (panels)", "_On",
                new Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation>(), true)
            {
                Function = border => LantavoSimpleCheckResult.Warning,
                Data = new LantavoMillimeterBorderPlain(5, 0, 0, 0),
                Enabled = true,
            };
            check.Update();

            // After a 7 mm left border replaces the 5 mm one and Update runs, ResultString must
            // end with the new Data's text rather than the old.
            check.Data = new LantavoMillimeterBorderPlain(7, 0, 0, 0);
            check.Update();
            Assert.EndsWith(check.Data.ToString(), check.ResultString);
        }

        [Fact]
        public void SwitchingAPreferenceRunsItsUpdateAction()
        {
            // Both preferences send their update value to this one list, so its contents show
            // which callbacks fired.
            var switched = new List<bool>();
            var preferences = new LantavoPreferenceCollection(true);
            preferences.Add(LantavoPreferenceFactory.CreateSimpleCheckMediaFixedPreference(true, switched.Add));
            // The missing-fonts preference starts disabled, so only the media-fixed one makes
            // AnyActive true.
            preferences.Add(LantavoPreferenceFactory.CreateSimpleCheckMissingFontsPreference(false, switched.Add));

            Assert.True(preferences.AnyActive);
            // Switching through GetValue by check type calls only the media-fixed callback, once,
            // with false, and leaves no preference active.
            preferences.GetValue(typeof(LantavoSimpleCheckMediaFixed)).Enabled = false;

            Assert.Equal(new[] { false }, switched);
            Assert.False(preferences.AnyActive);
            Assert.True(preferences.Exist(typeof(LantavoSimpleCheckMissingFonts)));
            // A second preference for a check type already in the collection is rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => preferences.Add(LantavoPreferenceFactory.CreateSimpleCheckMediaFixedPreference(true, null)));
        }

        [Fact]
        public void PdfOutputGivesTheEngineParametersPerColorDepth()
        {
            var preset = new LantavoFileFormatOutputPreset();
            // ResetToDefault with Pdf sets the Pdf icon key and the parameters below: Color gets
            // JPG packing at quality 80, Bilevel gets RLC packing with no quality, and both carry
            // access 60.
            preset.Setting.ResetToDefault(LantavoImageDataOutputFormat.Pdf);

            Assert.Equal(LantavoOutputFileTypeIconKey.Pdf, preset.IconKey);
            Assert.Equal("/pack=JPG /quality=80 /access=60", preset.Setting.GetGraphicsEngineParameter(LantavoColorDepths.Color));
            Assert.Equal("/pack=RLC /access=60", preset.Setting.GetGraphicsEngineParameter(LantavoColorDepths.Bilevel));
            // All is not a single depth, and asking for its parameter throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => preset.Setting.GetGraphicsEngineParameter(LantavoColorDepths.All));
        }

        [Fact]
        public void ACopiedOutputSettingGivesTheSameEngineParameters()
        {
            var pdf = new LantavoFileFormatOutputSetting();
            pdf.ResetToDefault(LantavoImageDataOutputFormat.Pdf);

            // The copy constructor is checked through the Color parameter string it produces.
            var copy = new LantavoFileFormatOutputSetting(pdf);
            Assert.Equal(pdf.GetGraphicsEngineParameter(LantavoColorDepths.Color), copy.GetGraphicsEngineParameter(LantavoColorDepths.Color));
        }

        [Fact]
        public void PresetCopiesCompareEqualButNotAfterAChange()
        {
            // DisplayName and UserSid get values so the copy has non-default content to carry
            // over.
            var preset = new LantavoFileFormatOutputPreset { DisplayName = "PDF", UserSid = "S-1" };
            preset.Setting.ResetToDefault(LantavoImageDataOutputFormat.Pdf);
            var copy = new LantavoFileFormatOutputPreset();
            Assert.True(copy.CopyContentFrom(preset, ignoreId: false));

            Assert.True(copy.ContentEquals(preset));
            // Changing one nested flag under Setting.Title is enough to make ContentEquals false,
            // so the comparison reaches that deep.
            copy.Setting.Title.ConfirmOnSubmission = false;
            Assert.False(copy.ContentEquals(preset));
            Assert.False(copy.CopyContentFrom(null, false));
        }

        [Fact]
        public void BlackPrintQualityComparesOnlyTheBlackFilterChain()
        {
            // CreateFilters builds the filter chains; copy b then gets an extra grey correction in
            // its RGB chain only.
            var a = new LantavoPrintQualitySetting { ColorMode = LantavoColorMode.Black };
            a.CreateFilters();
            var b = new LantavoPrintQualitySetting(a);
            b.FilterChainRgb.GreyCorrection.GreyCorrections.Add(new LantavoGreyCorrection());

            // In Black mode the two still compare equal, so the RGB chain is left out of the
            // comparison.
            Assert.True(a.ContentEquals(b));
            a.ColorMode = b.ColorMode = LantavoColorMode.Color;
            // With Color mode and RGB color space the RGB chain is compared, and b's extra
            // correction makes the two differ.
            a.ColorManagementColorSpace = b.ColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb;
            Assert.False(a.ContentEquals(b));
        }

        [Fact]
        public void WalkingAPrintQualitySettingRelatesItWithEachFilterChain()
        {
            var setting = new LantavoPrintQualitySetting();
            setting.CreateFilters();
            var pairs = new List<(ILantavoJobDefinitionEntity, ILantavoJobDefinitionEntity)>();

            // Only the parent/child callback is given; each visited pair is recorded.
            setting.CallOnObjectGraph(null, (parent, child) => pairs.Add((parent, child)), null, null);

            // Keeping only pairs whose parent is the setting, the five chains must come in exactly
            // this order: gray, black, RGB, CMYK, Lab.
            Assert.Equal(new ILantavoJobDefinitionEntity[] { setting.FilterChainGray, setting.FilterChainBlack, setting.FilterChainRgb, setting.FilterChainCmyk, setting.FilterChainLab },
                pairs.Where(x => x.Item1 == setting).Select(x => x.Item2));
        }

        [Fact]
        public void FeederInfoSelectsTheLoadedMediaAmongTheCompatibleOnes()
        {
            // An installed roll feeder with media id "2" and type "coated" loaded.
            var feeder = new LantavoFeeder { Type = LantavoFeederType.Roll };
            feeder.Installed.Installed = true;
            feeder.LoadedMedia.MediaIdBidi.MediaId = "2";
            feeder.LoadedMedia.MediaTypeBidi.MediaTypeParameter = "coated";
            // Three subsets: id 1 plain, id 2 coated, and id 3 with no media type.
            var media = new List<LantavoMediaInfoSubset>
            {
                new LantavoMediaInfoSubset { Identifier = new LantavoMediaIdentifier(1, 1, 1), MediaType = new LantavoMediaType { MediaTypeParameter = "plain" } },
                new LantavoMediaInfoSubset { Identifier = new LantavoMediaIdentifier(2, 1, 1), MediaType = new LantavoMediaType { MediaTypeParameter = "coated" } },
                new LantavoMediaInfoSubset { Identifier = new LantavoMediaIdentifier(3, 1, 1), MediaType = null },
            };

            var info = new LantavoFeederInfo(feeder, media, null, new[] { new LantavoMediaSize { Id = 1, X = 914, CutType = LantavoMediaCutType.Roll } });

            // Only id 2 matches both the loaded id and "coated", so it is selected and is the
            // single selectable entry; the plain and null-type ones are left out.
            Assert.True(info.ComplyWithMediaType);
            Assert.Same(media[1], info.SelectedMediaInfoSubset);
            Assert.Single(info.SelectableMediaInfoSubsets);
            Assert.Equal("2", info.Restorables().SelectedMediaId);
        }

        [Fact]
        public void ApplyingACustomFeederSizeKeepsItsValues()
        {
            var feeder = new LantavoFeeder { Type = LantavoFeederType.Roll };
            feeder.Installed.Installed = true;
            feeder.LoadedMedia.MediaSize.Id = 1;
            feeder.LoadedMedia.MediaSize.X = 914;
            // The loaded size (Id 1, width 914) matches the only known size.
            var info = new LantavoFeederInfo(feeder, null, null, new[] { new LantavoMediaSize { Id = 1, X = 914, CutType = LantavoMediaCutType.Roll } });
            // A custom size with Id -3 and 420 by 600 that is not in the size list.
            info.SelectedSize = new LantavoMediaSize { Id = -3, X = 420, Y = 600, PrinterSpecificId = "custom" };

            // Cleanup(true) returns true and writes all four values of the selected size back into
            // the feeder's loaded media size.
            Assert.True(info.Cleanup(true));

            Assert.Equal((-3, 420d, 600d, "custom"), (feeder.LoadedMedia.MediaSize.Id, feeder.LoadedMedia.MediaSize.X, feeder.LoadedMedia.MediaSize.Y, feeder.LoadedMedia.MediaSize.PrinterSpecificId));
        }

        [Fact]
        public void StackedRectanglesClipTheImageToTheMedia()
        {
            var stack = new LantavoMillimeterStackedRectangles();
            // All five outer rectangles get the same 600 by 800 area, so whichever index serves as
            // the reference gives the same bounds.
            foreach (var rectangle in new[] { stack.TotalMediaRectangle, stack.PrintableMediaRectangle, stack.OutputPageRectangle, stack.PlacementPageRectangle, stack.ScalingPageRectangle })
            {
                rectangle.CopyContent(new LantavoMillimeterRectangle(0, 0, 600, 800));
            }
            // The image starts 50 mm left of the media edge; the inked area starts at 0.
            stack.ImageRectangle.CopyContent(new LantavoMillimeterRectangle(-50, 100, 400, 500));
            stack.InkedRectangle.CopyContent(new LantavoMillimeterRectangle(0, 100, 350, 500));
            stack.IsCutSheetMode = true;

            stack.FinalizeCalculation(LantavoAnchorRoll.Left, LantavoMillimeterStackedRectangles.TOTAL_MEDIA_RECTANGLE_INDEX, true, 0);

            // The image is cut off at the media edge: Left becomes 0 and Width 350, while
            // ImageBorder keeps the original -50 offset.
            Assert.Equal(0, stack.ImageRectangle.Left);
            Assert.Equal(350, stack.ImageRectangle.Width);
            Assert.Equal(-50, stack.ImageBorder.Left);
            // An Undefined anchor is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => stack.FinalizeCalculation(LantavoAnchorRoll.Undefined, 0, true, 0));
        }

        [Fact]
        public void ScalingANewStackStartsFromFactorOne()
        {
            var stack = new LantavoMillimeterStackedRectangles();
            // A new stack starts at factor 1, so scaling by 0.5 gives 1 × 0.5 = 0.5.
            stack.Scale(LantavoMillimeterStackedRectangles.IMAGE_RECTANGLE_INDEX, 0.5);

            Assert.Equal(0.5, stack.TotalScalingFactor);
        }

        [Fact]
        public void AnEMailPrintSettingNeedsItsServerAndAPasswordWhenEncrypted()
        {
            // POP3 with no connection security on port 110, plus server, user, address and polling
            // interval, passes IsValid.
            var setting = new LantavoEmailPrintSetting
            {
                ServerType = LantavoEmailSendServerType.POP3,
                ConnectionSecurityType = LantavoEmailSendConnectionSecurityType.None,
                PortNumber = 110,
                ServerName = "127.0.0.1",
                UserName = "print",
                EmailAddress = "print@example.org",
                PollingInterval = 5,
            };
            Assert.True(setting.IsValid());

            // No password was set, and switching to SSL_TLS makes IsValid return false.
            setting.ConnectionSecurityType = LantavoEmailSendConnectionSecurityType.SSL_TLS;
            Assert.False(setting.IsValid());

            var copy = new LantavoEmailPrintSetting(setting);
            Assert.True(copy.ContentEquals(setting));
            // Scale maps to "Zoom" although the test never set it, so the value comes from the
            // copy constructor or its defaults.
            Assert.Equal("Zoom", copy.EmailSendCustomKeywordDictionary[LantavoEmailSendCustomKeyword.Scale].Value);
        }

        [Fact]
        public void FoldingPresetsCompareTheirMappingsInOrder()
        {
            var preset = new LantavoFoldingPreset { DisplayName = "Fold", DoFolding = true };
            // Two mappings in this order: 914 to program 1, then 610 to program 2.
            preset.RollWidthMappings.Add(new LantavoRollWidthMapping { RollWidth = 914, FoldingProgramNumber = 1 });
            preset.RollWidthMappings.Add(new LantavoRollWidthMapping { RollWidth = 610, FoldingProgramNumber = 2 });
            var copy = new LantavoFoldingPreset();
            copy.CopyContentFrom(preset, ignoreId: false);

            Assert.True(copy.ValueEquals(preset, false, false));
            // Changing the first mapping on the copy breaks equality, so the copy holds its own
            // mapping objects rather than sharing the preset's.
            copy.RollWidthMappings.First().FoldingProgramNumber = 3;
            Assert.False(copy.ValueEquals(preset, false, false));
            // Comparing the changed copy with itself stays true.
            Assert.True(copy.ValueEquals(copy, false, false));
        }
    }
}
