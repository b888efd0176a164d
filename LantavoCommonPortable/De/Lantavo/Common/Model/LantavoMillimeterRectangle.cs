using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A rectangle in millimeters: position (left/top) and size.</summary>
    [DataContract]
    public class LantavoMillimeterRectangle : LantavoGeometryBase
    {
        private LantavoMillimeterPosition _position = new LantavoMillimeterPosition();
        private LantavoMillimeterSize _size = new LantavoMillimeterSize();

        public LantavoMillimeterRectangle() { }

        public LantavoMillimeterRectangle(double left, double top, double width, double height)
        {
            _position = new LantavoMillimeterPosition(left, top);
            _size = new LantavoMillimeterSize(width, height);
        }

        public LantavoMillimeterRectangle(LantavoMillimeterPosition position, LantavoMillimeterSize size)
        {
            _position = new LantavoMillimeterPosition(position);
            _size = new LantavoMillimeterSize(size);
        }

        public LantavoMillimeterRectangle(LantavoMillimeterRectangle other) : this(other.Position, other.Size) { }

        [DataMember] public LantavoMillimeterPosition Position { get => _position; set => Set(ref _position, value, nameof(Position)); }
        [DataMember] public LantavoMillimeterSize Size { get => _size; set => Set(ref _size, value, nameof(Size)); }

        public double Left => Position.Left;
        public double Top => Position.Top;
        public double Width => Size.Width;
        public double Height => Size.Height;
        public double Right => Position.Left + Size.Width;
        public double Bottom => Position.Top + Size.Height;

        /// <summary>
        /// Width times height; negative when a dimension is negative, as after <see cref="Intersect"/>
        /// of disjoint rectangles. Rectangles that merely touch give 0.
        /// </summary>
        public double Area => Size.Width < 0 || Size.Height < 0
            ? -Math.Max(Math.Abs(Size.Width * Size.Height), double.Epsilon)
            : Size.Width * Size.Height;

        public bool IsEmpty => Size.Width <= 0 || Size.Height <= 0;

        /// <summary>
        /// Replaces this rectangle by its intersection with <paramref name="other"/>. Without overlap
        /// width and/or height become negative.
        /// </summary>
        public void Intersect(LantavoMillimeterRectangle other)
        {
            var left = Math.Max(Left, other.Left);
            var top = Math.Max(Top, other.Top);
            var right = Math.Min(Right, other.Right);
            var bottom = Math.Min(Bottom, other.Bottom);
            Position.Left = left;
            Position.Top = top;
            Size.Width = right - left;
            Size.Height = bottom - top;
        }

        public bool Contains(double x, double y) => x >= Left && x <= Right && y >= Top && y <= Bottom;

        public bool Contains(LantavoMillimeterRectangle other) => other.Left >= Left && other.Right <= Right && other.Top >= Top && other.Bottom <= Bottom;

        /// <summary>This rectangle relative to <paramref name="reference"/> (0..1 in each dimension).</summary>
        public LantavoRelativeRectangle CreateRelativeRectangle(LantavoMillimeterRectangle reference)
        {
            if (reference == null) throw new ArgumentNullException(nameof(reference));
            return new LantavoRelativeRectangle(
                (Left - reference.Left) / reference.Width,
                (Top - reference.Top) / reference.Height,
                Width / reference.Width,
                Height / reference.Height);
        }

        /// <summary>Shifts the rectangle by <paramref name="delta"/>.</summary>
        public void Move(LantavoMillimeterPosition delta)
        {
            Position.Left += delta.Left;
            Position.Top += delta.Top;
        }

        /// <summary>Mirrors the rectangle at the vertical and/or horizontal line through <paramref name="reference"/>.</summary>
        public void Mirror(bool horizontal, bool vertical, LantavoMillimeterPosition reference)
        {
            if (horizontal) Position.Left = 2 * reference.Left - Right;
            if (vertical) Position.Top = 2 * reference.Top - Bottom;
        }

        /// <summary>
        /// Turns the rectangle by 270 degrees clockwise (a quarter turn counter-clockwise) about
        /// <paramref name="reference"/>; width and height swap.
        /// </summary>
        public void Rotate270Degrees(LantavoMillimeterPosition reference)
        {
            var left = reference.Left + (Top - reference.Top);
            var top = reference.Top - (Right - reference.Left);
            var width = Width;
            Size.Width = Height;
            Size.Height = width;
            Position.Left = left;
            Position.Top = top;
        }

        /// <summary>Scales size and distance to <paramref name="reference"/> by <paramref name="factor"/>.</summary>
        public void Scale(double factor, LantavoMillimeterPosition reference)
        {
            Position.Left = reference.Left + (Left - reference.Left) * factor;
            Position.Top = reference.Top + (Top - reference.Top) * factor;
            Size.Width *= factor;
            Size.Height *= factor;
        }

        /// <summary>
        /// Writes into <paramref name="border"/> how far this rectangle lies inside <paramref name="outer"/>
        /// on each side (negative where it sticks out).
        /// </summary>
        public void CalculateBorder(LantavoMillimeterRectangle outer, LantavoMillimeterBorder border)
        {
            border.Left = Left - outer.Left;
            border.Top = Top - outer.Top;
            border.Right = outer.Right - Right;
            border.Bottom = outer.Bottom - Bottom;
        }

        /// <summary>Writes the rectangle itself as border: nothing left/top, its width and height right/bottom.</summary>
        public void CalculateBorder(LantavoMillimeterBorder border)
        {
            border.Left = 0;
            border.Top = 0;
            border.Right = Width;
            border.Bottom = Height;
        }

        /// <summary>The point of the rectangle at <paramref name="anchor"/> (its position for None/Undefined).</summary>
        public LantavoMillimeterPosition AnchorToReferenceMillimeterPosition(LantavoAnchorPage anchor)
        {
            double x, y;
            switch (anchor)
            {
                case LantavoAnchorPage.TopLeft: x = Left; y = Top; break;
                case LantavoAnchorPage.TopMiddle: x = Left + Width / 2; y = Top; break;
                case LantavoAnchorPage.TopRight: x = Right; y = Top; break;
                case LantavoAnchorPage.MiddleLeft: x = Left; y = Top + Height / 2; break;
                case LantavoAnchorPage.MiddleMiddle: x = Left + Width / 2; y = Top + Height / 2; break;
                case LantavoAnchorPage.MiddleRight: x = Right; y = Top + Height / 2; break;
                case LantavoAnchorPage.BottomLeft: x = Left; y = Bottom; break;
                case LantavoAnchorPage.BottomMiddle: x = Left + Width / 2; y = Bottom; break;
                case LantavoAnchorPage.BottomRight: x = Right; y = Bottom; break;
                default: x = Left; y = Top; break;
            }
            return new LantavoMillimeterPosition(x, y);
        }

        /// <summary><paramref name="rectangle"/> relative to <paramref name="reference"/>.</summary>
        public static LantavoRelativeRectangle CreateRelativeRectangle(LantavoMillimeterRectangle reference, LantavoMillimeterRectangle rectangle) =>
            rectangle.CreateRelativeRectangle(reference);

        public void CopyContentFrom(LantavoMillimeterRectangle other) => CopyContent(other);

        /// <summary>Shrinks the rectangle by <paramref name="border"/> on each side.</summary>
        public void SubtractBorder(LantavoMillimeterBorder border)
        {
            Position.Left += border.Left;
            Position.Top += border.Top;
            Size.Width -= border.Left + border.Right;
            Size.Height -= border.Top + border.Bottom;
        }

        /// <summary>Narrows the rectangle to the part <paramref name="relative"/> describes (fractions of it).</summary>
        public void ApplyRelativeRectangle(LantavoMillimeterRectangle relative)
        {
            var width = Width;
            var height = Height;
            Position.Left += relative.Left * width;
            Position.Top += relative.Top * height;
            Size.Width = relative.Width * width;
            Size.Height = relative.Height * height;
        }

        /// <summary>Turns the rectangle a quarter within its 0..1 frame: left/top and width/height swap.</summary>
        public void SimpleRotate()
        {
            var left = Left;
            var width = Width;
            Position.Left = Top;
            Position.Top = left;
            Size.Width = Height;
            Size.Height = width;
        }

        public void Reset()
        {
            Position.Reset();
            Size.Reset();
        }

        public void CopyContent(LantavoMillimeterRectangle other)
        {
            OnComplexPropertyChanging();
            Position.CopyContent(other.Position);
            Size.CopyContent(other.Size);
        }

        public bool ContentEquals(LantavoMillimeterRectangle other) => other != null && Position.ContentEquals(other.Position) && Size.ContentEquals(other.Size);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0} {1}]", Position, Size);
    }
}
