/*
 * Holds four border widths in millimeters. The constructors write the fields directly, while every
 * later change goes through the base class's Set. A border can be filled, copied, compared, reset
 * to zero or turned in quarter steps. Reset and UpdateFrom both go through CopyContent, so each
 * side is assigned through its setter. The plain subclass adds only matching constructors.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>Border widths in millimeters on each side.</summary>
    [DataContract]
    public class LantavoMillimeterBorder : LantavoGeometryBase
    {
        /// <summary>
        /// Only the constructors assign these directly and bypass Set; every change through a
        /// property goes through it.
        /// </summary>
        private double _left;
        private double _top;
        private double _right;
        private double _bottom;

        public LantavoMillimeterBorder() { }

        /// <summary>The same width on all sides.</summary>
        public LantavoMillimeterBorder(double all) : this(all, all, all, all) { }

        public LantavoMillimeterBorder(double left, double top, double right, double bottom)
        {
            _left = left;
            _top = top;
            _right = right;
            _bottom = bottom;
        }

        public LantavoMillimeterBorder(LantavoMillimeterBorder other) : this(other.Left, other.Top, other.Right, other.Bottom) { }

        [DataMember] public double Left { get => _left; set => Set(ref _left, value, nameof(Left)); }
        [DataMember] public double Top { get => _top; set => Set(ref _top, value, nameof(Top)); }
        [DataMember] public double Right { get => _right; set => Set(ref _right, value, nameof(Right)); }
        [DataMember] public double Bottom { get => _bottom; set => Set(ref _bottom, value, nameof(Bottom)); }

        /// <summary>
        /// Uses ==, so -0 counts as zero, and a NaN side makes this false.
        /// </summary>
        public bool IsZero => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;

        /// <summary>
        /// Copies from a fresh border, so all four sides become 0 through the setters.
        /// </summary>
        public void Reset() => CopyContent(new LantavoMillimeterBorder());

        public void UpdateFrom(LantavoMillimeterBorder other) => CopyContent(other);

        /// <summary>
        /// Turns the border back by <paramref name="rotation"/> (a quarter turn counter-clockwise per
        /// 90 degrees): what was on top goes to the left.
        /// </summary>
        public void RotateCounterclockwise(LantavoRotation rotation)
        {
            // Number of quarter turns to apply; any rotation value other than the three listed
            // leaves the border unchanged.
            int turns;
            switch (rotation)
            {
                case LantavoRotation.Rotation90: turns = 1; break;
                case LantavoRotation.Rotation180: turns = 2; break;
                case LantavoRotation.Rotation270: turns = 3; break;
                default: turns = 0; break;
            }
            for (var i = 0; i < turns; i++)
            {
                // Each pass moves every width one side round: L1 T2 R3 B4 becomes L2 T3 R4 B1
                // after one turn and L3 T4 R1 B2 after two. The old left is saved first because
                // Left is overwritten before Bottom takes its value.
                var left = Left;
                Left = Top;
                Top = Right;
                Right = Bottom;
                Bottom = left;
            }
        }

        /// <summary>
        /// other must not be null; the sides are assigned one by one through their setters.
        /// </summary>
        public void CopyContent(LantavoMillimeterBorder other)
        {
            Left = other.Left;
            Top = other.Top;
            Right = other.Right;
            Bottom = other.Bottom;
        }

        /// <summary>
        /// double.Equals compares exactly, with no tolerance, and unlike == treats NaN as equal to
        /// NaN.
        /// </summary>
        public bool ContentEquals(LantavoMillimeterBorder other) =>
            other != null && Left.Equals(other.Left) && Top.Equals(other.Top) && Right.Equals(other.Right) && Bottom.Equals(other.Bottom);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(L{0} T{1} R{2} B{3})mm", Left, Top, Right, Bottom);
    }

    /// <summary>A millimeter border carried as plain values (no change notification needed by its users).</summary>
    [DataContract]
    public class LantavoMillimeterBorderPlain : LantavoMillimeterBorder
    {
        public LantavoMillimeterBorderPlain() { }

        public LantavoMillimeterBorderPlain(double left, double top, double right, double bottom) : base(left, top, right, bottom) { }

        public LantavoMillimeterBorderPlain(LantavoMillimeterBorder other) : base(other) { }
    }
}
