using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace De.Lantavo.Client.XamlTools.Zoomable
{
    /// <summary>
    /// Panel that places its children at their canvas positions (Canvas.Left/Top) scaled by
    /// <see cref="Scale"/> and moved by <see cref="Offset"/>. With a <see cref="Viewbox"/> and a
    /// stretch other than None, scale and offset are chosen so that the viewbox fills the panel.
    /// </summary>
    public class ZoomableCanvas : Panel
    {
        /// <summary>
        /// AffectsArrange makes every change rerun ArrangeOverride, which rebuilds the child
        /// transforms.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(nameof(Scale), typeof(double), typeof(ZoomableCanvas),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(nameof(Offset), typeof(Point), typeof(ZoomableCanvas),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Rect.Empty means no fitting: Scale and Offset are then used exactly as set.
        /// </summary>
        public static readonly DependencyProperty ViewboxProperty = DependencyProperty.Register(nameof(Viewbox), typeof(Rect), typeof(ZoomableCanvas),
            new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(nameof(Stretch), typeof(Stretch), typeof(ZoomableCanvas),
            new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsArrange));

        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public Point Offset { get => (Point)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
        public Rect Viewbox { get => (Rect)GetValue(ViewboxProperty); set => SetValue(ViewboxProperty, value); }
        public Stretch Stretch { get => (Stretch)GetValue(StretchProperty); set => SetValue(StretchProperty, value); }

        /// <summary>Priority at which children are realized (all children are realized here).</summary>
        public DispatcherPriority RealizationPriority { get; set; } = DispatcherPriority.Background;

        /// <summary>Children realized per pass (all children are realized here).</summary>
        public int RealizationRate { get; set; } = int.MaxValue;

        /// <summary>The area (in canvas coordinates) the children cover.</summary>
        public Rect Extent { get; private set; } = Rect.Empty;

        /// <summary>The canvas point under a point of the panel.</summary>
        public Point GetCanvasPoint(Point visualPoint)
        {
            // A scale of zero or below counts as 1 here, so the division never divides by zero.
            var scale = Scale > 0 ? Scale : 1d;
            // Example: Scale 2, Offset (100,50), panel point (20,30) gives canvas point (60,40);
            // GetVisualPoint maps (60,40) back to (20,30).
            return new Point((visualPoint.X + Offset.X) / scale, (visualPoint.Y + Offset.Y) / scale);
        }

        /// <summary>The point of the panel that shows a canvas point.</summary>
        public Point GetVisualPoint(Point canvasPoint)
        {
            return new Point(canvasPoint.X * Scale - Offset.X, canvasPoint.Y * Scale - Offset.Y);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var extent = Rect.Empty;
            foreach (UIElement child in InternalChildren)
            {
                // Infinite space lets each child report its natural size. The extent is in canvas
                // units, before scaling.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // A union with Rect.Empty yields the other rect, so with no children Extent stays
                // Empty.
                extent.Union(new Rect(new Point(Left(child), Top(child)), child.DesiredSize));
            }
            Extent = extent;
            // An infinite desired size is not allowed in WPF layout, so under unbounded space the
            // panel asks for 0.
            return new Size(double.IsInfinity(availableSize.Width) ? 0d : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0d : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var viewbox = Viewbox;
            // Fits only when both the viewbox and the panel have a positive size and Stretch is
            // not None, so the divisions below never divide by zero.
            if (!viewbox.IsEmpty && viewbox.Width > 0 && viewbox.Height > 0 && Stretch != Stretch.None && finalSize.Width > 0 && finalSize.Height > 0)
            {
                var scaleX = finalSize.Width / viewbox.Width;
                var scaleY = finalSize.Height / viewbox.Height;
                // Fill is treated as Uniform: one scale for both axes. Example: panel 400x300,
                // viewbox 200x100 gives 2 and 3; Uniform uses 2 and shows the whole viewbox,
                // UniformToFill uses 3 and crops.
                var scale = Stretch == Stretch.Fill || Stretch == Stretch.Uniform ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
                // SetCurrentValue keeps any binding or local value of Scale and Offset in place
                // instead of replacing it.
                SetCurrentValue(ScaleProperty, scale);
                // The viewbox's top-left corner lands on panel point (0,0).
                SetCurrentValue(OffsetProperty, new Point(viewbox.X * scale, viewbox.Y * scale));
            }

            foreach (UIElement child in InternalChildren)
            {
                // Layout ignores a RenderTransform, so the child is arranged at its unscaled size
                // and only drawn scaled, growing from its arranged top-left.
                child.RenderTransform = new ScaleTransform(Scale, Scale);
                child.Arrange(new Rect(GetVisualPoint(new Point(Left(child), Top(child))), child.DesiredSize));
            }
            return finalSize;
        }

        private static double Left(UIElement child)
        {
            var left = Canvas.GetLeft(child);
            // An unset Canvas.Left reads as NaN and counts as 0; Canvas.Right and Canvas.Bottom
            // are ignored.
            return double.IsNaN(left) ? 0d : left;
        }

        private static double Top(UIElement child)
        {
            var top = Canvas.GetTop(child);
            return double.IsNaN(top) ? 0d : top;
        }
    }

    /// <summary>Numeric helpers of the zoomable views.</summary>
    public static class MathExtensions
    {
        /// <summary>The value limited to [minimum, maximum].</summary>
        public static double Clamp(double value, double minimum, double maximum)
        {
            // If minimum exceeds maximum, the result is always minimum.
            return Math.Max(minimum, Math.Min(maximum, value));
        }
    }

    /// <summary>
    /// Lets the mouse act as a touch device on an element, so that its manipulations (pan, zoom)
    /// also work with the mouse.
    /// </summary>
    public sealed class MouseTouchDevice : TouchDevice
    {
        /// <summary>
        /// One device is shared by every registered element, so at most one mouse touch is active
        /// at a time.
        /// </summary>
        private static MouseTouchDevice _device;
        private Point _position;

        private MouseTouchDevice(int deviceId) : base(deviceId)
        {
        }

        /// <summary>Turns the left mouse button on the element into touches.</summary>
        public static void RegisterEvents(FrameworkElement root)
        {
            root.PreviewMouseDown += MouseDown;
            root.PreviewMouseMove += MouseMove;
            root.PreviewMouseUp += MouseUp;
            // Losing capture ends the touch, so it never stays down without a button release.
            root.LostMouseCapture += (s, e) => EndTouch(e);
        }

        private static void MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse events raised for a stylus are skipped, as are buttons other than the left.
            if (e.ChangedButton != MouseButton.Left || e.StylusDevice != null)
                return;
            // A new press while a touch is still active ends the old touch first.
            if (_device != null && _device.IsActive)
                EndTouch(e);

            _device = new MouseTouchDevice(e.MouseDevice.GetHashCode());
            // Positions are kept relative to the root of the source; GetTouchPoint converts them.
            _device._position = e.GetPosition(null);
            // The active source must be set before Activate.
            _device.SetActiveSource(e.MouseDevice.ActiveSource);
            _device.Activate();
            _device.ReportDown();
        }

        private static void MouseMove(object sender, MouseEventArgs e)
        {
            if (_device == null || !_device.IsActive || e.LeftButton != MouseButtonState.Pressed)
                return;
            _device._position = e.GetPosition(null);
            _device.ReportMove();
        }

        private static void MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                EndTouch(e);
        }

        private static void EndTouch(MouseEventArgs e)
        {
            if (_device == null || !_device.IsActive)
                return;
            _device._position = e.GetPosition(null);
            _device.ReportUp();
            _device.Deactivate();
            // Cleared so that the next press creates a new device.
            _device = null;
        }

        public override TouchPoint GetTouchPoint(IInputElement relativeTo)
        {
            var point = _position;
            // Converts only into descendants of the source root; any other element gets root
            // coordinates unchanged.
            if (relativeTo is Visual visual && ActiveSource?.RootVisual is Visual root && root.IsAncestorOf(visual))
                point = root.TransformToDescendant(visual).Transform(_position);
            return new TouchPoint(this, point, new Rect(point, new Size(1, 1)), TouchAction.Move);
        }

        public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo)
        {
            // Each move reports only the latest position, never points in between.
            return new TouchPointCollection();
        }
    }
}
