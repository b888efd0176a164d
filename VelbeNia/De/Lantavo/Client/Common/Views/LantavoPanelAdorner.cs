/*
 * Draws an overlay on a FrameworkElement that outlines each panel of a unitary job page. Panel
 * positions are given as fractions of the element's size. A page is set either directly or wrapped
 * from a job area, and its change callback moves the page subscription, rebuilds one panel view
 * model per page panel, then rebuilds the rectangle shapes. A replaced panel list on the page, a
 * change to any panel's UnitaryActive and a resize of the element each rebuild the shapes. CleanUp
 * removes the size handler and disposes the panel view models.
 */
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace De.Lantavo.Client.Common.Views
{
#pragma warning disable IDE1006 // Benennungsstile
    [SuppressMessage("Style", "IDE1006:Benennungsstile")]
    public class LantavoPanelAdorner : Adorner
#pragma warning restore IDE1006 // Benennungsstile
    {

        /// <summary>
        /// Outlines of active panels alternate between this brush for the 1st, 3rd and later odd
        /// panels and the blue one for even panels, so that neighbouring panels can be told apart.
        /// Both brushes are static and shared by every adorner instance.
        /// </summary>
        private static readonly SolidColorBrush OddPanelIndexBrush = new SolidColorBrush { Color = Colors.Red, Opacity = 0.5 };

        private static readonly SolidColorBrush EvenPanelIndexBrush = new SolidColorBrush { Color = Colors.Blue, Opacity = 0.5 };

        /// <summary>
        /// Setting this, directly or through JobArea, runs UnitaryJobPageChangedCallback, which
        /// rebuilds the panel view models and the shapes.
        /// </summary>
        public static readonly DependencyProperty UnitaryJobPageProperty = DependencyProperty.Register("UnitaryJobPage", typeof(LantavoUnitaryJobPage), typeof(LantavoPanelAdorner), new PropertyMetadata(null, UnitaryJobPageChangedCallback));

        public LantavoUnitaryJobPage UnitaryJobPage
        {
            get => (LantavoUnitaryJobPage)GetValue(UnitaryJobPageProperty);
            set => SetValue(UnitaryJobPageProperty, value);
        }

        /// <summary>The area whose page is shown (for controls that know the area, not a unitary page).</summary>
        public static readonly DependencyProperty JobAreaProperty = DependencyProperty.Register("JobArea", typeof(LantavoJobArea), typeof(LantavoPanelAdorner), new PropertyMetadata(null,
            (d, e) => ((LantavoPanelAdorner)d).UnitaryJobPage = (e.NewValue as LantavoJobArea)?.JobPage is LantavoJobPage jobPage ? new LantavoUnitaryJobPage(jobPage) : null));

        /// <summary>
        /// Holds the rectangle shapes as visual children. VisualChildrenCount and GetVisualChild
        /// expose it so that WPF renders them.
        /// </summary>
        private readonly VisualCollection _visualCollection;

        /// <summary>
        /// Panel view models built from the current page. It is null when there is no page or the
        /// page has no panel list.
        /// </summary>
        private List<LantavoUnitaryJobPanel> _unitaryJobPanels;

        /// <summary>
        /// Holds the same shapes as _visualCollection, typed as Shape for measure and arrange. Both
        /// lists are cleared and filled together.
        /// </summary>
        private readonly List<Shape> _rectangleShapes = [];

        public LantavoPanelAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            if (adornedElement == null)
            {
                throw new ArgumentNullException(nameof(adornedElement));
            }
            _visualCollection = new VisualCollection(this);
            // The element keeps this adorner referenced through this handler until CleanUp removes
            // it.
            adornedElement.SizeChanged += AdornedElement_SizeChanged;
        }

        // ------------------------------------------------------------------------

        protected override int VisualChildrenCount => _visualCollection.Count;

        // ------------------------------------------------------------------------

        protected override Visual GetVisualChild(int index)
        {
            return _visualCollection[index];
        }

        // ------------------------------------------------------------------------

        private static void UnitaryJobPageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Old and new page come from the event args, so the handler is moved off the page
            // being replaced.
            if (d is LantavoPanelAdorner unitaryPanelDefinitionAdorner)
            {
                // Panels are rebuilt before the shapes because UpdatePanelRectangles reads
                // _unitaryJobPanels.
                unitaryPanelDefinitionAdorner.UpdateUnitaryJobPageRelatedThings(e.OldValue as LantavoUnitaryJobPage, e.NewValue as LantavoUnitaryJobPage);
                unitaryPanelDefinitionAdorner.UpdatePanelRectangles();
            }
        }

        // ------------------------------------------------------------------------

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var rectangle in _rectangleShapes)
            {
                // Each shape gets the full adorner area, because its geometry already holds
                // absolute coordinates within that area.
                rectangle.Arrange(new Rect(finalSize));
            }
            return finalSize;
        }

        // ------------------------------------------------------------------------

        protected override Size MeasureOverride(Size constraint)
        {
            // The desired size is the largest shape desired size in each direction. With no shapes
            // it is 0 x 0.
            double maxWidth = 0;
            double maxHeight = 0;
            foreach (var rectangle in _rectangleShapes)
            {
                rectangle.Measure(constraint);
                maxWidth = Math.Max(rectangle.DesiredSize.Width, maxWidth);
                maxHeight = Math.Max(rectangle.DesiredSize.Height, maxHeight);
            }
            return new Size(maxWidth, maxHeight);
        }

        // ------------------------------------------------------------------------

        private void UpdateUnitaryJobPageRelatedThings(LantavoUnitaryJobPage oldUnitaryJobPage, LantavoUnitaryJobPage newUnitaryJobPage)
        {
            if (oldUnitaryJobPage != null)
            {
                oldUnitaryJobPage.PropertyChanged -= UnitaryJobPage_PropertyChanged;
            }
            if (newUnitaryJobPage != null)
            {
                newUnitaryJobPage.PropertyChanged += UnitaryJobPage_PropertyChanged;
            }
            // This runs after the swap, so the panel view models are built from the new page read
            // through UnitaryJobPage.
            RegisterUnitaryJobPanels();
        }

        // ------------------------------------------------------------------------

        private void RegisterUnitaryJobPanels()
        {
            // Old view models are unsubscribed and disposed before the list is replaced.
            if (_unitaryJobPanels != null)
            {
                foreach (var unitaryJobPanel in _unitaryJobPanels)
                {
                    unitaryJobPanel.PropertyChanged -= UnitaryJobPanel_PropertyChanged;
                    unitaryJobPanel.Dispose();
                }
            }
            // One view model per model panel of the page; the later unsubscribe hits exactly the
            // panels that were subscribed here.
            _unitaryJobPanels = UnitaryJobPage?.UnitaryJobPanels?.Select(x => new LantavoUnitaryJobPanel(x, UnitaryJobPage)).ToList();
            if (_unitaryJobPanels != null)
            {
                foreach (var unitaryJobPanel in _unitaryJobPanels)
                {
                    unitaryJobPanel.PropertyChanged += UnitaryJobPanel_PropertyChanged;
                }
            }
        }

        // ------------------------------------------------------------------------

        private void UpdatePanelRectangles()
        {
            _rectangleShapes.Clear();
            _visualCollection.Clear();
            if (_unitaryJobPanels != null)
            {
                // With 50 or more panels no shapes are built and the overlay stays empty.
                if (_unitaryJobPanels.Count < 50)
                {
                    // Panel fractions are scaled by the element's current RenderSize, so a resize
                    // needs a rebuild.
                    var size = AdornedElement.RenderSize;
                    var panelIndex = 0;
                    // Loop on clone, to work around page refresh removing panels
                    foreach (var page in new List<LantavoUnitaryJobPanel>(_unitaryJobPanels))
                    {
                        // Counting starts at 1, so the first panel counts as odd and gets the red
                        // brush.
                        panelIndex++;
                        // Example: a RenderSize of 800 x 600 and a panel at Left 0.25, Top 0.5,
                        // Width 0.5, Height 0.25 give a rect at (200, 300) sized 400 x 150.
                        var rectangleShape = new LantavoRectangleShape(new Rect(size.Width * page.Left, size.Height * page.Top, size.Width * page.Width, size.Height * page.Height))
                        {
                        };
                        // Only active panels get a stroke. Other panels still get a shape, but
                        // with no stroke or fill set on it.
                        if (page.UnitaryActive == LantavoProcessState.Active)
                        {
                            rectangleShape.Stroke = panelIndex % 2 == 0 ? EvenPanelIndexBrush : OddPanelIndexBrush;
                            rectangleShape.StrokeThickness = 2;
                            // The dash pattern is 4 on and 2 off, in units of the 2-pixel stroke
                            // thickness.
                            rectangleShape.StrokeDashArray = new DoubleCollection(new double[] { 4, 2 });
                            // The offset moves from 0 to 6, one full dash-plus-gap length, every 2
                            // seconds. The dashes crawl round the outline and do not jump when the
                            // loop restarts.
                            var strokeOffsetAnimation = new DoubleAnimation(0, 6, new Duration(new TimeSpan(0, 0, 2)))
                            {
                                RepeatBehavior = RepeatBehavior.Forever
                            };
                            rectangleShape.BeginAnimation(Shape.StrokeDashOffsetProperty, strokeOffsetAnimation);
                        }
                        _rectangleShapes.Add(rectangleShape);
                        _visualCollection.Add(rectangleShape);
                    }
                }
            }
            // Shapes were added or removed, so the adorner's own size is measured again.
            InvalidateMeasure();
        }

        // ------------------------------------------------------------------------

        private void UnitaryJobPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only a replaced panel list triggers a rebuild, and other page property changes
                // are ignored.
                if (e.PropertyName == nameof(LantavoUnitaryJobPage.UnitaryJobPanels))
                {
                    RegisterUnitaryJobPanels();
                    UpdatePanelRectangles();
                }
            }
            catch (Exception exception)
            {
                // Exceptions are traced and not thrown out of the event handler.
                LantavoTracer.TraceException(exception);
            }
        }

        // ------------------------------------------------------------------------

        private void UnitaryJobPanel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // A change to any panel rebuilds all shapes, since each stroke brush depends on
                // the panel's index.
                if (e.PropertyName == nameof(LantavoUnitaryJobPanel.UnitaryActive))
                {
                    UpdatePanelRectangles();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        // ------------------------------------------------------------------------

        private void AdornedElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The rectangles hold pixel coordinates from the old size, so they are rebuilt for
                // the new one.
                UpdatePanelRectangles();
                InvalidateMeasure();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        // ------------------------------------------------------------------------

        public void CleanUp()
        {
            if (AdornedElement is FrameworkElement adornedFrameworkElement)
            {
                // This also removes any clip set on the element.
                adornedFrameworkElement.Clip = null;
                adornedFrameworkElement.SizeChanged -= AdornedElement_SizeChanged;
            }
            // The panel view models made for the page go with the adorner.
            _unitaryJobPanels?.ForEach(x => { x.PropertyChanged -= UnitaryJobPanel_PropertyChanged; x.Dispose(); });
            // Null means no panel view models remain. A later page change builds new ones.
            _unitaryJobPanels = null;
        }

        // ------------------------------------------------------------------------
    }
}
