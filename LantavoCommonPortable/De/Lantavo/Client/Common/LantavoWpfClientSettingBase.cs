/*
 * Holds the desktop client's own user choices as DataContract fields on top of the base client
 * setting. Each field sits behind a property whose setter stores the value through Set and raises
 * a change only when the value differs. GetExternalInitializationData gives the base the client
 * type, special folder, subfolder and file name under which the setting is kept. Field
 * initializers supply the starting values that are not the type defaults.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The setting of the desktop client: the connection settings of the base plus the choices the
    /// user makes in the client (file picker, preset filters, calibration wizard, units and
    /// culture, warnings) and the graphics engine options. Saved with the base as XML in the data
    /// directory.
    /// </summary>
    [DataContract]
    public partial class LantavoWpfClientSettingBase : LantavoClientSetting, ILantavoFilePickerClientSetting, ILantavoGraphicsEngineClientSetting
    {
        /// <summary>Folder under the local application data the setting file is kept in.</summary>
        public static readonly string DefaultDirectoryName = Path.Combine("Lantavo", "Client");

        /// <summary>Name of the setting file.</summary>
        public const string DefaultSettingFileName = "ClientSetting.xml";

        /// <summary>
        /// Only the fields with initializers start away from their type's default: multiple file
        /// selection, normal import, the calibration wizard intro shown, idle graphics engines
        /// killed, two graphics engine threads and a maximum text render size of 4096.
        /// </summary>
        [DataMember] private LantavoFileSelectionMode _fileSelectionMode = LantavoFileSelectionMode.Multiple;
        [DataMember] private LantavoFileImportMode _fileImportMode = LantavoFileImportMode.Normal;
        [DataMember] private LantavoFilePickerType _defaultFilePicker;
        [DataMember] private bool _usePrintQualityFilter;
        [DataMember] private bool _useScanQualityFilter;
        [DataMember] private bool _useStampFilter;
        [DataMember] private bool _useHpglFilter;
        [DataMember] private bool _usePsFilter;
        [DataMember] private bool _useScannerIcc;
        [DataMember] private string _calibrationWizardTarget;
        [DataMember] private bool _calibrationWizardShowIntro = true;
        [DataMember] private int _calibrationWizardTargetFilterIndex;
        [DataMember] private int _calibrationWizardProfileFilterIndex;
        [DataMember] private bool _keepOversizedPrints;
        /// <summary>
        /// Units and culture are stored as plain name strings and are null until their setters
        /// assign one.
        /// </summary>
        [DataMember] private string _unitsName;
        [DataMember] private string _cultureName;
        [DataMember] private bool _suppressMissingFontsWarning;
        [DataMember] private bool _suppressUnsupportedFileFormatForHighResolutionPreviewWarning;
        [DataMember] private bool _gffVerboseMode;
        [DataMember] private bool _gffKillIdleGraphicsEngines = true;
        /// <summary>
        /// Set compares only for equality, so any int is stored here as given, including zero or a
        /// negative value; the same holds for the text render size below.
        /// </summary>
        [DataMember] private int _numberOfGffThreads = 2;
        [DataMember] private string _graphicsEngineDataPath;
        [DataMember] private string _graphicsEngineDebugPath;
        [DataMember] private int _maximumTextRenderSize = 4096;
        [DataMember] private bool _useCheckGamutEx;

        /// <summary>
        /// Overrides the base's description of where the setting lives: client type LantavoClient,
        /// the LocalApplicationData special folder, the DefaultDirectoryName subfolder and the
        /// DefaultSettingFileName file. The remaining three arguments are fixed as false, null and
        /// null.
        /// </summary>
        public override LantavoClientSettingStaticData GetExternalInitializationData()
        {
            // DefaultDirectoryName was built with Path.Combine, so it already carries the
            // platform's separator between "Lantavo" and "Client".
            return new LantavoClientSettingStaticData(LantavoClientTypes.LantavoClient, Environment.SpecialFolder.LocalApplicationData,
                DefaultDirectoryName, DefaultSettingFileName, false, null, null);
        }

        /// <summary>
        /// Every property below follows one pattern: the getter returns the field, and the setter
        /// goes through Set with the property's own name. That way bindings and anything listening
        /// to OnPropertyChanged learn which value changed.
        /// </summary>
        public LantavoFileSelectionMode FileSelectionMode { get => _fileSelectionMode; set => Set(ref _fileSelectionMode, value, nameof(FileSelectionMode)); }
        public LantavoFileImportMode FileImportMode { get => _fileImportMode; set => Set(ref _fileImportMode, value, nameof(FileImportMode)); }
        public LantavoFilePickerType DefaultFilePicker { get => _defaultFilePicker; set => Set(ref _defaultFilePicker, value, nameof(DefaultFilePicker)); }
        public bool UsePrintQualityFilter { get => _usePrintQualityFilter; set => Set(ref _usePrintQualityFilter, value, nameof(UsePrintQualityFilter)); }
        public bool UseScanQualityFilter { get => _useScanQualityFilter; set => Set(ref _useScanQualityFilter, value, nameof(UseScanQualityFilter)); }
        public bool UseStampFilter { get => _useStampFilter; set => Set(ref _useStampFilter, value, nameof(UseStampFilter)); }
        public bool UseHpglFilter { get => _useHpglFilter; set => Set(ref _useHpglFilter, value, nameof(UseHpglFilter)); }
        public bool UsePsFilter { get => _usePsFilter; set => Set(ref _usePsFilter, value, nameof(UsePsFilter)); }
        public bool UseScannerIcc { get => _useScannerIcc; set => Set(ref _useScannerIcc, value, nameof(UseScannerIcc)); }
        public string CalibrationWizardTarget { get => _calibrationWizardTarget; set => Set(ref _calibrationWizardTarget, value, nameof(CalibrationWizardTarget)); }
        public bool CalibrationWizardShowIntro { get => _calibrationWizardShowIntro; set => Set(ref _calibrationWizardShowIntro, value, nameof(CalibrationWizardShowIntro)); }
        public int CalibrationWizardTargetFilterIndex { get => _calibrationWizardTargetFilterIndex; set => Set(ref _calibrationWizardTargetFilterIndex, value, nameof(CalibrationWizardTargetFilterIndex)); }
        public int CalibrationWizardProfileFilterIndex { get => _calibrationWizardProfileFilterIndex; set => Set(ref _calibrationWizardProfileFilterIndex, value, nameof(CalibrationWizardProfileFilterIndex)); }
        public bool KeepOversizedPrints { get => _keepOversizedPrints; set => Set(ref _keepOversizedPrints, value, nameof(KeepOversizedPrints)); }
        public string UnitsName { get => _unitsName; set => Set(ref _unitsName, value, nameof(UnitsName)); }
        public string CultureName { get => _cultureName; set => Set(ref _cultureName, value, nameof(CultureName)); }
        public bool SuppressMissingFontsWarning { get => _suppressMissingFontsWarning; set => Set(ref _suppressMissingFontsWarning, value, nameof(SuppressMissingFontsWarning)); }
        public bool SuppressUnsupportedFileFormatForHighResolutionPreviewWarning { get => _suppressUnsupportedFileFormatForHighResolutionPreviewWarning; set => Set(ref _suppressUnsupportedFileFormatForHighResolutionPreviewWarning, value, nameof(SuppressUnsupportedFileFormatForHighResolutionPreviewWarning)); }
        public bool GffVerboseMode { get => _gffVerboseMode; set => Set(ref _gffVerboseMode, value, nameof(GffVerboseMode)); }
        public bool GffKillIdleGraphicsEngines { get => _gffKillIdleGraphicsEngines; set => Set(ref _gffKillIdleGraphicsEngines, value, nameof(GffKillIdleGraphicsEngines)); }
        public int NumberOfGffThreads { get => _numberOfGffThreads; set => Set(ref _numberOfGffThreads, value, nameof(NumberOfGffThreads)); }
        public string GraphicsEngineDataPath { get => _graphicsEngineDataPath; set => Set(ref _graphicsEngineDataPath, value, nameof(GraphicsEngineDataPath)); }
        public string GraphicsEngineDebugPath { get => _graphicsEngineDebugPath; set => Set(ref _graphicsEngineDebugPath, value, nameof(GraphicsEngineDebugPath)); }
        public int MaximumTextRenderSize { get => _maximumTextRenderSize; set => Set(ref _maximumTextRenderSize, value, nameof(MaximumTextRenderSize)); }
        public bool UseCheckGamutEx { get => _useCheckGamutEx; set => Set(ref _useCheckGamutEx, value, nameof(UseCheckGamutEx)); }

        /// <summary>
        /// Stores a changed value and raises the change, which saves the setting.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            // Uses object.Equals, so strings compare by value and value types compare by content.
            // For example, setting NumberOfGffThreads from 2 to 2, or UnitsName from null to null,
            // does nothing, while going from null to any non-null string counts as a change.
            if (!Equals(field, value))
            {
                field = value;
                // Raised after the field is assigned, so a handler that reads the property sees
                // the new value.
                OnPropertyChanged(propertyName);
            }
        }
    }
}
