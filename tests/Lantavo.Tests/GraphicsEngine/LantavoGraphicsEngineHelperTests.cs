/*
 * Every test builds its input inline and checks exact numbers. A change to a helper's formula or
 * rounding therefore shows up as a value mismatch rather than a crash. The cases cover a quarter
 * and a half turn of a panel inside a 1000 × 500 area, a label with one blank hint, a 20 percent
 * black-point fraction, and the two ends, the middle and an out-of-range value of print-pattern
 * lightness.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using Xunit;

namespace Lantavo.Tests.GraphicsEngine
{
    /// <summary>The pure helpers of the graphics engine part: geometry, labels, print patterns.</summary>
    public class LantavoGraphicsEngineHelperTests
    {
        [Fact]
        public void PanelRectangleTurnsWithinItsArea()
        {
            var area = new LantavoMillimeterRectangle(0, 0, 1000, 500);
            var panel = new LantavoMillimeterRectangle(100, 50, 200, 100);

            // Trace for a 1000 × 500 area and a panel at (100, 50) with size 200 × 100. R90 swaps
            // width and height, gives left = 500 − (50 + 100) = 350 and top = 100. R180 gives left
            // = 1000 − (100 + 200) = 700 and top = 500 − (50 + 100) = 350.
            var r90 = panel.RotatePanelRectangle(area, LantavoRotation.R90);
            var r180 = panel.RotatePanelRectangle(area, LantavoRotation.R180);

            Assert.Equal((350.0, 100.0, 100.0, 200.0), (r90.Left, r90.Top, r90.Width, r90.Height));
            Assert.Equal((700.0, 350.0), (r180.Left, r180.Top));
            // A quarter turn maps to engine angle 270, not 90, while a half turn stays 180.
            Assert.Equal(270, LantavoRotation.R90.RotationToGffAngle());
            Assert.Equal(180, LantavoRotation.R180.RotationToGffAngle());
        }

        [Fact]
        public void TechnicalLabelListsTheSelectedHintsInFixedOrder()
        {
            // Three fields are selected, but the scanner hint is only blank. It is left out
            // without an empty slot, and the printer comes before the job title.
            var printObject = new LantavoPrintObject
            {
                TechnicalLabel = new LantavoTechnicalLabel { LabelFields = LantavoTechnicalLabelFields.JobTitle | LantavoTechnicalLabelFields.Printer | LantavoTechnicalLabelFields.Scanner },
                PrinterHint = "Printer 1",
                JobTitleHint = "Title",
                ScannerHint = "  "
            };

            Assert.Equal("Printer 1 | Title", printObject.GetTechnicalLabelText());
        }

        [Fact]
        public void FractionsMoveBlackAndWhiteTowardEachOther()
        {
            var filter = new LantavoFilterBlackWhitePoint();
            filter.SetDefaultBlackWhitePointValues(LantavoColorManagementColorSpace.Rgb);
            // A fraction of 20 lifts black from 0 to 20 percent of 255, which is 51, while white
            // stays 255. The gray variant gives the same pair.
            filter.BlackPoint.Fraction = 20;

            var (changed, black, white) = filter.CreateFractionedBlackWhiteColor();
            var (grayChanged, blackGray, whiteGray) = filter.CreateFractionedBlackWhiteGray();

            Assert.True(changed);
            Assert.Equal((short)51, black.ValueR);
            Assert.Equal((short)255, white.ValueB);
            Assert.True(grayChanged);
            Assert.Equal(((short)51, (short)255), (blackGray, whiteGray));
        }

        [Fact]
        public void PrintPatternDarkensWithLowerLightness()
        {
            var generator = new LantavoPrintPatternGenerator();

            // Lightness 0 sets all 64 pixel bits of the 8 × 8 pattern, and 1 clears them all.
            Assert.Equal("FF_FF_FF_FF_FF_FF_FF_FF", generator.GetPrintBWPatternAsString(0));
            Assert.Equal("00_00_00_00_00_00_00_00", generator.GetPrintBWPatternAsString(1));
            // Half lightness leaves exactly half of the 64 pixels set.
            var half = generator.GetPrintBWPattern(0.5);
            // Counts the set bits of each of the 8 pattern bytes.
            var set = 0;
            foreach (var b in half)
            {
                for (var i = 0; i < 8; i++)
                {
                    set += (b >> i) & 1;
                }
            }

            Assert.Equal(32, set);
            // Lightness outside 0 to 1 is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => generator.GetPrintBWPattern(1.5));
        }
    }
}
