/*
 * Holds the setting objects that hang off a job area or a scanned file, plus a few small value
 * types and anchor helpers. Most setting classes pair a copy constructor with CopyContentFrom,
 * which assigns member by member and throws on a null source; nested objects are mostly rebuilt as
 * new instances, while some are assigned as they stand. Several ValueEquals methods compare two
 * settings by serializing copies through LantavoModelCloning and testing the resulting strings for
 * equality. LantavoPanelSetting is used in two steps: EffectivePanelSetting resolves a concrete
 * panel width for given sizes, then CalculatePanels cuts a source rectangle into overlapping
 * vertical strips of that width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>HPGL (vector) interpretation settings of an area.</summary>
    [DataContract(IsReference = true)]
    public class LantavoHpglSetting : LantavoSettingBase
    {
        /// <summary>
        /// The parameterless constructor keeps the property defaults below. The copy constructor
        /// fills the new instance through CopyContentFrom, so passing null throws
        /// ArgumentNullException.
        /// </summary>
        public LantavoHpglSetting() { }
        public LantavoHpglSetting(LantavoHpglSetting other) { CopyContentFrom(other); }

        [DataMember] public int PenTableId { get; set; } = -1;
        [DataMember] public bool Merge { get; set; }
        [DataMember] public double LineWidthFactor { get; set; } = 1.0;
        [DataMember] public bool SnapToSolid { get; set; }
        [DataMember] public bool UseRoundEndCappings { get; set; }
        [DataMember] public bool UsePhotoRasterMode { get; set; }
        [DataMember] public bool PenWidthByFile { get; set; }
        [DataMember] public bool PenColorByFile { get; set; }
        [DataMember] public double RasterDensity { get; set; }
        [DataMember] public double LineWidthCompensation { get; set; }
        /// <summary>Further interpreter parameters, packed into one string.</summary>
        [DataMember] public string AdditionalParameter { get; set; }
        [DataMember] public LantavoHpglLineRasterMode LineRasterMode { get; set; }
        [DataMember] public LantavoHpglRtlRasterMode RtlRasterMode { get; set; }
        /// <summary>The pens (colour and width per pen number).</summary>
        [DataMember] public System.Collections.ObjectModel.ObservableCollection<LantavoHpglPen> HpglPens { get; set; } = new System.Collections.ObjectModel.ObservableCollection<LantavoHpglPen>();

        public void CopyContentFrom(LantavoHpglSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            PenTableId = other.PenTableId;
            Merge = other.Merge;
            LineWidthFactor = other.LineWidthFactor;
            SnapToSolid = other.SnapToSolid;
            UseRoundEndCappings = other.UseRoundEndCappings;
            UsePhotoRasterMode = other.UsePhotoRasterMode;
            PenWidthByFile = other.PenWidthByFile;
            PenColorByFile = other.PenColorByFile;
            RasterDensity = other.RasterDensity;
            LineWidthCompensation = other.LineWidthCompensation;
            AdditionalParameter = other.AdditionalParameter;
            LineRasterMode = other.LineRasterMode;
            RtlRasterMode = other.RtlRasterMode;
            // The pens go into a new ObservableCollection, so adding or removing pens on one
            // setting leaves the other's list alone. Each pen is passed through
            // LantavoModelCloning.Clone on the way, and a null pen list stays null.
            HpglPens = other.HpglPens == null ? null : new System.Collections.ObjectModel.ObservableCollection<LantavoHpglPen>(other.HpglPens.Select(LantavoModelCloning.Clone));
        }

        /// <summary>
        /// Both sides are first rebuilt through the copy constructor and then serialized, and the
        /// two strings are compared. As a result, only what CopyContentFrom transfers can make the
        /// settings differ; any other member keeps the fresh instance's value on both sides. A null
        /// other gives false.
        /// </summary>
        public bool ValueEquals(LantavoHpglSetting other, bool ignoreId) =>
            other != null && LantavoModelCloning.Serialize(new LantavoHpglSetting(this)) == LantavoModelCloning.Serialize(new LantavoHpglSetting(other));
    }

    /// <summary>PostScript interpretation settings of an area.</summary>
    [DataContract(IsReference = true)]
    public class LantavoPsSetting : LantavoSettingBase
    {
        public LantavoPsSetting() { }
        public LantavoPsSetting(LantavoPsSetting other) { CopyContentFrom(other); }

        /// <summary>Process-wide PostScript interpreter switches (from the application configuration).</summary>
        public static bool SuppressDelayBind { get; set; }
        /// <summary>
        /// These statics have no DataMember and belong to the type rather than to an instance, so
        /// they are not serialized with a setting, are shared by every instance, and are neither
        /// copied by CopyContentFrom nor compared by ValueEquals.
        /// </summary>
        public static bool MinimumLineWidthMode { get; set; }
        public static bool AlignToPixels { get; set; }
        /// <summary>
        /// Both anti-aliasing values start at Four until the process sets them.
        /// </summary>
        public static LantavoPostscriptAlphaBits GraphicsAlphaBits { get; set; } = LantavoPostscriptAlphaBits.Four;
        public static LantavoPostscriptAlphaBits TextAlphaBits { get; set; } = LantavoPostscriptAlphaBits.Four;

        [DataMember] public LantavoPostscriptDitherModeEx DitherMode { get; set; }
        [DataMember] public bool UseOverprint { get; set; }
        [DataMember] public bool ApplyTransparency { get; set; }
        [DataMember] public bool ShowAnnotations { get; set; }
        [DataMember] public bool NoInterpolation { get; set; }
        [DataMember] public double ScreenFrequency { get; set; }
        [DataMember] public double DitherPPI { get; set; }
        [DataMember] public LantavoPostscriptMinLineWidth MinLineWidth { get; set; }
        [DataMember] public LantavoPostscriptMinFeatureSize MinFeatureSize { get; set; }

        /// <summary>
        /// Every member copied here is a plain value, so no nested object needs rebuilding.
        /// </summary>
        public void CopyContentFrom(LantavoPsSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            DitherMode = other.DitherMode;
            UseOverprint = other.UseOverprint;
            ApplyTransparency = other.ApplyTransparency;
            ShowAnnotations = other.ShowAnnotations;
            NoInterpolation = other.NoInterpolation;
            ScreenFrequency = other.ScreenFrequency;
            DitherPPI = other.DitherPPI;
            MinLineWidth = other.MinLineWidth;
            MinFeatureSize = other.MinFeatureSize;
        }

        /// <summary>
        /// Uses the same scheme as the HPGL comparison: copies built through the copy constructor
        /// are serialized and their strings compared, and a null other gives false.
        /// </summary>
        public bool ValueEquals(LantavoPsSetting other, bool ignoreId) =>
            other != null && LantavoModelCloning.Serialize(new LantavoPsSetting(this)) == LantavoModelCloning.Serialize(new LantavoPsSetting(other));
    }

    /// <summary>A stamp printed onto the output.</summary>
    [DataContract(IsReference = true)]
    public class LantavoStampSetting : LantavoSettingBase
    {
        public LantavoStampSetting() { }
        public LantavoStampSetting(LantavoStampSetting other) { CopyContentFrom(other); }

        /// <summary>
        /// StampId starts at -1 until a stamp is assigned.
        /// </summary>
        [DataMember] public int StampId { get; set; } = -1;
        [DataMember] public string Text { get; set; }
        [DataMember] public LantavoCorner Position { get; set; }
        [DataMember] public LantavoStampScaleMode ScaleMode { get; set; }
        /// <summary>Path of the stamp image (below the stamp image folder); null for a text stamp.</summary>
        [DataMember] public string ImagePath { get; set; }
        [DataMember] public string TextFontFamily { get; set; }
        [DataMember] public double TextFontHeight { get; set; }
        [DataMember] public bool TextFontIsBold { get; set; }
        [DataMember] public bool TextFontIsItalic { get; set; }
        [DataMember] public bool TextFontIsUnderline { get; set; }
        [DataMember] public LantavoColorQuad TextFontColor { get; set; } = new LantavoColorQuad(0, 0, 0, 0);
        [DataMember] public string TextContent { get; set; }
        [DataMember] public double TextImageHorizontalSpacing { get; set; }
        [DataMember] public double TextImageVerticalSpacing { get; set; }
        [DataMember] public double ImageWidth { get; set; }
        [DataMember] public double ImageHeight { get; set; }
        /// <summary>Rotation of the stamp in degrees.</summary>
        [DataMember] public double Angle { get; set; }
        /// <summary>
        /// Opacity starts at 1.0.
        /// </summary>
        [DataMember] public double Opacity { get; set; } = 1.0;
        [DataMember] public LantavoAnchorPage Anchor { get; set; }
        /// <summary>Distance of the stamp from the page edges at its anchor.</summary>
        [DataMember] public LantavoMillimeterBorder Border { get; set; } = new LantavoMillimeterBorder();
        [DataMember] public bool ScaleWithImage { get; set; }
        [DataMember] public bool ScalePositionWithImage { get; set; }
        [DataMember] public LantavoTextImagePlacement TextImagePlacement { get; set; }
        [DataMember] public LantavoStampMergingMethod MergingMethod { get; set; }

        /// <summary>Whether the stamp prints anything: a text or an image.</summary>
        public bool HasContent => !string.IsNullOrEmpty(TextContent) || !string.IsNullOrEmpty(ImagePath);

        /// <summary>
        /// Throws on a null source before touching any member. Most members are values or strings
        /// and are assigned directly; TextFontColor is assigned as it stands.
        /// </summary>
        public void CopyContentFrom(LantavoStampSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            StampId = other.StampId;
            Text = other.Text;
            Position = other.Position;
            ScaleMode = other.ScaleMode;
            ImagePath = other.ImagePath;
            TextFontFamily = other.TextFontFamily;
            TextFontHeight = other.TextFontHeight;
            TextFontIsBold = other.TextFontIsBold;
            TextFontIsItalic = other.TextFontIsItalic;
            TextFontIsUnderline = other.TextFontIsUnderline;
            TextFontColor = other.TextFontColor;
            TextContent = other.TextContent;
            TextImageHorizontalSpacing = other.TextImageHorizontalSpacing;
            TextImageVerticalSpacing = other.TextImageVerticalSpacing;
            ImageWidth = other.ImageWidth;
            ImageHeight = other.ImageHeight;
            Angle = other.Angle;
            Opacity = other.Opacity;
            Anchor = other.Anchor;
            // The border is rebuilt as a new LantavoMillimeterBorder, so later edits to one
            // setting's border do not reach the other. A null border stays null.
            Border = other.Border == null ? null : new LantavoMillimeterBorder(other.Border);
            ScaleWithImage = other.ScaleWithImage;
            ScalePositionWithImage = other.ScalePositionWithImage;
            TextImagePlacement = other.TextImagePlacement;
            MergingMethod = other.MergingMethod;
        }
    }

    /// <summary>Scaling of an area.</summary>
    [DataContract(IsReference = true)]
    public partial class LantavoScalingSetting : LantavoSettingBase
    {
        /// <summary>
        /// Defaults for a new scaling: factor 1.0, UserRotation NoRotation, and the default
        /// Mirroring value.
        /// </summary>
        private double _scalingFactor = 1.0;
        private LantavoRotation _userRotation = LantavoRotation.NoRotation;
        private LantavoMirroring _mirroring;

        public LantavoScalingSetting() { }
        public LantavoScalingSetting(LantavoScalingSetting other) { CopyContentFrom(other); }

        /// <summary>
        /// The three backed properties go through SetField, while the size and anchor properties
        /// further down are plain auto-properties.
        /// </summary>
        [DataMember] public double ScalingFactor { get => _scalingFactor; set => SetField(ref _scalingFactor, value); }
        [DataMember] public LantavoRotation UserRotation { get => _userRotation; set => SetField(ref _userRotation, value); }
        [DataMember] public LantavoMirroring Mirroring { get => _mirroring; set => SetField(ref _mirroring, value); }

        /// <summary>The scaling factor (as <see cref="ScalingFactor"/>).</summary>
        public double Factor { get => ScalingFactor; set => ScalingFactor = value; }
        /// <summary>Target width, height, long or short edge in millimeters when scaling to a size.</summary>
        [DataMember] public double Width { get; set; }
        [DataMember] public double Height { get; set; }
        [DataMember] public double LongEdge { get; set; }
        [DataMember] public double ShortEdge { get; set; }
        /// <summary>The page size scaled to (-1 for none).</summary>
        [DataMember] public int PageSizeId { get; set; } = -1;
        [DataMember] public LantavoAnchorPage Anchor { get; set; }
        [DataMember] public LantavoScaleBy ScaleBy { get; set; }
        [DataMember] public bool DoFitToPlacementPage { get; set; }
        [DataMember] public bool DoReducingOnly { get; set; }

        /// <summary>Takes the content of <paramref name="other"/> (ignored when null).</summary>
        public void ApplyContent(LantavoScalingSetting other)
        {
            // A null-tolerant entry point: unlike CopyContentFrom, a null argument is ignored and
            // the setting stays unchanged.
            if (other != null) CopyContentFrom(other);
        }

        public void CopyContentFrom(LantavoScalingSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Every member is a value or an enum, so a plain assignment gives an independent copy.
            ScalingFactor = other.ScalingFactor;
            UserRotation = other.UserRotation;
            Mirroring = other.Mirroring;
            Width = other.Width;
            Height = other.Height;
            LongEdge = other.LongEdge;
            ShortEdge = other.ShortEdge;
            PageSizeId = other.PageSizeId;
            Anchor = other.Anchor;
            ScaleBy = other.ScaleBy;
            DoFitToPlacementPage = other.DoFitToPlacementPage;
            DoReducingOnly = other.DoReducingOnly;
            PageSizeOrientation = other.PageSizeOrientation;
            DoCrop = other.DoCrop;
            AllowRotate = other.AllowRotate;
            MaximumScaleMode = other.MaximumScaleMode;
        }
    }

    /// <summary>Placement of an area on the media.</summary>
    [DataContract(IsReference = true)]
    public class LantavoPlacementSetting : LantavoSettingBase
    {
        /// <summary>
        /// Defaults: anchored on the roll's left, a fresh zero-valued border, and no cropping on
        /// printer margins.
        /// </summary>
        private LantavoAnchorRoll _anchorRoll = LantavoAnchorRoll.Left;
        private LantavoMillimeterBorder _whiteBorder = new LantavoMillimeterBorder();
        private bool _doCropOnPrinterMargins;

        public LantavoPlacementSetting() { }
        public LantavoPlacementSetting(LantavoPlacementSetting other) { CopyContentFrom(other); }

        [DataMember] public LantavoAnchorRoll AnchorRoll { get => _anchorRoll; set => SetField(ref _anchorRoll, value); }
        [DataMember] public LantavoMillimeterBorder WhiteBorder { get => _whiteBorder; set => SetField(ref _whiteBorder, value); }
        /// <summary>The white border (as <see cref="WhiteBorder"/>).</summary>
        public LantavoMillimeterBorder Border { get => WhiteBorder; set => WhiteBorder = value; }
        /// <summary>
        /// The four border accessors read and write the current WhiteBorder object in place, so
        /// WhiteBorder must not be null. A write changes that shared object without assigning
        /// WhiteBorder anew.
        /// </summary>
        public double BorderLeft { get => WhiteBorder.Left; set => WhiteBorder.Left = value; }
        public double BorderTop { get => WhiteBorder.Top; set => WhiteBorder.Top = value; }
        public double BorderRight { get => WhiteBorder.Right; set => WhiteBorder.Right = value; }
        public double BorderBottom { get => WhiteBorder.Bottom; set => WhiteBorder.Bottom = value; }
        /// <summary>Shift of the output from its anchor in millimeters.</summary>
        [DataMember] public LantavoMillimeterOffset Offset { get; set; } = new LantavoMillimeterOffset();
        /// <summary>
        /// Like the border accessors, these two read and write the current Offset object in place
        /// and need it to be non-null.
        /// </summary>
        public double OffsetHorizontal { get => Offset.Horizontal; set => Offset.Horizontal = value; }
        public double OffsetVertical { get => Offset.Vertical; set => Offset.Vertical = value; }
        /// <summary>The page size placed on (-1 for none).</summary>
        [DataMember] public int PageSizeId { get; set; } = -1;
        [DataMember] public LantavoAnchorPage AnchorPage { get; set; }
        [DataMember] public LantavoPlacementMode PlacementMode { get; set; }
        [DataMember] public LantavoOrientation PageSizeOrientation { get; set; }

        /// <summary>Whether the output is cropped to the printable area (inside the printer margins).</summary>
        [DataMember] public bool DoCropOnPrinterMargins { get => _doCropOnPrinterMargins; set => SetField(ref _doCropOnPrinterMargins, value); }

        /// <summary>Takes the content of <paramref name="other"/> (ignored when null).</summary>
        public void ApplyContent(LantavoPlacementSetting other)
        {
            // Null-tolerant counterpart of CopyContentFrom: a null argument leaves this setting
            // unchanged instead of throwing.
            if (other != null) CopyContentFrom(other);
        }

        public void CopyContentFrom(LantavoPlacementSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            AnchorRoll = other.AnchorRoll;
            DoCropOnPrinterMargins = other.DoCropOnPrinterMargins;
            // The offset is rebuilt from the other setting's two accessors, so that setting's
            // Offset must be non-null. The new instance keeps the two settings from sharing one
            // offset object.
            Offset = new LantavoMillimeterOffset { Horizontal = other.OffsetHorizontal, Vertical = other.OffsetVertical };
            PageSizeId = other.PageSizeId;
            AnchorPage = other.AnchorPage;
            PlacementMode = other.PlacementMode;
            PageSizeOrientation = other.PageSizeOrientation;
            // WhiteBorder is built as a new border from the other's, so the two settings never
            // share a border object and later in-place edits through BorderLeft and the like stay
            // local.
            WhiteBorder = new LantavoMillimeterBorder(other.WhiteBorder);
        }
    }

    /// <summary>How an area is split into panels.</summary>
    [DataContract(IsReference = true)]
    public class LantavoPanelSetting : LantavoSettingBase
    {
        private LantavoPanelMode _horizontalPanelMode;
        private double _panelWidth;
        private double? _horizontalOverlap;

        public LantavoPanelSetting() { }
        public LantavoPanelSetting(LantavoPanelSetting other) { CopyContentFrom(other); }

        [DataMember] public LantavoPanelMode HorizontalPanelMode { get => _horizontalPanelMode; set => SetField(ref _horizontalPanelMode, value); }
        [DataMember] public double PanelWidth { get => _panelWidth; set => SetField(ref _panelWidth, value); }
        /// <summary>
        /// A null HorizontalOverlap counts as 0 in CalculatePanels.
        /// </summary>
        [DataMember] public double? HorizontalOverlap { get => _horizontalOverlap; set => SetField(ref _horizontalOverlap, value); }

        /// <summary>
        /// The setting as it applies to a source of <paramref name="sourceSize"/> on a target that takes at
        /// most <paramref name="maximumTargetSize"/>: without a panel width the maximum target width is
        /// used; with paneling off (or no usable width) the whole source is one panel.
        /// </summary>
        public LantavoPanelSetting EffectivePanelSetting(LantavoMillimeterSize maximumTargetSize, LantavoMillimeterSize sourceSize)
        {
            // Works on a copy, so this setting itself is never changed by the call.
            var result = new LantavoPanelSetting(this);
            // With paneling None or Off, the whole source becomes one panel: the width is set to
            // the source width, or 0 when sourceSize is null, and the overlap to 0. A width of 0
            // also makes CalculatePanels return the source whole.
            if (HorizontalPanelMode == LantavoPanelMode.None || HorizontalPanelMode == LantavoPanelMode.Off)
            {
                result.PanelWidth = sourceSize?.Width ?? 0;
                result.HorizontalOverlap = 0;
            }
            else if (result.PanelWidth <= 0)
            {
                // Only a non-positive width is replaced; a positive PanelWidth is kept as set. The
                // maximum target width is used when it is known and positive, otherwise the source
                // width, otherwise 0. Example: PanelWidth 0, maximum target width 914, source
                // width 2000 gives 914, and the overlap is kept.
                result.PanelWidth = maximumTargetSize != null && maximumTargetSize.Width > 0 ? maximumTargetSize.Width : sourceSize?.Width ?? 0;
            }
            return result;
        }

        /// <summary>
        /// Splits <paramref name="source"/> into vertical strips of <see cref="PanelWidth"/> (the last one
        /// narrower); each strip but the first starts <see cref="HorizontalOverlap"/> before the end of
        /// the previous one.
        /// </summary>
        public List<LantavoMillimeterRectangle> CalculatePanels(LantavoMillimeterRectangle source)
        {
            // The source rectangle must not be null, because its Width is read without a check.
            var result = new List<LantavoMillimeterRectangle>();
            var width = PanelWidth;
            // A width of 0 or less, or one that covers the whole source, gives exactly one panel:
            // a copy of the source.
            if (width <= 0 || width >= source.Width)
            {
                result.Add(new LantavoMillimeterRectangle(source));
                return result;
            }

            // The overlap is clamped to the range from 0 to half the panel width. This keeps each
            // step (width minus overlap) at least half a panel wide, so the loop always moves
            // right and ends.
            var overlap = Math.Max(0, Math.Min(HorizontalOverlap ?? 0, width / 2));
            var left = source.Left;
            while (true)
            {
                // The last strip is cut to whatever remains up to the source's right edge, so no
                // strip reaches past it.
                var panelWidth = Math.Min(width, source.Right - left);
                result.Add(new LantavoMillimeterRectangle(left, source.Top, panelWidth, source.Height));
                // Stops once a strip reaches the right edge. Example: source left 0 and width
                // 2000, panel width 900, overlap 100 gives strips starting at 0, 800 and 1600,
                // with widths 900, 900 and 400; 1600 + 400 reaches 2000, so the loop ends.
                if (left + panelWidth >= source.Right) break;
                // Each new strip starts one panel width minus the overlap further on, so
                // neighbouring strips share the overlap on the source.
                left += width - overlap;
            }
            return result;
        }

        public void CopyContentFrom(LantavoPanelSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            HorizontalPanelMode = other.HorizontalPanelMode;
            PanelWidth = other.PanelWidth;
            HorizontalOverlap = other.HorizontalOverlap;
        }
    }

    /// <summary>The scaling and placement as calculated for the output of an area.</summary>
    [DataContract(IsReference = true)]
    public class LantavoScalingPlacementSetting : LantavoSettingBase
    {
        /// <summary>
        /// Computed output values start as fresh objects, with rotation Rotation0, factor 1.0 and a
        /// delay of -1.
        /// </summary>
        private LantavoMillimeterSize _outputImageSize = new LantavoMillimeterSize();
        private LantavoRotation _outputRotation = LantavoRotation.Rotation0;
        private LantavoAnchorRoll _outputAnchorRoll;
        private LantavoMillimeterBorder _outputWhiteBorder = new LantavoMillimeterBorder();
        private double _scalingFactor = 1.0;
        private int _outputDelayForNextPage = -1;
        /// <summary>
        /// The requested scaling and placement start as new default settings, so neither is null
        /// until something assigns null.
        /// </summary>
        private LantavoScalingSetting _scalingSetting = new LantavoScalingSetting();
        private LantavoPlacementSetting _placementSetting = new LantavoPlacementSetting();

        /// <summary>The scaling asked for (a scaling/placement preset's part).</summary>
        [DataMember] public LantavoScalingSetting ScalingSetting { get => _scalingSetting; set => SetField(ref _scalingSetting, value); }
        /// <summary>The placement asked for (a scaling/placement preset's part).</summary>
        [DataMember] public LantavoPlacementSetting PlacementSetting { get => _placementSetting; set => SetField(ref _placementSetting, value); }

        [DataMember] public LantavoMillimeterSize OutputImageSize { get => _outputImageSize; set => SetField(ref _outputImageSize, value); }
        [DataMember] public LantavoRotation OutputRotation { get => _outputRotation; set => SetField(ref _outputRotation, value); }
        [DataMember] public LantavoAnchorRoll OutputAnchorRoll { get => _outputAnchorRoll; set => SetField(ref _outputAnchorRoll, value); }
        [DataMember] public LantavoMillimeterBorder OutputWhiteBorder { get => _outputWhiteBorder; set => SetField(ref _outputWhiteBorder, value); }
        [DataMember] public double ScalingFactor { get => _scalingFactor; set => SetField(ref _scalingFactor, value); }
        /// <summary>Delay before the next page in milliseconds; -1 for none.</summary>
        [DataMember] public int OutputDelayForNextPage { get => _outputDelayForNextPage; set => SetField(ref _outputDelayForNextPage, value); }

        /// <summary>Equal scaling and placement asked for (the calculated output values aside).</summary>
        public bool ValueEquals(LantavoScalingPlacementSetting other, bool skipName) =>
            other != null
            && LantavoModelCloning.Serialize(ScalingSetting ?? new LantavoScalingSetting()) == LantavoModelCloning.Serialize(other.ScalingSetting ?? new LantavoScalingSetting())
            && LantavoModelCloning.Serialize(PlacementSetting ?? new LantavoPlacementSetting()) == LantavoModelCloning.Serialize(other.PlacementSetting ?? new LantavoPlacementSetting());

        public void CopyContent(LantavoScalingPlacementSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // The image size and the white border are copied into this setting's existing objects
            // rather than replaced, so both objects must be non-null on both sides. Anything
            // holding a reference to them sees the new values.
            OutputImageSize.CopyContent(other.OutputImageSize);
            OutputRotation = other.OutputRotation;
            OutputAnchorRoll = other.OutputAnchorRoll;
            OutputWhiteBorder.CopyContent(other.OutputWhiteBorder);
            ScalingFactor = other.ScalingFactor;
            OutputDelayForNextPage = other.OutputDelayForNextPage;
            // A null requested setting on the source leaves this setting's own one in place
            // instead of clearing it; a non-null one is copied into a new instance.
            if (other.ScalingSetting != null) ScalingSetting = new LantavoScalingSetting(other.ScalingSetting);
            if (other.PlacementSetting != null) PlacementSetting = new LantavoPlacementSetting(other.PlacementSetting);
        }
    }

    /// <summary>Finishing (folding) of an area's output.</summary>
    [DataContract(IsReference = true)]
    public class LantavoFinishing : LantavoSettingBase
    {
        [DataMember] public LantavoFoldingPreset Folding { get; set; }
        /// <summary>
        /// The preset id starts at -1, while the Folding preset object itself is a plain reference
        /// with no copy logic here.
        /// </summary>
        [DataMember] public int FoldingPresetId { get; set; } = -1;
        /// <summary>The folding program chosen (-1 for none).</summary>
        [DataMember] public int FoldingId { get; set; } = -1;
        /// <summary>The exit tray asked for (-1 for the printer's default).</summary>
        [DataMember] public int ExitTray { get; set; } = -1;
    }

    /// <summary>A technical label printed beside the output.</summary>
    [DataContract(IsReference = true)]
    public class LantavoTechnicalLabel : LantavoSettingBase
    {
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public string Text { get; set; }
        /// <summary>What the label shows.</summary>
        [DataMember] public LantavoTechnicalLabelFields LabelFields { get; set; }
        [DataMember] public LantavoLabelPosition Position { get; set; }

        /// <summary>
        /// Compares the four label members directly instead of serializing; a null other gives
        /// false.
        /// </summary>
        public bool ValueEquals(LantavoTechnicalLabel other, bool ignoreId) =>
            other != null && Enabled == other.Enabled && Text == other.Text && LabelFields == other.LabelFields && Position == other.Position;
    }

    /// <summary>Open-API print density of an output.</summary>
    [DataContract(IsReference = true)]
    public class LantavoOpenApiPrintDensitySetting : LantavoSettingBase
    {
        [DataMember] public int Density { get; set; }
    }

    /// <summary>Scan settings of a scanned job file.</summary>
    [DataContract(IsReference = true)]
    public class LantavoScanSetting : LantavoSettingBase
    {
        private LantavoProcessingStatuses _scanStatus;
        private LantavoMillimeterSize _scanSize = new LantavoMillimeterSize();
        private bool _automaticWidth;
        private bool _automaticHeight;

        [DataMember] public string FileName { get; set; }
        [DataMember] public string FileDestinationFolder { get; set; }
        /// <summary>
        /// Defaults: mailbox -1, a new file format output setting, a fresh scan size and rotation
        /// Rotation0.
        /// </summary>
        [DataMember] public int FileMailboxId { get; set; } = -1;
        [DataMember] public bool DoIncrementFileName { get; set; }
        [DataMember] public bool DoMultipage { get; set; }
        [DataMember] public LantavoFileFormatOutputSetting FileFormatOutputSetting { get; set; } = new LantavoFileFormatOutputSetting();
        [DataMember] public LantavoFilterChain FilterChainColor { get; set; }
        [DataMember] public LantavoFilterChain FilterChainMono { get; set; }
        /// <summary>Size to scan in millimeters (a dimension set to automatic is detected).</summary>
        [DataMember] public LantavoMillimeterSize ScanSize { get => _scanSize; set => SetField(ref _scanSize, value); }
        [DataMember] public bool AutomaticWidth { get => _automaticWidth; set => SetField(ref _automaticWidth, value); }
        [DataMember] public bool AutomaticHeight { get => _automaticHeight; set => SetField(ref _automaticHeight, value); }
        [DataMember] public LantavoRotation Rotation { get; set; } = LantavoRotation.Rotation0;
        [DataMember] public long ResultingFileSize { get; set; }
        [DataMember] public DateTime? FinishedAt { get; set; }
        [DataMember] public string FileNameForTemplate { get; set; }
        [DataMember] public LantavoProcessingStatuses ScanStatus { get => _scanStatus; set => SetField(ref _scanStatus, value); }
        [DataMember] public LantavoColorMode ColorMode { get; set; }
        [DataMember] public LantavoResolution Resolution { get; set; }

        /// <summary>
        /// The template copy runs first and performs the null check, so a null source throws before
        /// any member is read. The file name, scan status, file size and finish time are then added
        /// on top.
        /// </summary>
        public void CopyContentFrom(LantavoScanSetting other)
        {
            CopyContentFromForTemplate(other);
            FileName = other.FileName;
            ScanStatus = other.ScanStatus;
            ResultingFileSize = other.ResultingFileSize;
            FinishedAt = other.FinishedAt;
        }

        /// <summary>Copies the settings a template carries (not the file name and results of a scan).</summary>
        public void CopyContentFromForTemplate(LantavoScanSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // A template carries FileNameForTemplate but not FileName, nor the scan's status or
            // results.
            FileNameForTemplate = other.FileNameForTemplate;
            FileDestinationFolder = other.FileDestinationFolder;
            FileMailboxId = other.FileMailboxId;
            DoIncrementFileName = other.DoIncrementFileName;
            DoMultipage = other.DoMultipage;
            ColorMode = other.ColorMode;
            Resolution = other.Resolution;
            Rotation = other.Rotation;
            AutomaticWidth = other.AutomaticWidth;
            AutomaticHeight = other.AutomaticHeight;
            // Every nested object is rebuilt as a new instance so the two settings share none;
            // each one that is null in the source stays null.
            ScanSize = other.ScanSize == null ? null : new LantavoMillimeterSize(other.ScanSize);
            FileFormatOutputSetting = other.FileFormatOutputSetting == null ? null : new LantavoFileFormatOutputSetting(other.FileFormatOutputSetting);
            // The filter chains are filled through the static LantavoFilterChain.CopyContentFrom
            // into freshly created chains.
            FilterChainColor = other.FilterChainColor == null ? null : LantavoFilterChain.CopyContentFrom(new LantavoFilterChain(), other.FilterChainColor);
            FilterChainMono = other.FilterChainMono == null ? null : LantavoFilterChain.CopyContentFrom(new LantavoFilterChain(), other.FilterChainMono);
        }

        /// <summary>Forgets the adaptive values calculated for the filter chains.</summary>
        public void ClearCalculatedAdaptiveValues()
        {
            // Null-conditional calls, so a missing chain is simply skipped.
            FilterChainColor?.ClearCalculatedAdaptiveValues();
            FilterChainMono?.ClearCalculatedAdaptiveValues();
        }
    }

    /// <summary>Costs and counters of a printed object.</summary>
    [DataContract]
    public class LantavoCostTrackingData
    {
        /// <summary>
        /// A plain data contract without IsReference, unlike the settings above; it holds values
        /// only and has no copy method of its own.
        /// </summary>
        [DataMember] public DateTime LastPrintedAt { get; set; }
        [DataMember] public double PrintedArea { get; set; }
        [DataMember] public double MediaLength { get; set; }
        [DataMember] public double InkConsumption { get; set; }
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>Quality of a scan: colour mode and resolution.</summary>
    [DataContract(IsReference = true)]
    public class LantavoScanQualitySetting : LantavoSettingBase
    {
        /// <summary>
        /// A new scan quality starts as colour at a resolution of 300.
        /// </summary>
        private LantavoColorMode _colorMode = LantavoColorMode.Color;
        private LantavoResolution _resolution = new LantavoResolution(300);

        [DataMember] public LantavoColorMode ColorMode { get => _colorMode; set => SetField(ref _colorMode, value); }
        [DataMember] public LantavoResolution Resolution { get => _resolution; set => SetField(ref _resolution, value); }
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>Anti-aliasing bits of the PostScript interpreter.</summary>
    public enum LantavoPostscriptAlphaBits
    {
        /// <summary>
        /// The explicit values make each member's number match its name, so casting to int gives 1,
        /// 2 or 4.
        /// </summary>
        One = 1,
        Two = 2,
        Four = 4,
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>A shift in millimeters (negative: to the left or up).</summary>
    [DataContract]
    public class LantavoMillimeterOffset
    {
        [DataMember] public double Horizontal { get; set; }
        [DataMember] public double Vertical { get; set; }
    }

    /// <summary>
    /// Each test checks membership in one row or column of three anchors, so an anchor in the
    /// middle row is neither top nor bottom. For example, MiddleLeft is left but neither top nor
    /// bottom.
    /// </summary>
    public static class LantavoAnchorPageExtensions
    {
        /// <summary>
        /// The top row is TopLeft, TopMiddle and TopRight.
        /// </summary>
        public static bool IsAnchorPageTop(this LantavoAnchorPage anchor) => anchor == LantavoAnchorPage.TopLeft || anchor == LantavoAnchorPage.TopMiddle || anchor == LantavoAnchorPage.TopRight;
        public static bool IsAnchorPageBottom(this LantavoAnchorPage anchor) => anchor == LantavoAnchorPage.BottomLeft || anchor == LantavoAnchorPage.BottomMiddle || anchor == LantavoAnchorPage.BottomRight;
        /// <summary>
        /// The left column is TopLeft, MiddleLeft and BottomLeft.
        /// </summary>
        public static bool IsAnchorPageLeft(this LantavoAnchorPage anchor) => anchor == LantavoAnchorPage.TopLeft || anchor == LantavoAnchorPage.MiddleLeft || anchor == LantavoAnchorPage.BottomLeft;
        public static bool IsAnchorPageRight(this LantavoAnchorPage anchor) => anchor == LantavoAnchorPage.TopRight || anchor == LantavoAnchorPage.MiddleRight || anchor == LantavoAnchorPage.BottomRight;
    }
}
