using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A print target: the host printer or a printer of a print service.
    /// </summary>
    public interface ILantavoTarget
    {
        long Id { get; }

        string DisplayName { get; }
    }

    /// <summary>
    /// A printer as the server describes it. Every public property is a data member, so a
    /// DataContractSerializer round trip gives a full copy.
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class LantavoPrinterInfo : ILantavoTarget, INotifyPropertyChanged
    {
        private bool _isAvailable;
        private bool _isPaused;
        private bool _isInConfiguration;
        private string _displayName;

        public LantavoPrinterInfo()
        {
            Connections = new LantavoPrinterConnections();
            MediaTypeSlots = new List<LantavoMediaTypeSlot>();
            PrinterStateInfo = new LantavoPrinterStateInfo();
            Placement = new LantavoPlacement();
            ExitTrayConfiguration = new LantavoExitTrayConfiguration();
            Modules = new List<string>();
            PrinterDescription = new LantavoPrinterDescription();
            LantavoHeader = new LantavoHeader();
        }

        static IEnumerable<Type> GetKnownTypes()
        {
            return new[] { typeof(De.Lantavo.Printer.LantavoInstalledPrinter) };
        }

        [DataMember] public long Id { get; set; }

        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { if (_displayName != value) { _displayName = value; OnPropertyChanged(nameof(DisplayName)); } }
        }

        [DataMember] public string Description { get; set; }

        [DataMember]
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set { if (_isAvailable != value) { _isAvailable = value; OnPropertyChanged(nameof(IsAvailable)); } }
        }

        [DataMember]
        public bool IsInConfiguration
        {
            get { return _isInConfiguration; }
            set { if (_isInConfiguration != value) { _isInConfiguration = value; OnPropertyChanged(nameof(IsInConfiguration)); } }
        }

        [DataMember]
        public bool IsPaused
        {
            get { return _isPaused; }
            set { if (_isPaused != value) { _isPaused = value; OnPropertyChanged(nameof(IsPaused)); } }
        }

        [DataMember] public long PrintServiceId { get; set; }
        [DataMember] public long DefaultColorMediaId { get; set; }
        [DataMember] public long DefaultMonoMediaId { get; set; }
        [DataMember] public LantavoPrinterConnections Connections { get; set; }
        [DataMember] public List<LantavoMediaTypeSlot> MediaTypeSlots { get; set; }
        [DataMember] public LantavoPrinterStateInfo PrinterStateInfo { get; set; }
        [DataMember] public LantavoPlacement Placement { get; set; }
        [DataMember] public LantavoExitTrayConfiguration ExitTrayConfiguration { get; set; }
        [DataMember] public LantavoMillimeterBorder Margins { get; set; }
        [DataMember] public LantavoMediaSize MaximumSize { get; set; }
        [DataMember] public LantavoMediaSize MinimumSize { get; set; }
        [DataMember] public List<string> Modules { get; set; }
        [DataMember] public LantavoPrinterDescription PrinterDescription { get; set; }
        [DataMember] public LantavoHeader LantavoHeader { get; set; }

        /// <summary>The template the printer was made from, e.g. its media group.</summary>
        [DataMember] public LantavoPrinterTemplate Template { get; set; }

        /// <summary>
        /// The media sizes the feeders of the given type can take, from the sizes the printer knows.
        /// </summary>
        public IEnumerable<LantavoMillimeterSizePlain> GetPossibleSizes(LantavoFeederType feederType)
        {
            var feeders = PrinterStateInfo?.Feeders?.Where(x => x.Type == feederType).ToList() ?? new List<LantavoFeeder>();
            var sizes = PrinterStateInfo?.MediaSizes?.MediaSizes ?? Enumerable.Empty<LantavoMediaSize>();
            return sizes.Where(size => feeders.Any(feeder => feeder.MediaSizePossible(size))).Select(ToPlainSize).ToList();
        }

        /// <summary>
        /// The media sizes loaded in installed feeders of the given type that hold the given medium;
        /// a null media id takes every loaded medium.
        /// </summary>
        public IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(string mediaId, LantavoFeederType feederType)
        {
            var feeders = PrinterStateInfo?.Feeders ?? new ObservableCollection<LantavoFeeder>();
            return feeders
                .Where(x => x.Type == feederType && x.Installed.Installed && x.LoadedMedia?.MediaSize != null)
                .Where(x => mediaId == null || x.LoadedMedia.MediaIdBidi?.MediaId == mediaId)
                .Select(x => ToPlainSize(x.LoadedMedia.MediaSize))
                .ToList();
        }

        /// <summary>
        /// The border the printer cannot print on: its margins for Type1, none for Type2 (the job
        /// is already cropped on the margins).
        /// </summary>
        public LantavoMillimeterBorder PrinterMillimeterBorder(LantavoMarginType marginType)
        {
            if (marginType == LantavoMarginType.Type1 && Margins != null)
            {
                return new LantavoMillimeterBorder(Margins);
            }
            return new LantavoMillimeterBorder();
        }

        private static LantavoMillimeterSizePlain ToPlainSize(LantavoMediaSize size)
        {
            return new LantavoMillimeterSizePlain(size.X, size.Y) { Id = size.Id, DisplayName = size.DisplayName };
        }

        /// <summary>
        /// The media type slots a user may choose from; the configured ones.
        /// </summary>
        public IEnumerable<LantavoMediaTypeSlot> AvailableMediaTypeSlots => MediaTypeSlots;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() => $"{Id}: {DisplayName}";
    }

    /// <summary>
    /// The template a printer was set up from.
    /// </summary>
    [DataContract]
    public class LantavoPrinterTemplate
    {
        [DataMember] public long MediaGroupId { get; set; }
        [DataMember] public string DisplayName { get; set; }
    }

    /// <summary>
    /// What a printer is: name, colour ability.
    /// </summary>
    [DataContract]
    public class LantavoPrinterDescription
    {
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string Manufacturer { get; set; }
        [DataMember] public string Model { get; set; }
        [DataMember] public bool SupportsColor { get; set; }
    }

    /// <summary>
    /// The addresses a printer is reached at.
    /// </summary>
    [DataContract]
    public class LantavoPrinterConnections
    {
        public LantavoPrinterConnections()
        {
            Addresses = new List<string>();
        }

        [DataMember] public List<string> Addresses { get; set; }

        /// <summary>
        /// Takes over the other's addresses, keeping this instance.
        /// </summary>
        public void UpdateFrom(LantavoPrinterConnections other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (ReferenceEquals(other, this)) return;
            Addresses.Clear();
            Addresses.AddRange(other.Addresses);
        }
    }

    [DataContract]
    public class LantavoExitTrayConfiguration
    {
        [DataMember] public string ExitTray { get; set; }
        [DataMember] public bool FaceDown { get; set; }

        public void Merge(LantavoExitTrayConfiguration other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            ExitTray = other.ExitTray;
            FaceDown = other.FaceDown;
        }
    }

    /// <summary>
    /// A slot for a media type on a printer, e.g. paper type and sub type as the printer names them.
    /// </summary>
    [DataContract]
    public class LantavoMediaTypeSlot
    {
        /// <summary>Number of the slot as the printer shows it.</summary>
        [DataMember] public int Slot { get; set; }

        /// <summary>The printer's value of the media type parameter in this slot.</summary>
        [DataMember] public int MediaType { get; set; }
        [DataMember] public string DisplayName { get; set; }

        public override string ToString() => DisplayName ?? $"{Slot}: {MediaType}";
    }

    /// <summary>
    /// Whether a part of the printer is installed; bound by views, so it tells of changes.
    /// </summary>
    [DataContract]
    public class LantavoInstalledState : INotifyPropertyChanged
    {
        private bool _installed;

        [DataMember]
        public bool Installed
        {
            get { return _installed; }
            set { if (_installed != value) { _installed = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Installed))); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// A folding program of the folder, chosen by its index.
    /// </summary>
    [DataContract]
    public class LantavoFoldingProgram
    {
        [DataMember] public int Index { get; set; }
        [DataMember] public string DisplayName { get; set; }

        public override string ToString() => DisplayName ?? Index.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// What the folder offers.
    /// </summary>
    [DataContract]
    public class LantavoFolderInfo
    {
        public LantavoFolderInfo()
        {
            Programs = new ObservableCollection<LantavoFoldingProgram>();
        }

        [DataMember] public ObservableCollection<LantavoFoldingProgram> Programs { get; set; }
    }

    /// <summary>
    /// Errors and activity of a finishing device as the printer reports them.
    /// </summary>
    [DataContract]
    public class LantavoFinishingDeviceState : LantavoBidiValueBase
    {
        private LantavoFinishingDeviceErrors _errors;
        private LantavoFinishingDeviceActivity _activities;

        [DataMember] public LantavoFinishingDeviceErrors Errors { get => _errors; set => Set(ref _errors, value, nameof(Errors)); }
        [DataMember] public LantavoFinishingDeviceActivity Activities { get => _activities; set => Set(ref _activities, value, nameof(Activities)); }
    }

    /// <summary>
    /// A finishing device of a printer (folder, stacker): whether it is installed and its state.
    /// </summary>
    [DataContract]
    public class LantavoFinishingDevice
    {
        public LantavoFinishingDevice()
        {
            Installed = new LantavoInstalledState();
            State = new LantavoFinishingDeviceState();
        }

        [DataMember] public LantavoInstalledState Installed { get; set; }
        [DataMember] public LantavoFinishingDeviceState State { get; set; }

        public bool ValueEquals(LantavoFinishingDevice other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return (Installed?.Installed ?? false) == (other.Installed?.Installed ?? false)
                && State.Activities == other.State.Activities
                && State.Errors == other.State.Errors;
        }

        /// <summary>
        /// Takes over the other device's values into this instance and its state, which views bind.
        /// </summary>
        public void Merge(LantavoFinishingDevice other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            Installed.Installed = other.Installed?.Installed ?? false;
            State.Activities = other.State.Activities;
            State.Errors = other.State.Errors;
        }
    }

    /// <summary>
    /// State of the folder of a printer.
    /// </summary>
    [DataContract]
    public class LantavoFolderState : LantavoFinishingDevice
    {
        public LantavoFolderState()
        {
            Info = new LantavoFolderInfo();
        }

        [DataMember] public LantavoFolderInfo Info { get; set; }
        [DataMember] public long FoldedSheets { get; set; }

        public bool ValueEquals(LantavoFolderState other)
        {
            return base.ValueEquals(other) && FoldedSheets == other.FoldedSheets;
        }

        public void Merge(LantavoFolderState other)
        {
            base.Merge(other);
            FoldedSheets = other.FoldedSheets;
            Info = other.Info;
        }
    }

    /// <summary>
    /// The finishing devices of a printer; each is there, installed or not, unless the printer
    /// reports none.
    /// </summary>
    [DataContract]
    public class LantavoFinishingDevices
    {
        public LantavoFinishingDevices()
        {
            Folder = new LantavoFolderState();
            Stacker = new LantavoFinishingDevice();
        }

        [DataMember] public LantavoFolderState Folder { get; set; }
        [DataMember] public LantavoFinishingDevice Stacker { get; set; }
    }

    /// <summary>
    /// The sizes a printer knows.
    /// </summary>
    [DataContract]
    public class LantavoMediaSizeContainer
    {
        public LantavoMediaSizeContainer()
        {
            MediaSizes = new ObservableCollection<LantavoMediaSize>();
        }

        [DataMember] public ObservableCollection<LantavoMediaSize> MediaSizes { get; set; }
    }

    /// <summary>
    /// The errors, warnings and activities of a printer as its bidi channel reports them.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStateBidi : LantavoBidiValueBase
    {
        private LantavoPrinterErrors _errors;
        private LantavoPrinterWarnings _warnings;
        private LantavoPrinterActivities _activities;

        [DataMember] public LantavoPrinterErrors Errors { get => _errors; set => Set(ref _errors, value, nameof(Errors)); }
        [DataMember] public LantavoPrinterWarnings Warnings { get => _warnings; set => Set(ref _warnings, value, nameof(Warnings)); }
        [DataMember] public LantavoPrinterActivities Activities { get => _activities; set => Set(ref _activities, value, nameof(Activities)); }

        public bool ValueEquals(LantavoPrinterStateBidi other)
        {
            return other != null && Errors == other.Errors && Warnings == other.Warnings && Activities == other.Activities;
        }

        /// <summary>
        /// Takes over the other state's values, keeping this instance.
        /// </summary>
        public void Merge(LantavoPrinterStateBidi other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            Errors = other.Errors;
            Warnings = other.Warnings;
            Activities = other.Activities;
        }
    }

    /// <summary>
    /// A toner of a printer: its colorant, the errors of its cartridge and its level.
    /// </summary>
    [DataContract]
    public class LantavoToner : LantavoBidiValueBase
    {
        private LantavoColorantColor _colorant;
        private LantavoCartridgeErrors _cartridgeErrors;
        private double _level = -1;

        [DataMember] public LantavoColorantColor Colorant { get => _colorant; set => Set(ref _colorant, value, nameof(Colorant)); }
        [DataMember] public LantavoCartridgeErrors CartridgeErrors { get => _cartridgeErrors; set => Set(ref _cartridgeErrors, value, nameof(CartridgeErrors)); }

        /// <summary>The level between 0 and 1; negative when unknown.</summary>
        [DataMember] public double Level { get => _level; set => Set(ref _level, value, nameof(Level)); }
    }

    /// <summary>
    /// What the printer reports about itself: feeders, state, toners, finishing devices. It tells
    /// of a merge, so that views bound through it follow the server.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStateInfo : INotifyPropertyChanged
    {
        public LantavoPrinterStateInfo()
        {
            Feeders = new ObservableCollection<LantavoFeeder>();
            State = new LantavoPrinterStateBidi();
            Toners = new ObservableCollection<LantavoToner>();
            FinishingDevices = new LantavoFinishingDevices();
            MediaSizes = new LantavoMediaSizeContainer();
            PrinterSpecific = new LantavoPrinterSpecific();
        }

        [DataMember] public LantavoPrinterSpecific PrinterSpecific { get; set; }
        [DataMember] public LantavoPrinterProductInfo ProductInfo { get; set; }
        [DataMember] public ObservableCollection<LantavoFeeder> Feeders { get; set; }
        [DataMember] public LantavoPrinterStateBidi State { get; set; }
        [DataMember] public ObservableCollection<LantavoToner> Toners { get; set; }
        [DataMember] public LantavoFinishingDevices FinishingDevices { get; set; }
        [DataMember] public LantavoMediaSizeContainer MediaSizes { get; set; }

        /// <summary>
        /// The folder is one of the finishing devices; null when the printer reports none.
        /// </summary>
        public LantavoFolderState Folder
        {
            get { return FinishingDevices?.Folder; }
            set { (FinishingDevices ??= new LantavoFinishingDevices()).Folder = value; }
        }

        /// <summary>
        /// The stacker is one of the finishing devices; null when the printer reports none.
        /// </summary>
        public LantavoFinishingDevice Stacker
        {
            get { return FinishingDevices?.Stacker; }
            set { (FinishingDevices ??= new LantavoFinishingDevices()).Stacker = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes over the other state, keeping this instance, its feeder collection and its state
        /// objects, which the host printer's view models and views follow; then tells that every
        /// property may have changed.
        /// </summary>
        public void Merge(LantavoPrinterStateInfo other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (ReferenceEquals(other, this)) return;
            var feeders = (other.Feeders ?? Enumerable.Empty<LantavoFeeder>()).ToList();
            Feeders.Clear();
            feeders.ForEach(Feeders.Add);
            if (other.State != null)
            {
                State.Merge(other.State);
            }
            if (other.Folder == null)
            {
                Folder = null;
            }
            else if (Folder == null)
            {
                Folder = new LantavoFolderState();
                Folder.Merge(other.Folder);
            }
            else
            {
                Folder.Merge(other.Folder);
            }
            if (other.Stacker == null || Stacker == null)
            {
                Stacker = other.Stacker;
            }
            else
            {
                Stacker.Merge(other.Stacker);
            }
            Toners = other.Toners;
            MediaSizes = other.MediaSizes;
            PrinterSpecific = other.PrinterSpecific;
            ProductInfo = other.ProductInfo;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }


    /// <summary>
    /// Functions a printer offers beyond printing.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoOpenApiSpecialFunction
    {
        [EnumMember] NONE = 0,
        [EnumMember] DURING_PRINT_SWITCH_TO_FILE_COLOR_PAGE = 1,
        [EnumMember] CUT_AFTER_PAGE = 2,
    }

    /// <summary>
    /// Error and warning codes and special functions of the printer.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiStatus
    {
        [DataMember] public long CodeError { get; set; }
        [DataMember] public long CodeDoorOpen { get; set; }
        [DataMember] public long CodePaperJam { get; set; }
        [DataMember] public long CodeOpCallWarning { get; set; }
        [DataMember] public long CodeOpCallToner { get; set; }
        [DataMember] public LantavoOpenApiSpecialFunction SpecialFunctionAvailable { get; set; }
    }

    /// <summary>
    /// Printer settings the client can switch.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiSetting : INotifyPropertyChanged
    {
        private bool _smartSpeedPrinting;

        [DataMember]
        public bool SmartSpeedPrinting
        {
            get { return _smartSpeedPrinting; }
            set { if (_smartSpeedPrinting != value) { _smartSpeedPrinting = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SmartSpeedPrinting))); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Print speed of one media type in mm per second.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiPrintSpeedEntry
    {
        [DataMember] public int MediaType { get; set; }
        [DataMember] public int ColorSpeed { get; set; }
        [DataMember] public int MonoSpeed { get; set; }
    }

    /// <summary>
    /// Speeds and change times of the printer, to estimate printing times.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiSpeedInformation
    {
        public LantavoOpenApiSpeedInformation()
        {
            PrintSpeed = new List<LantavoOpenApiPrintSpeedEntry>();
        }

        [DataMember] public double PageGap { get; set; }

        /// <summary>Seconds to change between colour and monochrome.</summary>
        [DataMember] public int ColorDepthChangeTime { get; set; }

        /// <summary>Seconds to change the feeder.</summary>
        [DataMember] public int FeederChangeTime { get; set; }
        [DataMember] public List<LantavoOpenApiPrintSpeedEntry> PrintSpeed { get; set; }
    }

    /// <summary>
    /// One counter of the printer with its unit (see LantavoOpenApiUnitInfo).
    /// </summary>
    [DataContract]
    public class LantavoOpenApiCounterValue
    {
        [DataMember] public double Value { get; set; }
        [DataMember] public long Unit { get; set; }
    }

    [DataContract]
    public class LantavoOpenApiCounter
    {
        public LantavoOpenApiCounter()
        {
            CounterA = new LantavoOpenApiCounterValue();
            CounterB = new LantavoOpenApiCounterValue();
            CounterC = new LantavoOpenApiCounterValue();
            CounterD = new LantavoOpenApiCounterValue();
            CounterE = new LantavoOpenApiCounterValue();
            CounterF = new LantavoOpenApiCounterValue();
            CounterG = new LantavoOpenApiCounterValue();
        }

        [DataMember] public LantavoOpenApiCounterValue CounterA { get; set; }
        [DataMember] public LantavoOpenApiCounterValue CounterB { get; set; }
        [DataMember] public LantavoOpenApiCounterValue CounterC { get; set; }
        [DataMember] public LantavoOpenApiCounterValue CounterD { get; set; }
        [DataMember] public LantavoOpenApiCounterValue CounterE { get; set; }
        [DataMember] public LantavoOpenApiCounterValue CounterF { get; set; }
        [DataMember] public LantavoOpenApiCounterValue CounterG { get; set; }
        [DataMember] public double TotalCounter { get; set; }
    }

    /// <summary>
    /// What printers of the open interface report in addition to the common state.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStatePrinterSpecificOpenApi
    {
        public LantavoPrinterStatePrinterSpecificOpenApi()
        {
            Status = new LantavoOpenApiStatus();
            Setting = new LantavoOpenApiSetting();
            Counter = new LantavoOpenApiCounter();
        }

        [DataMember] public LantavoOpenApiStatus Status { get; set; }
        [DataMember] public LantavoOpenApiSetting Setting { get; set; }
        [DataMember] public LantavoOpenApiSpeedInformation Speed { get; set; }
        [DataMember] public LantavoOpenApiCounter Counter { get; set; }
    }

    [DataContract]
    public class LantavoPrinterSpecific
    {
        [DataMember] public LantavoPrinterStatePrinterSpecificOpenApi PrinterStatePrinterSpecificOpenApi { get; set; }
    }

    [DataContract]
    public class LantavoPrinterProductInfo
    {
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public string FirmwareVersion { get; set; }
        [DataMember] public string ProductName { get; set; }
    }

    [DataContract]
    public class LantavoGraphicsCorePrintTaskId
    {
        [JsonConstructor]
        private LantavoGraphicsCorePrintTaskId()
        {
        }

        public LantavoGraphicsCorePrintTaskId(long printSetId, long printTaskId)
        {
            PrintSetId = printSetId;
            PrintTaskId = printTaskId;
        }

        [DataMember] public long PrintSetId { get; private set; }
        [DataMember] public long PrintTaskId { get; private set; }

        public override string ToString() => $"{PrintSetId}/{PrintTaskId}";
    }
}

namespace De.Lantavo.Common
{
    /// <summary>
    /// Header of the XML files the programs write: who wrote it, in which version, for which reader.
    /// </summary>
    [DataContract]
    public class LantavoHeader
    {
        [DataMember] public string Version { get; set; }
        [DataMember] public string Creator { get; set; }
        [DataMember] public DateTime Created { get; set; }
        [DataMember] public LantavoReaderModule ReaderModule { get; set; }
    }
}

namespace De.Lantavo.Printer
{
    /// <summary>
    /// A printer installed on the server; the host printer of a client is one of them.
    /// </summary>
    [DataContract]
    public class LantavoInstalledPrinter : LantavoPrinterInfo
    {
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A width (X) and a length (Y) in millimetres.
    /// </summary>
    [DataContract]
    public class LantavoSizeTuple
    {
        /// <summary>Id of the media size the tuple stands for; -1 for none.</summary>
        [DataMember] public int Id { get; set; } = -1;
        [DataMember] public double X { get; set; }
        [DataMember] public double Y { get; set; }

        public double Width => X;
        public double Height => Y;
    }

    /// <summary>
    /// A size as the printer's bidi channel reports it.
    /// </summary>
    [DataContract]
    public class LantavoSizeTupleBidi : LantavoSizeTuple
    {
    }
}
