/*
 * Holds a left/top point in millimeters. The constructors write the fields directly, and the
 * property setters go through the base class's Set. The point can be reset to the origin, copied
 * from another point or compared by value.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A left/top position in millimeters.</summary>
    [DataContract]
    public class LantavoMillimeterPosition : LantavoGeometryBase
    {
        private double _left;
        private double _top;

        public LantavoMillimeterPosition() { }

        public LantavoMillimeterPosition(double left, double top)
        {
            _left = left;
            _top = top;
        }

        public LantavoMillimeterPosition(LantavoMillimeterPosition other) : this(other.Left, other.Top) { }

        [DataMember] public double Left { get => _left; set => Set(ref _left, value, nameof(Left)); }
        [DataMember] public double Top { get => _top; set => Set(ref _top, value, nameof(Top)); }

        public void Reset()
        {
            Left = 0;
            Top = 0;
        }

        /// <summary>
        /// other must not be null; Left is assigned before Top, each through its setter.
        /// </summary>
        public void CopyContent(LantavoMillimeterPosition other)
        {
            Left = other.Left;
            Top = other.Top;
        }

        /// <summary>
        /// Exact comparison through double.Equals, with no tolerance; NaN matches NaN.
        /// </summary>
        public bool ContentEquals(LantavoMillimeterPosition other) => other != null && Left.Equals(other.Left) && Top.Equals(other.Top);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0};{1})mm", Left, Top);
    }
}
