/*
 * Declares the enums used by the data contracts. [DataContract] and [EnumMember] let the data
 * contract serializer carry each named value. Types marked [Flags] are bit sets that callers
 * combine with | and test per bit. The others hold one value at a time. Where only the first
 * member has an explicit value, each later member is one more than the member before it. A
 * member's number therefore depends on its position, and inserting a member shifts every member
 * after it.
 */
using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The kinds of client that log on to the server; sent with ServiceLogOn. Callers test them as flags.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoClientTypes
    {
        /// <summary>
        /// Every member is a distinct power of two, so one logon can name several client kinds. For
        /// example, LantavoClient | LantavoMonitor is 1 + 2 = 3, and HasFlag(LantavoMonitor) is
        /// true for it. The highest bit, 1 &lt;&lt; 18, is 262144, well inside int.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] LantavoClient = 1 << 0,
        [EnumMember] LantavoMonitor = 1 << 1,
        [EnumMember] PrintService = 1 << 2,
        [EnumMember] Control = 1 << 3,
        [EnumMember] Workstation = 1 << 4,
        [EnumMember] OP = 1 << 5,
        [EnumMember] OnlineCopy = 1 << 6,
        [EnumMember] Preconfiguration = 1 << 7,
        [EnumMember] PrinterManagement = 1 << 8,
        [EnumMember] StandaloneDemo = 1 << 9,
        [EnumMember] StandaloneProxyClient = 1 << 10,
        [EnumMember] WebApp = 1 << 11,
        [EnumMember] ClientDriver = 1 << 12,
        [EnumMember] ClientXpsCad = 1 << 13,
        [EnumMember] BackendJobMonitor = 1 << 14,
        [EnumMember] WinDriverJobMonitor = 1 << 15,
        [EnumMember] Am_WinPrintDrv = 1 << 16,
        [EnumMember] Am_WebAppsBrowser = 1 << 17,
        [EnumMember] Am_WebAppsPortal = 1 << 18,
    }

    /// <summary>
    /// One change the server reports through ServiceInformChanges; each value is reported on its own.
    /// </summary>
    [DataContract]
    public enum LantavoChanges
    {
        /// <summary>
        /// These values are not flags: they count up by one from None, so DataChange is 1, Settings
        /// 2 and ServerStatus 3. Combining them with | gives values that equal other members, for
        /// example DataChange | Settings = 3 = ServerStatus.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] DataChange,
        [EnumMember] Settings,
        [EnumMember] ServerStatus,
        [EnumMember] Users,
        [EnumMember] Domain,
        [EnumMember] PendingJobs,
        [EnumMember] PendingJobsQueueStatus,
        [EnumMember] FinishedJobs,
        [EnumMember] StoredJobs,
        [EnumMember] JobTemplateChanged,
        [EnumMember] Inst,
        [EnumMember] Pis,
        [EnumMember] MediaInfoSubset,
        [EnumMember] MediaTags,
        [EnumMember] PrintModeTags,
        [EnumMember] PrinterInfoDescriptionChanged,
        [EnumMember] PageSize,
        [EnumMember] PageSizeGroup,
        [EnumMember] PageSizeMainGroup,
        [EnumMember] PrintQualityPresets,
        [EnumMember] ScanQualityPreset,
        [EnumMember] ScalingPlacementPreset,
        [EnumMember] StampPreset,
        [EnumMember] FoldingPreset,
        [EnumMember] HpglPresets,
        [EnumMember] PsPresets,
        [EnumMember] FontPreset,
        [EnumMember] ImagePresets,
        [EnumMember] HotFolderPreset,
        [EnumMember] EmailPrintPreset,
        [EnumMember] FileFormatOutputPreset,
        [EnumMember] TechnicalLabelPreset,
        [EnumMember] ColorProfile,
        [EnumMember] MailboxAvailability,
        [EnumMember] AvailableScanners,
        [EnumMember] ScanCounter,
        [EnumMember] ScannerFirmwareAndSerialNumber,
        [EnumMember] AccountingTiers,
        [EnumMember] LISC_NotificationAdded,
        [EnumMember] LISC_SystemSettingChanged,
        [EnumMember] LISCX_DatabaseTasksQueueInfoChanged,
        /// <summary>
        /// This is the last member, so appending after it leaves all existing numbers unchanged.
        /// </summary>
        [EnumMember] Repository_48_RechnerLizenz,
    }

    [DataContract]
    public enum LantavoShutdownReason
    {
        /// <summary>
        /// Unknown is 0, so a field that was never set reads as Unknown.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] Shutdown,
        [EnumMember] Reboot,
        [EnumMember] Update,
    }

    [DataContract]
    public enum LantavoPendingJobsQueueStatus
    {
        /// <summary>
        /// Values run from None = 0 to DetailsReceivedFromServer = 5 and are held one at a time.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Playing,
        [EnumMember] Paused,
        [EnumMember] UrgentOnly,
        [EnumMember] JobIdsReceivedFromServer,
        [EnumMember] DetailsReceivedFromServer,
    }

    /// <summary>
    /// Why a file interaction runs; chooses what the receiving side does with the file.
    /// </summary>
    [DataContract]
    public enum LantavoInteractionCategory
    {
        /// <summary>
        /// None is 0 and the categories follow from 1; for example, JobSubmit is 5 and
        /// MailboxFileTransfer is 12.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] FileInspection,
        [EnumMember] FileExtendedInspection,
        [EnumMember] ClientFileInspection,
        [EnumMember] ClientFileExtendedInspection,
        [EnumMember] JobSubmit,
        [EnumMember] DownloadForJob,
        [EnumMember] DownloadSource,
        [EnumMember] Preview,
        [EnumMember] PreviewDocument,
        [EnumMember] IccProfile,
        [EnumMember] StampImageUpload,
        [EnumMember] MailboxFileTransfer,
    }

    [DataContract]
    public enum LantavoCancelType
    {
        /// <summary>
        /// Cancel is 1, CancelAndDelete 2 and Interrupt 3; None means no cancel type was given.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Cancel,
        [EnumMember] CancelAndDelete,
        [EnumMember] Interrupt,
    }

    [DataContract]
    public enum LantavoTemplateType
    {
        [EnumMember] None = 0,
        [EnumMember] General,
        [EnumMember] Job,
        [EnumMember] LastJob,
        [EnumMember] MachineDefault,
        [EnumMember] Private,
        [EnumMember] UserTemplate,
    }

    [DataContract]
    public enum LantavoPrinterPowerState
    {
        /// <summary>
        /// Unknown = 0 is the reading of a power state that was never set; the rest count up from
        /// On = 1 to Waking = 5.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] On,
        [EnumMember] PowerSave,
        [EnumMember] GoingToOff,
        [EnumMember] Off,
        [EnumMember] Waking,
    }

    [DataContract]
    public enum LantavoServerType
    {
        [EnumMember] None = 0,
        [EnumMember] Online,
        [EnumMember] Offline,
        [EnumMember] Demo,
        [EnumMember] OfflineDemo,
        [EnumMember] OfflinePatient,
        [EnumMember] OfflineScanner,
        [EnumMember] ScanOnly,
    }

    [DataContract]
    public enum LantavoSecurePrintingMode
    {
        /// <summary>
        /// Fourteen members numbered 0 through 13 in order, with RetrievalKey last at 13.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Disabled,
        [EnumMember] NoSecurePrinting,
        [EnumMember] SecureOff,
        [EnumMember] SecurePrinting,
        [EnumMember] SecurePinPrint,
        [EnumMember] Normal,
        [EnumMember] Safe,
        [EnumMember] New,
        [EnumMember] RequirePin,
        [EnumMember] RequireUser,
        [EnumMember] PersonalizedPin,
        [EnumMember] HostPrinterPin,
        [EnumMember] RetrievalKey,
    }

    [DataContract]
    public enum LantavoAccountingFieldRestriction
    {
        [EnumMember] None = 0,
        [EnumMember] Free,
        [EnumMember] Required,
        [EnumMember] List,
        [EnumMember] ListFilter,
        [EnumMember] PredefinedOnly,
        [EnumMember] UnPredefinedOnly,
        [EnumMember] UnPredefinedOnlyWithAuthentication,
    }

    #region mailbox

    [DataContract]
    public enum LantavoMailboxRequestType
    {
        /// <summary>
        /// Used as RequestType in both LantavoMailboxRequest and LantavoMailboxResponse; for
        /// example, TestPath is 6 and Upload is 8.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] GetRoot,
        [EnumMember] GetParent,
        [EnumMember] GetChildren,
        [EnumMember] TestConnection,
        [EnumMember] TestConnectionExplicit,
        [EnumMember] TestPath,
        [EnumMember] Download,
        [EnumMember] Upload,
    }

    [DataContract]
    public enum LantavoMailboxErrorType
    {
        [EnumMember] None = 0,
        [EnumMember] NonSpecificError,
        [EnumMember] NonSpecificConnectionError,
        [EnumMember] InvalidOperation,
        [EnumMember] AuthenticateFailedOAuth,
        [EnumMember] AuthenticateFailedCredentials,
        [EnumMember] AuthenticationTimedOut,
        [EnumMember] AuthenticationError_SignInNecessary,
    }

    [DataContract]
    public enum LantavoDeviceType
    {
        [EnumMember] Unknown = 0,
        [EnumMember] LocalHardDrive,
        [EnumMember] NetworkDrive,
        [EnumMember] Cloud,
        [EnumMember] Email,
    }

    [DataContract]
    public enum LantavoMailboxConnectionState
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Pending,
        [EnumMember] Checking,
        [EnumMember] Successful,
        [EnumMember] Failed,
        [EnumMember] Error,
        [EnumMember] Finished,
    }

    [Flags]
    [DataContract]
    public enum LantavoMailboxStatus
    {
        /// <summary>
        /// Flags: for example, IsBusy | LogonOk is 5, and a status of 0 means none of the three
        /// bits is set.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] IsBusy = 1,
        [EnumMember] Refreshing = 2,
        [EnumMember] LogonOk = 4,
    }

    [DataContract]
    public enum LantavoMailboxGroup
    {
        /// <summary>
        /// Local is 0, so a mailbox type whose Group was never set reads as Local, not as a
        /// separate "none" value.
        /// </summary>
        [EnumMember] Local = 0,
        [EnumMember] Network,
        [EnumMember] Email,
        [EnumMember] EmailOffice365,
        [EnumMember] Cloud,
    }

    [DataContract]
    public enum LantavoMailboxInfoIconKey
    {
        /// <summary>
        /// Default is the only member, so every defined value of this key is 0.
        /// </summary>
        [EnumMember] Default = 0,
    }

    [DataContract]
    public enum LantavoCustomUploadCategory
    {
        [EnumMember] None = 0,
        [EnumMember] AccountingLog,
        [EnumMember] TraceFiles,
        [EnumMember] Backup,
    }

    #endregion mailbox
}

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Icon key of the preset kinds that do not bring their own.
    /// </summary>
    [DataContract]
    public enum LantavoPresetIconKey
    {
        [EnumMember] Default = 0,
    }

    /// <summary>
    /// Like the other single-member icon keys here, this enum has only Default = 0.
    /// </summary>
    [DataContract]
    public enum LantavoPageSizeIconKey { [EnumMember] Default = 0 }

    [DataContract]
    public enum LantavoPageSizeGroupIconKey { [EnumMember] Default = 0 }

    [DataContract]
    public enum LantavoPageSizeMainGroupIconKey { [EnumMember] Default = 0 }

    [DataContract]
    public enum LantavoPlaceholderIconKey { [EnumMember] Default = 0 }

    [DataContract]
    public enum LantavoTagType
    {
        /// <summary>
        /// None = 0 and Undefined = 1 are distinct values, so a comparison against one does not
        /// match the other.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Undefined,
        [EnumMember] Default,
        [EnumMember] SystemTag,
        [EnumMember] UserTag,
        [EnumMember] Custom,
        [EnumMember] External,
        [EnumMember] MediaGroup,
        [EnumMember] Unsupported,
    }

    [DataContract]
    public enum LantavoFontSource
    {
        [EnumMember] None = 0,
        [EnumMember] SuperScanServer,
        [EnumMember] SuperScanOnline,
    }

    [DataContract]
    public enum LantavoJobQueue
    {
        /// <summary>
        /// Several names share one value: PendingJobs and PendingJobsQueue equal Pending (0),
        /// FinishedJobs and History equal Finished (1), and StoredJobs and JobStore equal Stored
        /// (2). Because of this, comparisons between the names succeed, but ToString on such a
        /// value may return any of its names.
        /// </summary>
        [EnumMember] Pending = 0,
        [EnumMember] Finished,
        [EnumMember] Stored,
        [EnumMember] PendingJobs = Pending,
        [EnumMember] PendingJobsQueue = Pending,
        [EnumMember] FinishedJobs = Finished,
        [EnumMember] History = Finished,
        [EnumMember] StoredJobs = Stored,
        [EnumMember] JobStore = Stored,
    }

    [DataContract]
    public enum LantavoJobItemResult
    {
        [EnumMember] None = 0,
        [EnumMember] Cancelled,
        [EnumMember] Error,
        [EnumMember] ComponentInactive,
        [EnumMember] ComponentShuttingDown,
        [EnumMember] InsufficientPermissions,
        [EnumMember] InvalidSecurityToken,
    }

    [DataContract]
    public enum LantavoJobItemModification
    {
        [EnumMember] None = 0,
        [EnumMember] Hold,
        [EnumMember] Release,
        [EnumMember] RePrint,
        [EnumMember] RePrintOnlyUnfinished,
        [EnumMember] Remove,
        [EnumMember] Delete,
        [EnumMember] DeleteFromJobStore,
    }

    [DataContract]
    public enum LantavoSubmissionMode
    {
        /// <summary>
        /// Job is an alias of Default (0), so the next member, Paused, counts on from Job and is 1.
        /// Release is 2, Store is 3, and Stored is an alias of Store, so it is also 3.
        /// </summary>
        [EnumMember] Default = 0,
        [EnumMember] Job = Default,
        [EnumMember] Paused,
        [EnumMember] Release,
        [EnumMember] Store,
        [EnumMember] Stored = Store,
    }

    [DataContract]
    public enum LantavoStandardPreviewSize
    {
        [EnumMember] None = 0,
        [EnumMember] Small,
        [EnumMember] Middle,
        [EnumMember] Large,
    }

    [DataContract]
    public enum LantavoConnectionState
    {
        [EnumMember] Unknown = 0,
        [EnumMember] LoggedOn,
        [EnumMember] LoggedOff,
        [EnumMember] Failed,
    }

    [DataContract]
    public enum LantavoCardReaderSettingMergeMode
    {
        /// <summary>
        /// Replace is 0, so an unset merge mode reads as Replace.
        /// </summary>
        [EnumMember] Replace = 0,
        [EnumMember] Merge,
    }

    [DataContract]
    public enum LantavoSystemSettingResult
    {
        /// <summary>
        /// Ok is 0, so a result that was never set reads as Ok.
        /// </summary>
        [EnumMember] Ok = 0,
        [EnumMember] RebootRequired,
        [EnumMember] Failed,
    }

    [DataContract]
    public enum LantavoSslUsage
    {
        [EnumMember] None = 0,
        [EnumMember] Request,
        [EnumMember] Require,
    }

    [DataContract]
    public enum LantavoEmailAddressMode
    {
        /// <summary>
        /// Explicit is 0 and is the value an unset mode takes.
        /// </summary>
        [EnumMember] Explicit = 0,
        [EnumMember] UserEmail,
        [EnumMember] Internet,
    }

    [DataContract]
    public enum LantavoAccountingStorageKey
    {
        [EnumMember] None = 0,
        [EnumMember] JobKey,
        [EnumMember] JobType,
    }

    #region printer

    [DataContract]
    public enum LantavoHostPrinterCounterReset
    {
        [EnumMember] None = 0,
        [EnumMember] Job,
        [EnumMember] Total,
    }

    [DataContract]
    public enum LantavoOpenApiExecuteFunction
    {
        [EnumMember] None = 0,
        [EnumMember] Cleaning,
        [EnumMember] Calibration,
        [EnumMember] NozzleCheck,
        [EnumMember] Cut,
        [EnumMember] FormFeed,
    }

    [DataContract]
    public enum LantavoOpenApiCounters
    {
        [EnumMember] None = 0,
        [EnumMember] Job,
        [EnumMember] Total,
    }

    [DataContract]
    public enum LantavoCartridgeUnit
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Ml,
        [EnumMember] Percent,
    }

    [DataContract]
    public enum LantavoPrinterJobStatusType
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Pending,
        [EnumMember] Printing,
        [EnumMember] Finished,
        [EnumMember] Cancelled,
        [EnumMember] Error,
    }

    /// <summary>
    /// What differs between two snapshots of a printer; values combine.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoTargetChangeTypes
    {
        /// <summary>
        /// Flags for the differences between two printer snapshots. For example, PrinterState |
        /// Statistics is 1 + 128 = 129, and all eight bits together give 255.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] PrinterState = 1,
        [EnumMember] PrinterFeeders = 2,
        [EnumMember] MediaFeeders = 4,
        [EnumMember] PrinterConfiguration = 8,
        [EnumMember] PrinterPaused = 16,
        [EnumMember] PrintServiceState = 32,
        [EnumMember] PlacementEvaluation = 64,
        [EnumMember] Statistics = 128,
    }

    [Flags]
    [DataContract]
    public enum LantavoPrinterErrors : long
    {
        /// <summary>
        /// The underlying type is long and the shifts use 1L. Bits 0 to 14 are used, so
        /// PostInserterError is 16384. The same names have different bits in LantavoPrinterWarnings
        /// (LowToner is 1L &lt;&lt; 9 here and 1L &lt;&lt; 8 there), so a numeric cast between the
        /// two types does not keep the meaning.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Connection = 1L << 0,
        [EnumMember] CoverOpen = 1L << 1,
        [EnumMember] DoorOpen = 1L << 2,
        [EnumMember] Hardware = 1L << 3,
        [EnumMember] Identification = 1L << 4,
        [EnumMember] InputTray = 1L << 5,
        [EnumMember] OutputTray = 1L << 6,
        [EnumMember] LowPaper = 1L << 7,
        [EnumMember] NoPaper = 1L << 8,
        [EnumMember] LowToner = 1L << 9,
        [EnumMember] NoToner = 1L << 10,
        [EnumMember] Colorant = 1L << 11,
        [EnumMember] ColorantTray = 1L << 12,
        [EnumMember] Pad = 1L << 13,
        [EnumMember] PostInserterError = 1L << 14,
    }

    [Flags]
    [DataContract]
    public enum LantavoPrinterWarnings : long
    {
        [EnumMember] None = 0,
        /// <summary>
        /// Here Unknown is a real bit (1), unlike in LantavoPrinterActivities, where Unknown is 0.
        /// </summary>
        [EnumMember] Unknown = 1L << 0,
        [EnumMember] Other = 1L << 1,
        [EnumMember] Connection = 1L << 2,
        [EnumMember] Hardware = 1L << 3,
        [EnumMember] Identification = 1L << 4,
        [EnumMember] InputTray = 1L << 5,
        [EnumMember] OutputTray = 1L << 6,
        [EnumMember] LowPaper = 1L << 7,
        [EnumMember] LowToner = 1L << 8,
        [EnumMember] MediaProblem = 1L << 9,
        [EnumMember] Colorant = 1L << 10,
        [EnumMember] ColorantTray = 1L << 11,
        [EnumMember] Pad = 1L << 12,
        [EnumMember] PostInserterError = 1L << 13,
        [EnumMember] Supplies = 1L << 14,
    }

    [Flags]
    [DataContract]
    public enum LantavoPrinterActivities : long
    {
        /// <summary>
        /// Unknown is 0, and HasFlag with a zero value is true for every value, so only an equality
        /// test tells Unknown apart. WarmUp, at 1L &lt;&lt; 30, is the highest bit.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] AssetManagement = 1L << 0,
        [EnumMember] BootingUp = 1L << 1,
        [EnumMember] Busy = 1L << 2,
        [EnumMember] Calibrating = 1L << 3,
        [EnumMember] Cleaning = 1L << 4,
        [EnumMember] Defunct = 1L << 5,
        [EnumMember] Ejecting = 1L << 6,
        [EnumMember] Fixing = 1L << 7,
        [EnumMember] Initializing = 1L << 8,
        [EnumMember] JobSwitched = 1L << 9,
        [EnumMember] ManualRequested = 1L << 10,
        [EnumMember] Marking = 1L << 11,
        [EnumMember] Offline = 1L << 12,
        [EnumMember] OnPowerSaving = 1L << 13,
        [EnumMember] Paused = 1L << 14,
        [EnumMember] PowerUp = 1L << 15,
        [EnumMember] Preparing = 1L << 16,
        [EnumMember] Printing = 1L << 17,
        [EnumMember] Processing = 1L << 18,
        [EnumMember] Rebooting = 1L << 19,
        [EnumMember] Scanning = 1L << 20,
        [EnumMember] SelfTest = 1L << 21,
        [EnumMember] Service = 1L << 22,
        [EnumMember] ShuttingDown = 1L << 23,
        [EnumMember] Stopping = 1L << 24,
        [EnumMember] Supplying = 1L << 25,
        [EnumMember] Test = 1L << 26,
        [EnumMember] Transfering = 1L << 27,
        [EnumMember] WaitingForResume = 1L << 28,
        [EnumMember] WaitingForUserInput = 1L << 29,
        [EnumMember] WarmUp = 1L << 30,
    }

    [Flags]
    [DataContract]
    public enum LantavoCartridgeErrors
    {
        /// <summary>
        /// This flags enum uses int as its underlying type; for example, LowToner | NoToner is 2 +
        /// 16 = 18.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Communication = 1,
        [EnumMember] LowToner = 2,
        [EnumMember] Memory = 4,
        [EnumMember] Missing = 8,
        [EnumMember] NoToner = 16,
    }

    [Flags]
    [DataContract]
    public enum LantavoFinishingDeviceErrors : long
    {
        /// <summary>
        /// A long bit set using bits 0 to 17, so WasteFull is 131072 and all bits together give
        /// 262143.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Cutter = 1L << 0,
        [EnumMember] EmptyWaste = 1L << 1,
        [EnumMember] ErrorC = 1L << 2,
        [EnumMember] ErrorD = 1L << 3,
        [EnumMember] ErrorE = 1L << 4,
        [EnumMember] GenericFinisher = 1L << 5,
        [EnumMember] KeyAlignment = 1L << 6,
        [EnumMember] KnifeA = 1L << 7,
        [EnumMember] KnifeJam = 1L << 8,
        [EnumMember] MotorDrum = 1L << 9,
        [EnumMember] PaperJamA = 1L << 10,
        [EnumMember] PaperJamB = 1L << 11,
        [EnumMember] StackerHighSensorError = 1L << 12,
        [EnumMember] StackerLowSensorError = 1L << 13,
        [EnumMember] StackerMotorError = 1L << 14,
        [EnumMember] StackerPusherHomeSensorError = 1L << 15,
        [EnumMember] StackerPusherMotorError = 1L << 16,
        [EnumMember] WasteFull = 1L << 17,
    }

    [DataContract]
    public enum LantavoFinishingDeviceActivity
    {
        /// <summary>
        /// This is not a flags enum: each value is one activity, from Unknown 0 to Jammed 4.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] Offline,
        [EnumMember] Printing,
        [EnumMember] Cutting,
        [EnumMember] Jammed,
    }

    [DataContract]
    public enum LantavoFeederErrors
    {
        /// <summary>
        /// LantavoNoError is an alias of None (0), so NoPaperLoaded continues from it as 1 and Jam
        /// is 2.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] LantavoNoError = None,
        [EnumMember] NoPaperLoaded,
        [EnumMember] Jam,
    }

    [DataContract]
    public enum LantavoBidiState
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Online,
        [EnumMember] Offline,
        [EnumMember] Faulted,
    }

    #endregion printer

    #region scanner

    [DataContract]
    public enum LantavoScanState
    {
        /// <summary>
        /// Unknown is 0, Ready 1, Scanning 2 and Error 3, one at a time.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] Ready,
        [EnumMember] Scanning,
        [EnumMember] Error,
    }

    [DataContract]
    public enum LantavoCutMode
    {
        [EnumMember] None = 0,
        [EnumMember] Auto,
        [EnumMember] Manual,
    }

    [DataContract]
    public enum LantavoScannerButtonState
    {
        /// <summary>
        /// Unknown is 0, so a button state that was never reported reads neither Released nor
        /// Pressed.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] Released,
        [EnumMember] Pressed,
    }

    [DataContract]
    public enum LantavoScannerDocumentState
    {
        [EnumMember] Unknown = 0,
        [EnumMember] NoDocument,
        [EnumMember] DocumentInserted,
        [EnumMember] DocumentJam,
    }

    [DataContract]
    public enum LantavoScannerHardwareState
    {
        /// <summary>
        /// Has the same names and numbers as LantavoScannerHardwareStateValue (Unknown 0, Ready 1,
        /// Busy 2, Error 3), so a numeric cast between the two maps each name to the same name.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] Ready,
        [EnumMember] Busy,
        [EnumMember] Error,
    }

    [DataContract]
    public enum LantavoScanSpeed
    {
        /// <summary>
        /// Default is 0, and the named speeds follow as 1, 2 and 3.
        /// </summary>
        [EnumMember] Default = 0,
        [EnumMember] Speed200Dpi,
        [EnumMember] Speed300Dpi,
        [EnumMember] Speed400Dpi,
    }

    #endregion scanner
}
