/*
 * Drives a small navigation window that previews an image and marks the visible part with a
 * movable rectangle thumb. The Viewport rectangle is the shared state, stored as fractions of the
 * preview size. When Viewport is set from outside, UpdateViewportRect resizes and moves the thumb.
 * Dragging the thumb or clicking the preview moves the thumb and writes a new Viewport back.
 * Dragging a handle docks the window to one of four corners of the surrounding control, and only
 * the resize thumb facing into that control is shown. Resizing keeps the window between a fixed
 * minimum and a third of the control's size, and each size change redraws the thumb.
 */
namespace De.Lantavo.Client.Common.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using De.Lantavo.Client.XamlTools;
    using De.Lantavo.Common;

    /// <summary>
    /// Interaktionslogik für LantavoNavigationControlForEnhancedImageControl.xaml
    /// </summary>
    public partial class LantavoNavigationControlForEnhancedImageControl
    {
        #region Public Properties

        /// <summary>
        /// The is navigation dragging property
        /// </summary>
        public static readonly DependencyProperty IsNavigatorDraggingProperty = VelbeNia.RegisterDependencyProperty<LantavoNavigationControlForEnhancedImageControl, bool>(x => x.IsNavigatorDragging, false, true);

        /// <summary>
        /// The viewport property
        /// </summary>
        public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register(nameof(Viewport), typeof(Rect), typeof(LantavoNavigationControlForEnhancedImageControl), new PropertyMetadata(new Rect(0, 0, 1, 1), Viewport_PropertyChanged));

        /// <summary>
        /// Gets or sets a value indicating whether this instance is navigator dragging.
        /// </summary>
        /// <value><c>true</c> if this instance is navigator dragging; otherwise, <c>false</c>.</value>
        public bool IsNavigatorDragging
        {
            get => (bool)GetValue(IsNavigatorDraggingProperty);
            set => SetValue(IsNavigatorDraggingProperty, value);
        }

        /// <summary>
        /// Gets or sets the viewport.
        /// </summary>
        /// <value>The viewport.</value>
        public Rect Viewport
        {
            get => (Rect)GetValue(ViewportProperty);
            set => SetValue(ViewportProperty, value);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The window may be at most a third of the control's width and height. Math.Max is applied
        /// last, so if that third is below 100, the minimum of 100 wins.
        /// </summary>
        private const double _navigationControlToNavigationWindowAspectRatio = 3.0D;
        private const double _navigationWindowMinHeight = 100;
        private const double _navigationWindowMinWidth = 100;
        /// <summary>
        /// True between DragStarted and DragCompleted of the viewport thumb. While true,
        /// UpdateViewportRect does not move the thumb, because the drag handler places it itself.
        /// </summary>
        private bool _draggingThbViewPort;
        /// <summary>
        /// Mouse position relative to the canvas at the previous drag step. Each DragDelta moves
        /// the thumb by the difference between this and the current position.
        /// </summary>
        private Point _lastMousePosition;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoNavigationControlForEnhancedImageControl" /> class.
        /// </summary>
        public LantavoNavigationControlForEnhancedImageControl()
        {
            InitializeComponent();
            // Applies the alignment set in the XAML, so only one resize thumb shows before any
            // docking drag has happened.
            UpdateResizeThumbsVisibility();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Redraws the thumb whenever Viewport changes, whether it was set from outside or by this
        /// control's own drag and click handlers. Exceptions are traced instead of being thrown
        /// back into the property system.
        /// </summary>
        private static void Viewport_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                ((LantavoNavigationControlForEnhancedImageControl)d).UpdateViewportRect();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ThbViewPort_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // A width and height of 1 or more on both axes means the whole image is visible,
                // so there is nothing to pan. Dragging is allowed as soon as either axis is zoomed
                // in.
                if (!(Viewport.Width < 1) && !(Viewport.Height < 1))
                {
                    //Prevent from dragging if not zoomed at all
                    return;
                }
                // Takes the delta from the canvas mouse position instead of the event's change
                // values, which relies on _lastMousePosition being set in DragStarted.
                Point mousePosition = Mouse.GetPosition(cnvViewport);
                Vector vectorDelta = mousePosition - _lastMousePosition;

                //Calculate new thumb position
                double newLeft = Math.Min(vbxNavigationPreview.ActualWidth - thbViewPort.ActualWidth * LantavoEnhancedImageControl.MinViewportCoverageInPercent, Math.Max(Canvas.GetLeft(thbViewPort) + vectorDelta.X, -thbViewPort.ActualWidth * (1 - LantavoEnhancedImageControl.MinViewportCoverageInPercent)));
                // Both edges are clamped so that at least MinViewportCoverageInPercent of the
                // thumb stays over the preview. For example, were that 0.25, a 100-pixel thumb
                // over a 200-pixel preview could range from -75 to 175.
                double newTop = Math.Min(vbxNavigationPreview.ActualHeight - thbViewPort.ActualHeight * LantavoEnhancedImageControl.MinViewportCoverageInPercent, Math.Max(Canvas.GetTop(thbViewPort) + vectorDelta.Y, -thbViewPort.ActualHeight * (1 - LantavoEnhancedImageControl.MinViewportCoverageInPercent)));

                //Set new thumb position
                Canvas.SetLeft(thbViewPort, newLeft);
                Canvas.SetTop(thbViewPort, newTop);

                //Update viewport rectangle
                double ActualNewLeft = newLeft / vbxNavigationPreview.ActualWidth;
                // Dividing by the preview size turns pixels back into fractions: a left of 50 over
                // a 200-wide preview gives an X of 0.25. Width and height are kept, so only the
                // position changes.
                double ActualNewTop = newTop / vbxNavigationPreview.ActualHeight;
                // Setting Viewport calls UpdateViewportRect, which skips its work here because
                // _draggingThbViewPort is set. The thumb therefore keeps its clamped position.
                Viewport = new Rect(ActualNewLeft, ActualNewTop, Viewport.Width, Viewport.Height);

                //Save last mouse position for next iteration
                _lastMousePosition = mousePosition;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ThbViewPort_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                _draggingThbViewPort = true;
                // Starting point for the deltas in ThbViewPort_DragDelta. Without it, the first
                // step would be measured from where an earlier drag ended.
                _lastMousePosition = Mouse.GetPosition(cnvViewport);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ThbViewPort_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // From here on, Viewport changes reposition the thumb again.
                _draggingThbViewPort = false;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void TmbDragNavigationWindow_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // The centre of the surrounding control splits it into four quadrants, and the
                // window docks to the corner of the quadrant the cursor is in. For example, if the
                // control spans 0 to 800 horizontally, the centre is 400, and a cursor at 150
                // docks the window to the left.
                Rect absoluteNavigationControlPlacement = usrcNavigationControl.CalculateAbsolutePlacement(false);
                double relativeNavigationControlLeft = absoluteNavigationControlPlacement.Left + (absoluteNavigationControlPlacement.Width / 2);
                double relativeNavigationControlTop = absoluteNavigationControlPlacement.Top + (absoluteNavigationControlPlacement.Height / 2);

                Point cursorPosition = Mouse.GetPosition(Application.Current.MainWindow);

                brdPositioningBorder.HorizontalAlignment = cursorPosition.X < relativeNavigationControlLeft ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                brdPositioningBorder.VerticalAlignment = cursorPosition.Y < relativeNavigationControlTop ? VerticalAlignment.Top : VerticalAlignment.Bottom;

                // Picks the visible resize thumb again, because the corner facing into the control
                // may have changed.
                UpdateResizeThumbsVisibility();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// This thumb is shown only when the window is docked bottom-right, so the window grows as
        /// the thumb moves left or up, and both changes are therefore subtracted. For example, a
        /// width of 150 dragged 20 to the left (HorizontalChange -20) gives 170, which is then
        /// clamped between 100 and a third of the control's width.
        /// </summary>
        private void ThbTopLeftNavigationResize_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                grdMainGrid.Width = Math.Max(Math.Min((grdMainGrid.ActualWidth - e.HorizontalChange), usrcNavigationControl.ActualWidth / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinWidth);
                grdMainGrid.Height = Math.Max(Math.Min((grdMainGrid.ActualHeight - e.VerticalChange), usrcNavigationControl.ActualHeight / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinHeight);
                // The preview's actual size changes only after layout, and
                // VbxNavigationPreview_SizeChanged then redraws the thumb again.
                UpdateViewportRect();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Shown only when docked bottom-left: the window grows to the right and upward, so the
        /// horizontal change is added and the vertical change subtracted.
        /// </summary>
        private void ThbTopRightNavigationResize_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                grdMainGrid.Width = Math.Max(Math.Min((grdMainGrid.ActualWidth + e.HorizontalChange), usrcNavigationControl.ActualWidth / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinWidth);
                grdMainGrid.Height = Math.Max(Math.Min((grdMainGrid.ActualHeight - e.VerticalChange), usrcNavigationControl.ActualHeight / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinHeight);
                UpdateViewportRect();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Shown only when docked top-right: the window grows to the left and downward, so the
        /// horizontal change is subtracted and the vertical change added.
        /// </summary>
        private void ThbBottomLeftNavigationResize_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                grdMainGrid.Width = Math.Max(Math.Min((grdMainGrid.ActualWidth - e.HorizontalChange), usrcNavigationControl.ActualWidth / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinWidth);
                grdMainGrid.Height = Math.Max(Math.Min((grdMainGrid.ActualHeight + e.VerticalChange), usrcNavigationControl.ActualHeight / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinHeight);
                UpdateViewportRect();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Shown only when docked top-left: the window grows to the right and downward, so both
        /// changes are added.
        /// </summary>
        private void ThbBottomRightNavigationResize_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                grdMainGrid.Width = Math.Max(Math.Min((grdMainGrid.ActualWidth + e.HorizontalChange), usrcNavigationControl.ActualWidth / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinWidth);
                grdMainGrid.Height = Math.Max(Math.Min((grdMainGrid.ActualHeight + e.VerticalChange), usrcNavigationControl.ActualHeight / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinHeight);
                UpdateViewportRect();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Thumb size and position are fractions multiplied by the preview's actual size, so every
        /// preview resize must recompute them.
        /// </summary>
        private void VbxNavigationPreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                UpdateViewportRect();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void UsrcNavigationControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Clamps the current window size again when the surrounding control resizes. If
                // the control shrinks from 900 to 600 wide, the upper limit drops to 200, so a
                // 250-wide window becomes 200.
                grdMainGrid.Width = Math.Max(Math.Min((grdMainGrid.ActualWidth), usrcNavigationControl.ActualWidth / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinWidth);
                grdMainGrid.Height = Math.Max(Math.Min((grdMainGrid.ActualHeight), usrcNavigationControl.ActualHeight / _navigationControlToNavigationWindowAspectRatio), _navigationWindowMinHeight);
                UpdateViewportRect();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Clicking the preview centres the thumb on the click point, clamps it with the same
        /// coverage rule as dragging, and moves the Viewport there.
        /// </summary>
        private void CnvViewport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The position is taken relative to the preview here, not relative to the canvas
                // used while dragging.
                Point mousePosition = e.MouseDevice.GetPosition(vbxNavigationPreview);
                double newLeft = mousePosition.X - thbViewPort.ActualWidth / 2;
                double newTop = mousePosition.Y - thbViewPort.ActualHeight / 2;

                //Calculate new thumb position
                double newConstrainedLeft = Math.Min(vbxNavigationPreview.ActualWidth - thbViewPort.ActualWidth * LantavoEnhancedImageControl.MinViewportCoverageInPercent, Math.Max(newLeft, -thbViewPort.ActualWidth * (1 - LantavoEnhancedImageControl.MinViewportCoverageInPercent)));
                double newConstrainedTop = Math.Min(vbxNavigationPreview.ActualHeight - thbViewPort.ActualHeight * LantavoEnhancedImageControl.MinViewportCoverageInPercent, Math.Max(newTop, -thbViewPort.ActualHeight * (1 - LantavoEnhancedImageControl.MinViewportCoverageInPercent)));

                //Set new thumb position
                Canvas.SetLeft(thbViewPort, newConstrainedLeft);
                Canvas.SetTop(thbViewPort, newConstrainedTop);

                //Update viewport rectangle
                Viewport = new Rect(newConstrainedLeft / vbxNavigationPreview.ActualWidth, newConstrainedTop / vbxNavigationPreview.ActualHeight, Viewport.Width, Viewport.Height);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void thbViewPort_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsNavigatorDragging = true;
        }

        private void tmbDragNavigationWindow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IsNavigatorDragging = false;
        }

        private void UpdateViewportRect()
        {
            // Skipped while the thumb is being dragged, and for Rect.Empty, whose
            // negative-infinite width and height are not valid element sizes.
            if (!_draggingThbViewPort && Viewport != Rect.Empty)
            {
                // Fractions are scaled to pixels: a Viewport of (0.25, 0, 0.5, 1) over a 200x100
                // preview gives a 100x100 thumb at left 50, top 0.
                thbViewPort.Width = Viewport.Width * vbxNavigationPreview.ActualWidth;
                thbViewPort.Height = Viewport.Height * vbxNavigationPreview.ActualHeight;
                Canvas.SetLeft(thbViewPort, Viewport.X * vbxNavigationPreview.ActualWidth);
                Canvas.SetTop(thbViewPort, Viewport.Y * vbxNavigationPreview.ActualHeight);
            }
        }

        /// <summary>
        /// Only the thumb at the corner opposite the docked one stays visible, so it always points
        /// into the control; for example, docking top-left shows the bottom-right thumb. Any
        /// alignment other than Left/Right and Top/Bottom leaves the visibilities unchanged.
        /// </summary>
        private void UpdateResizeThumbsVisibility()
        {
            if (brdPositioningBorder.HorizontalAlignment == HorizontalAlignment.Left)
            {
                if (brdPositioningBorder.VerticalAlignment == VerticalAlignment.Top)
                {
                    thbTopLeftNavigationResize.Visibility = Visibility.Hidden;
                    thbTopRightNavigationResize.Visibility = Visibility.Hidden;
                    thbBottomLeftNavigationResize.Visibility = Visibility.Hidden;
                    thbBottomRightNavigationResize.Visibility = Visibility.Visible;
                }
                else if (brdPositioningBorder.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    thbTopLeftNavigationResize.Visibility = Visibility.Hidden;
                    thbTopRightNavigationResize.Visibility = Visibility.Visible;
                    thbBottomLeftNavigationResize.Visibility = Visibility.Hidden;
                    thbBottomRightNavigationResize.Visibility = Visibility.Hidden;
                }
            }
            else if (brdPositioningBorder.HorizontalAlignment == HorizontalAlignment.Right)
            {
                if (brdPositioningBorder.VerticalAlignment == VerticalAlignment.Top)
                {
                    thbTopLeftNavigationResize.Visibility = Visibility.Hidden;
                    thbTopRightNavigationResize.Visibility = Visibility.Hidden;
                    thbBottomLeftNavigationResize.Visibility = Visibility.Visible;
                    thbBottomRightNavigationResize.Visibility = Visibility.Hidden;
                }
                else if (brdPositioningBorder.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    thbTopLeftNavigationResize.Visibility = Visibility.Visible;
                    thbTopRightNavigationResize.Visibility = Visibility.Hidden;
                    thbBottomLeftNavigationResize.Visibility = Visibility.Hidden;
                    thbBottomRightNavigationResize.Visibility = Visibility.Hidden;
                }
            }
        }

        #endregion
    }
}
