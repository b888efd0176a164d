/*
 * Builds a fixed visual tree in code (scroll viewer, centred border, page grid with image, overlay
 * canvas and frame) and drives it from dependency properties. Most geometry properties share one
 * change callback that re-runs RefreshLayout. RefreshLayout writes every transform, size, margin,
 * clip and canvas position from the current values, so the order in which bound values arrive does
 * not change the result. Source changes and UpdateContent go through LoadImage, which turns
 * several input kinds into a frozen bitmap or null. Scrolling and the Viewport property feed each
 * other in fractions of the scrolled extent, and the navigation window, made lazily after loading,
 * binds two-way to that same Viewport.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Shows a page preview image: scaled (scaling factor, mirroring, zoom) and rotated, cropped,
    /// with its white borders, the placement offset, a frame, the stamp and the area of interest.
    /// The preview controls bind their job page to its properties. While ShowNavigationWindow and
    /// ShowNavigationWindowIsEnabled are set, the navigation window lies over the image; Viewport is
    /// the visible part of the zoomed page (fractions of it) and moves the view when it is set.
    /// </summary>
    public class LantavoEnhancedImageControl : UserControl
    {
        /// <summary>Part of the navigation viewport that stays inside the preview while it is dragged.</summary>
        public const double MinViewportCoverageInPercent = 0.1;

        /// <summary>
        /// Top of the tree; holds the scroll viewer and, once it is made, the navigation window
        /// added after it so it draws on top.
        /// </summary>
        private readonly Grid _root;
        /// <summary>
        /// Its scroll bars are hidden, so the view moves through Viewport, the navigation window or
        /// the scroll viewer's own input; each offset change is written back to Viewport.
        /// </summary>
        private readonly ScrollViewer _scroll;
        /// <summary>
        /// Centres the page inside the scroll viewer and draws BorderBackground; its padding
        /// carries the BorderLeft to BorderBottom widths.
        /// </summary>
        private readonly Border _border;
        /// <summary>
        /// Stacks image, overlay and frame in one cell, so its layout transform scales and rotates
        /// all three together and its margin moves them by the placement offset.
        /// </summary>
        private readonly Grid _page;
        private readonly Image _image;
        /// <summary>
        /// Holds the stamp and the area-of-interest rectangle at absolute positions over the image.
        /// </summary>
        private readonly Canvas _overlay;
        private readonly Image _stamp;
        private readonly Border _frame;
        private readonly Rectangle _aoi;
        /// <summary>
        /// Kept as fields so RefreshLayout changes their values in place inside the one transform
        /// group set up in the constructor.
        /// </summary>
        private readonly ScaleTransform _scale = new ScaleTransform();
        private readonly RotateTransform _rotate = new RotateTransform();
        /// <summary>
        /// Factory for the image adorner; kept so the Loaded handler can apply it once an adorner
        /// layer exists.
        /// </summary>
        private Func<FrameworkElement, Adorner> _imageDecorator;
        /// <summary>
        /// Non-null once an adorner has been added; ApplyImageDecorator then does nothing more.
        /// </summary>
        private Adorner _imageAdorner;
        /// <summary>
        /// Null until the navigation window is first shown; after that it is kept and only hidden
        /// or shown.
        /// </summary>
        private LantavoNavigationControlForEnhancedImageControl _navigation;
        /// <summary>
        /// While false, RefreshLayout returns at once; the HandleLayoutRefresh setter catches up
        /// when it is set back to true.
        /// </summary>
        private bool _handleLayoutRefresh = true;

        public LantavoEnhancedImageControl()
        {
            _image = new Image { Stretch = Stretch.Uniform };
            // Handles the colour picker click; the handler returns at once unless the picker is
            // on.
            _image.MouseLeftButtonUp += Image_MouseLeftButtonUp;
            // Fill stretches the stamp to exactly StampWidth by StampHeight.
            _stamp = new Image { Stretch = Stretch.Fill };
            // Collapsed until ShowAoi is set; RefreshLayout switches it.
            _aoi = new Rectangle { Stroke = Brushes.Red, StrokeThickness = 1, Visibility = Visibility.Collapsed };
            // ClipToBounds cuts off any part of the stamp or rectangle placed beyond the page.
            _overlay = new Canvas { ClipToBounds = true };
            _overlay.Children.Add(_stamp);
            _overlay.Children.Add(_aoi);
            // Not hit-testable, so clicks pass through the frame to the image below for the colour
            // picker.
            _frame = new Border { IsHitTestVisible = false };
            // Children are added in drawing order: image at the bottom, overlay above it, frame on
            // top.
            _page = new Grid();
            _page.Children.Add(_image);
            _page.Children.Add(_overlay);
            _page.Children.Add(_frame);
            // A layout transform, unlike a render transform, changes the measured size, so the
            // scroll viewer's extent grows with zoom and follows the rotated bounds; scaling comes
            // first, then rotation.
            _page.LayoutTransform = new TransformGroup { Children = { _scale, _rotate } };
            _border = new Border { Child = _page, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // With both bars hidden, scrolling still works through offsets set in code.
            _scroll = new ScrollViewer { Content = _border, HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden, VerticalScrollBarVisibility = ScrollBarVisibility.Hidden };
            // Turns pixel offsets into fractions of the extent. Example: extent 2000 wide, offset
            // 500, view 800 wide gives X 0.25 and Width 0.4. Width and height are capped at 1 when
            // the view is larger than the page, and nothing is written while the extent is zero,
            // which avoids dividing by zero before layout. Setting Viewport here runs
            // OnViewportChanged, which asks for the offsets the viewer already has.
            _scroll.ScrollChanged += (s, e) =>
            {
                if (e.ExtentWidth > 0 && e.ExtentHeight > 0)
                    Viewport = new Rect(e.HorizontalOffset / e.ExtentWidth, e.VerticalOffset / e.ExtentHeight,
                        Math.Min(1d, e.ViewportWidth / e.ExtentWidth), Math.Min(1d, e.ViewportHeight / e.ExtentHeight));
            };
            _root = new Grid { Children = { _scroll } };
            Content = _root;
            // The adorner layer exists only once the image is in a loaded tree, so the decorator
            // set before loading is applied here.
            _image.Loaded += (s, e) => ApplyImageDecorator();
            // RefreshNavigationWindow makes the window only when IsLoaded is true, so a switch set
            // before loading takes effect here.
            Loaded += (s, e) => RefreshNavigationWindow();
        }

        /// <summary>Whether property changes update the layout at once (off while the owner sets up its bindings).</summary>
        public bool HandleLayoutRefresh
        {
            // Plain flag read by RefreshLayout; changes made while it is false are not drawn.
            get { return _handleLayoutRefresh; }
            set
            {
                // Stored before the refresh so RefreshLayout sees the new value and does not
                // return early.
                _handleLayoutRefresh = value;
                if (value)
                    RefreshLayout();
            }
        }

        /// <summary>
        /// These three forward straight to the frame, the border and the page, so they are not kept
        /// as separate values.
        /// </summary>
        public Brush FrameBrush { get => _frame.BorderBrush; set => _frame.BorderBrush = value; }
        public Brush BorderBackground { get => _border.Background; set => _border.Background = value; }
        public Brush OffsetBackground { get => _page.Background; set => _page.Background = value; }

        /// <summary>Whether the placement offset is cut off (not shown around the image).</summary>
        public bool CutOffset { get; set; }

        public bool IsSetPrintQualitySetting { get; set; }
        public bool IsSetStampSetting { get; set; }
        public bool IsSetHpglSetting { get; set; }
        public bool IsSetPsSetting { get; set; }
        public bool IsSetScanQualitySetting { get; set; }
        public bool IsSetScannerIcc { get; set; }

        /// <summary>Identifies the current preview generation; a new one reloads the preview.</summary>
        public Guid CustomId { get; private set; }

        /// <summary>
        /// The area-of-interest values are two-way by default and redraw the rectangle on each
        /// change; null counts as zero.
        /// </summary>
        public static readonly DependencyProperty AoiHeightProperty = DependencyProperty.Register(nameof(AoiHeight), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVisualPropertyChanged));
        public double? AoiHeight { get => (double?)GetValue(AoiHeightProperty); set => SetValue(AoiHeightProperty, value); }

        public static readonly DependencyProperty AoiOffsetXProperty = DependencyProperty.Register(nameof(AoiOffsetX), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVisualPropertyChanged));
        public double? AoiOffsetX { get => (double?)GetValue(AoiOffsetXProperty); set => SetValue(AoiOffsetXProperty, value); }

        public static readonly DependencyProperty AoiOffsetYProperty = DependencyProperty.Register(nameof(AoiOffsetY), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVisualPropertyChanged));
        public double? AoiOffsetY { get => (double?)GetValue(AoiOffsetYProperty); set => SetValue(AoiOffsetYProperty, value); }

        public static readonly DependencyProperty AoiWidthProperty = DependencyProperty.Register(nameof(AoiWidth), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVisualPropertyChanged));
        public double? AoiWidth { get => (double?)GetValue(AoiWidthProperty); set => SetValue(AoiWidthProperty, value); }

        /// <summary>
        /// Border widths fill the outer border's padding around the page; null counts as zero.
        /// </summary>
        public static readonly DependencyProperty BorderBottomProperty = DependencyProperty.Register(nameof(BorderBottom), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? BorderBottom { get => (double?)GetValue(BorderBottomProperty); set => SetValue(BorderBottomProperty, value); }

        public static readonly DependencyProperty BorderLeftProperty = DependencyProperty.Register(nameof(BorderLeft), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? BorderLeft { get => (double?)GetValue(BorderLeftProperty); set => SetValue(BorderLeftProperty, value); }

        public static readonly DependencyProperty BorderRightProperty = DependencyProperty.Register(nameof(BorderRight), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? BorderRight { get => (double?)GetValue(BorderRightProperty); set => SetValue(BorderRightProperty, value); }

        public static readonly DependencyProperty BorderTopProperty = DependencyProperty.Register(nameof(BorderTop), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? BorderTop { get => (double?)GetValue(BorderTopProperty); set => SetValue(BorderTopProperty, value); }

        /// <summary>
        /// Crop values cut from each edge of the image through a clip; null counts as zero.
        /// </summary>
        public static readonly DependencyProperty CropBottomProperty = DependencyProperty.Register(nameof(CropBottom), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? CropBottom { get => (double?)GetValue(CropBottomProperty); set => SetValue(CropBottomProperty, value); }

        public static readonly DependencyProperty CropLeftProperty = DependencyProperty.Register(nameof(CropLeft), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? CropLeft { get => (double?)GetValue(CropLeftProperty); set => SetValue(CropLeftProperty, value); }

        public static readonly DependencyProperty CropRightProperty = DependencyProperty.Register(nameof(CropRight), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? CropRight { get => (double?)GetValue(CropRightProperty); set => SetValue(CropRightProperty, value); }

        public static readonly DependencyProperty CropTopProperty = DependencyProperty.Register(nameof(CropTop), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? CropTop { get => (double?)GetValue(CropTopProperty); set => SetValue(CropTopProperty, value); }

        /// <summary>
        /// Frame widths become the frame's border thickness over the page; null counts as zero.
        /// </summary>
        public static readonly DependencyProperty FrameBottomProperty = DependencyProperty.Register(nameof(FrameBottom), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? FrameBottom { get => (double?)GetValue(FrameBottomProperty); set => SetValue(FrameBottomProperty, value); }

        public static readonly DependencyProperty FrameLeftProperty = DependencyProperty.Register(nameof(FrameLeft), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? FrameLeft { get => (double?)GetValue(FrameLeftProperty); set => SetValue(FrameLeftProperty, value); }

        public static readonly DependencyProperty FrameRightProperty = DependencyProperty.Register(nameof(FrameRight), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? FrameRight { get => (double?)GetValue(FrameRightProperty); set => SetValue(FrameRightProperty, value); }

        public static readonly DependencyProperty FrameTopProperty = DependencyProperty.Register(nameof(FrameTop), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? FrameTop { get => (double?)GetValue(FrameTopProperty); set => SetValue(FrameTopProperty, value); }

        /// <summary>
        /// Stored for two-way binding only; the drawn offset comes from OffsetLeft and OffsetTop.
        /// </summary>
        public static readonly DependencyProperty OffsetHorizontalProperty = DependencyProperty.Register(nameof(OffsetHorizontal), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public double? OffsetHorizontal { get => (double?)GetValue(OffsetHorizontalProperty); set => SetValue(OffsetHorizontalProperty, value); }

        /// <summary>
        /// OffsetLeft and OffsetTop become the page's left and top margin unless CutOffset is set;
        /// negative values count as zero.
        /// </summary>
        public static readonly DependencyProperty OffsetLeftProperty = DependencyProperty.Register(nameof(OffsetLeft), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? OffsetLeft { get => (double?)GetValue(OffsetLeftProperty); set => SetValue(OffsetLeftProperty, value); }

        public static readonly DependencyProperty OffsetTopProperty = DependencyProperty.Register(nameof(OffsetTop), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? OffsetTop { get => (double?)GetValue(OffsetTopProperty); set => SetValue(OffsetTopProperty, value); }

        public static readonly DependencyProperty OffsetVerticalProperty = DependencyProperty.Register(nameof(OffsetVertical), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public double? OffsetVertical { get => (double?)GetValue(OffsetVerticalProperty); set => SetValue(OffsetVerticalProperty, value); }

        /// <summary>
        /// Stored without a change callback; RefreshLayout does not read the print size.
        /// </summary>
        public static readonly DependencyProperty PrintSizeHeightProperty = DependencyProperty.Register(nameof(PrintSizeHeight), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public double? PrintSizeHeight { get => (double?)GetValue(PrintSizeHeightProperty); set => SetValue(PrintSizeHeightProperty, value); }

        public static readonly DependencyProperty PrintSizeWidthProperty = DependencyProperty.Register(nameof(PrintSizeWidth), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public double? PrintSizeWidth { get => (double?)GetValue(PrintSizeWidthProperty); set => SetValue(PrintSizeWidthProperty, value); }

        /// <summary>
        /// Angle in degrees for the page rotation; null counts as 0.
        /// </summary>
        public static readonly DependencyProperty RotationAngleProperty = DependencyProperty.Register(nameof(RotationAngle), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? RotationAngle { get => (double?)GetValue(RotationAngleProperty); set => SetValue(RotationAngleProperty, value); }

        /// <summary>
        /// Multiplies only the horizontal scale, so -1 mirrors the page left to right while the
        /// vertical scale stays positive.
        /// </summary>
        public static readonly DependencyProperty ScaleHorizontalProperty = DependencyProperty.Register(nameof(ScaleHorizontal), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? ScaleHorizontal { get => (double?)GetValue(ScaleHorizontalProperty); set => SetValue(ScaleHorizontalProperty, value); }

        /// <summary>
        /// Multiplied with ZoomLevel into one factor for both axes; null counts as 1.
        /// </summary>
        public static readonly DependencyProperty ScalingFactorProperty = DependencyProperty.Register(nameof(ScalingFactor), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? ScalingFactor { get => (double?)GetValue(ScalingFactorProperty); set => SetValue(ScalingFactorProperty, value); }

        /// <summary>
        /// Overrides the image source's own size for the image element; when neither is known the
        /// image keeps its previous size and clip.
        /// </summary>
        public static readonly DependencyProperty SourceHeightProperty = DependencyProperty.Register(nameof(SourceHeight), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? SourceHeight { get => (double?)GetValue(SourceHeightProperty); set => SetValue(SourceHeightProperty, value); }

        public static readonly DependencyProperty SourceWidthProperty = DependencyProperty.Register(nameof(SourceWidth), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? SourceWidth { get => (double?)GetValue(SourceWidthProperty); set => SetValue(SourceWidthProperty, value); }

        /// <summary>
        /// Turned by the negative of this angle around the stamp's centre.
        /// </summary>
        public static readonly DependencyProperty StampAngleProperty = DependencyProperty.Register(nameof(StampAngle), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? StampAngle { get => (double?)GetValue(StampAngleProperty); set => SetValue(StampAngleProperty, value); }

        /// <summary>
        /// StampBottom and StampRight have change callbacks but RefreshLayout places the stamp from
        /// StampLeft and StampTop.
        /// </summary>
        public static readonly DependencyProperty StampBottomProperty = DependencyProperty.Register(nameof(StampBottom), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? StampBottom { get => (double?)GetValue(StampBottomProperty); set => SetValue(StampBottomProperty, value); }

        public static readonly DependencyProperty StampHeightProperty = DependencyProperty.Register(nameof(StampHeight), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? StampHeight { get => (double?)GetValue(StampHeightProperty); set => SetValue(StampHeightProperty, value); }

        public static readonly DependencyProperty StampLeftProperty = DependencyProperty.Register(nameof(StampLeft), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? StampLeft { get => (double?)GetValue(StampLeftProperty); set => SetValue(StampLeftProperty, value); }

        public static readonly DependencyProperty StampRightProperty = DependencyProperty.Register(nameof(StampRight), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? StampRight { get => (double?)GetValue(StampRightProperty); set => SetValue(StampRightProperty, value); }

        public static readonly DependencyProperty StampTopProperty = DependencyProperty.Register(nameof(StampTop), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? StampTop { get => (double?)GetValue(StampTopProperty); set => SetValue(StampTopProperty, value); }

        public static readonly DependencyProperty StampWidthProperty = DependencyProperty.Register(nameof(StampWidth), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public double? StampWidth { get => (double?)GetValue(StampWidthProperty); set => SetValue(StampWidthProperty, value); }

        public static readonly DependencyProperty UnitLengthProperty = DependencyProperty.Register(nameof(UnitLength), typeof(double?), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public double? UnitLength { get => (double?)GetValue(UnitLengthProperty); set => SetValue(UnitLengthProperty, value); }

        /// <summary>
        /// Default 1; zero or negative is drawn as 1, and StretchUniform resets it to 1.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVisualPropertyChanged));
        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }

        public static readonly DependencyProperty EnableColorPickerProperty = DependencyProperty.Register(nameof(EnableColorPicker), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool EnableColorPicker { get => (bool)GetValue(EnableColorPickerProperty); set => SetValue(EnableColorPickerProperty, value); }

        public static readonly DependencyProperty EnableDeepZoomProperty = DependencyProperty.Register(nameof(EnableDeepZoom), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool EnableDeepZoom { get => (bool)GetValue(EnableDeepZoomProperty); set => SetValue(EnableDeepZoomProperty, value); }

        public static readonly DependencyProperty EnableManipulationsProperty = DependencyProperty.Register(nameof(EnableManipulations), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool EnableManipulations { get => (bool)GetValue(EnableManipulationsProperty); set => SetValue(EnableManipulationsProperty, value); }

        public static readonly DependencyProperty EnablePlacementOffsetProperty = DependencyProperty.Register(nameof(EnablePlacementOffset), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool EnablePlacementOffset { get => (bool)GetValue(EnablePlacementOffsetProperty); set => SetValue(EnablePlacementOffsetProperty, value); }

        public static readonly DependencyProperty InheritSizeFromParentProperty = DependencyProperty.Register(nameof(InheritSizeFromParent), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool InheritSizeFromParent { get => (bool)GetValue(InheritSizeFromParentProperty); set => SetValue(InheritSizeFromParentProperty, value); }

        public static readonly DependencyProperty PreviewUpdateRequiredProperty = DependencyProperty.Register(nameof(PreviewUpdateRequired), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool PreviewUpdateRequired { get => (bool)GetValue(PreviewUpdateRequiredProperty); set => SetValue(PreviewUpdateRequiredProperty, value); }

        public static readonly DependencyProperty RulerVisibleProperty = DependencyProperty.Register(nameof(RulerVisible), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool RulerVisible { get => (bool)GetValue(RulerVisibleProperty); set => SetValue(RulerVisibleProperty, value); }

        /// <summary>
        /// Alone decides whether the area-of-interest rectangle shows; ShowAoiIsAvailable is not
        /// read here.
        /// </summary>
        public static readonly DependencyProperty ShowAoiProperty = DependencyProperty.Register(nameof(ShowAoi), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVisualPropertyChanged));
        public bool ShowAoi { get => (bool)GetValue(ShowAoiProperty); set => SetValue(ShowAoiProperty, value); }

        public static readonly DependencyProperty ShowAoiIsAvailableProperty = DependencyProperty.Register(nameof(ShowAoiIsAvailable), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool ShowAoiIsAvailable { get => (bool)GetValue(ShowAoiIsAvailableProperty); set => SetValue(ShowAoiIsAvailableProperty, value); }

        public static readonly DependencyProperty ShowGamutWarningProperty = DependencyProperty.Register(nameof(ShowGamutWarning), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ShowGamutWarning { get => (bool)GetValue(ShowGamutWarningProperty); set => SetValue(ShowGamutWarningProperty, value); }

        public static readonly DependencyProperty ShowGamutWarningIsEnabledProperty = DependencyProperty.Register(nameof(ShowGamutWarningIsEnabled), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool ShowGamutWarningIsEnabled { get => (bool)GetValue(ShowGamutWarningIsEnabledProperty); set => SetValue(ShowGamutWarningIsEnabledProperty, value); }

        /// <summary>
        /// Both switches share one callback, and the window shows only while both are true.
        /// </summary>
        public static readonly DependencyProperty ShowNavigationWindowProperty = DependencyProperty.Register(nameof(ShowNavigationWindow), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNavigationWindowChanged));
        public bool ShowNavigationWindow { get => (bool)GetValue(ShowNavigationWindowProperty); set => SetValue(ShowNavigationWindowProperty, value); }

        public static readonly DependencyProperty ShowNavigationWindowIsEnabledProperty = DependencyProperty.Register(nameof(ShowNavigationWindowIsEnabled), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNavigationWindowChanged));
        public bool ShowNavigationWindowIsEnabled { get => (bool)GetValue(ShowNavigationWindowIsEnabledProperty); set => SetValue(ShowNavigationWindowIsEnabledProperty, value); }

        public static readonly DependencyProperty ShowSoftProofProperty = DependencyProperty.Register(nameof(ShowSoftProof), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ShowSoftProof { get => (bool)GetValue(ShowSoftProofProperty); set => SetValue(ShowSoftProofProperty, value); }

        public static readonly DependencyProperty ToggleAllowedHpglSettingProperty = DependencyProperty.Register(nameof(ToggleAllowedHpglSetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ToggleAllowedHpglSetting { get => (bool)GetValue(ToggleAllowedHpglSettingProperty); set => SetValue(ToggleAllowedHpglSettingProperty, value); }

        public static readonly DependencyProperty ToggleAllowedPrintQualitySettingProperty = DependencyProperty.Register(nameof(ToggleAllowedPrintQualitySetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ToggleAllowedPrintQualitySetting { get => (bool)GetValue(ToggleAllowedPrintQualitySettingProperty); set => SetValue(ToggleAllowedPrintQualitySettingProperty, value); }

        public static readonly DependencyProperty ToggleAllowedPsSettingProperty = DependencyProperty.Register(nameof(ToggleAllowedPsSetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ToggleAllowedPsSetting { get => (bool)GetValue(ToggleAllowedPsSettingProperty); set => SetValue(ToggleAllowedPsSettingProperty, value); }

        public static readonly DependencyProperty ToggleAllowedScanQualitySettingProperty = DependencyProperty.Register(nameof(ToggleAllowedScanQualitySetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ToggleAllowedScanQualitySetting { get => (bool)GetValue(ToggleAllowedScanQualitySettingProperty); set => SetValue(ToggleAllowedScanQualitySettingProperty, value); }

        public static readonly DependencyProperty ToggleAllowedScannerIccProperty = DependencyProperty.Register(nameof(ToggleAllowedScannerIcc), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ToggleAllowedScannerIcc { get => (bool)GetValue(ToggleAllowedScannerIccProperty); set => SetValue(ToggleAllowedScannerIccProperty, value); }

        public static readonly DependencyProperty ToggleAllowedStampSettingProperty = DependencyProperty.Register(nameof(ToggleAllowedStampSetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool ToggleAllowedStampSetting { get => (bool)GetValue(ToggleAllowedStampSettingProperty); set => SetValue(ToggleAllowedStampSettingProperty, value); }

        public static readonly DependencyProperty UnitIsImperialProperty = DependencyProperty.Register(nameof(UnitIsImperial), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public bool UnitIsImperial { get => (bool)GetValue(UnitIsImperialProperty); set => SetValue(UnitIsImperialProperty, value); }

        public static readonly DependencyProperty UseAutoUpdateProperty = DependencyProperty.Register(nameof(UseAutoUpdate), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool UseAutoUpdate { get => (bool)GetValue(UseAutoUpdateProperty); set => SetValue(UseAutoUpdateProperty, value); }

        public static readonly DependencyProperty UseHpglSettingProperty = DependencyProperty.Register(nameof(UseHpglSetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool UseHpglSetting { get => (bool)GetValue(UseHpglSettingProperty); set => SetValue(UseHpglSettingProperty, value); }

        public static readonly DependencyProperty UsePrintQualitySettingProperty = DependencyProperty.Register(nameof(UsePrintQualitySetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool UsePrintQualitySetting { get => (bool)GetValue(UsePrintQualitySettingProperty); set => SetValue(UsePrintQualitySettingProperty, value); }

        public static readonly DependencyProperty UsePsSettingProperty = DependencyProperty.Register(nameof(UsePsSetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool UsePsSetting { get => (bool)GetValue(UsePsSettingProperty); set => SetValue(UsePsSettingProperty, value); }

        public static readonly DependencyProperty UseScanQualitySettingProperty = DependencyProperty.Register(nameof(UseScanQualitySetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool UseScanQualitySetting { get => (bool)GetValue(UseScanQualitySettingProperty); set => SetValue(UseScanQualitySettingProperty, value); }

        public static readonly DependencyProperty UseScannerIccProperty = DependencyProperty.Register(nameof(UseScannerIcc), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool UseScannerIcc { get => (bool)GetValue(UseScannerIccProperty); set => SetValue(UseScannerIccProperty, value); }

        public static readonly DependencyProperty UseStampSettingProperty = DependencyProperty.Register(nameof(UseStampSetting), typeof(bool), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool UseStampSetting { get => (bool)GetValue(UseStampSettingProperty); set => SetValue(UseStampSettingProperty, value); }

        public static readonly DependencyProperty ColorPickerResultCommandProperty = DependencyProperty.Register(nameof(ColorPickerResultCommand), typeof(ICommand), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public ICommand ColorPickerResultCommand { get => (ICommand)GetValue(ColorPickerResultCommandProperty); set => SetValue(ColorPickerResultCommandProperty, value); }

        public static readonly DependencyProperty InvalidatePreviewCommandProperty = DependencyProperty.Register(nameof(InvalidatePreviewCommand), typeof(ICommand), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public ICommand InvalidatePreviewCommand { get => (ICommand)GetValue(InvalidatePreviewCommandProperty); set => SetValue(InvalidatePreviewCommandProperty, value); }

        public static readonly DependencyProperty RequestTilePreviewProperty = DependencyProperty.Register(nameof(RequestTilePreview), typeof(ICommand), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public ICommand RequestTilePreview { get => (ICommand)GetValue(RequestTilePreviewProperty); set => SetValue(RequestTilePreviewProperty, value); }

        /// <summary>
        /// Drawn only while StampLeft and StampTop are set as well.
        /// </summary>
        public static readonly DependencyProperty StampProperty = DependencyProperty.Register(nameof(Stamp), typeof(ImageSource), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVisualPropertyChanged));
        public ImageSource Stamp { get => (ImageSource)GetValue(StampProperty); set => SetValue(StampProperty, value); }

        /// <summary>
        /// Default Rect.Empty, which OnViewportChanged ignores, so nothing scrolls before a real
        /// value arrives.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register(nameof(Viewport), typeof(Rect), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnViewportChanged));
        public Rect Viewport { get => (Rect)GetValue(ViewportProperty); set => SetValue(ViewportProperty, value); }

        public static readonly DependencyProperty ColorModeProperty = DependencyProperty.Register(nameof(ColorMode), typeof(object), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public object ColorMode { get => (object)GetValue(ColorModeProperty); set => SetValue(ColorModeProperty, value); }

        public static readonly DependencyProperty CurrentPrinterIccProperty = DependencyProperty.Register(nameof(CurrentPrinterIcc), typeof(object), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public object CurrentPrinterIcc { get => (object)GetValue(CurrentPrinterIccProperty); set => SetValue(CurrentPrinterIccProperty, value); }

        public static readonly DependencyProperty HighlightedCornerProperty = DependencyProperty.Register(nameof(HighlightedCorner), typeof(object), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public object HighlightedCorner { get => (object)GetValue(HighlightedCornerProperty); set => SetValue(HighlightedCornerProperty, value); }

        /// <summary>
        /// Accepts an ImageSource, bytes, a Uri or a path string; each change loads the image
        /// through LoadImage, using the bitmap cache.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(object), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnSourceChanged));
        public object Source { get => (object)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public static readonly DependencyProperty StampAnchorProperty = DependencyProperty.Register(nameof(StampAnchor), typeof(object), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public object StampAnchor { get => (object)GetValue(StampAnchorProperty); set => SetValue(StampAnchorProperty, value); }

        public static readonly DependencyProperty StretchWhenSizeChangedProperty = DependencyProperty.Register(nameof(StretchWhenSizeChanged), typeof(object), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public object StretchWhenSizeChanged { get => (object)GetValue(StretchWhenSizeChangedProperty); set => SetValue(StretchWhenSizeChangedProperty, value); }

        public static readonly DependencyProperty TilePreviewRequestManagerProperty = DependencyProperty.Register(nameof(TilePreviewRequestManager), typeof(object), typeof(LantavoEnhancedImageControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public object TilePreviewRequestManager { get => (object)GetValue(TilePreviewRequestManagerProperty); set => SetValue(TilePreviewRequestManagerProperty, value); }
        /// <summary>Loads the preview image again (e.g. after the file behind the source changed).</summary>
        public void UpdateContent()
        {
            // Reading with the cache ignored makes a changed file show its new content even when
            // the URI is the same.
            _image.Source = LoadImage(Source, true);
            RefreshLayout();
        }

        public void UpdateCustomId(Guid customId)
        {
            // Set before the reload, so bindings on CustomId see the new generation when the image
            // is read again.
            CustomId = customId;
            UpdateContent();
        }

        /// <summary>Fits the preview into the control again (zoom 1, uniform).</summary>
        public void StretchUniform(LantavoStretchBy stretchBy)
        {
            // Setting ZoomLevel runs the change callback and so RefreshLayout, which applies the
            // reset scale.
            _image.Stretch = Stretch.Uniform;
            ZoomLevel = 1d;
            StretchWhenSizeChanged = stretchBy;
        }

        /// <summary>Decorates the image with the adorner the function makes (e.g. the panel adorner).</summary>
        public void SetImageDecorator(Func<FrameworkElement, Adorner> imageDecorator)
        {
            // The new function is stored, but ApplyImageDecorator leaves an adorner that already
            // exists in place, so only the first decorator that yields an adorner is shown.
            _imageDecorator = imageDecorator;
            ApplyImageDecorator();
        }

        private void ApplyImageDecorator()
        {
            // Nothing to apply, or already applied once.
            if (_imageDecorator == null || _imageAdorner != null)
                return;
            // Null before the image is in a loaded tree; the image's Loaded handler calls this
            // method again.
            var layer = AdornerLayer.GetAdornerLayer(_image);
            if (layer == null)
                return;
            // The decorator may return null, in which case _imageAdorner stays null and a later
            // call tries again.
            _imageAdorner = _imageDecorator(_image);
            if (_imageAdorner != null)
                layer.Add(_imageAdorner);
        }

        /// <summary>
        /// While the colour picker is on, a click on the image picks the point under the mouse: the
        /// result command gets it as a rectangle of no size relative to the image (0..1).
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Zero size is rejected so the fractions below never divide by zero.
            if (!EnableColorPicker || ColorPickerResultCommand == null || _image.ActualWidth <= 0 || _image.ActualHeight <= 0)
                return;
            // The position is taken in the image's own coordinates, before the page's scale and
            // rotation, so the fraction is the same at any zoom.
            var point = e.GetPosition(_image);
            // Example: a click at (150, 50) on an image 300 by 200 gives the rectangle (0.5, 0.25,
            // 0, 0).
            var rectangle = new Rect(point.X / _image.ActualWidth, point.Y / _image.ActualHeight, 0d, 0d);
            if (ColorPickerResultCommand.CanExecute(rectangle))
                ColorPickerResultCommand.Execute(rectangle);
            // The click counts as handled even when the command refuses it, so parents do not also
            // react while the picker is on.
            e.Handled = true;
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (LantavoEnhancedImageControl)d;
            // Unlike UpdateContent, this load may reuse the bitmap cache.
            control._image.Source = LoadImage(e.NewValue, false);
            control.RefreshLayout();
        }

        private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (LantavoEnhancedImageControl)d;
            var viewport = (Rect)e.NewValue;
            // Rect.Empty, the default, means there is no position to scroll to.
            if (viewport.IsEmpty)
                return;
            // Fractions are multiplied back into pixels: X 0.25 on an extent of 2000 scrolls to
            // 500. Only the position is used; the width and height are set by the scroll viewer.
            control._scroll.ScrollToHorizontalOffset(viewport.X * control._scroll.ExtentWidth);
            control._scroll.ScrollToVerticalOffset(viewport.Y * control._scroll.ExtentHeight);
        }

        private static void OnNavigationWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LantavoEnhancedImageControl)d).RefreshNavigationWindow();
        }

        /// <summary>
        /// Shows the navigation window while both switches are set. It is made once the control is
        /// loaded, with its page preview showing the page of the preview control around this one
        /// and without a navigation window of its own.
        /// </summary>
        private void RefreshNavigationWindow()
        {
            // Both the user's switch and the enabling switch must be true.
            var show = ShowNavigationWindow && ShowNavigationWindowIsEnabled;
            // Made at most once, and only after loading, so the bindings below have a tree to
            // resolve in.
            if (_navigation == null && show && IsLoaded)
            {
                _navigation = new LantavoNavigationControlForEnhancedImageControl();
                // The nested preview must not open a navigation window of its own, or each window
                // would make another.
                _navigation.jppPreviewForNavigationWindow.ShowNavigationWindowIsEnabled = false;
                // Finds the first preview control above the nested preview, so both show the same
                // data source.
                _navigation.jppPreviewForNavigationWindow.SetBinding(LantavoUnitaryJobPagePreviewControl.DataSourceProperty, new Binding(nameof(LantavoUnitaryJobPagePreviewControl.DataSource))
                    { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(LantavoUnitaryJobPagePreviewControl), 1) });
                // Two-way, so dragging in the navigation window scrolls this control and scrolling
                // here moves the navigation rectangle.
                _navigation.SetBinding(LantavoNavigationControlForEnhancedImageControl.ViewportProperty, new Binding(nameof(Viewport)) { Source = this, Mode = BindingMode.TwoWay });
                // Added after the scroll viewer, so it draws on top of the page.
                _root.Children.Add(_navigation);
            }
            // Hidden rather than removed, so it can be shown again without being rebuilt.
            if (_navigation != null)
                _navigation.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void OnVisualPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LantavoEnhancedImageControl)d).RefreshLayout();
        }

        /// <summary>An image from a path, a URI, bytes or an image source; null if there is none or it cannot be read.</summary>
        private static ImageSource LoadImage(object source, bool ignoreCache)
        {
            try
            {
                switch (source)
                {
                    case ImageSource imageSource:
                        return imageSource;
                    case byte[] bytes:
                        // The bytes are wrapped in a memory stream; with the OnLoad cache option
                        // they are read in full when the bitmap is initialised.
                        return LoadBitmap(b => b.StreamSource = new MemoryStream(bytes), ignoreCache);
                    case Uri uri:
                        return LoadBitmap(b => b.UriSource = uri, ignoreCache);
                    case string path when !string.IsNullOrEmpty(path) && (File.Exists(path) || Uri.IsWellFormedUriString(path, UriKind.Absolute)):
                        // RelativeOrAbsolute accepts both an absolute URI and a file path.
                        return LoadBitmap(b => b.UriSource = new Uri(path, UriKind.RelativeOrAbsolute), ignoreCache);
                    default:
                        return null;
                }
            }
            catch (Exception e) when (e is IOException || e is NotSupportedException || e is UriFormatException || e is UnauthorizedAccessException)
            {
                De.Lantavo.Common.LantavoTracer.TraceWarning("Preview image '{0}' cannot be loaded: {1}", source, e.Message);
                return null;
            }
        }

        private static BitmapImage LoadBitmap(Action<BitmapImage> setSource, bool ignoreCache)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole image during EndInit, so the file or stream is not needed
            // once the bitmap exists.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            // Skips WPF's image cache for this URI, so a file changed on disk is read anew.
            if (ignoreCache)
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            // The source is set between BeginInit and EndInit so it is applied together with the
            // options above.
            setSource(bitmap);
            bitmap.EndInit();
            // A frozen bitmap cannot change and can be used from other threads.
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>Applies scaling, rotation, borders, offset, crop, frame, stamp and area of interest.</summary>
        private void RefreshLayout()
        {
            // Skipped while the owner sets up its bindings; turning HandleLayoutRefresh back on
            // runs it once.
            if (!_handleLayoutRefresh)
                return;

            // Example: ScalingFactor 0.5, zoom 2 and ScaleHorizontal -1 give ScaleX -1 and ScaleY
            // 1, a mirrored page at its natural size.
            var zoom = ZoomLevel > 0 ? ZoomLevel : 1d;
            var factor = (ScalingFactor ?? 1d) * zoom;
            _scale.ScaleX = factor * (ScaleHorizontal ?? 1d);
            _scale.ScaleY = factor;
            _rotate.Angle = RotationAngle ?? 0d;

            // Size comes from SourceWidth and SourceHeight, else from the loaded image, else 0;
            // with either side at 0 the size and clip are left as they were.
            var width = SourceWidth ?? _image.Source?.Width ?? 0d;
            var height = SourceHeight ?? _image.Source?.Height ?? 0d;
            if (width > 0 && height > 0)
            {
                _image.Width = width;
                _image.Height = height;
                var cropLeft = CropLeft ?? 0d;
                var cropTop = CropTop ?? 0d;
                // Example: width 1000, CropLeft 100, CropRight 50 gives a clip from x 100 that is
                // 850 wide. Max keeps the size at zero when the crops exceed the image. A clip
                // hides the cut parts, but the image keeps its full size in the layout.
                _image.Clip = new RectangleGeometry(new Rect(cropLeft, cropTop,
                    Math.Max(0d, width - cropLeft - (CropRight ?? 0d)), Math.Max(0d, height - cropTop - (CropBottom ?? 0d))));
            }

            // Only left and top margins are used; negative offsets become 0, and CutOffset removes
            // the offset entirely.
            _page.Margin = new Thickness(CutOffset ? 0d : Math.Max(0d, OffsetLeft ?? 0d), CutOffset ? 0d : Math.Max(0d, OffsetTop ?? 0d), 0d, 0d);
            // Null border widths count as zero, so a page without border values sits directly on
            // the centred border.
            _border.Padding = new Thickness(BorderLeft ?? 0d, BorderTop ?? 0d, BorderRight ?? 0d, BorderBottom ?? 0d);
            // The frame fills the page cell, so its thickness draws inward over the image edges.
            _frame.BorderThickness = new Thickness(FrameLeft ?? 0d, FrameTop ?? 0d, FrameRight ?? 0d, FrameBottom ?? 0d);

            _stamp.Source = Stamp;
            // The stamp shows only when an image and both StampLeft and StampTop are set; with no
            // width or height it has zero size.
            _stamp.Visibility = Stamp != null && StampLeft != null && StampTop != null ? Visibility.Visible : Visibility.Collapsed;
            _stamp.Width = StampWidth ?? 0d;
            _stamp.Height = StampHeight ?? 0d;
            Canvas.SetLeft(_stamp, StampLeft ?? 0d);
            Canvas.SetTop(_stamp, StampTop ?? 0d);
            // Rotates about the stamp's centre, for example (100, 50) for a stamp 200 by 100. The
            // angle is negated because WPF turns positive angles clockwise.
            _stamp.RenderTransform = new RotateTransform(-(StampAngle ?? 0d), (StampWidth ?? 0d) / 2d, (StampHeight ?? 0d) / 2d);

            // Visibility follows ShowAoi alone, even when the size values are null.
            _aoi.Visibility = ShowAoi ? Visibility.Visible : Visibility.Collapsed;
            // Negative sizes count as zero, so the rectangle never gets an invalid width or
            // height.
            _aoi.Width = Math.Max(0d, AoiWidth ?? 0d);
            _aoi.Height = Math.Max(0d, AoiHeight ?? 0d);
            // Offsets are canvas positions within the page; parts beyond the overlay are clipped.
            Canvas.SetLeft(_aoi, AoiOffsetX ?? 0d);
            Canvas.SetTop(_aoi, AoiOffsetY ?? 0d);
        }
    }
}
