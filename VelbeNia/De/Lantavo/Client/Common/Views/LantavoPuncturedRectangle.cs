using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// A rectangle with a rectangular hole: <see cref="RectExterior"/> filled except for
    /// <see cref="RectInterior"/>. Both are given in the coordinates of the parent; the shape is
    /// arranged at the exterior rectangle, so it draws relative to the exterior origin.
    /// </summary>
    public class LantavoPuncturedRectangle : Shape
    {
        public static readonly DependencyProperty RectInteriorProperty =
            DependencyProperty.Register(nameof(RectInterior), typeof(Rect), typeof(LantavoPuncturedRectangle),
                new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty RectExteriorProperty =
            DependencyProperty.Register(nameof(RectExterior), typeof(Rect), typeof(LantavoPuncturedRectangle),
                new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>The hole.</summary>
        public Rect RectInterior
        {
            get => (Rect)GetValue(RectInteriorProperty);
            set => SetValue(RectInteriorProperty, value);
        }

        /// <summary>The outline.</summary>
        public Rect RectExterior
        {
            get => (Rect)GetValue(RectExteriorProperty);
            set => SetValue(RectExteriorProperty, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var exterior = RectExterior;
                if (exterior.IsEmpty)
                {
                    return Geometry.Empty;
                }

                var outer = new RectangleGeometry(new Rect(0, 0, exterior.Width, exterior.Height));
                var interior = RectInterior;
                if (interior.IsEmpty)
                {
                    return outer;
                }

                var inner = new RectangleGeometry(Rect.Offset(interior, new Vector(-exterior.X, -exterior.Y)));
                return new CombinedGeometry(GeometryCombineMode.Exclude, outer, inner);
            }
        }
    }
}
