using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>A width and height in millimeters.</summary>
    [DataContract]
    public class LantavoMillimeterSize : LantavoGeometryBase
    {
        private double _width;
        private double _height;

        public LantavoMillimeterSize() { }

        public LantavoMillimeterSize(double width, double height)
        {
            _width = width;
            _height = height;
        }

        public LantavoMillimeterSize(LantavoMillimeterSize other) : this(other.Width, other.Height) { }

        /// <summary>The size of a printer media size (X across, Y along the feed).</summary>
        public LantavoMillimeterSize(LantavoMediaSize mediaSize) : this(mediaSize.X, mediaSize.Y) { }

        [DataMember] public double Width { get => _width; set => Set(ref _width, value, nameof(Width)); }
        [DataMember] public double Height { get => _height; set => Set(ref _height, value, nameof(Height)); }

        public double LongEdge => Math.Max(Width, Height);
        public double ShortEdge => Math.Min(Width, Height);

        /// <summary>Exchanges width and height.</summary>
        public void Swap()
        {
            var width = Width;
            Width = Height;
            Height = width;
        }

        public LantavoMillimeterSize DeepClone() => new LantavoMillimeterSize(Width, Height);

        /// <summary>Width times height.</summary>
        public double Area => Width * Height;

        /// <summary>A size whose dimensions are not the same across a selection (-1).</summary>
        public static LantavoMillimeterSize CreateNonUnitary() => new LantavoMillimeterSize(-1, -1);

        public bool IsNonUnitary => Width < 0 || Height < 0;

        public void Reset()
        {
            Width = 0;
            Height = 0;
        }

        /// <summary>Sets width and height.</summary>
        public void Update(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public void CopyContent(LantavoMillimeterSize other)
        {
            Width = other.Width;
            Height = other.Height;
        }

        public bool ContentEquals(LantavoMillimeterSize other) => other != null && Width.Equals(other.Width) && Height.Equals(other.Height);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}x{1}mm", Width, Height);
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>A millimeter size carried as plain values (e.g. the sizes a feeder can take).</summary>
    [System.Runtime.Serialization.DataContract]
    public class LantavoMillimeterSizePlain : LantavoMillimeterSize
    {
        public LantavoMillimeterSizePlain() { }
        public LantavoMillimeterSizePlain(double width, double height) : base(width, height) { }

        /// <summary>Id of the media size this size stands for.</summary>
        [System.Runtime.Serialization.DataMember] public int Id { get; set; } = -1;
        [System.Runtime.Serialization.DataMember] public string DisplayName { get; set; }
    }
}
