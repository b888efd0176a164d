/*
 * Shows an image in a scroll viewer with a canvas overlay stacked on top of it in the same grid
 * cell. The canvas holds a shaded region around a draggable rectangle. Every dependency property
 * change goes through OnPropertyChanged, which loads the image, rotates the grid, re-applies the
 * zoom and redraws the rectangle. Size changes of the grid redraw the rectangle, and size changes
 * of the viewer re-apply the zoom. Dragging the rectangle writes RelativeX and RelativeY, which
 * feed back through the same callback and reach outside bindings because those properties bind
 * two-way by default.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Shows an image (rotated, zoomed; zoom level -1 fits the whole image) with an area of interest
    /// given relative to the image (0..1). The area can be dragged with the mouse; the outside is
    /// covered with <see cref="AoiOuterBrush"/>.
    /// </summary>
    public class LantavoViewer : UserControl
    {
        /// <summary>
        /// Typed as object so it takes either a ready ImageSource or a file path string; unlike the
        /// other properties it does not bind two-way by default.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = Register(nameof(ImageSource), typeof(object), null, false);
        public static readonly DependencyProperty RelativeXProperty = Register(nameof(RelativeX), typeof(double), 0d, true);
        public static readonly DependencyProperty RelativeYProperty = Register(nameof(RelativeY), typeof(double), 0d, true);
        public static readonly DependencyProperty RelativeWidthProperty = Register(nameof(RelativeWidth), typeof(double), 1d, true);
        public static readonly DependencyProperty RelativeHeightProperty = Register(nameof(RelativeHeight), typeof(double), 1d, true);
        public static readonly DependencyProperty RotationProperty = Register(nameof(Rotation), typeof(LantavoRotation), default(LantavoRotation), true);
        public static readonly DependencyProperty ZoomLevelProperty = Register(nameof(ZoomLevel), typeof(double), -1d, true);
        public static readonly DependencyProperty ShowAoiProperty = Register(nameof(ShowAoi), typeof(bool), true, true);

        private readonly Image _image = new Image { Stretch = Stretch.Uniform };
        private readonly Canvas _overlay = new Canvas();
        private readonly System.Windows.Shapes.Path _outside = new System.Windows.Shapes.Path { IsHitTestVisible = false };
        private readonly Rectangle _aoi = new Rectangle { Stroke = Brushes.Black, StrokeThickness = 1, Fill = Brushes.Transparent, Cursor = Cursors.SizeAll };
        private readonly Grid _content = new Grid();
        /// <summary>
        /// A null _dragStart means no drag is in progress. The relative position at the press is
        /// kept so each move is computed from the start, not accumulated.
        /// </summary>
        private Point? _dragStart;
        private double _dragStartX, _dragStartY;

        public LantavoViewer()
        {
            // The shade is added before the rectangle so the rectangle draws on top of it, and the
            // overlay goes after the image so both cover it.
            _overlay.Children.Add(_outside);
            _overlay.Children.Add(_aoi);
            _content.Children.Add(_image);
            _content.Children.Add(_overlay);
            Content = new ScrollViewer { Content = _content, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            _aoi.MouseLeftButtonDown += Aoi_MouseLeftButtonDown;
            _aoi.MouseMove += Aoi_MouseMove;
            // Releasing the button ends the drag and gives up the capture taken on press.
            _aoi.MouseLeftButtonUp += (s, e) => { _dragStart = null; _aoi.ReleaseMouseCapture(); };
            // Zoom or rotation changes the image's laid-out size, so the rectangle has to be
            // placed again once layout finishes.
            _content.SizeChanged += (s, e) => UpdateAoi();
            SizeChanged += (s, e) => UpdateZoom();
        }

        public object ImageSource { get => GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public double RelativeX { get => (double)GetValue(RelativeXProperty); set => SetValue(RelativeXProperty, value); }
        public double RelativeY { get => (double)GetValue(RelativeYProperty); set => SetValue(RelativeYProperty, value); }
        public double RelativeWidth { get => (double)GetValue(RelativeWidthProperty); set => SetValue(RelativeWidthProperty, value); }
        public double RelativeHeight { get => (double)GetValue(RelativeHeightProperty); set => SetValue(RelativeHeightProperty, value); }
        public LantavoRotation Rotation { get => (LantavoRotation)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }
        public bool ShowAoi { get => (bool)GetValue(ShowAoiProperty); set => SetValue(ShowAoiProperty, value); }

        /// <summary>Brush that covers the image outside the area of interest.</summary>
        public Brush AoiOuterBrush { get => _outside.Fill; set => _outside.Fill = value; }

        private static DependencyProperty Register(string name, Type type, object defaultValue, bool twoWay)
        {
            // The twoWay flag only chooses the default binding mode; every property shares the
            // same change callback.
            return DependencyProperty.Register(name, type, typeof(LantavoViewer), new FrameworkPropertyMetadata(defaultValue,
                twoWay ? FrameworkPropertyMetadataOptions.BindsTwoWayByDefault : FrameworkPropertyMetadataOptions.None, OnPropertyChanged));
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (LantavoViewer)d;
            if (e.Property == ImageSourceProperty)
                viewer._image.Source = LoadImage(e.NewValue);
            if (e.Property == RotationProperty)
                viewer._content.LayoutTransform = new RotateTransform(RotationAngle((LantavoRotation)e.NewValue));
            if (e.Property == ZoomLevelProperty || e.Property == ImageSourceProperty || e.Property == RotationProperty)
                viewer.UpdateZoom();
            // Runs on every change. If the image has not been laid out yet, its zero size hides
            // the rectangle until the grid's SizeChanged places it.
            viewer.UpdateAoi();
        }

        /// <summary>0, 90, 180 or 270 degrees for the four rotations; none for the others.</summary>
        private static double RotationAngle(LantavoRotation rotation)
        {
            // The enum's underlying value counts quarter turns, for example 2 gives 180; any value
            // outside 0..3 gives no rotation.
            var quarter = (int)rotation;
            return quarter >= 0 && quarter <= 3 ? quarter * 90d : 0d;
        }

        private static ImageSource LoadImage(object source)
        {
            if (source is ImageSource imageSource)
                return imageSource;
            // Anything else, or a path to a file that does not exist, yields null and clears the
            // shown image.
            if (!(source is string path) || !File.Exists(path))
                return null;
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole file during EndInit, and Freeze makes the bitmap
                // immutable.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(path, UriKind.Absolute);
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
            catch (Exception e) when (e is IOException || e is NotSupportedException || e is UnauthorizedAccessException)
            {
                LantavoTracer.TraceWarning("Image '{0}' cannot be loaded: {1}", path, e.Message);
                return null;
            }
        }

        /// <summary>Zoom level -1 (or less than 0) fits the image into the viewer; others are the image's scale.</summary>
        private void UpdateZoom()
        {
            var source = _image.Source;
            // Without a usable source the previous sizing is kept.
            if (source == null || source.Width <= 0 || source.Height <= 0)
                return;
            var fit = ZoomLevel < 0;
            _image.Stretch = fit ? Stretch.Uniform : Stretch.Fill;
            // NaN lets the grid take its size from layout. For example, an 800x600 source at zoom
            // 0.5 gives a 400x300 grid, and Stretch.Fill makes the image fill it exactly.
            _content.Width = fit ? double.NaN : source.Width * ZoomLevel;
            _content.Height = fit ? double.NaN : source.Height * ZoomLevel;
        }

        private void UpdateAoi()
        {
            var width = _image.ActualWidth;
            var height = _image.ActualHeight;
            var visibility = ShowAoi && width > 0 && height > 0 ? Visibility.Visible : Visibility.Collapsed;
            _aoi.Visibility = visibility;
            _outside.Visibility = visibility;
            if (visibility != Visibility.Visible)
                return;

            // Relative values scale by the image's laid-out size. For a 400x300 image with
            // RelativeX 0.25 and RelativeWidth 0.5, the left edge is at 100 and the width is 200.
            // Negative sizes clamp to 0, but the position is not clamped.
            var area = new Rect(RelativeX * width, RelativeY * height, Math.Max(0d, RelativeWidth * width), Math.Max(0d, RelativeHeight * height));
            Canvas.SetLeft(_aoi, area.X);
            Canvas.SetTop(_aoi, area.Y);
            _aoi.Width = area.Width;
            _aoi.Height = area.Height;
            // The shaded region is the image bounds minus the area.
            _outside.Data = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, width, height)), new RectangleGeometry(area));
        }

        private void Aoi_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken in overlay coordinates, the same space used on each move, so
            // scrolling between events does not skew the delta. Marking the event handled keeps it
            // from bubbling further.
            _dragStart = e.GetPosition(_overlay);
            _dragStartX = RelativeX;
            _dragStartY = RelativeY;
            _aoi.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>Moves the area with the mouse, kept inside the image.</summary>
        private void Aoi_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragStart == null || _image.ActualWidth <= 0 || _image.ActualHeight <= 0)
                return;
            // The pixel delta becomes a fraction of the image size, then is clamped to [0, 1 -
            // size]. Starting at 0.25 and dragging 40 px on a 400 px image gives 0.35, with a
            // maximum of 0.5 when RelativeWidth is 0.5.
            var delta = e.GetPosition(_overlay) - _dragStart.Value;
            RelativeX = Math.Min(Math.Max(0d, _dragStartX + delta.X / _image.ActualWidth), Math.Max(0d, 1d - RelativeWidth));
            RelativeY = Math.Min(Math.Max(0d, _dragStartY + delta.Y / _image.ActualHeight), Math.Max(0d, 1d - RelativeHeight));
        }
    }
}
