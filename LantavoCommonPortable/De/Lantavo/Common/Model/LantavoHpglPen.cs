/*
 * Models an HPGL pen table entry and its RGB colour with change notification, and packs three
 * interpreter parameters into a "key=value;..." string and back. A pen forwards its
 * ColorValueR/G/B properties to its colour object and raises change events on the pen itself, so
 * bindings on either object see edits. The converter writes the keys in a fixed order with
 * invariant culture. It reads them in any order, case-insensitively, and keeps the defaults for
 * anything it cannot use.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>The colour of an HPGL pen, one 0..255 value per channel.</summary>
    [DataContract]
    public class LantavoHpglPenColor : INotifyPropertyChanged
    {
        /// <summary>
        /// Channels are shorts rather than bytes, so values outside 0..255 can be stored and then
        /// reported by IsValid.
        /// </summary>
        private short _valueR;
        private short _valueG;
        private short _valueB;

        public LantavoHpglPenColor() { }

        public LantavoHpglPenColor(short valueR, short valueG, short valueB)
        {
            // The constructor sets the fields directly, so it raises no change events.
            _valueR = valueR;
            _valueG = valueG;
            _valueB = valueB;
        }

        [DataMember] public short ValueR { get => _valueR; set => Set(ref _valueR, value, nameof(ValueR)); }
        [DataMember] public short ValueG { get => _valueG; set => Set(ref _valueG, value, nameof(ValueG)); }
        [DataMember] public short ValueB { get => _valueB; set => Set(ref _valueB, value, nameof(ValueB)); }

        /// <summary>True when every channel lies within 0..255.</summary>
        public bool IsValid() => IsValidChannel(ValueR) && IsValidChannel(ValueG) && IsValidChannel(ValueB);

        private static bool IsValidChannel(short value) => value >= 0 && value <= 255;

        private void Set(ref short field, short value, string propertyName)
        {
            // Assigning the current value raises nothing.
            if (field == value) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invariant culture gives, for example, "RGB(255,0,0)" whatever the current locale.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGB({0},{1},{2})", ValueR, ValueG, ValueB);
    }

    /// <summary>
    /// One pen of the pen table of an HPGL setting: its number in the file, its line width in
    /// millimeters and its colour. The pen table grid edits the colour channels directly.
    /// </summary>
    [DataContract]
    public class LantavoHpglPen : INotifyPropertyChanged
    {
        private int _penNumber;
        private double _width;
        /// <summary>
        /// A new pen starts with its own black colour object (0, 0, 0).
        /// </summary>
        private LantavoHpglPenColor _color = new LantavoHpglPenColor();

        public LantavoHpglPen() { }

        /// <summary>A copy of <paramref name="other"/> with its own colour.</summary>
        public LantavoHpglPen(LantavoHpglPen other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            _penNumber = other.PenNumber;
            _width = other.Width;
            // The copy gets a new colour object, so editing its channels does not change the
            // original pen. Event handlers are not copied.
            _color = new LantavoHpglPenColor(other.Color.ValueR, other.Color.ValueG, other.Color.ValueB);
        }

        [DataMember] public int PenNumber { get => _penNumber; set { if (_penNumber != value) { _penNumber = value; OnPropertyChanged(nameof(PenNumber)); } } }
        [DataMember] public double Width { get => _width; set { if (_width != value) { _width = value; OnPropertyChanged(nameof(Width)); } } }
        /// <summary>
        /// The colour is compared by reference, so assigning a new object with the same channel
        /// values still raises Color.
        /// </summary>
        [DataMember] public LantavoHpglPenColor Color { get => _color; set { if (_color != value) { _color = value; OnPropertyChanged(nameof(Color)); } } }

        /// <summary>
        /// Color must not be null here, because the getter reads Color.ValueR. The colour raises
        /// its own event, and the pen raises ColorValueR, so a grid bound to the pen is updated.
        /// </summary>
        public short ColorValueR { get => Color.ValueR; set { if (Color.ValueR != value) { Color.ValueR = value; OnPropertyChanged(nameof(ColorValueR)); } } }
        public short ColorValueG { get => Color.ValueG; set { if (Color.ValueG != value) { Color.ValueG = value; OnPropertyChanged(nameof(ColorValueG)); } } }
        public short ColorValueB { get => Color.ValueB; set { if (Color.ValueB != value) { Color.ValueB = value; OnPropertyChanged(nameof(ColorValueB)); } } }

        /// <summary>A pen number and a width that are not negative, and a valid colour.</summary>
        public bool IsValid() => PenNumber >= 0 && Width >= 0 && Color != null && Color.IsValid();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// For example "Pen 1: 0.35mm RGB(0,0,0)".
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Pen {0}: {1}mm {2}", PenNumber, Width, Color);
    }

    /// <summary>The interpreter parameters packed into <see cref="LantavoHpglSetting.AdditionalParameter"/>.</summary>
    public class LantavoHpglAdditionalParameter
    {
        /// <summary>Density of filled vectors (0 = interpreter default).</summary>
        public double VectorDensity { get; set; }

        /// <summary>Minimum halftone value of the fills of filled vectors.</summary>
        public int VectorMinimumHalftone { get; set; }

        /// <summary>
        /// Dither mode On is the default that an empty or unreadable string leaves in place.
        /// </summary>
        public LantavoHpglFillDitherMode FillDitherMode { get; set; } = LantavoHpglFillDitherMode.On;
    }

    /// <summary>
    /// Packs the additional HPGL parameters into one string and back:
    /// "VectorMinimumHalftone=10;FillDitherMode=On;VectorDensity=0.5" (invariant culture).
    /// Missing, unknown or unreadable entries leave the defaults of a new preset.
    /// </summary>
    public static class LantavoHpglAdditionalParameterConverter
    {
        private const string VectorMinimumHalftoneKey = "VectorMinimumHalftone";
        private const string FillDitherModeKey = "FillDitherMode";
        /// <summary>
        /// The same keys are matched when reading, ignoring case.
        /// </summary>
        private const string VectorDensityKey = "VectorDensity";

        public static string CreateAdditionalParameterString(int vectorMinimumHalftone, LantavoHpglFillDitherMode fillDitherMode, double vectorDensity)
        {
            // For example (10, On, 0.5) gives
            // "VectorMinimumHalftone=10;FillDitherMode=On;VectorDensity=0.5". The enum is written
            // by name, and the "R" format makes the density parse back to the same double.
            return string.Format(CultureInfo.InvariantCulture, "{0}={1};{2}={3};{4}={5}",
                VectorMinimumHalftoneKey, vectorMinimumHalftone,
                FillDitherModeKey, fillDitherMode,
                VectorDensityKey, vectorDensity.ToString("R", CultureInfo.InvariantCulture));
        }

        public static LantavoHpglAdditionalParameter CreateAdditionalParameterFromString(string additionalParameter)
        {
            var result = new LantavoHpglAdditionalParameter();
            // A null, empty or whitespace string returns the defaults.
            if (string.IsNullOrWhiteSpace(additionalParameter))
            {
                return result;
            }

            foreach (var entry in additionalParameter.Split(';'))
            {
                var separator = entry.IndexOf('=');
                // Entries without '=' or with an empty key, such as "abc", "=5", or the empty
                // entry after a trailing ';', are skipped.
                if (separator <= 0)
                {
                    continue;
                }

                var key = entry.Substring(0, separator).Trim();
                // Only the first '=' splits an entry, so the value is everything after it,
                // trimmed.
                var value = entry.Substring(separator + 1).Trim();
                if (string.Equals(key, VectorMinimumHalftoneKey, StringComparison.OrdinalIgnoreCase))
                {
                    // A value that does not parse keeps the earlier value. With a repeated key,
                    // the last readable entry wins.
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var halftone)) result.VectorMinimumHalftone = halftone;
                }
                else if (string.Equals(key, FillDitherModeKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Enum.TryParse also accepts numbers such as "7". IsDefined rejects those that
                    // name no member of the enum.
                    if (Enum.TryParse(value, true, out LantavoHpglFillDitherMode mode) && Enum.IsDefined(typeof(LantavoHpglFillDitherMode), mode)) result.FillDitherMode = mode;
                }
                else if (string.Equals(key, VectorDensityKey, StringComparison.OrdinalIgnoreCase))
                {
                    // NumberStyles.Float accepts a decimal point and an exponent, as in "1e-3",
                    // but no thousands separators.
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var density)) result.VectorDensity = density;
                }
            }

            return result;
        }
    }
}
