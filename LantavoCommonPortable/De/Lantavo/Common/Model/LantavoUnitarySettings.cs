using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    // The "unitary" settings hold the value a setting has across a selection of areas; a value that
    // differs within the selection holds its non-unitary marker (null, NaN, -1 or ToBeDefined).

    [DataContract(IsReference = true)]
    public class LantavoUnitaryIccSetting : LantavoIccSetting
    {
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryPrintQualitySetting : LantavoPrintQualitySetting
    {
        public static readonly bool? NonUnitaryInvert = null;
        public static readonly double? NonUnitaryBrightness = null;
        public static readonly double? NonUnitaryGammaBlueYellow = null;
        public static readonly double? NonUnitaryGammaGreenRed = null;

        private LantavoUnitaryIccSetting _unitaryIccSetting = new LantavoUnitaryIccSetting();
        private LantavoColorMode _effectiveColorMode;
        private bool? _invert;
        private double? _brightness;
        private double? _gammaBlueYellow;
        private double? _gammaGreenRed;

        public LantavoUnitaryPrintQualitySetting() { }

        public LantavoUnitaryPrintQualitySetting(LantavoPrintQualitySetting printQualitySetting) : base(printQualitySetting)
        {
            _unitaryIccSetting.CopyContentFrom(printQualitySetting.IccSetting);
        }

        public bool NonUnitary { get; set; }

        public bool AnythingNonUnitary() => NonUnitary;

        /// <summary>Same content as <paramref name="setting"/> (a preset's setting); never while non-unitary.</summary>
        public bool HasSameContent(LantavoPrintQualitySetting setting) => !NonUnitary && setting != null && ContentEquals(setting);

        [DataMember] public LantavoUnitaryIccSetting UnitaryIccSetting { get => _unitaryIccSetting; set { if (_unitaryIccSetting != value) { _unitaryIccSetting = value; RaisePropertyChanged(nameof(UnitaryIccSetting)); } } }
        [DataMember] public LantavoColorMode EffectiveColorMode { get => _effectiveColorMode; set { if (_effectiveColorMode != value) { _effectiveColorMode = value; RaisePropertyChanged(nameof(EffectiveColorMode)); } } }
        [DataMember] public bool? Invert { get => _invert; set { if (_invert != value) { _invert = value; RaisePropertyChanged(nameof(Invert)); } } }
        [DataMember] public double? Brightness { get => _brightness; set { if (_brightness != value) { _brightness = value; RaisePropertyChanged(nameof(Brightness)); } } }
        [DataMember] public double? GammaBlueYellow { get => _gammaBlueYellow; set { if (_gammaBlueYellow != value) { _gammaBlueYellow = value; RaisePropertyChanged(nameof(GammaBlueYellow)); } } }
        [DataMember] public double? GammaGreenRed { get => _gammaGreenRed; set { if (_gammaGreenRed != value) { _gammaGreenRed = value; RaisePropertyChanged(nameof(GammaGreenRed)); } } }
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryHpglSetting : LantavoHpglSetting
    {
        /// <summary>The setting as plain HPGL setting.</summary>
        public LantavoHpglSetting HpglSetting() => new LantavoHpglSetting(this);

        /// <summary>Set when the areas the setting was made from differ in it.</summary>
        public bool NonUnitary { get; set; }

        public bool AnythingNonUnitary() => NonUnitary;

        /// <summary>Same content as <paramref name="setting"/> (a preset's setting); never while non-unitary.</summary>
        public bool HasSameContent(LantavoHpglSetting setting) => !NonUnitary && setting != null && LantavoModelCloning.Serialize(new LantavoHpglSetting(this)) == LantavoModelCloning.Serialize(new LantavoHpglSetting(setting));

        public LantavoUnitaryHpglSetting() { }
        public LantavoUnitaryHpglSetting(LantavoHpglSetting other) : base(other) { }
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryPsSetting : LantavoPsSetting
    {
        /// <summary>The setting as plain PostScript setting.</summary>
        public LantavoPsSetting PsSetting() => new LantavoPsSetting(this);

        /// <summary>Set when the areas the setting was made from differ in it.</summary>
        public bool NonUnitary { get; set; }

        public bool AnythingNonUnitary() => NonUnitary;

        /// <summary>Same content as <paramref name="setting"/> (a preset's setting); never while non-unitary.</summary>
        public bool HasSameContent(LantavoPsSetting setting) => !NonUnitary && setting != null && LantavoModelCloning.Serialize(new LantavoPsSetting(this)) == LantavoModelCloning.Serialize(new LantavoPsSetting(setting));

        public LantavoUnitaryPsSetting() { }
        public LantavoUnitaryPsSetting(LantavoPsSetting other) : base(other) { }
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryScalingSetting : LantavoScalingSetting
    {
        public const double NonUnitaryFactor = -1;

        /// <summary>Set when the areas the setting was made from differ in it.</summary>
        public bool NonUnitary { get; set; }

        public bool AnythingNonUnitary() => NonUnitary;

        /// <summary>Same content as <paramref name="setting"/> (a preset's setting); never while non-unitary.</summary>
        public bool HasSameContent(LantavoScalingSetting setting) => !NonUnitary && setting != null && LantavoModelCloning.Serialize(new LantavoScalingSetting(this)) == LantavoModelCloning.Serialize(new LantavoScalingSetting(setting));

        public LantavoUnitaryScalingSetting() { }
        public LantavoUnitaryScalingSetting(LantavoScalingSetting other) : base(other) { }
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryPlacementSetting : LantavoPlacementSetting
    {
        public const double NonUnitaryBorderLeft = -1;
        public const double NonUnitaryBorderTop = -1;
        public const double NonUnitaryBorderRight = -1;
        public const double NonUnitaryBorderBottom = -1;

        /// <summary>Set when the areas the setting was made from differ in it.</summary>
        public bool NonUnitary { get; set; }

        public bool AnythingNonUnitary() => NonUnitary;

        /// <summary>Same content as <paramref name="setting"/> (a preset's setting); never while non-unitary.</summary>
        public bool HasSameContent(LantavoPlacementSetting setting) => !NonUnitary && setting != null && LantavoModelCloning.Serialize(new LantavoPlacementSetting(this)) == LantavoModelCloning.Serialize(new LantavoPlacementSetting(setting));

        public LantavoUnitaryPlacementSetting() { }
        public LantavoUnitaryPlacementSetting(LantavoPlacementSetting other) : base(other) { }
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryPanelSetting : LantavoPanelSetting
    {
        /// <summary>Set when the areas the setting was made from differ in it.</summary>
        public bool NonUnitary { get; set; }

        public bool AnythingNonUnitary() => NonUnitary;

        /// <summary>Same content as <paramref name="setting"/> (a preset's setting); never while non-unitary.</summary>
        public bool HasSameContent(LantavoPanelSetting setting) => !NonUnitary && setting != null && LantavoModelCloning.Serialize(new LantavoPanelSetting(this)) == LantavoModelCloning.Serialize(new LantavoPanelSetting(setting));

        public LantavoUnitaryPanelSetting() { }
        public LantavoUnitaryPanelSetting(LantavoPanelSetting other) : base(other) { }
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryTechnicalLabel : LantavoTechnicalLabel
    {
        /// <summary>A label standing for areas whose labels differ.</summary>
        public static LantavoUnitaryTechnicalLabel CreateNonUnitary() => new LantavoUnitaryTechnicalLabel { NonUnitary = true };

        public LantavoUnitaryTechnicalLabel() { }

        public LantavoUnitaryTechnicalLabel(LantavoTechnicalLabel other)
        {
            Update(other);
        }


        /// <summary>The label as plain technical label.</summary>
        public LantavoTechnicalLabel TechnicalLabel() => new LantavoTechnicalLabel { Enabled = Enabled, Text = Text, LabelFields = LabelFields, Position = Position };

        /// <summary>Takes the values of <paramref name="other"/> (non-unitary when it is a non-unitary label).</summary>
        public void Update(LantavoTechnicalLabel other)
        {
            NonUnitary = other == null || (other as LantavoUnitaryTechnicalLabel)?.NonUnitary == true;
            Enabled = other?.Enabled ?? false;
            Text = other?.Text;
            LabelFields = other?.LabelFields ?? default;
            Position = other?.Position ?? default;
            RaisePropertyChanged(string.Empty);
        }

        public bool NonUnitary { get; set; }

        public bool AnythingNonUnitary() => NonUnitary;

        public bool HasSameContent(LantavoTechnicalLabel setting) => !NonUnitary && ValueEquals(setting, true);
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryPrintSetting : LantavoPrintSetting
    {
        public LantavoUnitaryPrintSetting() { }
        public LantavoUnitaryPrintSetting(LantavoPrintSetting other) : base(other) { }

        /// <summary>Whether two pages are printed side by side (two-up).</summary>
        public bool DoTwoUpPrinting { get; set; }
    }
}

namespace De.Lantavo.Common.Model
{
    [DataContract(IsReference = true)]
    public class LantavoUnitaryFinishing : LantavoFinishing
    {
    }
}
