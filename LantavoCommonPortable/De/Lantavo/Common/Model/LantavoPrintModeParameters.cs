/*
 * Data-contract model types that describe a print mode: how it dithers, its gamma, colour
 * management, overlap, CMYK limit and tertiary separation. They also hold the allowed ranges per
 * dither pattern, and a set of notification flags. Each Merge method copies another instance's
 * values into this one field by field. A null source changes nothing, and nested objects are
 * either merged in place or replaced by fresh copies so two parameter sets never share them.
 * ValueEquals compares field values with exact equality. Only the two float tuples raise
 * PropertyChanged, and they raise it only when a value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The events a notification entry reports, combined as flags (the administration's names and the
    /// import/export's names), and the groups the administration and the import/export sort by.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoNotificationTypes : long
    {
        /// <summary>
        /// None is zero, so testing a value with HasFlag(None) is always true; test against a real
        /// bit or compare to None explicitly.
        /// </summary>
        [EnumMember] None = 0,
        /// <summary>
        /// Every single event is one bit of a 64-bit value; the 1L operand matters because an int
        /// shift count is taken modulo 32, so 1 &lt;&lt; 32 would give 1 and collide with JobStart.
        /// </summary>
        [EnumMember] JobStart = 1L << 0,
        [EnumMember] JobComplete = 1L << 1,
        [EnumMember] JobError = 1L << 2,
        [EnumMember] JobJobCancelled = 1L << 3,
        [EnumMember] JobJobFailed = 1L << 4,
        [EnumMember] JobJobPrinted = 1L << 5,
        [EnumMember] MachineStarted = 1L << 6,
        [EnumMember] MachineStopped = 1L << 7,
        [EnumMember] MachineOnline = 1L << 8,
        [EnumMember] MachineOffline = 1L << 9,
        [EnumMember] MachinePaused = 1L << 10,
        [EnumMember] MachineResumed = 1L << 11,
        [EnumMember] MachineError = 1L << 12,
        [EnumMember] MachineWarning = 1L << 13,
        [EnumMember] MachineInfo = 1L << 14,
        [EnumMember] MachineDevice = 1L << 15,
        [EnumMember] MachineInk = 1L << 16,
        [EnumMember] MachineInkLow = 1L << 17,
        [EnumMember] MachinePaper = 1L << 18,
        [EnumMember] MachineMediaLow = 1L << 19,
        [EnumMember] MachineMediaRoll1Cut = 1L << 20,
        [EnumMember] MachineMediaRoll1Finished = 1L << 21,
        [EnumMember] MachineMediaRoll2Cut = 1L << 22,
        [EnumMember] MachineMediaRoll2Finished = 1L << 23,
        [EnumMember] MachineCleanerCartridge = 1L << 24,
        [EnumMember] MachineBatteryVoltageLow = 1L << 25,
        [EnumMember] MachineUpdateFirmware = 1L << 26,
        [EnumMember] MachineUserLogin = 1L << 27,
        [EnumMember] WeeklyMeteringReport = 1L << 28,
        [EnumMember] MonthlyMeteringReport = 1L << 29,
        [EnumMember] JobCompletedLocallyById = 1L << 30,
        [EnumMember] AttentionJobsLocallyById = 1L << 31,
        [EnumMember] AttentionJobsOnServerById = 1L << 32,
        /// <summary>
        /// Though not prefixed with Machine, the ruler, printer status and manage-app flags (bits
        /// 33 to 43) belong to MachineNotifications below, not to JobNotifications.
        /// </summary>
        [EnumMember] RulerLeftById = 1L << 33,
        [EnumMember] RulerLeftByName = 1L << 34,
        [EnumMember] RulerReachedById = 1L << 35,
        [EnumMember] RulerReachedByName = 1L << 36,
        [EnumMember] LocalPrinterHttpStatusById = 1L << 37,
        [EnumMember] PrinterHttpStatusByName = 1L << 38,
        [EnumMember] PrinterJobStatusByName = 1L << 39,
        [EnumMember] PrinterJobStatusByDriverName = 1L << 40,
        [EnumMember] ManageAppNotStartedById = 1L << 41,
        [EnumMember] ManageAppStartedById = 1L << 42,
        [EnumMember] ManageAppClosedById = 1L << 43,
        /// <summary>
        /// LargeOrderUpload and DailyJobCount (bits 44 and 45) are grouped with the metering
        /// reports in MeteredJobNotifications.
        /// </summary>
        [EnumMember] LargeOrderUpload = 1L << 44,
        [EnumMember] DailyJobCount = 1L << 45,
        /// <summary>
        /// Job group: bits 0 to 5 plus bits 30, 31 and 32; adding a new job event needs it added
        /// here too or it falls outside every group.
        /// </summary>
        [EnumMember] JobNotifications = JobStart | JobComplete | JobError | JobJobCancelled | JobJobFailed | JobJobPrinted
            | JobCompletedLocallyById | AttentionJobsLocallyById | AttentionJobsOnServerById,
        /// <summary>
        /// Machine group: bits 6 to 27 and 33 to 43, 33 flags in total.
        /// </summary>
        [EnumMember] MachineNotifications = MachineStarted | MachineStopped | MachineOnline | MachineOffline | MachinePaused | MachineResumed
            | MachineError | MachineWarning | MachineInfo | MachineDevice | MachineInk | MachineInkLow | MachinePaper | MachineMediaLow
            | MachineMediaRoll1Cut | MachineMediaRoll1Finished | MachineMediaRoll2Cut | MachineMediaRoll2Finished | MachineCleanerCartridge
            | MachineBatteryVoltageLow | MachineUpdateFirmware | MachineUserLogin
            | RulerLeftById | RulerLeftByName | RulerReachedById | RulerReachedByName | LocalPrinterHttpStatusById | PrinterHttpStatusByName
            | PrinterJobStatusByName | PrinterJobStatusByDriverName | ManageAppNotStartedById | ManageAppStartedById | ManageAppClosedById,
        /// <summary>
        /// The three groups are disjoint and together cover every bit from 0 to 45, so their union
        /// below equals (1L &lt;&lt; 46) - 1; a flag added later stays out of that union unless it
        /// is put into one of the groups.
        /// </summary>
        [EnumMember] MeteredJobNotifications = WeeklyMeteringReport | MonthlyMeteringReport | LargeOrderUpload | DailyJobCount,
        /// <summary>No group chosen (all groups).</summary>
        [EnumMember] Empty = JobNotifications | MachineNotifications | MeteredJobNotifications,
    }

    [DataContract]
    public enum LantavoDitheringPattern
    {
        /// <summary>
        /// Optimized is value 0, so it is what an unset Pattern holds.
        /// </summary>
        [EnumMember] Optimized = 0,
        [EnumMember] ErrorDiffusion,
        [EnumMember] Cluster,
        [EnumMember] Stochastic,
    }

    [DataContract]
    public enum LantavoGammaFunction
    {
        /// <summary>
        /// Unknown is value 0; it is the Function of a new gamma parameter and the fallback Merge
        /// uses when the source has no gamma.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] DotGainLinear,
        [EnumMember] Original,
    }

    [DataContract]
    public enum LantavoClusterMode
    {
        /// <summary>
        /// Values are implicit: MicroClusters 0, OffRaster 1, AlwaysColdstart 2.
        /// </summary>
        [EnumMember] MicroClusters = 0,
        [EnumMember] OffRaster,
        [EnumMember] AlwaysColdstart,
    }

    [DataContract]
    public enum LantavoOverlapMethod
    {
        /// <summary>
        /// FixedValue is value 0, the Method of a new overlap parameter.
        /// </summary>
        [EnumMember] FixedValue = 0,
        [EnumMember] Csv,
    }

    /// <summary>
    /// One value per process colour.
    /// </summary>
    [DataContract]
    public class LantavoCmykFloatTuple : INotifyPropertyChanged
    {
        /// <summary>
        /// Explicit backing fields let each setter compare the old and new value before raising
        /// PropertyChanged.
        /// </summary>
        private double _cyan, _magenta, _yellow, _black;

        [DataMember, XmlAttribute] public double Cyan { get => _cyan; set => Set(ref _cyan, value, nameof(Cyan)); }
        [DataMember, XmlAttribute] public double Magenta { get => _magenta; set => Set(ref _magenta, value, nameof(Magenta)); }
        [DataMember, XmlAttribute] public double Yellow { get => _yellow; set => Set(ref _yellow, value, nameof(Yellow)); }
        [DataMember, XmlAttribute] public double Black { get => _black; set => Set(ref _black, value, nameof(Black)); }

        /// <summary>
        /// Assigns through the properties, so listeners get one event per component that actually
        /// changed; a null source leaves all four values as they are.
        /// </summary>
        public void Merge(LantavoCmykFloatTuple other)
        {
            if (other == null) return;
            Cyan = other.Cyan;
            Magenta = other.Magenta;
            Yellow = other.Yellow;
            Black = other.Black;
        }

        /// <summary>
        /// Uses exact double comparison; a component holding NaN never compares equal, so such a
        /// tuple is not ValueEqual even to itself.
        /// </summary>
        public bool ValueEquals(LantavoCmykFloatTuple other) => other != null && Cyan == other.Cyan && Magenta == other.Magenta && Yellow == other.Yellow && Black == other.Black;

        private void Set(ref double field, double value, string name)
        {
            // Assigning the current value raises nothing; since NaN != NaN is true, assigning NaN
            // over NaN raises the event every time.
            if (field != value) { field = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// One value for black and one for the colours.
    /// </summary>
    [DataContract]
    public class LantavoBlackColorFloatTuple : INotifyPropertyChanged
    {
        private double _black, _color;

        [DataMember, XmlAttribute] public double Black { get => _black; set => Set(ref _black, value, nameof(Black)); }
        [DataMember, XmlAttribute] public double Color { get => _color; set => Set(ref _color, value, nameof(Color)); }

        /// <summary>
        /// Same change check as the CMYK tuple: the event fires only when the stored value differs.
        /// </summary>
        private void Set(ref double field, double value, string name)
        {
            if (field != value) { field = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    [DataContract]
    public class LantavoGammaParameter
    {
        /// <summary>
        /// A new instance has Value 1.0 rather than 0.
        /// </summary>
        [DataMember, XmlAttribute] public double Value { get; set; } = 1.0;
        [DataMember, XmlAttribute] public LantavoGammaFunction Function { get; set; }
    }

    /// <summary>
    /// How a print mode dithers: the calibration of the print mode depends on these.
    /// </summary>
    [DataContract]
    public class LantavoDitheringParameter
    {
        [DataMember, XmlAttribute] public LantavoDitheringPattern Pattern { get; set; }
        [DataMember, XmlAttribute] public double Lpi { get; set; }
        /// <summary>
        /// Merge and ValueEquals call into RainbowAngle without a null check, so it must stay
        /// non-null; Merge updates it in place, keeping its PropertyChanged subscribers.
        /// </summary>
        [DataMember] public LantavoCmykFloatTuple RainbowAngle { get; set; } = new LantavoCmykFloatTuple();
        [DataMember] public LantavoGammaParameter Gamma { get; set; } = new LantavoGammaParameter();
        [DataMember, XmlAttribute] public double InkMax { get; set; }
        [DataMember, XmlAttribute] public bool ClusterOnRaster { get; set; }
        [DataMember, XmlAttribute] public int NumberOfMicroClusters { get; set; }

        public void Merge(LantavoDitheringParameter other)
        {
            if (other == null) return;
            Pattern = other.Pattern;
            Lpi = other.Lpi;
            RainbowAngle.Merge(other.RainbowAngle);
            // Gamma is replaced by a new instance instead of sharing the source's; with no source
            // gamma the result is Value 1.0 and Function Unknown.
            Gamma = new LantavoGammaParameter { Value = other.Gamma?.Value ?? 1.0, Function = other.Gamma?.Function ?? default };
            InkMax = other.InkMax;
            ClusterOnRaster = other.ClusterOnRaster;
            NumberOfMicroClusters = other.NumberOfMicroClusters;
        }

        public bool ValueEquals(LantavoDitheringParameter other)
        {
            // Gamma fields are compared through null-conditional access: two null Gammas are
            // equal, while a null Gamma against one with Value 1.0 is not, because null compared
            // with 1.0 is false.
            return other != null && Pattern == other.Pattern && Lpi == other.Lpi && RainbowAngle.ValueEquals(other.RainbowAngle)
                && Gamma?.Value == other.Gamma?.Value && Gamma?.Function == other.Gamma?.Function && InkMax == other.InkMax
                && ClusterOnRaster == other.ClusterOnRaster && NumberOfMicroClusters == other.NumberOfMicroClusters;
        }
    }

    [DataContract]
    public class LantavoColorManagementParameter
    {
        [DataMember, XmlAttribute] public bool FindDarkestBlack { get; set; }
        [DataMember, XmlAttribute] public bool CompensateGrey { get; set; }
        [DataMember, XmlAttribute] public bool KeepBlack { get; set; }
        [DataMember] public string IccFile { get; set; }

        /// <summary>
        /// Overwrites all four settings, including setting IccFile to null when the source's is
        /// null; a null source leaves this instance unchanged.
        /// </summary>
        public void Merge(LantavoColorManagementParameter other)
        {
            if (other == null) return;
            FindDarkestBlack = other.FindDarkestBlack;
            CompensateGrey = other.CompensateGrey;
            KeepBlack = other.KeepBlack;
            IccFile = other.IccFile;
        }
    }

    [DataContract]
    public class LantavoOverlapParameter
    {
        [DataMember, XmlAttribute] public bool UseOnlyBlackAtLineBorder { get; set; }
        [DataMember, XmlAttribute] public LantavoOverlapMethod Method { get; set; }
        [DataMember, XmlAttribute] public double Black { get; set; }
        [DataMember, XmlAttribute] public double Color { get; set; }

        /// <summary>
        /// Copies all four overlap settings; a null source leaves this instance unchanged.
        /// </summary>
        public void Merge(LantavoOverlapParameter other)
        {
            if (other == null) return;
            UseOnlyBlackAtLineBorder = other.UseOnlyBlackAtLineBorder;
            Method = other.Method;
            Black = other.Black;
            Color = other.Color;
        }
    }

    [DataContract]
    public class LantavoCmykProcessingParameter
    {
        [DataMember, XmlAttribute] public double CmykLimit { get; set; }

        /// <summary>
        /// A null source leaves CmykLimit unchanged.
        /// </summary>
        public void Merge(LantavoCmykProcessingParameter other)
        {
            if (other == null) return;
            CmykLimit = other.CmykLimit;
        }
    }

    [DataContract]
    public class LantavoTertiarySeparation
    {
        [DataMember, XmlAttribute] public bool ExtendedActive { get; set; }
        [DataMember, XmlAttribute] public double MaxWeight { get; set; }
    }

    [DataContract]
    public class LantavoColorSeparationParameter
    {
        [DataMember] public LantavoTertiarySeparation Tertiary { get; set; } = new LantavoTertiarySeparation();

        public void Merge(LantavoColorSeparationParameter other)
        {
            // If either the source or its Tertiary is null, the current Tertiary is kept.
            if (other?.Tertiary == null) return;
            // A fresh Tertiary is built so the two parameter sets do not share one object and
            // later edits to one do not show in the other.
            Tertiary = new LantavoTertiarySeparation { ExtendedActive = other.Tertiary.ExtendedActive, MaxWeight = other.Tertiary.MaxWeight };
        }
    }

    /// <summary>
    /// Allowed range of an integer-valued dither parameter, such as the number of micro clusters.
    /// </summary>
    [DataContract]
    public class LantavoDitherParameterMetaInfoInt : LantavoDitherParameterMetaInfo
    {
        [DataMember] public int MinimumValue { get; set; }
        [DataMember] public int MaximumValue { get; set; }
    }

    /// <summary>
    /// Allowed range of a real-valued dither parameter, such as Lpi, gamma or ink maximum.
    /// </summary>
    [DataContract]
    public class LantavoDitherParameterMetaInfoFloat : LantavoDitherParameterMetaInfo
    {
        [DataMember] public double MinimumValue { get; set; }
        [DataMember] public double MaximumValue { get; set; }
    }

    /// <summary>
    /// Allowed ranges of a per-colour value: one for the colours, one for black.
    /// </summary>
    [DataContract]
    public class LantavoDitherParameterMetaInfoColor : LantavoDitherParameterMetaInfo
    {
        /// <summary>
        /// Colour and black each get their own minimum and maximum, matching the black/colour split
        /// of the overlap and rainbow-angle values.
        /// </summary>
        [DataMember] public double ColorMinimumValue { get; set; }
        [DataMember] public double ColorMaximumValue { get; set; }
        [DataMember] public double BlackMinimumValue { get; set; }
        [DataMember] public double BlackMaximumValue { get; set; }
    }

    /// <summary>
    /// Allowed ranges and default values of the parameters of one dither pattern.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeMetaInformationEntry
    {
        /// <summary>
        /// The pattern whose ranges this entry gives; the other members apply only to it.
        /// </summary>
        [DataMember] public LantavoDitheringPattern DitherPattern { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoFloat Lpi { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoFloat Gamma { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoFloat InkMax { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoInt NumberOfMicroClusters { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoColor RainbowAngle { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoColor Overlap { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoFloat CmykLimit { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoInt ImageEnhancement { get; set; }
        [DataMember] public LantavoDitherParameterMetaInfoFloat MaxWeight { get; set; }
        /// <summary>
        /// Default settings to start from for this pattern.
        /// </summary>
        [DataMember] public LantavoPrintModeVersion DefaultValues { get; set; }
    }
}
