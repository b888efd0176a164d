using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine {
    /// <summary>Provides extension methods for PIM job definition objects: <see cref="LantavoPrintObject" /></summary>
    public static class LantavoJobExtensions {
        #region Fields

        /// <summary>
        /// Default grey values for black and white, used when a grey point is -1 and as the
        /// reference for whether fractioning changed anything.
        /// </summary>
        private const short _preGreyBlack = 0x00;
        private const short _pureGreyWhite = 0xFF;

        #endregion

        #region Methods

        /// <summary>
        /// Rotates the given <paramref name="panelRectangle"/> based on the desired <paramref name="rotation"/> and given <paramref name="areaRectangle"/>.
        /// </summary>
        /// <param name="panelRectangle">The panel rectangle to be rotated.</param>
        /// <param name="areaRectangle">The area rectangle which defines the system of coordinate.</param>
        /// <param name="rotation">The rotation to apply.</param>
        /// <returns>A new rotated panel rectangle.</returns>
        public static LantavoMillimeterRectangle RotatePanelRectangle(this LantavoMillimeterRectangle panelRectangle, LantavoMillimeterRectangle areaRectangle, LantavoRotation rotation) {
            // The area rectangle supplies the size of the coordinate system; only its size, not
            // its position, goes into the results.
            if (panelRectangle == null) {
                throw new ArgumentNullException("panelRectangle");
            }
            if (areaRectangle == null) {
                throw new ArgumentNullException("areaRectangle");
            }

            switch (rotation) {
            case LantavoRotation.R0:
                return panelRectangle;
            case LantavoRotation.R180:
                // Turning by 180 degrees mirrors the panel inside the area: with an area 1000 mm
                // wide, a panel at left 100 and 200 mm wide lands at 1000 - 100 - 200 = 700. Top
                // is worked out the same way.
                return new LantavoMillimeterRectangle(
                    areaRectangle.Size.Width - panelRectangle.Position.Left - panelRectangle.Size.Width,
                    areaRectangle.Size.Height - panelRectangle.Position.Top - panelRectangle.Size.Height,
                    panelRectangle.Size.Width,
                    panelRectangle.Size.Height);
            case LantavoRotation.R90:
                // For 90 and 270 degrees width and height swap. The new left is measured from the
                // area's bottom edge, so an area 500 mm high and a panel at top 50 and 100 mm high
                // give a left of 350.
                return new LantavoMillimeterRectangle(
                    areaRectangle.Size.Height - panelRectangle.Position.Top - panelRectangle.Size.Height,
                    panelRectangle.Position.Left,
                    panelRectangle.Size.Height,
                    panelRectangle.Size.Width);
            case LantavoRotation.R270:
                return new LantavoMillimeterRectangle(
                    panelRectangle.Position.Top,
                    areaRectangle.Size.Width - panelRectangle.Position.Left - panelRectangle.Size.Width,
                    panelRectangle.Size.Height,
                    panelRectangle.Size.Width);
            default:
                // An unknown value is traced and the panel is returned unrotated, not thrown, so
                // the caller goes on with the original geometry.
                LantavoTracer.TraceThisCannotHappen("Invalid rotation {0}", rotation);
                return panelRectangle;
            }
        }

        /// <summary>
        /// Gets the render resolution <see cref="LantavoResolution"/>>, either from the resolution of the print file or from
        /// the settings of the print mode version.
        /// </summary>
        /// <param name="printObject">The print object which to get the result from.</param>
        /// <returns>The resulting print resolution <see cref="LantavoResolution"/>.</returns>
        public static LantavoResolution GetEffectiveRenderResolution(this LantavoPrintObject printObject) {
            if (printObject == null) {
                throw new ArgumentNullException("printObject");
            }
            LantavoResolution result;
            if (printObject.FileType == LantavoFileType.TIFF ||
                printObject.FileType == LantavoFileType.TIFF_WRONGHEADER) {
                // A TIFF keeps its own resolution. This cast assumes the page detail of a TIFF
                // print object is always a raster page detail; any other type throws
                // InvalidCastException.
                result = ((LantavoRasterPageDetail)printObject.PageDetail).Resolution;
            }
            else {
                // Other file types render at the print mode DPI times the scaling, e.g. 300 DPI at
                // scaling 2 gives 600 DPI in both directions.
                result = new LantavoResolution(printObject.MediaPrintModeVersionPath.PrintModeVersion.RenderDpi);
                result.HorizontalDpi *= printObject.Scaling;
                result.VerticalDpi *= printObject.Scaling;
            }
            return result;
        }

        /// <summary>
        /// Gets the define text to be used for the technical label of the <paramref name="printObject"/>.
        /// </summary>
        /// <param name="printObject">The print object where to get the labels from.</param>
        /// <returns>A string containing concatenated labels.</returns>
        public static string GetTechnicalLabelText(this LantavoPrintObject printObject) {
            if (printObject == null) {
                throw new ArgumentNullException("printObject");
            }
            var result = new List<string>();
            var fields = printObject.TechnicalLabel.LabelFields;
            if (fields.HasFlag(LantavoTechnicalLabelFields.Time)) {
                // The time is taken when the label is built, not when the job was created, so each
                // call can give a different text.
                result.Add(DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.Program) && !string.IsNullOrWhiteSpace(printObject.ProgramNameHint)) {
                result.Add(printObject.ProgramNameHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.ProgramVersion) && !string.IsNullOrWhiteSpace(printObject.ProgramVersionHint)) {
                result.Add(printObject.ProgramVersionHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.SourceResolution) && !string.IsNullOrWhiteSpace(printObject.SourceDpiHint)) {
                result.Add(printObject.SourceDpiHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.OutputResolution) && !string.IsNullOrWhiteSpace(printObject.OutputDpiHint)) {
                result.Add(printObject.OutputDpiHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.Scanner) && !string.IsNullOrWhiteSpace(printObject.ScannerHint)) {
                result.Add(printObject.ScannerHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.Printer) && !string.IsNullOrWhiteSpace(printObject.PrinterHint)) {
                result.Add(printObject.PrinterHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.Filter) && !string.IsNullOrWhiteSpace(printObject.FilterHint)) {
                result.Add(printObject.FilterHint);
            }
            // These two use IsNullOrEmpty instead of IsNullOrWhiteSpace, so a hint made only of
            // spaces is still added here.
            if (fields.HasFlag(LantavoTechnicalLabelFields.ColorManagement) && !string.IsNullOrEmpty(printObject.ColorManagementHint)) {
                result.Add(printObject.ColorManagementHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.Scale) && !string.IsNullOrEmpty(printObject.ScaleHint)) {
                result.Add(printObject.ScaleHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.Workstation) && !string.IsNullOrWhiteSpace(printObject.WorkstationHint)) {
                result.Add(printObject.WorkstationHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.JobId) && !string.IsNullOrWhiteSpace(printObject.JobNumberHint)) {
                result.Add(printObject.JobNumberHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.JobOwner) && !string.IsNullOrWhiteSpace(printObject.JobOwnerHint)) {
                result.Add(printObject.JobOwnerHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.JobTitle) && !string.IsNullOrWhiteSpace(printObject.JobTitleHint)) {
                result.Add(printObject.JobTitleHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.FileSpecificPreset) && !string.IsNullOrWhiteSpace(printObject.FileSpecificPresetHint)) {
                result.Add(printObject.FileSpecificPresetHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.Accounting) && !string.IsNullOrWhiteSpace(printObject.AccountingHint)) {
                result.Add(printObject.AccountingHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.PageSetCopyNumber) && !string.IsNullOrWhiteSpace(printObject.PageSetCopyNumberHint)) {
                result.Add(printObject.PageSetCopyNumberHint);
            }
            if (fields.HasFlag(LantavoTechnicalLabelFields.FileName) && !string.IsNullOrWhiteSpace(printObject.FileNameHint)) {
                result.Add(printObject.FileNameHint);
            }

            // Field order is fixed by the order of the checks above, not by the flag values. No
            // selected fields gives an empty string.
            return string.Join(" | ", result);
        }

        /// <summary>
        /// Converts a descreen value given in percent to a descreen strength used by some printers.
        /// </summary>
        /// <param name="value">The descreen value given in percent.</param>
        /// <returns>The value for <see cref="LantavoFilterDescreen.Strength"/>.</returns>
        public static double DescreenValueToStrength(this double value) {
            // Maps percent linearly: -100 gives 0, 0 gives 20 and 100 gives 40.
            return (value + 100.0) * 0.2;
        }

        /// <summary>
        /// Converts a <see cref="LantavoRotation"/> into an angle understood by the GFF.
        /// </summary>
        /// <param name="rotation">The <see cref="LantavoRotation"/>to apply.</param>
        /// <returns>The GFF angle.</returns>
        public static int RotationToGffAngle(this LantavoRotation rotation) {
            int angle;
            switch (rotation) {
            case LantavoRotation.R0:
                angle = 0;
                break;
            case LantavoRotation.R90:
                angle = 90;
                break;
            case LantavoRotation.R180:
                angle = 180;
                break;
            case LantavoRotation.R270:
                angle = 270;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(rotation), rotation, "Only fixed rotation values possible.");
            }

            // The GFF counts angles the other way: R90 becomes 270 and R270 becomes 90; 0 and 180
            // stay the same because of the modulo.
            return (360 - angle) % 360;
        }

        /// <summary>
        /// Gets the GFF integer/pixel represenation of a <see cref="LantavoPostscriptMinLineWidth"/> configuration.
        /// </summary>
        /// <param name="postscriptMinimumLineWidth">A <see cref="LantavoPostscriptMinLineWidth"/> constant.</param>
        /// <returns>The GFF integer/pixel represenation.</returns>
        public static int PostscriptMinimumLineWidthToPixel(this LantavoPostscriptMinLineWidth postscriptMinimumLineWidth) {
            int result;
            switch (postscriptMinimumLineWidth) {
            case LantavoPostscriptMinLineWidth.Line1Pixel:
                result = 1;
                break;
            case LantavoPostscriptMinLineWidth.Line2Pixel:
                result = 2;
                break;
            case LantavoPostscriptMinLineWidth.Line3Pixel:
                result = 3;
                break;
            default:
                // Any other setting maps to 0 pixels, which also gives 0 mm in
                // PostscriptMinimumLineWidthToMillimeter.
                result = 0;
                break;
            }
            return result;
        }

        /// <summary>
        /// Gets the GFF integer/millimeter represenation of a <see cref="LantavoPostscriptMinLineWidth"/> configuration.
        /// </summary>
        /// <param name="postscriptMinimumLineWidth">A <see cref="LantavoPostscriptMinLineWidth"/> constant.</param>
        /// <param name="resolution">The resolution to use for converting.</param>
        /// <returns>The GFF integer/millimeter represenation.</returns>
        public static double PostscriptMinimumLineWidthToMillimeter(this LantavoPostscriptMinLineWidth postscriptMinimumLineWidth, double resolution) {
            double result;
            // A resolution of zero or less would make the pixel to millimetre conversion
            // meaningless, so 0 is returned instead.
            if (resolution > 0) {
                result = Convert.ToInt64(postscriptMinimumLineWidth.PostscriptMinimumLineWidthToPixel()).FromPixelToMillimeter(resolution);
            }
            else {
                result = 0;
            }

            return result;
        }

        /// <summary>Converts the gamma index used by the LAP controller into a gamma value.</summary>
        /// <param name="value">Gamma index used by LAP.</param>
        /// <returns>A value standing for gamma.</returns>
        public static double LabGammaIndexToValue(this short value) {
            // The index is negated and scaled by 0.1 before conversion, so index 5 is passed on as
            // -0.5.
            return LantavoPrinterGamma.ModifiedGamma2Gamma(0.1 * -value);
        }

        /// <summary>Converts a given contrast value into a contrast index (used by the LAP controller).</summary>
        /// <param name="value">The contrast value in percent.</param>
        /// <returns>The contrast index.</returns>
        public static double LabSetContrastToIndex(this double value) {
            // Exponential mapping: 0 percent gives 1.0, 10 gives 1.5 and 20 gives 2.25.
            return Math.Pow(1.5, (0.1 * value));
        }

        private static short CalculateBlackWhiteFraction(short value1, short value2, double fraction) {
            // Linear blend of value1 toward value2, rounded: 0 and 255 with a fraction of 0.2 give
            // 51. A fraction outside 0..1 can give a result outside the range of the inputs.
            return Convert.ToInt16(Math.Round(value1 * (1.0 - fraction) + value2 * fraction));
        }

        private static LantavoRgbColorValue CreateFractionedRgbColorValue(LantavoRgbColorValue colorValue1, LantavoRgbColorValue colorValue2, double fraction) {
            return new LantavoRgbColorValue(CalculateBlackWhiteFraction(colorValue1.ValueR, colorValue2.ValueR, fraction),
                CalculateBlackWhiteFraction(colorValue1.ValueG, colorValue2.ValueG, fraction),
                CalculateBlackWhiteFraction(colorValue1.ValueB, colorValue2.ValueB, fraction));
        }

        private static bool CreateFractionedBlackWhite(out LantavoRgbColorValue fractionedBlackRgbColorValue, out LantavoRgbColorValue fractionedWhiteRgbColorValue,
                LantavoColorQuad blackRgbColorQuad, LantavoColorQuad whiteRgbColorQuad, double blackFraction100based, double whiteFraction100based,
                LantavoRgbColorValue defaultBlackRgbColorValue, LantavoRgbColorValue defaultWhiteRgbColorValue) {
            // A null colour quad yields null here, and the fraction step below then fails on it,
            // so both quads must be set.
            var actBlackRgbColorValue = blackRgbColorQuad.CreateRgbColorValueFromColorQuad(defaultBlackRgbColorValue);
            var actWhiteRgbColorValue = whiteRgbColorQuad.CreateRgbColorValueFromColorQuad(defaultWhiteRgbColorValue);
            // Each point moves toward the other by its own percent, e.g. a black fraction of 10
            // moves black a tenth of the way to white.
            fractionedBlackRgbColorValue = CreateFractionedRgbColorValue(actBlackRgbColorValue, actWhiteRgbColorValue, 0.01 * blackFraction100based);
            fractionedWhiteRgbColorValue = CreateFractionedRgbColorValue(actWhiteRgbColorValue, actBlackRgbColorValue, 0.01 * whiteFraction100based);
            // Ensure the projected color do not reach white or black so the filter does not lose precision
            fractionedBlackRgbColorValue.ValueR = Math.Min((short)0xFE, fractionedBlackRgbColorValue.ValueR);
            // Black stays at most 0xFE and white at least black + 1, so each channel keeps white
            // strictly above black even after clamping.
            fractionedBlackRgbColorValue.ValueG = Math.Min((short)0xFE, fractionedBlackRgbColorValue.ValueG);
            fractionedBlackRgbColorValue.ValueB = Math.Min((short)0xFE, fractionedBlackRgbColorValue.ValueB);
            fractionedWhiteRgbColorValue.ValueR = Math.Max((short)(fractionedBlackRgbColorValue.ValueR + 1), fractionedWhiteRgbColorValue.ValueR);
            fractionedWhiteRgbColorValue.ValueG = Math.Max((short)(fractionedBlackRgbColorValue.ValueG + 1), fractionedWhiteRgbColorValue.ValueG);
            fractionedWhiteRgbColorValue.ValueB = Math.Max((short)(fractionedBlackRgbColorValue.ValueB + 1), fractionedWhiteRgbColorValue.ValueB);
            
            // True only when the result differs from pure black or pure white, i.e. when the
            // filter actually has an effect.
            return !fractionedBlackRgbColorValue.ValueEquals(defaultBlackRgbColorValue, true) ||
                   !fractionedWhiteRgbColorValue.ValueEquals(defaultWhiteRgbColorValue, true);
        }

        private static readonly LantavoRgbColorValue _pureRgbBlack = new LantavoRgbColorValue(0x00, 0x00, 0x00);
        private static readonly LantavoRgbColorValue _pureRgbWhite = new LantavoRgbColorValue(0xFF, 0xFF, 0xFF);

        /// <summary>
        /// Creates colors that represent black and white according to the fraction values from the <c>blackPoint</c> and
        /// <c>whitePoint</c> of the <see cref="LantavoFilterBlackWhitePoint"/> object.
        /// </summary>
        /// <param name="filterBlackWhitePoint">The filter for the black and white point.</param>
        /// <returns>The created colors that represent black and white.</returns>
        public static (bool resultOk, LantavoRgbColorValue blackRgbColorValue, LantavoRgbColorValue whiteRgbColorValue) CreateFractionedBlackWhiteColor(this LantavoFilterBlackWhitePoint filterBlackWhitePoint) {
            if (filterBlackWhitePoint == null) {
                throw new ArgumentNullException(nameof(filterBlackWhitePoint));
            }

            var createFractionedBlackWhiteColor = CreateFractionedBlackWhite(out var blackRgbColorValue, out var whiteRgbColorValue,
                filterBlackWhitePoint.BlackPoint.Value, filterBlackWhitePoint.WhitePoint.Value,
                filterBlackWhitePoint.BlackPoint.Fraction, filterBlackWhitePoint.WhitePoint.Fraction,
                _pureRgbBlack, _pureRgbWhite);

            return (createFractionedBlackWhiteColor, blackRgbColorValue, whiteRgbColorValue);
        }

        /// <summary>
        /// Creates colors that represent black and white according to the fraction values from the <c>blackPoint</c> and
        /// <c>whitePoint</c> of the <see cref="LantavoFilterSnapBlackWhite"/> object.
        /// </summary>
        /// <param name="filterSnapBlackWhite">The filter for the snap black and white point.</param>
        /// <returns>The created colors that represent black and white.</returns>
        public static (bool resultOk, LantavoRgbColorValue blackRgbColorValue, LantavoRgbColorValue whiteRgbColorValue) CreateFractionedBlackWhiteColor(this LantavoFilterSnapBlackWhite filterSnapBlackWhite) {
            if (filterSnapBlackWhite == null) {
                throw new ArgumentNullException(nameof(filterSnapBlackWhite));
            }

            var createFractionedBlackWhiteColor = CreateFractionedBlackWhite(out var blackRgbColorValue, out var whiteRgbColorValue,
                filterSnapBlackWhite.BlackPoint.Value, filterSnapBlackWhite.WhitePoint.Value,
                filterSnapBlackWhite.BlackPoint.Fraction, filterSnapBlackWhite.WhitePoint.Fraction,
                _pureRgbBlack, _pureRgbWhite);

            return (createFractionedBlackWhiteColor, blackRgbColorValue, whiteRgbColorValue);
        }

        private static bool CreateFractionedBlackWhite(out short fractionedBlackGrayValue, out short fractionedWhiteGrayValue,
            short blackGrayValue, short whiteGrayValue,
            double blackFraction100based, double whiteFraction100based, short defaultBlackGrayValue, short defaultWhiteGrayValue) {
            // -1 means "not set" and is replaced by the default grey value.
            var actBlackGrayValue = blackGrayValue == -1 ? defaultBlackGrayValue : blackGrayValue;
            var actWhiteGrayValue = whiteGrayValue == -1 ? defaultWhiteGrayValue : whiteGrayValue;
            fractionedBlackGrayValue = CalculateBlackWhiteFraction(actBlackGrayValue, actWhiteGrayValue, 0.01 * blackFraction100based);
            fractionedWhiteGrayValue = CalculateBlackWhiteFraction(actWhiteGrayValue, actBlackGrayValue, 0.01 * whiteFraction100based);
            // Same meaning as the RGB version: true only if the points moved. Unlike the RGB
            // version no clamping is done, so black and white may meet or cross.
            return fractionedBlackGrayValue != _preGreyBlack || fractionedWhiteGrayValue != _pureGreyWhite;
        }

        /// <summary>
        /// Creates gray values that represent black and white according to the fraction values from the <c>blackPoint</c> and
        /// <c>whitePoint</c> of the <see cref="LantavoFilterBlackWhitePoint"/> object.
        /// </summary>
        /// <param name="filterBlackWhitePoint">The filter for the black and white point.</param>
        /// <returns>The created gray values that represent black and white.</returns>
        public static (bool resultOk, short blackGrayValue, short whiteGrayValue) CreateFractionedBlackWhiteGray(this LantavoFilterBlackWhitePoint filterBlackWhitePoint) {
            if (filterBlackWhitePoint == null) {
                throw new ArgumentNullException(nameof(filterBlackWhitePoint));
            }

            // Only the first channel of each colour quad is used as the grey value.
            var createFractionedBlackWhiteGray = CreateFractionedBlackWhite(out var fractionedBlackGrayValue,
                out var fractionedWhiteGrayValue,
                filterBlackWhitePoint.BlackPoint.Value.Value0, filterBlackWhitePoint.WhitePoint.Value.Value0,
                filterBlackWhitePoint.BlackPoint.Fraction, filterBlackWhitePoint.WhitePoint.Fraction,
                _preGreyBlack, _pureGreyWhite);

            return (createFractionedBlackWhiteGray, fractionedBlackGrayValue, fractionedWhiteGrayValue);
        }

        /// <summary>
        /// Creates gray values that represent black and white according to the fraction values from the <c>blackPoint</c> and
        /// <c>whitePoint</c> of the <see cref="LantavoFilterSnapBlackWhite"/> object.
        /// </summary>
        /// <param name="filterSnapBlackWhite">The filter for the snap black and white point.</param>
        /// <returns>The created gray values that represent black and white.</returns>
        public static (bool resultOk, short blackGrayValue, short whiteGrayValue) CreateFractionedBlackWhiteGray(this LantavoFilterSnapBlackWhite filterSnapBlackWhite) {
            if (filterSnapBlackWhite == null) {
                throw new ArgumentNullException(nameof(filterSnapBlackWhite));
            }

            var createFractionedBlackWhiteGray = CreateFractionedBlackWhite(out var fractionedBlackGrayValue,
                out var fractionedWhiteGrayValue,
                filterSnapBlackWhite.BlackPoint.Value.Value0, filterSnapBlackWhite.WhitePoint.Value.Value0,
                filterSnapBlackWhite.BlackPoint.Fraction, filterSnapBlackWhite.WhitePoint.Fraction,
                _preGreyBlack, _pureGreyWhite);

            return (createFractionedBlackWhiteGray, fractionedBlackGrayValue, fractionedWhiteGrayValue);
        }
        #endregion

        /// <summary>
        /// Creates the RGB color value from a <see cref="LantavoColorQuad"/>.
        /// </summary>
        /// <param name="colorQuad">The color quad to convert.</param>
        /// <param name="defaultRgbColorValue">If conversion not possible return optionally a default value.</param>
        /// <returns>The created <see cref="LantavoRgbColorValue"/>.</returns>
        public static LantavoRgbColorValue CreateRgbColorValueFromColorQuad(this LantavoColorQuad colorQuad, LantavoRgbColorValue defaultRgbColorValue) {
            if (colorQuad != null && defaultRgbColorValue != null) {
                // The first three quad values are read as R, G and B; an invalid result falls back
                // to the default. Null for either argument gives null, not the default.
                var rgbColorValue = new LantavoRgbColorValue(colorQuad.Value0, colorQuad.Value1, colorQuad.Value2);
                if (!rgbColorValue.IsValid()) {
                    rgbColorValue = defaultRgbColorValue;
                }
                return rgbColorValue;
            }
            return null;
        }
    }
}
