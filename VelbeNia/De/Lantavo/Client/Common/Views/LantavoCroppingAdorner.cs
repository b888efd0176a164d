/*
 * Lays a cropping frame over a WPF element, using a mask shape and a canvas of nine draggable
 * thumbs, which are the adorner's two visual children. Two rectangles in the element's coordinates
 * drive everything. The outer one is the whole element or the fraction given by
 * relativeInkedRectangle. The inner crop rectangle is derived from RelativeX, RelativeY,
 * RelativeWidth and RelativeHeight as fractions of the outer one. HandleThumb turns a thumb drag
 * into a new inner rectangle and writes it back into the four relative properties; their change
 * callback recomputes both rectangles, repositions the thumbs and resets the element's clip.
 * ShowThumbs switches between editing, with the element clipped to the outer rectangle, and a view
 * clipped to the inner one.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// The mask and the thumb canvas are arranged over the outer rectangle. Callers read
    /// ClippingRectangle or the relative properties, and call CleanUp to detach the SizeChanged
    /// subscription and the clip that the constructor sets up.
    /// </summary>
    public class LantavoCroppingAdorner : Adorner
    {
        #region Constructor
        /// <summary>
        /// thumbRadius sets the drawn size of every thumb and, through the top-left thumb, the
        /// minimum crop size. enableMoving shows or hides the centre thumb. relativeInkedRectangle
        /// is a fraction of the element size, and Rect.Empty selects the whole element.
        /// </summary>
        public LantavoCroppingAdorner(FrameworkElement adornedElement, double thumbRadius, bool enableMoving, bool rotateThumbsBy90Degree, Rect relativeInkedRectangle) : base(adornedElement)
        {
            if (adornedElement == null)
            {
                throw new ArgumentNullException("adornedElement");
            }

            this._thumbRadius = thumbRadius;

            this._relativeInkedRectangle = relativeInkedRectangle;

            this._canvasThumbs.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this._canvasThumbs.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            // The four numbers are the shares of a drag's horizontal change added to X, of its
            // vertical change added to Y, of the horizontal change added to width and of the
            // vertical change added to height. The centre thumb, with (1,1,0,0), only moves the
            // rectangle.
            this._thumbCenter = CreateCorner(Cursors.SizeAll, (s, e) => HandleThumb(1, 1, 0, 0, e));
            // When rotateThumbsBy90Degree is true, each thumb shows the perpendicular cursor (NS
            // swaps with WE, NWSE with NESW); the drag coefficients stay the same.
            this._thumbTop = CreateCorner(rotateThumbsBy90Degree ? Cursors.SizeWE : Cursors.SizeNS, (s, e) => HandleThumb(0, 1, 0, -1, e));
            this._thumbBottom = CreateCorner(rotateThumbsBy90Degree ? Cursors.SizeWE : Cursors.SizeNS, (s, e) => HandleThumb(0, 0, 0, 1, e));
            this._thumbLeft = CreateCorner(rotateThumbsBy90Degree ? Cursors.SizeNS : Cursors.SizeWE, (s, e) => HandleThumb(1, 0, -1, 0, e));
            this._thumbRight = CreateCorner(rotateThumbsBy90Degree ? Cursors.SizeNS : Cursors.SizeWE, (s, e) => HandleThumb(0, 0, +1, 0, e));
            // Top-left uses (1,1,-1,-1): a drag of (+10,+5) moves the origin by (10,5) and shrinks
            // the size by (10,5), so the bottom-right corner stays in place.
            this._thumbTopLeft = CreateCorner(rotateThumbsBy90Degree ? Cursors.SizeNESW : Cursors.SizeNWSE, (s, e) => HandleThumb(1, 1, -1, -1, e));
            this._thumbTopRight = CreateCorner(rotateThumbsBy90Degree ? Cursors.SizeNWSE : Cursors.SizeNESW, (s, e) => HandleThumb(0, 1, 1, -1, e));
            this._thumbBottomLeft = CreateCorner(rotateThumbsBy90Degree ? Cursors.SizeNWSE : Cursors.SizeNESW, (s, e) => HandleThumb(1, 0, -1, 1, e));
            // Bottom-right only grows or shrinks the size, which leaves the top-left corner fixed.
            this._thumbBottomRight = CreateCorner(rotateThumbsBy90Degree ? Cursors.SizeNESW : Cursors.SizeNWSE, (s, e) => HandleThumb(0, 0, +1, 1, e));

            this._thumbCenter.Visibility = enableMoving ? Visibility.Visible : Visibility.Collapsed;

            this._puncturedRectangleCropMask.IsHitTestVisible = false;

            // The Fill change callback does not run for the default value, so the mask receives
            // the current brush here.
            this._puncturedRectangleCropMask.Fill = this.Fill;

            // The thumbs must already exist here, because this call positions them. ActualWidth
            // and ActualHeight are zero before the element has been laid out; the SizeChanged
            // handler recomputes the rectangles once the element has a size.
            AdjustCroppingRectangleByActualSize();

            // Collection order is drawing order: the mask is drawn first and the thumb canvas on
            // top. The mask is made non-hit-testable above, so it takes no mouse input.
            this._visualCollection = new VisualCollection(this) { this._puncturedRectangleCropMask, this._canvasThumbs };

            adornedElement.SizeChanged += AdornedElement_SizeChanged;

            // Applies the clip and mask fill for the current ShowThumbs value; CoerceShowThumbs
            // does this only when the property is set or coerced.
            UpdateAdornerVisibility(this.ShowThumbs, this);
        }
        #endregion

        #region Raoted Events
        /// <summary>
        /// This is the inner crop rectangle in the adorned element's coordinates, not as fractions.
        /// It is read under the lock.
        /// </summary>
        public Rect ClippingRectangle
        {
            get
            {
                lock (this._syncLock)
                {
                    return this._puncturedRectangleCropMask.RectInterior;
                }
            }
        }


        /// <summary>
        /// Bubbles after HandleThumb has accepted a drag step and updated the relative properties;
        /// setting those properties from outside does not raise it.
        /// </summary>
        public static readonly RoutedEvent CropChangedEvent = EventManager.RegisterRoutedEvent(
          "CropChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LantavoCroppingAdorner));

        public event RoutedEventHandler CropChanged
        {
            add { AddHandler(CropChangedEvent, value); }
            remove { RemoveHandler(CropChangedEvent, value); }
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Width of the crop as a fraction of the outer rectangle's width; the default of 1 spans
        /// it fully. Changing any of the four relative properties recomputes the rectangles
        /// immediately.
        /// </summary>
        public double RelativeWidth
        {
            get { return (double)GetValue(RelativeWidthProperty); }
            set { SetValue(RelativeWidthProperty, value); }
        }
        public static readonly DependencyProperty RelativeWidthProperty =
            DependencyProperty.Register("RelativeWidth", typeof(double), typeof(LantavoCroppingAdorner), new PropertyMetadata(1.0, RelativeSizeAndPositionPropertyChanged));



        public double RelativeHeight
        {
            get { return (double)GetValue(RelativeHeightProperty); }
            set { SetValue(RelativeHeightProperty, value); }
        }
        public static readonly DependencyProperty RelativeHeightProperty =
            DependencyProperty.Register("RelativeHeight", typeof(double), typeof(LantavoCroppingAdorner), new PropertyMetadata(1.0, RelativeSizeAndPositionPropertyChanged));


        /// <summary>
        /// Left offset of the crop from the outer rectangle's left edge, as a fraction of the outer
        /// width.
        /// </summary>
        public double RelativeX
        {
            get { return (double)GetValue(RelativeXProperty); }
            set { SetValue(RelativeXProperty, value); }
        }
        public static readonly DependencyProperty RelativeXProperty =
            DependencyProperty.Register("RelativeX", typeof(double), typeof(LantavoCroppingAdorner), new PropertyMetadata(0.0, RelativeSizeAndPositionPropertyChanged));

        /// <summary>
        /// Dimension to shift the cropping rectangle downwards
        /// </summary>
        public double RelativeY
        {
            get { return (double)GetValue(RelativeYProperty); }
            set { SetValue(RelativeYProperty, value); }
        }
        public static readonly DependencyProperty RelativeYProperty =
            DependencyProperty.Register("RelativeY", typeof(double), typeof(LantavoCroppingAdorner), new PropertyMetadata(0.0, RelativeSizeAndPositionPropertyChanged));

        /// <summary>
        /// Shared change callback for the four relative properties. A dependency property callback
        /// runs only when the value actually changes.
        /// </summary>
        static void RelativeSizeAndPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is LantavoCroppingAdorner lantavoCroppingAdorner)
            {
                lantavoCroppingAdorner.AdjustCroppingRectangleByActualSize();
            }
        }


        /// <summary>
        /// Bound two-way to each thumb's Zoom. The thumbs divide their radius by this value, so
        /// larger values draw smaller thumbs and lower the minimum crop size.
        /// </summary>
        public double ThumbScalingFactor
        {
            get => (double)GetValue(ThumbScalingFactorProperty);
            set => SetValue(ThumbScalingFactorProperty, value);
        }
        public static readonly DependencyProperty ThumbScalingFactorProperty =
            DependencyProperty.Register("ThumbScalingFactor", typeof(double), typeof(LantavoCroppingAdorner), new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender,null));


        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
        /// <summary>
        /// Reuses Shape.FillProperty with a translucent black default (alpha 0x50) and forwards
        /// every change to the mask.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            Shape.FillProperty.AddOwner(typeof(LantavoCroppingAdorner), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0x50, 0x00, 0x00, 0x00)), FillPropertyChanged));

        private static void FillPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is LantavoCroppingAdorner croppingAdorner)
            {
                croppingAdorner._puncturedRectangleCropMask.Fill = (Brush)args.NewValue;
            }
        }

        public bool ShowThumbs
        {
            get { return (bool)GetValue(ShowThumbsProperty); }
            set { SetValue(ShowThumbsProperty, value); }
        }
        public static readonly DependencyProperty ShowThumbsProperty =
            DependencyProperty.Register("ShowThumbs", typeof(bool), typeof(LantavoCroppingAdorner), new PropertyMetadata(true, null, CoerceShowThumbs));
        /// <summary>
        /// Updates the clip and fill as a side effect of coercion and returns the value unchanged.
        /// It therefore also runs when CoerceValue is called without a new value.
        /// </summary>
        static object CoerceShowThumbs(DependencyObject d, object value)
        {
            // To update the adorner's appearance
            if (d is LantavoCroppingAdorner croppingAdorner)
            {
                UpdateAdornerVisibility((bool)value, croppingAdorner);
            }

            return value;
        }

        /// <summary>
        /// With thumbs shown, the element is clipped to the outer rectangle and the mask gets the
        /// Fill brush. With thumbs hidden, the element is clipped to the crop itself and the mask
        /// turns transparent.
        /// </summary>
        private static void UpdateAdornerVisibility(bool showAdorner, LantavoCroppingAdorner croppingAdorner)
        {
            // The lock is a Monitor lock, so a thread that already holds it can enter again; the
            // two Adjust methods rely on this when they call in here.
            lock (croppingAdorner._syncLock)
            {
                if (showAdorner)
                {
                    croppingAdorner._canvasThumbs.Visibility = Visibility.Visible;
                    croppingAdorner.AdornedElement.Clip = CreateGeometry(croppingAdorner._puncturedRectangleCropMask.RectExterior);

                    croppingAdorner._puncturedRectangleCropMask.Fill = croppingAdorner.Fill;
                }
                else
                {
                    croppingAdorner._canvasThumbs.Visibility = Visibility.Collapsed;
                    croppingAdorner.AdornedElement.Clip = CreateGeometry(croppingAdorner._puncturedRectangleCropMask.RectInterior);

                    croppingAdorner._puncturedRectangleCropMask.Fill = new SolidColorBrush(Colors.Transparent);
                }
            }
        }
        /// <summary>
        /// Builds a closed rectangle outline. An empty Rect yields a PathGeometry with no figures,
        /// and used as a clip that leaves nothing of the element visible.
        /// </summary>
        static Geometry CreateGeometry(Rect absoluteRect)
        {
            var puncturedRectangle = new PathGeometry();

            if (!absoluteRect.IsEmpty)
            {
                var pathFigure = new PathFigure() { StartPoint = absoluteRect.TopLeft };
                pathFigure.Segments.Add(new LineSegment(absoluteRect.TopRight, false));
                pathFigure.Segments.Add(new LineSegment(absoluteRect.BottomRight, false));
                pathFigure.Segments.Add(new LineSegment(absoluteRect.BottomLeft, false));
                pathFigure.Segments.Add(new LineSegment(absoluteRect.TopLeft, false));
                puncturedRectangle.Figures.Add(pathFigure);
            }

            return puncturedRectangle;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Recomputes the rectangles from the element's new RenderSize. This path does not call
        /// PlaceThumbsByCroppingRectangle; the thumbs are placed in ArrangeOverride.
        /// </summary>
        private void AdornedElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustCroppingRectangleByRenderSize();
        }
        #endregion

        #region Adorner Thumb Methods
        /// <summary>
        /// Turns one DragDelta step into a candidate crop rectangle and pulls it back inside the
        /// outer rectangle. It commits the result only if both sides exceed the minimum size. A
        /// rejected step changes nothing, so the next DragDelta is again applied to the unchanged
        /// rectangle.
        /// </summary>
        private void HandleThumb(double drcX, double drcY, double drcW, double drcH, DragDeltaEventArgs args)
        {
            if (args != null)
            {
                var hChange = args.HorizontalChange;
                var vChange = args.VerticalChange;

                var outerShift = new Vector(drcX * hChange, drcY * vChange);
                var outerScaling = new Vector(drcW * hChange, drcH * vChange);

                Rect oldCroppingRectangle;
                Rect absoluteCroppingRectangle;
                lock (this._syncLock)
                {
                    oldCroppingRectangle = this._puncturedRectangleCropMask.RectInterior;
                    absoluteCroppingRectangle = this._puncturedRectangleCropMask.RectExterior;
                }

                var width = oldCroppingRectangle.Width + outerScaling.X;
                var height = oldCroppingRectangle.Height + outerScaling.Y;

                // Negative sizes are clamped to 0 before the border checks. For example, dragging
                // the right thumb 80 to the left on a 50-wide crop gives width 0.
                var croppingRectangle = new Rect(oldCroppingRectangle.Location + outerShift, new Size(width >= 0 ? width : 0, height >= 0 ? height : 0));

                if (!absoluteCroppingRectangle.Contains(croppingRectangle))
                {
                    // shrink to in-borders
                    if (croppingRectangle.Left < absoluteCroppingRectangle.Left)
                    {
                        // When the drag resizes horizontally, the overshoot is taken off the width
                        // so the right edge keeps its place. With the outer left edge at 0, a
                        // candidate at X -4 with width 50 becomes width 46 at X 0. A pure move
                        // only slides X back.
                        if (drcW != 0)
                        {
                            width = croppingRectangle.Width - absoluteCroppingRectangle.Left + croppingRectangle.X;
                            croppingRectangle.Width = width >= 0 ? width : 0;
                        }
                        croppingRectangle.X = absoluteCroppingRectangle.Left;
                    }
                    if (croppingRectangle.Right > absoluteCroppingRectangle.Right)
                    {
                        // A resize stops the right edge at the border. A move (drcW 0) instead
                        // slides the rectangle until its right edge touches the border, keeping
                        // the old width.
                        if (drcW != 0)
                        {
                            width = absoluteCroppingRectangle.Right - croppingRectangle.Left;
                            croppingRectangle.Width = width >= 0 ? width : 0;
                        }
                        else
                        {
                            croppingRectangle.X = absoluteCroppingRectangle.Right - oldCroppingRectangle.Width;
                        }
                    }

                    if (croppingRectangle.Top < absoluteCroppingRectangle.Top)
                    {
                        if (drcH != 0)
                        {
                            height = croppingRectangle.Height - absoluteCroppingRectangle.Top + croppingRectangle.Y;
                            croppingRectangle.Height = height >= 0 ? height : 0;
                        }
                        croppingRectangle.Y = absoluteCroppingRectangle.Top;
                    }
                    if (croppingRectangle.Bottom > absoluteCroppingRectangle.Bottom)
                    {
                        if (drcH != 0)
                        {
                            height = absoluteCroppingRectangle.Bottom - croppingRectangle.Top;
                            croppingRectangle.Height = height >= 0 ? height : 0;
                        }
                        else
                        {
                            croppingRectangle.Y = absoluteCroppingRectangle.Bottom - oldCroppingRectangle.Height;
                        }
                    }
                }                

                // The minimum side length is ten times the top-left thumb's effective radius:
                // radius 10 at ThumbScalingFactor 1 gives 5, so both sides must exceed 50.
                var minSize = this._thumbTopLeft.EffectiveRadius * 10;

                // The containment test is repeated on the clamped rectangle. The step is committed
                // only if it passes and both sides exceed minSize.
                if (croppingRectangle.Width > minSize && croppingRectangle.Height > minSize && absoluteCroppingRectangle.Contains(croppingRectangle))
                {
                    // Converts back to fractions of the outer rectangle: outer (20,10,200,100) and
                    // crop (70,35,100,50) give X 0.25, Y 0.25, width 0.5 and height 0.5.
                    var relX = (croppingRectangle.X - absoluteCroppingRectangle.X) / absoluteCroppingRectangle.Width;
                    var relY = (croppingRectangle.Y - absoluteCroppingRectangle.Y) / absoluteCroppingRectangle.Height;
                    var relWidth = croppingRectangle.Width / absoluteCroppingRectangle.Width;
                    var relHeight = croppingRectangle.Height / absoluteCroppingRectangle.Height;

                    // Each assignment fires the change callback, so the inner rectangle and thumbs
                    // are recomputed up to four times. They match croppingRectangle only after the
                    // last assignment.
                    this.RelativeX = relX;
                    this.RelativeY = relY;
                    this.RelativeWidth = relWidth;
                    this.RelativeHeight = relHeight;

                    RaiseEvent(new RoutedEventArgs(CropChangedEvent, this));
                }
            }
        }

        /// <summary>
        /// Thumb positions are in the canvas's coordinates, and ArrangeOverride places the canvas
        /// at the outer rectangle's top-left. The crop is therefore shifted by minus the outer
        /// origin: an outer origin of (20,10) and a crop at (70,35) put the top-left thumb at
        /// (50,25).
        /// </summary>
        private void PlaceThumbsByCroppingRectangle()
        {
            lock (this._syncLock)
            {
                var croppingRectangle = this._puncturedRectangleCropMask.RectInterior;
                croppingRectangle = Rect.Offset(this._puncturedRectangleCropMask.RectInterior, new Vector(-this._puncturedRectangleCropMask.RectExterior.X, -this._puncturedRectangleCropMask.RectExterior.Y));

                // An empty crop leaves every thumb where it was.
                if (!croppingRectangle.IsEmpty)
                {
                    var x = croppingRectangle.Left + croppingRectangle.Width / 2;
                    var y = croppingRectangle.Top + croppingRectangle.Height / 2;

                    this._thumbCenter.SetPos(x, y);
                    this._thumbTop.SetPos(x, croppingRectangle.Top);
                    this._thumbBottom.SetPos(x, croppingRectangle.Bottom);
                    this._thumbLeft.SetPos(croppingRectangle.Left, y);
                    this._thumbRight.SetPos(croppingRectangle.Right, y);
                    this._thumbTopLeft.SetPos(croppingRectangle.Left, croppingRectangle.Top);
                    this._thumbTopRight.SetPos(croppingRectangle.Right, croppingRectangle.Top);
                    this._thumbBottomLeft.SetPos(croppingRectangle.Left, croppingRectangle.Bottom);
                    this._thumbBottomRight.SetPos(croppingRectangle.Right, croppingRectangle.Bottom);
                }
            }
        }

        /// <summary>
        /// Round drag handle whose drawn size and position offset are divided by Zoom. A Zoom of 0
        /// falls back to 1 in EffectiveRadius and SetPos.
        /// </summary>
        private sealed class LantavoCropThumb : Thumb
        {
            private readonly double _radius;

            public static readonly DependencyProperty ZoomProperty =
                DependencyProperty.Register(nameof(Zoom), typeof(double), typeof(LantavoCropThumb),
                    new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender));

            public double Zoom
            {
                get => (double)GetValue(ZoomProperty);
                set => this.SetValue(ZoomProperty, value);
            }

            /// <summary>
            /// Equals _radius / (2 × Zoom), which is half the drawn radius: radius 10 at Zoom 2
            /// gives 2.5. It is also the distance SetPos moves the thumb back so the circle's
            /// centre lands on the requested point.
            /// </summary>
            public double EffectiveRadius
            {
                get
                {
                    var effectiveZoom = Zoom * 2;
                    if (effectiveZoom == 0)
                    {
                        effectiveZoom = 2;
                    }
                    return _radius / effectiveZoom;
                }
            }

            internal LantavoCropThumb(double radius)
            {
                this._radius = radius;
            }

            protected override Visual GetVisualChild(int index)
            {
                return null;
            }

            /// <summary>
            /// Draws a white circle of radius _radius / Zoom, centred at half that radius in each
            /// direction, with a black outline 1 / Zoom thick.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                if (drawingContext != null)
                {
                    var radius = _radius;
                    if (Zoom != 0)
                    {
                        radius = _radius / Zoom;
                    }
                    drawingContext.DrawEllipse(Brushes.White, new Pen(Brushes.Black, 1 / Zoom), new Point(radius / 2, radius / 2), radius, radius);
                }
            }

            /// <summary>
            /// Places the thumb so its drawn centre falls on (x, y). With radius 10 and Zoom 1 the
            /// circle's centre is 5 units into the thumb, so Left and Top become x − 5 and y − 5.
            /// </summary>
            internal void SetPos(double x, double y)
            {
                var effectiveZoom = Zoom * 2;
                if (effectiveZoom == 0)
                {
                    effectiveZoom = 2;
                }
                Canvas.SetTop(this, y - _radius / effectiveZoom);
                Canvas.SetLeft(this, x - _radius / effectiveZoom);
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Guards the mask's RectInterior and RectExterior, which drags, layout and the property
        /// callbacks read and write together.
        /// </summary>
        private readonly object _syncLock = new object();

        /// <summary>
        /// Holds the two rectangles everything else derives from. RectExterior is the outer area in
        /// the element's coordinates, and RectInterior is the crop inside it.
        /// </summary>
        private readonly LantavoPuncturedRectangle _puncturedRectangleCropMask = new LantavoPuncturedRectangle();

        private readonly double _thumbRadius;
        private readonly LantavoCropThumb _thumbTopLeft;
        private readonly LantavoCropThumb _thumbTopRight;
        private readonly LantavoCropThumb _thumbBottomLeft;
        private readonly LantavoCropThumb _thumbBottomRight;
        private readonly LantavoCropThumb _thumbCenter;
        private readonly LantavoCropThumb _thumbTop;
        private readonly LantavoCropThumb _thumbLeft;
        private readonly LantavoCropThumb _thumbBottom;
        private readonly LantavoCropThumb _thumbRight;
        private readonly Canvas _canvasThumbs = new Canvas();

        private readonly VisualCollection _visualCollection;

        /// <summary>
        /// Fractions of the adorned element's size that define the outer rectangle; Rect.Empty
        /// selects the whole element. The value is fixed after construction.
        /// </summary>
        private readonly Rect _relativeInkedRectangle;
        #endregion

        #region Visual Tree
        protected override int VisualChildrenCount
        {
            get { return this._visualCollection.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this._visualCollection[index];
        }
        #endregion

        #region Measure & Arrange Overrides
        /// <summary>
        /// Positions the thumbs, then arranges the mask and the thumb canvas over the outer
        /// rectangle. PlaceThumbsByCroppingRectangle's offset assumes the canvas origin is at this
        /// rectangle's top-left.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            PlaceThumbsByCroppingRectangle();

            var absoluteCroppingRectangle = this._puncturedRectangleCropMask.RectExterior;

            this._puncturedRectangleCropMask.Arrange(absoluteCroppingRectangle);
            this._canvasThumbs.Arrange(absoluteCroppingRectangle);

            return finalSize;
        }

        /// <summary>
        /// The adorner requests whatever size the mask wants; the thumb canvas is not measured
        /// here.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            this._puncturedRectangleCropMask.Measure(constraint);

            return this._puncturedRectangleCropMask.DesiredSize;
        }

        /// <summary>
        /// Same calculation as AdjustCroppingRectangleByActualSize, but using RenderSize. An
        /// element of 400×300 with inked fractions (0.1,0.2,0.5,0.5) gives an outer rectangle of
        /// (40,60,200,150). RelativeX 0.2 and RelativeWidth 0.5 then give an inner X of 80 and a
        /// width of 100.
        /// </summary>
        private void AdjustCroppingRectangleByRenderSize()
        {
            lock (this._syncLock)
            {
                if (this._relativeInkedRectangle.IsEmpty)
                {
                    this._puncturedRectangleCropMask.RectExterior = new Rect(0, 0, this.AdornedElement.RenderSize.Width, this.AdornedElement.RenderSize.Height);
                }
                else
                {
                    this._puncturedRectangleCropMask.RectExterior = new Rect(this.AdornedElement.RenderSize.Width * this._relativeInkedRectangle.X, this.AdornedElement.RenderSize.Height * this._relativeInkedRectangle.Y, this.AdornedElement.RenderSize.Width * this._relativeInkedRectangle.Width, this.AdornedElement.RenderSize.Height * this._relativeInkedRectangle.Height);
                }

                var absoluteInCroppingRectangle = this._puncturedRectangleCropMask.RectExterior;
                this._puncturedRectangleCropMask.RectInterior = new Rect(absoluteInCroppingRectangle.X + absoluteInCroppingRectangle.Width * this.RelativeX, absoluteInCroppingRectangle.Y + absoluteInCroppingRectangle.Height * this.RelativeY, absoluteInCroppingRectangle.Width * this.RelativeWidth, absoluteInCroppingRectangle.Height * this.RelativeHeight);

                UpdateAdornerVisibility(this.ShowThumbs, this);
            }
        }

        /// <summary>
        /// Runs at construction and whenever a relative property changes. Unlike the RenderSize
        /// variant, it places the thumbs itself, and it does nothing if the adorned element is not
        /// a FrameworkElement.
        /// </summary>
        private void AdjustCroppingRectangleByActualSize()
        {
            lock (this._syncLock)
            {
                if (this.AdornedElement is FrameworkElement fe)
                {
                    if (this._relativeInkedRectangle.IsEmpty)
                    {
                        this._puncturedRectangleCropMask.RectExterior = new Rect(0, 0, fe.ActualWidth, fe.ActualHeight);
                    }
                    else
                    {
                        this._puncturedRectangleCropMask.RectExterior = new Rect(fe.ActualWidth * this._relativeInkedRectangle.X, fe.ActualHeight * this._relativeInkedRectangle.Y, fe.ActualWidth * this._relativeInkedRectangle.Width, fe.ActualHeight * this._relativeInkedRectangle.Height);
                    }

                    var absoluteInCroppingRectangle = this._puncturedRectangleCropMask.RectExterior;
                    this._puncturedRectangleCropMask.RectInterior = new Rect(absoluteInCroppingRectangle.X + absoluteInCroppingRectangle.Width * this.RelativeX, absoluteInCroppingRectangle.Y + absoluteInCroppingRectangle.Height * this.RelativeY, absoluteInCroppingRectangle.Width * this.RelativeWidth, absoluteInCroppingRectangle.Height * this.RelativeHeight);

                    UpdateAdornerVisibility(this.ShowThumbs, this);
                    PlaceThumbsByCroppingRectangle();
                }
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// Each thumb gets the shared radius, a two-way binding of Zoom to ThumbScalingFactor and
        /// its drag handler. It is then added to the thumb canvas, so ArrangeOverride lays it out
        /// with the others.
        /// </summary>
        private LantavoCropThumb CreateCorner(Cursor cursor, DragDeltaEventHandler handler)
        {
            var corner = new LantavoCropThumb(this._thumbRadius) { Cursor = cursor };

            corner.SetBinding(LantavoCropThumb.ZoomProperty, new System.Windows.Data.Binding(nameof(ThumbScalingFactor)) { Source = this ,Mode = System.Windows.Data.BindingMode.TwoWay});

            // event handler for moving this thumb
            if (handler != null)
            {
                corner.DragDelta += handler;
            }

            // add to canvas
            this._canvasThumbs.Children.Add(corner);
            return corner;
        }

        /// <summary>
        /// Removes the clip this adorner put on the element, along with the SizeChanged
        /// subscription made in the constructor.
        /// </summary>
        public void CleanUp()
        {
            if (this.AdornedElement is FrameworkElement fe)
            {
                fe.Clip = null;
                fe.SizeChanged -= AdornedElement_SizeChanged;
            }
        }
        #endregion
    }
}
