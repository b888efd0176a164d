using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A left/top position as fractions (0..1) of the width and height of a reference.</summary>
    [DataContract]
    public class LantavoRelativeCoordinate : LantavoGeometryBase
    {
        private double _left;
        private double _top;

        public LantavoRelativeCoordinate() { }

        public LantavoRelativeCoordinate(double left, double top)
        {
            _left = left;
            _top = top;
        }

        [DataMember] public double Left { get => _left; set => Set(ref _left, value, nameof(Left)); }
        [DataMember] public double Top { get => _top; set => Set(ref _top, value, nameof(Top)); }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0};{1})rel", Left, Top);
    }

    /// <summary>A width and height as fractions (0..1) of the width and height of a reference.</summary>
    [DataContract]
    public class LantavoRelativeSize : LantavoGeometryBase
    {
        private double _width;
        private double _height;

        public LantavoRelativeSize() { }

        public LantavoRelativeSize(double width, double height)
        {
            _width = width;
            _height = height;
        }

        [DataMember] public double Width { get => _width; set => Set(ref _width, value, nameof(Width)); }
        [DataMember] public double Height { get => _height; set => Set(ref _height, value, nameof(Height)); }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}x{1})rel", Width, Height);
    }

    /// <summary>The rectangle of a job panel, relative to its job area.</summary>
    [DataContract]
    public class LantavoJobPanelRectangle : LantavoRelativeRectangle
    {
        public LantavoJobPanelRectangle() { }

        public LantavoJobPanelRectangle(double left, double top, double width, double height) : base(left, top, width, height) { }

        public LantavoJobPanelRectangle(LantavoMillimeterRectangle other) : base(other) { }
    }
}
