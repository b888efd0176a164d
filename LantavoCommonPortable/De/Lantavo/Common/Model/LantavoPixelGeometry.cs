/*
 * Pixel-based geometry: a size, a position, a rectangle built from those two, and a border, plus a
 * relative rectangle and a resolution. The four pixel types derive from LantavoGeometryBase and
 * route every property setter through its Set(ref field, value, name) helper. The constructors
 * write the fields directly and do not go through Set. The rectangle holds a position object and a
 * size object and computes its edges from them. Each ToString uses the invariant culture, so the
 * text does not depend on the machine's locale.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A width and height in pixels.</summary>
    [DataContract]
    public class LantavoPixelSize : LantavoGeometryBase
    {
        /// <summary>
        /// Sizes are long, so pixel counts and Area can go beyond the int range.
        /// </summary>
        private long _width;
        private long _height;

        public LantavoPixelSize() { }

        public LantavoPixelSize(long width, long height)
        {
            _width = width;
            _height = height;
        }

        [DataMember] public long Width { get => _width; set => Set(ref _width, value, nameof(Width)); }
        [DataMember] public long Height { get => _height; set => Set(ref _height, value, nameof(Height)); }

        /// <summary>Number of pixels.</summary>
        public long Area => Width * Height;

        /// <summary>
        /// other is read without a null check, so it must not be null. Each value passes through
        /// the Width and Height setters.
        /// </summary>
        public void CopyContent(LantavoPixelSize other)
        {
            Width = other.Width;
            Height = other.Height;
        }

        /// <summary>
        /// For example, 1920 by 1080 gives "1920x1080px".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}x{1}px", Width, Height);
    }

    /// <summary>A left/top position in pixels.</summary>
    [DataContract]
    public class LantavoPixelPosition : LantavoGeometryBase
    {
        private long _left;
        private long _top;

        public LantavoPixelPosition() { }

        public LantavoPixelPosition(long left, long top)
        {
            _left = left;
            _top = top;
        }

        [DataMember] public long Left { get => _left; set => Set(ref _left, value, nameof(Left)); }
        [DataMember] public long Top { get => _top; set => Set(ref _top, value, nameof(Top)); }

        /// <summary>
        /// For example, left 10 and top 20 give "(10;20)px".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0};{1})px", Left, Top);
    }

    /// <summary>A rectangle in pixels.</summary>
    [DataContract]
    public class LantavoPixelRectangle : LantavoGeometryBase
    {
        /// <summary>
        /// Both parts start out as zero-valued objects, so the computed edges below work on a
        /// rectangle made with the parameterless constructor.
        /// </summary>
        private LantavoPixelPosition _position = new LantavoPixelPosition();
        private LantavoPixelSize _size = new LantavoPixelSize();

        public LantavoPixelRectangle() { }

        public LantavoPixelRectangle(long left, long top, long width, long height)
        {
            _position = new LantavoPixelPosition(left, top);
            _size = new LantavoPixelSize(width, height);
        }

        public LantavoPixelRectangle(LantavoPixelPosition position, LantavoPixelSize size)
        {
            // A null part is replaced with a zero-valued one. A non-null part is kept by
            // reference, not copied, so later changes to the passed object show through this
            // rectangle.
            _position = position ?? new LantavoPixelPosition();
            _size = size ?? new LantavoPixelSize();
        }

        [DataMember] public LantavoPixelPosition Position { get => _position; set => Set(ref _position, value, nameof(Position)); }
        [DataMember] public LantavoPixelSize Size { get => _size; set => Set(ref _size, value, nameof(Size)); }

        /// <summary>
        /// These read through Position and Size, so they follow any change made to either part.
        /// </summary>
        public long Left => Position.Left;
        public long Top => Position.Top;
        public long Width => Size.Width;
        public long Height => Size.Height;
        /// <summary>
        /// Right and Bottom are sums: left 10 with width 5 gives Right 15.
        /// </summary>
        public long Right => Left + Width;
        public long Bottom => Top + Height;

        /// <summary>
        /// Nests the parts' own ToString results, e.g. "[(10;20)px 5x8px]".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[{0} {1}]", Position, Size);
    }

    /// <summary>Border widths in pixels.</summary>
    [DataContract]
    public class LantavoPixelBorder : LantavoGeometryBase
    {
        private long _left;
        private long _top;
        private long _right;
        private long _bottom;

        public LantavoPixelBorder() { }

        /// <summary>Note the order: top, left, bottom, right.</summary>
        public LantavoPixelBorder(long top, long left, long bottom, long right)
        {
            _top = top;
            _left = left;
            _bottom = bottom;
            _right = right;
        }

        [DataMember] public long Left { get => _left; set => Set(ref _left, value, nameof(Left)); }
        [DataMember] public long Top { get => _top; set => Set(ref _top, value, nameof(Top)); }
        [DataMember] public long Right { get => _right; set => Set(ref _right, value, nameof(Right)); }
        [DataMember] public long Bottom { get => _bottom; set => Set(ref _bottom, value, nameof(Bottom)); }

        /// <summary>
        /// For example, "(L1 T2 R3 B4)px". The text lists left first, even though the constructor
        /// takes top first.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(L{0} T{1} R{2} B{3})px", Left, Top, Right, Bottom);
    }

    /// <summary>
    /// A rectangle relative to a reference: position and size as fractions (0..1) of its width and height.
    /// </summary>
    [DataContract]
    public class LantavoRelativeRectangle : LantavoMillimeterRectangle
    {
        public LantavoRelativeRectangle() { }

        /// <summary>
        /// All storage and behaviour come from the millimeter rectangle; the numbers are only read
        /// as fractions. A width of 0.5 is half the reference width, and ToString prints it with a
        /// "rel" suffix.
        /// </summary>
        public LantavoRelativeRectangle(double left, double top, double width, double height) : base(left, top, width, height) { }

        public LantavoRelativeRectangle(LantavoMillimeterRectangle other) : base(other) { }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0};{1} {2}x{3})rel", Left, Top, Width, Height);
    }

    /// <summary>A resolution in dots per inch, horizontally and vertically.</summary>
    [DataContract]
    public class LantavoResolution
    {
        public LantavoResolution() { }

        /// <summary>
        /// A single value gives square pixels: 300 becomes 300x300dpi, with an AspectRatio of 1.
        /// </summary>
        public LantavoResolution(double dpi) : this(dpi, dpi) { }

        public LantavoResolution(double horizontalDpi, double verticalDpi)
        {
            HorizontalDpi = horizontalDpi;
            VerticalDpi = verticalDpi;
        }

        /// <summary>
        /// Plain auto-properties with no change notification. For 600 by 300 dpi, AspectRatio is
        /// 600 / 300 = 2.
        /// </summary>
        [DataMember] public double HorizontalDpi { get; set; }
        [DataMember] public double VerticalDpi { get; set; }

        /// <summary>Horizontal by vertical resolution (1 for square pixels, 0 without a vertical resolution).</summary>
        public double AspectRatio => VerticalDpi == 0 ? 0 : HorizontalDpi / VerticalDpi;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}x{1}dpi", HorizontalDpi, VerticalDpi);
    }
}
