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
        public bool NonUnitary { get; set; }

        public bool AnythingNonUnitary() => NonUnitary;

        public bool HasSameContent(LantavoTechnicalLabel setting) => !NonUnitary && ValueEquals(setting, true);
    }

    [DataContract(IsReference = true)]
    public class LantavoUnitaryPrintSetting : LantavoPrintSetting
    {
        public LantavoUnitaryPrintSetting() { }
        public LantavoUnitaryPrintSetting(LantavoPrintSetting other) : base(other) { }
    }
}

namespace De.Lantavo.Common.Model
{
    [DataContract(IsReference = true)]
    public class LantavoUnitaryFinishing : LantavoFinishing
    {
    }
}
