using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using De.Lantavo.Client.XamlTools.Zoomable;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views.DeepZoom
{
	/// <summary>
	/// Control class for a Zoomable Image - multi scale (adapted version).
	/// </summary>
	[TemplatePart(Name = "PART_ItemsControl", Type = typeof(ItemsControl))]
	public class MultiScaleImage : Control
	{
		#region Member
		// RelativeViewBox
		// Relative area of the image that should be rendered initially.
		// The ItemsControlTemplate has a given ViewPort and this differs from 
		// the set viewbox on the zoomabeleCanvas. Therefor we use this property.
		private static readonly DependencyProperty RelativeViewBoxProperty =
			DependencyProperty.Register("RelativeViewBox",
										typeof(Rect),
										typeof(MultiScaleImage),
										new PropertyMetadata(Rect.Empty, OnRelativeViewboxChanged));

		/// <summary>
		/// Animation time in milliseconds per unit of relative scale. Zooming by 2 takes 800 ms,
		/// and zooming by 0.5 is remapped to 2, so it also takes 800 ms.
		/// </summary>
		private const Int32 _scaleAnimationRelativeDuration = 400;
		/// <summary>
		/// Zooming out stops at 0.8 times the fit-to-view scale.
		/// </summary>
		private const Double _minScaleRelativeToMinSize = 0.8;
		/// <summary>
		/// Zooming in stops at 1.2 times the larger of 1 and the fit-to-view scale.
		/// </summary>
		private const Double _maxScaleRelativeToMaxSize = 1.2;
		/// <summary>
		/// With a zero interval the timer ticks on a later dispatcher pass. Level increases
		/// requested before that tick collapse into the last one.
		/// </summary>
		private const Int32 _throttleIntervalMilliseconds = 0;

		private ItemsControl _itemsControl;
		private ZoomableCanvas _zoomableCanvas;
		private MultiScaleImageSpatialItemsSource _spatialSource;
		/// <summary>
		/// Scale at which the whole image fits the visible area. The zoom limits in ScaleCanvas are
		/// relative to it.
		/// </summary>
		private Double _originalScale;
		/// <summary>
		/// Level waiting for the throttle tick. Only the latest request is kept.
		/// </summary>
		private Int32 _desiredLevel;
		private readonly DispatcherTimer _levelChangeThrottle;

		private MultiScaleTileSource _source;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the view box.
		/// </summary>
		/// <value>The view box.</value>
		public Rect RelativeViewBox
		{
			get { return (Rect)GetValue(RelativeViewBoxProperty); }
			set { SetValue(RelativeViewBoxProperty, value); }
		}

		private static void OnRelativeViewboxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MultiScaleImage)d).InitializeCanvas();
		}

		/// <summary>
		/// Gets the aspect ratio.
		/// </summary>
		/// <value>The aspect ratio.</value>
		public Double AspectRatio
		{
			get { return (Double)GetValue(AspectRatioProperty); }
		}
		/// <summary>
		/// Sets the aspect ratio.
		/// </summary>
		/// <param name="value">The value.</param>
		protected void SetAspectRatio(Double value)
		{
			SetValue(AspectRatioPropertyKey, value);
		}

		/// <summary>
		/// The aspect ratio property key.
		/// </summary>
		private static readonly DependencyPropertyKey AspectRatioPropertyKey =
			DependencyProperty.RegisterReadOnly("AspectRatio",
												typeof(Double),
												typeof(MultiScaleImage),
												new FrameworkPropertyMetadata((Double)1.0));

		/// <summary>
		/// The aspect ratio property.
		/// </summary>
		public static readonly DependencyProperty AspectRatioProperty = AspectRatioPropertyKey.DependencyProperty;
		
		/// <summary>
		/// Gets or sets the width of the tile.
		/// </summary>
		/// <value>The width of the tile.</value>
		public Int32 TileWidth
		{
			get { return (Int32)GetValue(TileWidthProperty); }
			set { SetValue(TileWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the height of the tile.
		/// </summary>
		/// <value>The height of the tile.</value>
		public Int32 TileHeight
		{
			get { return (Int32)GetValue(TileHeightProperty); }
			set { SetValue(TileHeightProperty, value); }
		}

		/// <summary>
		/// Gets or sets the tile overlap.
		/// </summary>
		/// <value>The tile overlap.</value>
		public Int32 TileOverlap
		{
			get { return (Int32)GetValue(TileOverlapProperty); }
			set { SetValue(TileOverlapProperty, value); }
		}

		/// <summary>
		/// Width of the tiled image.
		/// </summary>
		/// <value>The width of the image.</value>
		/// <remarks>Required.</remarks>
		public Int64? ImageWidth
		{
			get { return (Int64?)GetValue(ImageWidthProperty); }
			set { SetValue(ImageWidthProperty, value); }
		}

		/// <summary>
		/// Height of the tiled image.
		/// </summary>
		/// <value>The height of the image.</value>
		/// <remarks>Required.</remarks>
		public Int64? ImageHeight
		{
			get { return (Int64?)GetValue(ImageHeightProperty); }
			set { SetValue(ImageHeightProperty, value); }
		}

		/// <summary>
		/// Called when a tile is visible and needs to be ready for visualize.
		/// </summary>
		/// <value>The request tile preview.</value>
		/// <remarks>Provides the tile the control wants to visualize as parameter.</remarks>
		public ICommand RequestTilePreview
		{
			get { return (ICommand)GetValue(RequestTilePreviewProperty); }
			set { SetValue(RequestTilePreviewProperty, value); }
		}

		/// <summary>
		///  All available zoom levels.
		/// </summary>
		public IEnumerable<Double> ZoomLevels
		{
			get { return (IEnumerable<Double>)GetValue(ZoomLevelsProperty); }
			private set { SetValue(ZoomLevelsProperty, value); }
		}
		#endregion

		#region DependencyProperties
		/// <summary>
		/// Identifies the <see cref="TileWidth"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TileWidthProperty =
			DependencyProperty.Register("TileWidth",
										typeof(Int32),
										typeof(MultiScaleImage),
										new PropertyMetadata(512));

		/// <summary>
		/// Identifies the <see cref="TileHeight"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TileHeightProperty =
			DependencyProperty.Register("TileHeight",
										typeof(Int32),
										typeof(MultiScaleImage),
										new PropertyMetadata(512));

		/// <summary>
		/// Identifies the <see cref="TileOverlap"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TileOverlapProperty =
			DependencyProperty.Register("TileOverlap",
										typeof(Int32),
										typeof(MultiScaleImage),
										new PropertyMetadata(0));

		/// <summary>
		/// Identifies the <see cref="ImageWidth"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ImageWidthProperty =
			DependencyProperty.Register("ImageWidth",
										typeof(Int64?),
										typeof(MultiScaleImage),
										new PropertyMetadata((Int64?)0L, OnImagesizeChangedChanged));

		/// <summary>
		/// Identifies the <see cref="ImageHeight"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ImageHeightProperty =
			DependencyProperty.Register("ImageHeight",
										typeof(Int64?),
										typeof(MultiScaleImage),
										new PropertyMetadata((Int64?)0L, OnImagesizeChangedChanged));

		/// <summary>
		/// Identifies the <see cref="RequestTilePreview"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty RequestTilePreviewProperty =
			DependencyProperty.Register("RequestTilePreview",
										typeof(ICommand),
										typeof(MultiScaleImage),
										new PropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="ZoomLevels"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ZoomLevelsProperty =
			DependencyProperty.Register("ZoomLevels",
										typeof(IEnumerable<Double>),
										typeof(MultiScaleImage),
										new PropertyMetadata(null));

		static MultiScaleImage()
		{
			// Register Default Style for control
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiScaleImage),
											new FrameworkPropertyMetadata(typeof(MultiScaleImage)));
		}
		#endregion

		#region Construction
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiScaleImage"/> class.
		/// </summary>
		public MultiScaleImage()
		{
			//mouse events support touch - make sure we delete touch events before they get to the mouse events
			MouseTouchDevice.RegisterEvents(this);

			_levelChangeThrottle = new DispatcherTimer
			{
				Interval = TimeSpan.FromMilliseconds(_throttleIntervalMilliseconds),
				IsEnabled = false
			};

			_levelChangeThrottle.Tick += (s, e) =>
			{
				// One-shot: applies the last requested level, then stops the timer.
				_spatialSource.CurrentLevel = _desiredLevel;
				_levelChangeThrottle.IsEnabled = false;
			};
		}
		#endregion

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes 
		/// (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. 
		/// In simplest terms, this means the method is called just before a UI element displays in an application.
		/// For more information, see Remarks.
		/// </summary>
		/// <remarks>
		/// Overrides of <see cref="M:System.Windows.FrameworkElement.OnApplyTemplate"/> should call their base implementation first.
		/// Until the call into the base implementation completes, the internal state of a control is not complete.
		/// Until the call into the base implementation completes, base level retrievals such as <see cref="Template"/> might not be effective.
		/// Because some base implementations contain support for calls down into the visual tree, they might not be able to initialize as expected.
		///</remarks>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			IsManipulationEnabled = true;

			// Without PART_ItemsControl the canvas is never created, so InitializeCanvas and
			// ForcePreviewRequest return early.
			_itemsControl = GetTemplateChild("PART_ItemsControl") as ItemsControl;

			if (_itemsControl == null)
			{
				return;
			}

			_itemsControl.ApplyTemplate();
			_itemsControl.SizeChanged += ItemsControl_SizeChanged;

			// Associate a zoomable canvas as templateitem of our multiscaleimage ItemsControl
			FrameworkElementFactory canvas = new FrameworkElementFactory(typeof(ZoomableCanvas));
			// The canvas instance is created by the panel template, so its reference can only be
			// taken in its Loaded handler.
			canvas.AddHandler(LoadedEvent, new RoutedEventHandler(ZoomableCanvasLoaded));
			this._itemsControl.ItemsPanel = new ItemsPanelTemplate(canvas);

		    // The image size may have been set before the template was applied. In that case the
		    // source already built is attached here.
		    if (_spatialSource != null)
		    {
		        _itemsControl.ItemsSource = _spatialSource;
		    }
        }

		/// <summary>
		/// Zooms about logical point.
		/// </summary>
		/// <param name="zoomIncrementFactor">The increment factor.</param>
		/// <param name="zoomCenterLogicalX">The zoom center logical X.</param>
		/// <param name="zoomCenterLogicalY">The zoom center logical Y.</param>
		public void ZoomAboutLogicalPoint(double zoomIncrementFactor, double zoomCenterLogicalX, double zoomCenterLogicalY)
		{
			var logicalZoomCenter = new Point(zoomCenterLogicalX, zoomCenterLogicalY);
			// Logical coordinates are fractions of the canvas extent, 0 to 1 on each axis.
			ScaleCanvas(zoomIncrementFactor, LogicalToElementPoint(logicalZoomCenter), true);
		}

		#region Coordinate Conversions
		/// <summary>
		/// Converts an element-relative point to a viewport-relative logical point.
		/// </summary>
		/// <param name="elementPoint">The element point.</param>
		/// <returns>Logical point.</returns>
		public Point ElementToLogicalPoint(Point elementPoint)
		{
			Point canvasPoint = this._zoomableCanvas.GetCanvasPoint(elementPoint);
			// Example: an extent of 2000 x 1000 and canvas point (500, 250) give logical (0.25,
			// 0.25).
			return new Point(canvasPoint.X / this._zoomableCanvas.Extent.Width, canvasPoint.Y / this._zoomableCanvas.Extent.Height);
		}

		/// <summary>
		/// Converts a viewport-relative logical point to an element-relative point.
		/// </summary>
		/// <param name="logicalPoint">The logical point.</param>
		/// <returns>Element point.</returns>
		public Point LogicalToElementPoint(Point logicalPoint)
		{
			Point canvasPoint = new Point(logicalPoint.X * this._zoomableCanvas.Extent.Width, logicalPoint.Y * this._zoomableCanvas.Extent.Height);
			return this._zoomableCanvas.GetVisualPoint(canvasPoint);
		}
		#endregion

		/// <summary>
		/// Refreshes the content.
		/// </summary>
		public void UpdateContent()
		{
			RefreshImageSource();
		}

		/// <summary>
		/// Refreshes the image source. Required to initialize or recreate ImageTileSource.
		/// </summary>
		public void RefreshImageSource()
		{
			// Setting ImageWidth or ImageHeight calls this. Nothing is rebuilt until both are
			// positive, and until then the previous source stays in place.
			if (ImageHeight == null || ImageHeight.Value <= 0 || ImageWidth == null || ImageWidth.Value <= 0)
			{
			    return;
			}

		    _source = new ImageTileSource(TileWidth, TileHeight, TileOverlap,
											new Size(ImageWidth.Value, ImageHeight.Value));

		    SetValue(ZoomLevelsProperty, _source.ReceiveZoomLevels());

		    // RequestTilePreview must be set before the image size becomes positive, because its
		    // Execute method is bound here.
		    _spatialSource = new MultiScaleImageSpatialItemsSource(_source, RequestTilePreview.Execute);

		    if (_itemsControl != null)
		    {
		        _itemsControl.ItemsSource = _spatialSource;
		    }

		    // If the canvas has not loaded yet, its Loaded handler runs InitializeCanvas later.
		    if (_zoomableCanvas != null)
		    {
		        InitializeCanvas();
		    }
		}

		/// <summary>
		/// Forces the preview request.
		/// </summary>
		public void ForcePreviewRequest()
		{
			if (_zoomableCanvas != null)
			{
				foreach (var child in _zoomableCanvas.Children)
				{
					var contentPresenter = child as ContentPresenter;

					if (contentPresenter == null || contentPresenter.Content == null) 
						continue;

					// Preview requests go only to children currently on the canvas whose content
					// is a VisualTile.
					if (!(contentPresenter.Content is VisualTile item))
						continue;

					RequestTilePreview.Execute(item);
				}
			}
			else
			{
                LantavoTracer.TraceWarning("ZoomableCanvas is not set. Can't create tile previews.");
			}
		}

		#region Event invocations
		private void ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			InitializeCanvas();
		}

		private static void OnImagesizeChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MultiScaleImage)d).RefreshImageSource();
		}

		private void ZoomableCanvasLoaded(object sender, RoutedEventArgs e)
		{
			_zoomableCanvas = sender as ZoomableCanvas;

			if (_zoomableCanvas == null) 
				return;

			_zoomableCanvas.RealizationPriority = DispatcherPriority.Normal;
			_zoomableCanvas.RealizationRate = int.MaxValue;

			InitializeCanvas();
		}
		#endregion
		#region Intern methods

		/// <summary>
		/// Runs when the canvas loads, when the items control resizes, when the relative viewbox
		/// changes and when the source is rebuilt. Passing the size check also means _source and
		/// _spatialSource exist, because positive sizes have already built them in
		/// RefreshImageSource.
		/// </summary>
		private void InitializeCanvas()
		{
			if (_zoomableCanvas == null || ImageHeight == null || ImageWidth == null || ImageHeight.Value <= 0 ||
				ImageWidth.Value <= 0)
			{
				return;
			}

			var visibleRect = new Size(_itemsControl.RenderSize.Width, _itemsControl.RenderSize.Height);
	
			// Correct rendersize by relative size of its relative viewbox
			// This might be the case since we take the roundings into account
			// We need to scale them again, otherwise it looks different 
			// when we have relative viewboxes.
			if (!RelativeViewBox.IsEmpty && RelativeViewBox.Width != 0 && RelativeViewBox.Height != 0)
			{
				// Example: an 800 x 600 control and a viewbox of half the width and half the
				// height give 1600 x 1200. That is the size the whole image would need for the
				// viewbox part to fill the control.
				visibleRect = new Size(visibleRect.Width/RelativeViewBox.Width, visibleRect.Height/RelativeViewBox.Height);
			}
			
			// Calculate best level
			var preferedLevel = _source.GetLevel(visibleRect.Width, visibleRect.Height);
			_spatialSource.CurrentLevel = preferedLevel;

			// Calculate original scale to show the image normalized
			var renderingColumnScale = Math.Min(visibleRect.Width / ImageWidth.Value, visibleRect.Height / ImageHeight.Value);
			// Example: 800 x 600 visible and a 4000 x 2000 image give min(0.2, 0.3) = 0.2. The
			// initial scale set below never goes under 0.01, so an image 100000 wide in 800 starts
			// at 0.01 instead of 0.008.
			_originalScale = renderingColumnScale;

			// Define the minimum zoom bounds - otherwise we see big issues while zooming
			var relativeMinScale = Math.Max(_originalScale, .01);

            var rescaledOffset = new Point(0,0);

            //Clip the image
            Geometry clipRegion = new RectangleGeometry(new Rect(0, 0, ImageWidth.Value, ImageHeight.Value));
			// The clip is in canvas coordinates at the image bounds, so nothing outside the image
			// is drawn.
			_zoomableCanvas.Clip = clipRegion;
				
			// Without a viewbox the whole image is shown from the top-left at the fit scale.
			// Otherwise the canvas fits the absolute viewbox uniformly.
			if (RelativeViewBox == Rect.Empty)
			{
				// Set scale and offset
				_zoomableCanvas.Scale = relativeMinScale;
				_zoomableCanvas.Offset = rescaledOffset;

			}
			else
			{
				// Set viewbox for zoomableCanvas
				// This indicates, which relative area should be rendered initially;
				_zoomableCanvas.Stretch = Stretch.Uniform;
				_zoomableCanvas.Viewbox = RelativeToAbsoluteViewbox();
			}

			// Set complete image aspect ratio
			SetAspectRatio(_spatialSource.Extent.Width / _spatialSource.Extent.Height);

			_spatialSource.InvalidateSource();			
		}

		/// <summary>
		/// Example: viewbox (0.25, 0, 0.5, 1) on a 4000 x 2000 image gives (1000, 0, 2000, 2000).
		/// Returns Rect.Empty when the viewbox is empty, has no positive size, or the image size is
		/// not positive.
		/// </summary>
		private Rect RelativeToAbsoluteViewbox()
		{
			if (!RelativeViewBox.IsEmpty)
			{
				if (RelativeViewBox.Width > 0 && RelativeViewBox.Height > 0)
				{
					if (ImageHeight != null && ImageHeight.Value > 0 &&  ImageWidth != null && ImageWidth.Value > 0)
					{
						return new Rect(RelativeViewBox.X * ImageWidth.Value, RelativeViewBox.Y * ImageHeight.Value, RelativeViewBox.Width * ImageWidth.Value, RelativeViewBox.Height * ImageHeight.Value);
					}
				}
			}
		
			return Rect.Empty;
		}
		
		private void ScaleCanvas(Double relativeScale, Point center, Boolean animate = false)
		{
			var initialScale = _zoomableCanvas.Scale;
			// A scale of zero or below would break the divisions in the clamp.
			if (initialScale <= 0)
				return;

			// Clamp the relative scale into a sensible range:
			// * During zoom out, work with a different scale so that images bigger than the viewport can
			//   be zoomed out (e.g. 16x16 image in 200x100 viewport). The scale of that image to fit in the viewport
			//   will be 100/16.
			// * Relative higher stop to allow the user to operate with big levels
			relativeScale = MathExtensions.Clamp(relativeScale,
												 _minScaleRelativeToMinSize * _originalScale / initialScale,
												 Math.Max(_maxScaleRelativeToMaxSize, _maxScaleRelativeToMaxSize * _originalScale) / initialScale);

			// Example: fit scale 0.25 and current scale 0.5 clamp the factor to 0.4 through 2.4,
			// so the new scale stays between 0.2 and 1.2.
			var absoluteScale = initialScale * relativeScale;

			var newLevel = _source.GetLevel(absoluteScale);
			var currentLevel = _spatialSource.CurrentLevel;

			if (newLevel != currentLevel)
			{
				// Increases go through the throttle, so quick zoom-in steps change the level once.
				// Decreases apply at once.
				if (newLevel > currentLevel)
				{
					ThrottleChangeLevel(newLevel);
				}
				else
				{
					_spatialSource.CurrentLevel = newLevel;
				}
			}

			if (absoluteScale != initialScale)
			{
				// The new offset keeps the point under center fixed. Offset (100, 0), center (200,
				// 0) and factor 2 give (400, 0).
				var centerVec = (Vector)center;

				// The following expression calculates where to move the viewport so that it appears
				// as if we're zooming around the desired zoom center
				Point newViewportTopLeft = (Point)(((Vector)(_zoomableCanvas.Offset + centerVec)) * relativeScale - centerVec);

				if (animate)
				{
					if (relativeScale < 1)
						relativeScale = 1 / relativeScale; // Remap to a [1 - inf) range for time calculations

					var duration = TimeSpan.FromMilliseconds(relativeScale * _scaleAnimationRelativeDuration);

					var ease = new CubicEase();
					// SnapshotAndReplace starts each animation from the current animated value, so a zoom
					// that begins during a running one continues from there instead of jumping.
					_zoomableCanvas.BeginAnimation(ZoomableCanvas.ScaleProperty, new DoubleAnimation(absoluteScale, duration) { EasingFunction = ease, FillBehavior = FillBehavior.Stop }, HandoffBehavior.SnapshotAndReplace);
					_zoomableCanvas.BeginAnimation(ZoomableCanvas.OffsetProperty, new PointAnimation(newViewportTopLeft, duration) { EasingFunction = ease, FillBehavior = FillBehavior.Stop }, HandoffBehavior.SnapshotAndReplace);
					_zoomableCanvas.Scale = absoluteScale;
					_zoomableCanvas.Offset = newViewportTopLeft;
				}
				else
				{
					_zoomableCanvas.Scale = absoluteScale;
					_zoomableCanvas.Offset = newViewportTopLeft;
				}
			}
		}

		private void ThrottleChangeLevel(int newLevel)
		{
			_desiredLevel = newLevel;

			// Restarting resets the interval, so only the level from the latest call is applied.
			if (_levelChangeThrottle.IsEnabled)
			{
				_levelChangeThrottle.Stop();
			}

			_levelChangeThrottle.Start();
		}
		#endregion
	}
}
