/*
 * A WPF shape that outlines a rectangle held in a dependency property. Its geometry is built from
 * that rectangle each time it is requested.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace De.Lantavo.Client.Common.Views
{
    public class LantavoRectangleShape : Shape
    {
        public Rect Rectangle
        {
            get => (Rect)GetValue(RectangleProperty);
            set => SetValue(RectangleProperty, value);
        }

        /// <summary>
        /// These flags make any change re-measure, re-arrange and re-render the shape and its
        /// parent, and the final true forbids animating this property. By default the rectangle
        /// spans from the origin to double.MaxValue in both directions.
        /// </summary>
        public static readonly DependencyProperty RectangleProperty =
            DependencyProperty.Register("Rectangle", typeof(Rect), typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    new Rect(
                    0.0,
                    0.0,
                    double.MaxValue,
                    double.MaxValue),
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                FrameworkPropertyMetadataOptions.AffectsParentArrange |
                FrameworkPropertyMetadataOptions.AffectsRender,
                null,
                null,
                true),
                    null);

        /// <summary>
        /// With no argument the shape uses the default, near-unbounded rectangle.
        /// </summary>
        public LantavoRectangleShape() : this(new Rect(0.0, 0.0, double.MaxValue, double.MaxValue))
        {
        }

        public LantavoRectangleShape(Rect rect)
        {
            Rectangle = rect;
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // The figure runs from TopLeft through the other three corners back to TopLeft,
                // and IsClosed also closes it. Every segment is stroked, so the whole border is
                // drawn.
                var figure = new PathFigure
                {
                    IsClosed = true,
                    StartPoint = Rectangle.TopLeft
                };
                figure.Segments.Add(new LineSegment(Rectangle.TopRight, isStroked: true));
                figure.Segments.Add(new LineSegment(Rectangle.BottomRight, isStroked: true));
                figure.Segments.Add(new LineSegment(Rectangle.BottomLeft, isStroked: true));
                figure.Segments.Add(new LineSegment(Rectangle.TopLeft, isStroked: true));

                return new PathGeometry
                {
                    Figures = { figure }
                };
            }
        }
    }
}
