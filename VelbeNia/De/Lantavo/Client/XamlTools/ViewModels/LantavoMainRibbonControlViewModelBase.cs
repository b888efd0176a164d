/*
 * Backs the main ribbon with a view model that does three things. It mirrors user options into the
 * shared client setting. It turns feature, login and printer changes into enabled flags for the
 * preset and notification administration commands. It sends messenger requests that open those
 * administrations or toggle content panes. Own property changes flow through This_PropertyChanged
 * into the client setting, and setting changes flow back through ClientSetting_PropertyChanged,
 * where the equality checks in the setters end the round trip. The constructor finishes its
 * subscriptions and initial reads before it attaches This_PropertyChanged, and Cleanup detaches
 * every handler again. Preset import and export go through XML file dialogs, a selection window
 * and an injected provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using JetBrains.Annotations;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  /// <summary>
  /// Abstract base; derived ribbons can override CanOpenPresetAdministration and
  /// CanOpenNotificationAdministration to change which administration commands are enabled, and can
  /// call TriggerPresetEditorCommandExecuteChange to refresh the flags.
  /// </summary>
  public abstract class LantavoMainRibbonControlViewModelBase : LantavoControlViewModel
  {
    #region Fields

    /// <summary>
    /// Maps each pane-checked property name to the pane identifier sent in the visibility message,
    /// plus a getter that reads the current checked value when the message is built. It is filled
    /// once in the constructor and only read afterwards.
    /// </summary>
    private readonly Dictionary<string, (string property, System.Func<bool> check)> _properyToPaneTranslation;

    /// <summary>
    /// Filter in the file-dialog "description|pattern" format, shared by import and export so both
    /// dialogs offer only .xml files.
    /// </summary>
    private const string IMPORT_EXPORT_FILE_FILTER = "XML Files (*.xml)|*.xml";
    private readonly ILantavoSettingController _settingController;
    /// <summary>
    /// Each command field below caches the instance created on the first read of its property; each
    /// paired Enabled flag starts false and stays so until its Calculate method runs.
    /// </summary>
    private RelayCommand _foldingPresetAdministrationCommand;
    /// <summary>
    /// Re-entrancy guard, true only while ProcessFileImportMode copies the stored flags into
    /// UseNumericalOrder and UseReversePrintOrder, so This_PropertyChanged does not write a
    /// half-updated mode back.
    /// </summary>
    private bool _fileImportModeChangedInClientSetting;
    private bool _foldingPresetAdministrationCommandEnabled;
    private readonly ILantavoFeatureManager _featureManager;
    private RelayCommand _machineNotificationAdministrationCommand;
    private bool _machineNotificationAdministrationCommandEnabled;
    private RelayCommand _jobNotificationAdministrationCommand;
    private bool _jobNotificationAdministrationCommandEnabled;
    private RelayCommand _meteredNotificationAdministrationCommand;
    private bool _meteredNotificationAdministrationCommandEnabled;
    private RelayCommand _scanQualityPresetAdministrationCommand;
    private bool _scanQualityPresetAdministrationCommandEnabled;
    private RelayCommand _printQualityPresetAdministrationCommand;
    private bool _printQualityPresetAdministrationCommandEnabled;
    private RelayCommand _hpglPresetAdministrationCommand;
    private bool _hpglPresetAdministrationCommandEnabled;
    private RelayCommand _psPresetAdministrationCommand;
    private bool _psPresetAdministrationCommandEnabled;
    private RelayCommand _technicalLabelPresetAdministrationCommand;
    private bool _technicalLabelPresetAdministrationCommandEnabled;
    private RelayCommand _stampPresetAdministrationCommand;
    private bool _stampPresetAdministrationCommandEnabled;
    private RelayCommand _mediaSetupAdministrationCommand;
    private bool _mediaSetupAdministrationCommandEnabled;
    private RelayCommand _templateAdministrationCommand;
    private bool _templateAdministrationCommandEnabled;
    private RelayCommand _scalingPlacementPresetAdministrationCommand;
    private bool _scalingPlacementPresetAdministrationCommandEnabled;
    private RelayCommand _pageSizeAdministrationCommand;
    private bool _pageSizeAdministrationCommandEnabled;
    private RelayCommand _fileFormatOutputPresetAdministrationCommand;
    private bool _fileFormatOutputPresetAdministrationCommandEnabled;
    /// <summary>
    /// Public name constants let the setters, This_PropertyChanged and
    /// ClientSetting_PropertyChanged all use the same strings.
    /// </summary>
    public const string DefaultFilePickerPropertyName = "DefaultFilePicker";
    private LantavoFilePickerType _defaultFilePicker;
    public const string PaneJobQueueAllowedPropertyName = "PaneJobQueueAllowed";
    /// <summary>
    /// Both pane permissions start true and are overwritten by UpdatePaneJobQueueHistoryAllowed
    /// during construction.
    /// </summary>
    private bool _paneJobQueueAllowed = true;
    public const string PaneJobHistoryAllowedPropertyName = "PaneJobHistoryAllowed";
    private bool _paneJobHistoryAllowed = true;
    public const string FileSelectionModePropertyName = "FileSelectionMode";
    private LantavoFileSelectionMode _fileSelectionMode;
    public const string UseNumericalOrderPropertyName = "UseNumericalOrder";
    private bool _useNumericalOrder;
    public const string UseReversePrintOrderPropertyName = "UseReversePrintOrder";
    private bool _useReversePrintOrder;
    public const string KeepOversizedPrintsPropertyName = "KeepOversizedPrints";
    private bool _keepOversizedPrints;
    private readonly ILantavoClientSettingController<LantavoWpfClientSettingBase> _clientSettingController;
    private readonly ILantavoTargetController _targetController;
    public const string PaneJobCreatorCheckedPropertyName = "PaneJobCreatorChecked";
    /// <summary>
    /// Every pane starts checked; a later change sends a visibility message through the translation
    /// map.
    /// </summary>
    private bool _paneJobCreatorChecked = true;
    public const string PaneJobQueueCheckedPropertyName = "PaneJobQueueChecked";
    private bool _paneJobQueueChecked = true;
    public const string PaneJobHistoryCheckedPropertyName = "PaneJobHistoryChecked";
    private bool _paneJobHistoryChecked = true;
    public const string PanePreviewCheckedPropertyName = "PanePreviewChecked";
    private bool _panePreviewChecked = true;
    public const string PanePrinterStatusCheckedPropertyName = "PanePrinterStatusChecked";
    private bool _panePrinterStatusChecked = true;
    public const string PaneScannerStatusCheckedPropertyName = "PaneScannerStatusChecked";
    private bool _paneScannerStatusChecked = true;
    private readonly ILantavoImportExportPresetsProvider _importExportPresetsProvider;

    /// <summary>
    /// These defaults are overwritten in InitializeJobValidation by the stored setting, or by the
    /// fallback true when no entry exists.
    /// </summary>
    private bool _jobValidationClippingInPrinterMargins = true;
    private bool _jobValidationImageClipping = true;
    private bool _jobValidationPageClipping = true;
    private bool _jobValidationPaperTypeNotLoaded = true;
    private bool _jobValidationPaperRollSheetSizeNotLoaded = true;
    private bool _jobValidationMissingFonts = true;

    private bool _jobValidationMediaFixed;

    /// <summary>
    /// Printer whose folder Installed notifications this instance is subscribed to;
    /// RegisterHostPrinter keeps this field and the subscription in step.
    /// </summary>
    private LantavoInstalledPrinter _hostPrinter;
    private RelayCommand<Control> _importAdministrationCommand;
    private RelayCommand<Control> _exportAdministrationCommand;
    /// <summary>
    /// Set while an import or export runs and read by that command's can-execute predicate.
    /// </summary>
    private bool _importAdministrationCommandBusy;
    private bool _exportAdministrationCommandBusy;

    #endregion

    #region Eventhandling

    /// <summary>
    /// async void because it is an event handler; the await moves the recomputation onto the UI
    /// dispatcher, and any exception, including one from the dispatched work, is traced instead of
    /// reaching the raiser.
    /// </summary>
    private async void FeatureManager_FeaturesChanged(object sender, System.EventArgs e)
    {
      try
      {
        await LantavoDispatcherHelper.RunNormalPriorityAsync(
          () =>
          {
            // Every administration check reads feature state, so all fifteen flags are recomputed
            // here, together with the queue and history pane permissions.
            CalculateFoldingPresetAdministrationCommandEnabled();
            CalculateMachineNotificationAdministrationCommandEnabled();
            CalculateMeteredNotificationAdministrationCommandEnabled();
            CalculateJobNotificationAdministrationCommandEnabled();
            CalculateStampPresetAdministrationCommandEnabled();
            CalculateScalingPlacementPresetAdministrationCommandEnabled();
            CalculateScanQualityPresetAdministrationCommandEnabled();
            CalculatePrintQualityPresetAdministrationCommandEnabled();
            CalculateMediaSetupAdministrationCommandEnabled();
            CalculateHpglPresetAdministrationCommandEnabled();
            CalculatePsPresetAdministrationCommandEnabled();
            CalculateTechnicalLabelPresetAdministrationCommandEnabled();
            CalculatePageSizeAdministrationCommandEnabled();
            CalculateFileFormatOutputPresetAdministrationCommandEnabled();
            CalculateTemplateAdministrationCommandEnabled();
            UpdatePaneJobQueueHistoryAllowed();
          })
          .ConfigureAwait(true);
      }
      catch (System.Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Reacts to this view model's own property changes. Option values go into the client setting,
    /// job validation toggles go into their validation entries, and pane toggles go out as
    /// messenger visibility messages.
    /// </summary>
    private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          case UseNumericalOrderPropertyName:
          case UseReversePrintOrderPropertyName:
            if (_fileImportModeChangedInClientSetting)
              return;
            CalculateAndSetFileImportMode();
            return;
          case FileSelectionModePropertyName:
            // If the setting reports this write, ClientSetting_PropertyChanged assigns the same
            // value back and the setter's equality check ends the round trip.
            _clientSettingController.ClientSetting.FileSelectionMode = FileSelectionMode;
            return;
          case DefaultFilePickerPropertyName:
            _clientSettingController.ClientSetting.DefaultFilePicker = DefaultFilePicker;
            return;
          case KeepOversizedPrintsPropertyName:
            _clientSettingController.ClientSetting.KeepOversizedPrints = KeepOversizedPrints;
            return;
          // Each validation toggle is matched by the nameof of its property and written to the
          // setting entry for its check type.
          case nameof(JobValidationClippingInPrinterMargins):
            SetJobValidationSettingEnabled(typeof(LantavoSimpleCheckClippingInPrinterMargins), JobValidationClippingInPrinterMargins);
            return;
          case nameof(JobValidationImageClipping):
            SetJobValidationSettingEnabled(typeof(LantavoSimpleCheckImageClipping), JobValidationImageClipping);
            return;
          case nameof(JobValidationPageClipping):
            SetJobValidationSettingEnabled(typeof(LantavoSimpleCheckPageClipping), JobValidationPageClipping);
            return;
          case nameof(JobValidationPaperTypeNotLoaded):
            SetJobValidationSettingEnabled(typeof(LantavoSimpleCheckPaperTypeNotLoaded), JobValidationPaperTypeNotLoaded);
            return;
          case nameof(JobValidationPaperRollSheetSizeNotLoaded):
            SetJobValidationSettingEnabled(typeof(LantavoSimpleCheckPaperRollSheetSizeNotLoaded), JobValidationPaperRollSheetSizeNotLoaded);
            return;
          case nameof(JobValidationMissingFonts):
            SetJobValidationSettingEnabled(typeof(LantavoSimpleCheckMissingFonts), JobValidationMissingFonts);
            return;
          case nameof(JobValidationMediaFixed):
            SetJobValidationSettingEnabled(typeof(LantavoSimpleCheckMediaFixed), JobValidationMediaFixed);
            return;
          default:
            // Names that are neither handled above nor pane toggles are ignored.
            if (!_properyToPaneTranslation.TryGetValue(e.PropertyName, out (string property, System.Func<bool> check) response))
              return;
            // Sends the pane identifier and the checked value, read through the getter at send
            // time, to any recipient registered on the default weak-reference messenger.
            WeakReferenceMessenger.Default.Send(new LantavoContentPaneVisibilityMessageObject(response.property, response.check()));
            return;
        }
      }
      catch (System.Exception ex)
      {
        // Exceptions are traced rather than propagated into the code that changed the property.
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Mirrors client setting changes into this view model. Each assignment goes through a setter
    /// that returns early when the value is already equal, which stops the echo from
    /// This_PropertyChanged.
    /// </summary>
    private void ClientSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          case FileSelectionModePropertyName:
            FileSelectionMode = _clientSettingController.ClientSetting.FileSelectionMode;
            return;
          // The stored mode is a flag set split across two booleans, so it is unpacked rather than
          // copied.
          case "FileImportMode":
            ProcessFileImportMode();
            return;
          case DefaultFilePickerPropertyName:
            DefaultFilePicker = _clientSettingController.ClientSetting.DefaultFilePicker;
            return;
          case KeepOversizedPrintsPropertyName:
            KeepOversizedPrints = _clientSettingController.ClientSetting.KeepOversizedPrints;
            return;
          // Other setting properties are not reflected in this view model.
          default:
            return;
        }
      }
      catch (System.Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void Localization_StaticPropertyChanged(
      object sender,
      System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        // Only a culture switch matters. It re-localizes the Infragistics controls, records the
        // new culture name in the client setting and calls BackupClientSetting.
        if (!(e.PropertyName == "CurrentCulture"))
          return;
        LantavoLocalizationForInfragistics.LocalizeByCurrentCulture();
        _clientSettingController.ClientSetting.CultureName = LantavoLocalization.CurrentCulture.Culture.Name;
        _clientSettingController.BackupClientSetting();
      }
      catch (System.Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void Conversion_StaticPropertyChanged(
      object sender,
      System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        if (!(e.PropertyName == "CurrentSystem"))
          return;
        // Counterpart of the culture handler: stores the new unit system name and backs up the
        // client setting.
        _clientSettingController.ClientSetting.UnitsName = LantavoConversion.CurrentSystem.Name;
        _clientSettingController.BackupClientSetting();
      }
      catch (System.Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void TargetController_PropertyChanged(
      object sender,
      System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        if (!(e.PropertyName == "HostPrinter"))
          return;
        // Moves the folder subscription from the previous host printer to the new one.
        RegisterHostPrinter(_targetController.HostPrinter);
      }
      catch (System.Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void FolderInstalled_PropertyChanged(
      object sender,
      System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        if (!(e.PropertyName == "Installed"))
          return;
        // Of all the administration flags, only the folding one reads the folder, via HasFolder in
        // CanOpenPresetAdministration.
        CalculateFoldingPresetAdministrationCommandEnabled();
      }
      catch (System.Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void ConnectionController_PropertyChanged(
      object sender,
      System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        if (!(e.PropertyName == "IsLoggedOn"))
          return;
        // Login state is part of every administration check, so all flags are recomputed. This
        // runs on the thread that raised the event, not through the dispatcher.
        TriggerPresetEditorCommandExecuteChange();
      }
      catch (System.Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void HistoryQueueSetting_PropertyChanged(
      object sender,
      System.ComponentModel.PropertyChangedEventArgs e)
    {
      try
      {
        if (!(e.PropertyName == "QueueSize"))
          return;
        // The history pane permission depends on QueueSize being positive, so a size change
        // recomputes both pane permissions.
        UpdatePaneJobQueueHistoryAllowed();
      }
      catch (System.Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    #endregion

    #region Administrations

    #region FoldingPresetAdministrationCommand

    /// <summary>
    /// Created lazily and cached. It has no can-execute predicate, so the button's enablement comes
    /// from the paired Enabled property rather than from the command.
    /// </summary>
    public RelayCommand FoldingPresetAdministrationCommand => _foldingPresetAdministrationCommand ?? (_foldingPresetAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoFoldingPreset)); }));

    /// <summary>
    /// Bound enabled state; the private setter raises a change only when the value differs, so
    /// repeated recalculation with the same result is silent.
    /// </summary>
    public bool FoldingPresetAdministrationCommandEnabled
    {
      get => _foldingPresetAdministrationCommandEnabled;

      private set
      {
        if (_foldingPresetAdministrationCommandEnabled == value)
          return;

        _foldingPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(FoldingPresetAdministrationCommandEnabled));
      }
    }

    /// <summary>
    /// Folding also requires a folder on the host target; see CanOpenPresetAdministration.
    /// </summary>
    private void CalculateFoldingPresetAdministrationCommandEnabled() { FoldingPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoFoldingPreset)); }

    #endregion

    #region MachineNotificationAdministrationCommand

    /// <summary>
    /// The three notification commands all open the notification administration, each filtered to
    /// one notification type.
    /// </summary>
    public RelayCommand MachineNotificationAdministrationCommand => _machineNotificationAdministrationCommand ?? (_machineNotificationAdministrationCommand = new RelayCommand(
        () => { OpenNotificationAdministration(LantavoNotificationTypes.MachineNotifications); }));

    public bool MachineNotificationAdministrationCommandEnabled
    {
      get => _machineNotificationAdministrationCommandEnabled;

      private set
      {
        if (_machineNotificationAdministrationCommandEnabled == value)
          return;

        _machineNotificationAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(MachineNotificationAdministrationCommandEnabled));
      }
    }

    /// <summary>
    /// In the base implementation the notification type does not change the result, so all three
    /// notification flags get the same value.
    /// </summary>
    private void CalculateMachineNotificationAdministrationCommandEnabled() { MachineNotificationAdministrationCommandEnabled = CanOpenNotificationAdministration(LantavoNotificationTypes.MachineNotifications); }

    #endregion

    #region JobNotificationAdministrationCommand

    public RelayCommand JobNotificationAdministrationCommand => _jobNotificationAdministrationCommand ?? (_jobNotificationAdministrationCommand = new RelayCommand(
        () => { OpenNotificationAdministration(LantavoNotificationTypes.JobNotifications); }));

    public bool JobNotificationAdministrationCommandEnabled
    {
      get => _jobNotificationAdministrationCommandEnabled;

      private set
      {
        if (_jobNotificationAdministrationCommandEnabled == value)
          return;

        _jobNotificationAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(JobNotificationAdministrationCommandEnabled));
      }
    }

    private void CalculateJobNotificationAdministrationCommandEnabled() { JobNotificationAdministrationCommandEnabled = CanOpenNotificationAdministration(LantavoNotificationTypes.JobNotifications); }

    #endregion

    #region MeteredNotificationAdministrationCommand

    /// <summary>
    /// The metered command passes the metered job notification type, with the same enablement rule
    /// as the other two.
    /// </summary>
    public RelayCommand MeteredNotificationAdministrationCommand => _meteredNotificationAdministrationCommand ?? (_meteredNotificationAdministrationCommand = new RelayCommand(
        () => { OpenNotificationAdministration(LantavoNotificationTypes.MeteredJobNotifications); }));

    public bool MeteredNotificationAdministrationCommandEnabled
    {
      get => _meteredNotificationAdministrationCommandEnabled;

      private set
      {
        if (_meteredNotificationAdministrationCommandEnabled == value)
          return;

        _meteredNotificationAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(MeteredNotificationAdministrationCommandEnabled));
      }
    }

    private void CalculateMeteredNotificationAdministrationCommandEnabled() { MeteredNotificationAdministrationCommandEnabled = CanOpenNotificationAdministration(LantavoNotificationTypes.MeteredJobNotifications); }

    #endregion

    #region ScanQualityPresetAdministrationCommand

    /// <summary>
    /// Same pattern as folding, with the scan quality preset as list entry type and no folder
    /// requirement.
    /// </summary>
    public RelayCommand ScanQualityPresetAdministrationCommand => _scanQualityPresetAdministrationCommand ?? (_scanQualityPresetAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoScanQualityPreset)); }));

    public bool ScanQualityPresetAdministrationCommandEnabled
    {
      get => _scanQualityPresetAdministrationCommandEnabled;

      private set
      {
        if (_scanQualityPresetAdministrationCommandEnabled == value)
          return;

        _scanQualityPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(ScanQualityPresetAdministrationCommandEnabled));
      }
    }

    private void CalculateScanQualityPresetAdministrationCommandEnabled() { ScanQualityPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoScanQualityPreset)); }

    #endregion

    #region PrintQualityPresetAdministrationCommand

    public RelayCommand PrintQualityPresetAdministrationCommand => _printQualityPresetAdministrationCommand ?? (_printQualityPresetAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoPrintQualityPreset)); }));

    public bool PrintQualityPresetAdministrationCommandEnabled
    {
      get => _printQualityPresetAdministrationCommandEnabled;

      private set
      {
        if (_printQualityPresetAdministrationCommandEnabled == value)
          return;

        _printQualityPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(PrintQualityPresetAdministrationCommandEnabled));
      }
    }

    private void CalculatePrintQualityPresetAdministrationCommandEnabled() { PrintQualityPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoPrintQualityPreset)); }

    #endregion

    #region HpglPresetAdministrationCommand

    /// <summary>
    /// The HPGL, PS, technical label, stamp, scaling placement and file format output commands all
    /// fall under the general preset check in CanOpenPresetAdministration.
    /// </summary>
    public RelayCommand HpglPresetAdministrationCommand => _hpglPresetAdministrationCommand ?? (_hpglPresetAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoHpglPreset)); }));

    public bool HpglPresetAdministrationCommandEnabled
    {
      get => _hpglPresetAdministrationCommandEnabled;

      private set
      {
        if (_hpglPresetAdministrationCommandEnabled == value)
          return;

        _hpglPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(HpglPresetAdministrationCommandEnabled));
      }
    }

    private void CalculateHpglPresetAdministrationCommandEnabled() { HpglPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoHpglPreset)); }

    #endregion

    #region PsPresetAdministrationCommand

    public RelayCommand PsPresetAdministrationCommand => _psPresetAdministrationCommand ?? (_psPresetAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoPsPreset)); }));

    public bool PsPresetAdministrationCommandEnabled
    {
      get => _psPresetAdministrationCommandEnabled;

      private set
      {
        if (_psPresetAdministrationCommandEnabled == value)
          return;

        _psPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(PsPresetAdministrationCommandEnabled));
      }
    }

    private void CalculatePsPresetAdministrationCommandEnabled() { PsPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoPsPreset)); }

    #endregion

    #region TechnicalLabelPresetAdministrationCommand

    public RelayCommand TechnicalLabelPresetAdministrationCommand => _technicalLabelPresetAdministrationCommand ?? (_technicalLabelPresetAdministrationCommand =
      new RelayCommand(() => { OpenPresetAdministration(typeof(LantavoTechnicalLabelPreset)); }));

    public bool TechnicalLabelPresetAdministrationCommandEnabled
    {
      get => _technicalLabelPresetAdministrationCommandEnabled;

      private set
      {
        if (_technicalLabelPresetAdministrationCommandEnabled == value)
          return;

        _technicalLabelPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(TechnicalLabelPresetAdministrationCommandEnabled));
      }
    }

    private void CalculateTechnicalLabelPresetAdministrationCommandEnabled() { TechnicalLabelPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoTechnicalLabelPreset)); }

    #endregion

    #region StampPresetAdministrationCommand

    public RelayCommand StampPresetAdministrationCommand => _stampPresetAdministrationCommand ?? (_stampPresetAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoStampPreset)); }));

    public bool StampPresetAdministrationCommandEnabled
    {
      get => _stampPresetAdministrationCommandEnabled;

      private set
      {
        if (_stampPresetAdministrationCommandEnabled == value)
          return;

        _stampPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(StampPresetAdministrationCommandEnabled));
      }
    }

    private void CalculateStampPresetAdministrationCommandEnabled() { StampPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoStampPreset)); }

    #endregion

    #region MediaSetupAdministrationCommand

    /// <summary>
    /// Media setup opens the administration for media presets, whose check uses the CreateMedia
    /// feature instead of the preset feature names.
    /// </summary>
    public RelayCommand MediaSetupAdministrationCommand => _mediaSetupAdministrationCommand ?? (_mediaSetupAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoMediaPreset)); }));

    public bool MediaSetupAdministrationCommandEnabled
    {
      get => _mediaSetupAdministrationCommandEnabled;

      private set
      {
        if (_mediaSetupAdministrationCommandEnabled == value)
          return;

        _mediaSetupAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(MediaSetupAdministrationCommandEnabled));
      }
    }

    private void CalculateMediaSetupAdministrationCommandEnabled() { MediaSetupAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoMediaPreset)); }

    #endregion

    #region TemplateAdministrationCommand

    /// <summary>
    /// Templates are administered through the job template subset type, checked with the
    /// TemplateSetup and PresetAdmin feature names.
    /// </summary>
    public RelayCommand TemplateAdministrationCommand => _templateAdministrationCommand ?? (_templateAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoJobTemplateSubset)); }));

    public bool TemplateAdministrationCommandEnabled
    {
      get => _templateAdministrationCommandEnabled;

      private set
      {
        if (_templateAdministrationCommandEnabled == value)
          return;

        _templateAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(TemplateAdministrationCommandEnabled));
      }
    }

    private void CalculateTemplateAdministrationCommandEnabled() { TemplateAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoJobTemplateSubset)); }

    #endregion

    #region ScalingPlacementPresetAdministrationCommand

    public RelayCommand ScalingPlacementPresetAdministrationCommand => _scalingPlacementPresetAdministrationCommand ?? (_scalingPlacementPresetAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoScalingPlacementPreset)); }));

    public bool ScalingPlacementPresetAdministrationCommandEnabled
    {
      get => _scalingPlacementPresetAdministrationCommandEnabled;

      private set
      {
        if (_scalingPlacementPresetAdministrationCommandEnabled == value)
          return;

        _scalingPlacementPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(ScalingPlacementPresetAdministrationCommandEnabled));
      }
    }

    private void CalculateScalingPlacementPresetAdministrationCommandEnabled() { ScalingPlacementPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoScalingPlacementPreset)); }

    #endregion

    #region PageSizeAdministrationCommand

    /// <summary>
    /// Page sizes pass LantavoPageSizeHelper as the list entry type, so they fall under the general
    /// preset check.
    /// </summary>
    public RelayCommand PageSizeAdministrationCommand => _pageSizeAdministrationCommand ?? (_pageSizeAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoPageSizeHelper)); }));

    public bool PageSizeAdministrationCommandEnabled
    {
      get => _pageSizeAdministrationCommandEnabled;

      private set
      {
        if (_pageSizeAdministrationCommandEnabled == value)
          return;

        _pageSizeAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(PageSizeAdministrationCommandEnabled));
      }
    }

    private void CalculatePageSizeAdministrationCommandEnabled() { PageSizeAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoPageSizeHelper)); }

    #endregion

    #region FileFormatOutputPresetAdministrationCommand

    public RelayCommand FileFormatOutputPresetAdministrationCommand => _fileFormatOutputPresetAdministrationCommand ?? (_fileFormatOutputPresetAdministrationCommand = new RelayCommand(
        () => { OpenPresetAdministration(typeof(LantavoFileFormatOutputPreset)); }));

    public bool FileFormatOutputPresetAdministrationCommandEnabled
    {
      get => _fileFormatOutputPresetAdministrationCommandEnabled;

      private set
      {
        if (_fileFormatOutputPresetAdministrationCommandEnabled == value)
          return;

        _fileFormatOutputPresetAdministrationCommandEnabled = value;
        OnPropertyChanged(nameof(FileFormatOutputPresetAdministrationCommandEnabled));
      }
    }

    private void CalculateFileFormatOutputPresetAdministrationCommandEnabled() { FileFormatOutputPresetAdministrationCommandEnabled = CanOpenPresetAdministration(typeof(LantavoFileFormatOutputPreset)); }

    #endregion

    #region ImportAdministrationCommand

    /// <summary>
    /// The parameter is the invoking control, used only to find its owning window as dialog parent.
    /// The async lambda runs as async void, so every failure is handled inside it: traced and shown
    /// as an import-failure warning.
    /// </summary>
    public RelayCommand<Control> ImportAdministrationCommand => _importAdministrationCommand ?? (_importAdministrationCommand = new RelayCommand<Control>(
        async _ =>
        {
          _importAdministrationCommandBusy = true;
          try
          {
            // The boolean result is not used here; warnings for a file without presets are shown
            // inside ImportAdministrationAsync.
            await ImportAdministrationAsync(Window.GetWindow(_)).ConfigureAwait(true);
          }
          catch (System.Exception ex)
          {
            LantavoTracer.TraceException(ex);
            VelbeNia.ShowWarningMessageBox("_DialogBox_ImportFails_Message");
          }
          finally
          {
            // Cleared in finally so that a failed import does not leave the busy flag set.
            _importAdministrationCommandBusy = false;
          }
        },
        _ => CanImportAdministration() && !_importAdministrationCommandBusy));

    #endregion

    #region ExportAdministrationCommand

    /// <summary>
    /// Mirrors the import command: the control gives the dialog parent, and failures are traced and
    /// shown as an export-failure warning.
    /// </summary>
    public RelayCommand<Control> ExportAdministrationCommand => _exportAdministrationCommand ?? (_exportAdministrationCommand = new RelayCommand<Control>(
        async _ =>
        {
          _exportAdministrationCommandBusy = true;
          try
          {
            // A false result from ExportAdministrationAsync shows the no-presets warning; a
            // cancelled save dialog returns true and shows nothing.
            if (!await ExportAdministrationAsync(Window.GetWindow(_)).ConfigureAwait(true))
              VelbeNia.ShowWarningMessageBox("_DialogBox_ExportNoPresetsAvailable_Message");
          }
          catch (System.Exception ex)
          {
            LantavoTracer.TraceException(ex);
            VelbeNia.ShowWarningMessageBox("_DialogBox_ExportFails_Message");
          }
          finally
          {
            // Cleared in finally so that a failed export does not leave the busy flag set.
            _exportAdministrationCommandBusy = false;
          }
        },
        _ => CanExportAdministration() && !_exportAdministrationCommandBusy));

    #endregion

    #region OpenPresetAdministration

    /// <summary>
    /// Only sends a request through the default weak-reference messenger; the recipient opens the
    /// window for the given list entry type.
    /// </summary>
    private static void OpenPresetAdministration(System.Type listEntryType)
    {
      WeakReferenceMessenger.Default.Send(new LantavoPresetAdministrationMessageObject(listEntryType, LantavoPresetAdministrationAction.OpenPresetAdministrationWindow));
    }

    #endregion

    #region OpenNotificationAdministration

    private static void OpenNotificationAdministration(LantavoNotificationTypes notificationTypes)
    {
      // All notification requests use the notification entry type, and the flags value tells the
      // recipient which notification kinds to show.
      WeakReferenceMessenger.Default.Send(new LantavoPresetAdministrationMessageObject(typeof(LantavoNotificationEntry), notificationTypes, LantavoPresetAdministrationAction.OpenPresetAdministrationWindow));
    }

    #endregion

    #region ImportAdministration

    /// <summary>
    /// Returns the preparation success flag. A cancelled dialog or an empty name leaves the default
    /// (true, false), so cancelling counts as success.
    /// </summary>
    private async Task<bool> ImportAdministrationAsync(Window parent)
    {
      // Item1 is preparation success; Item2 chooses between the two warning texts when no preset
      // types are found.
      var result = (true, false);
      var fileName = LantavoFileNameDialog.GetOpenFileName(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_OpenFileDialog_Presets_Title"), IMPORT_EXPORT_FILE_FILTER, parent);
      if (!string.IsNullOrEmpty(fileName))
      {
        LantavoPresetSelectionWindow presetSelectionWindow = null;

        try
        {
          // The window is created so its view model can be reached; finally closes it whether it
          // was shown, skipped, or preparation threw.
          presetSelectionWindow = new LantavoPresetSelectionWindow();

          if (presetSelectionWindow.DataContext is LantavoPresetSelectionWindowViewModel viewModel)
          {
            // Set before the preparation call, so the view model already holds the stamp image
            // path when PrepareImportPresetsAsync runs.
            viewModel.StampImagePath = StampImagePath;
            // The wait cursor lives until the using block ends, after the awaited preparation.
            using (new LantavoWaitCurser())
              result = await viewModel.PrepareImportPresetsAsync(fileName).ConfigureAwait(true);

            // A failed preparation is only traced; the presets found so far still decide below
            // whether the dialog opens.
            if (!result.Item1)
              LantavoTracer.TraceWarning("Preparing Preset Import not successful");

            // The modal selection dialog opens only if preparation produced at least one preset
            // type. Otherwise a warning appears; for example, Item2 true selects the
            // no-applicable-presets text.
            if (viewModel.PresetTypes.Any())
              presetSelectionWindow.ShowDialog();
            else
              VelbeNia.ShowWarningMessageBox(result.Item2 ? "_DialogBox_ImportNoApplicablePresetsAvailable_Message" : "_DialogBox_ImportNoPresetsAvailable_Message");
          }
          else
          {
            // This branch only traces; the window is still closed in finally and the unchanged
            // default result is returned.
            LantavoTracer.TraceThisCannotHappen("DataContext of LantavoPresetSelectionWindow is no LantavoPresetSelectionWindowViewModel but " + presetSelectionWindow.DataContext.GetTypeName() + ".");
          }
        }
        finally
        {
          presetSelectionWindow?.Close();
        }
      }

      return result.Item1;
    }

    /// <summary>
    /// Always true, so the import command is gated by its busy flag alone.
    /// </summary>
    private static bool CanImportAdministration()
    {
      return true;
    }

    /// <summary>
    /// Returns true when the save dialog is cancelled (null name), so the caller shows no warning;
    /// otherwise returns the provider's result.
    /// </summary>
    private async Task<bool> ExportAdministrationAsync(Window parent)
    {
      var fileName = LantavoFileNameDialog.GetSaveFileName(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_SaveFileDialog_Presets_Title"), IMPORT_EXPORT_FILE_FILTER, parent);

      if (fileName == null)
        return true;

      bool result;
      // The provider exports the presets together with the stamp image path while the wait cursor
      // is shown.
      using (new LantavoWaitCurser())
        result = await _importExportPresetsProvider.ExportPresetsAsync(fileName, StampImagePath).ConfigureAwait(true);

      if (!result)
        LantavoTracer.TraceWarning("Exporting Presets not successful");

      return result;
    }

    /// <summary>
    /// Always true, so export enablement depends on the busy flag alone.
    /// </summary>
    private static bool CanExportAdministration()
    {
      return true;
    }

    #endregion ExportAdministration

    #endregion

    #region IsEnabled

    /// <summary>
    /// Every dependency is checked for null before anything is subscribed, so a constructor that
    /// throws ArgumentNullException leaves no handlers attached.
    /// </summary>
    protected LantavoMainRibbonControlViewModelBase([NotNull] ILantavoConnectionController connectionController, [NotNull] ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, [NotNull] ILantavoTargetController targetController, [NotNull] ILantavoSettingController settingController, [NotNull] ILantavoFeatureManager featureManager, [NotNull] ILantavoImportExportPresetsProvider importExportPresetsProvider)
    {
      ConnectionController = connectionController ?? throw new System.ArgumentNullException(nameof(connectionController));
      _clientSettingController = clientSettingController ?? throw new System.ArgumentNullException(nameof(clientSettingController));
      _targetController = targetController ?? throw new System.ArgumentNullException(nameof(targetController));
      _settingController = settingController ?? throw new System.ArgumentNullException(nameof(settingController));
      _featureManager = featureManager ?? throw new System.ArgumentNullException(nameof(featureManager));
      _importExportPresetsProvider = importExportPresetsProvider ?? throw new System.ArgumentNullException(nameof(importExportPresetsProvider));

      // The lambdas capture this instance and read the live pane properties each time a message is
      // sent.
      _properyToPaneTranslation = new Dictionary<string, (string property, System.Func<bool> check)>
      {
        { PaneJobCreatorCheckedPropertyName, ("conpJobCreator", () => PaneJobCreatorChecked) },
        { PaneJobQueueCheckedPropertyName, ("conpJobQueue", () => PaneJobQueueChecked) },
        { PaneJobHistoryCheckedPropertyName, ("conpJobHistory", () => PaneJobHistoryChecked) },
        { PanePreviewCheckedPropertyName, ("conpPreviewPane", () => PanePreviewChecked) },
        { PanePrinterStatusCheckedPropertyName, ("conpPrinterStatus", () => PanePrinterStatusChecked) },
        { PaneScannerStatusCheckedPropertyName, ("conpScannerStatus", () => PaneScannerStatusChecked) },
      };

      // Each subscription attached in this constructor is detached again in Cleanup.
      _clientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
      _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
      _targetController.PropertyChanged += TargetController_PropertyChanged;
      ConnectionController.PropertyChanged += ConnectionController_PropertyChanged;
      // Initial registration covers a host printer that is already set before any HostPrinter
      // change event.
      RegisterHostPrinter(_targetController.HostPrinter);

      // Culture and units come from the stored setting and are applied before the static change
      // handlers are attached, so this instance does not write the initial apply back or back it
      // up.
      LantavoConversion.IsFallbackSystemWhenCurrentCultureChanged = false;
      LantavoConversion.SetCultureAndUnits(_clientSettingController.ClientSetting.CultureName, _clientSettingController.ClientSetting.UnitsName);
      LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
      LantavoConversion.StaticPropertyChanged += Conversion_StaticPropertyChanged;

      // Backing fields are assigned directly, so construction raises no PropertyChanged for these
      // values.
      _defaultFilePicker = _clientSettingController.ClientSetting.DefaultFilePicker;
      _keepOversizedPrints = _clientSettingController.ClientSetting.KeepOversizedPrints;

      // Offers every value of the enum; the Cast sequence is lazy and runs again on each
      // enumeration.
      AvailableFilePickers = System.Enum.GetValues(typeof(LantavoFilePickerType)).Cast<LantavoFilePickerType>();

      _fileSelectionMode = _clientSettingController.ClientSetting.FileSelectionMode;
      FileSelectionModes = System.Enum.GetValues(typeof(LantavoFileSelectionMode)).Cast<LantavoFileSelectionMode>();

      // Loads the two file import booleans from the stored flags under the re-entrancy guard.
      ProcessFileImportMode();
      LantavoLocalizationForInfragistics.LocalizeByCurrentCulture();

      // Queue size changes feed the history pane permission.
      _settingController.Setting.HistoryQueueSetting.PropertyChanged += HistoryQueueSetting_PropertyChanged;
      UpdatePaneJobQueueHistoryAllowed();

      // Runs before This_PropertyChanged is attached, so copying stored values into the toggles
      // does not write them back to the setting.
      InitializeJobValidation();

      // Attached last; from here on, changes to this view model's properties are pushed into the
      // client setting and the messenger.
      PropertyChanged += This_PropertyChanged;
    }

    /// <summary>
    /// Loads each of the seven job validation toggles from its check entry, falling back to enabled
    /// when the entry is missing.
    /// </summary>
    private void InitializeJobValidation()
    {
      JobValidationClippingInPrinterMargins = GetJobValidationSettingEnabled(typeof(LantavoSimpleCheckClippingInPrinterMargins), true);
      JobValidationImageClipping = GetJobValidationSettingEnabled(typeof(LantavoSimpleCheckImageClipping), true);
      JobValidationPageClipping = GetJobValidationSettingEnabled(typeof(LantavoSimpleCheckPageClipping), true);
      JobValidationPaperTypeNotLoaded = GetJobValidationSettingEnabled(typeof(LantavoSimpleCheckPaperTypeNotLoaded), true);
      JobValidationPaperRollSheetSizeNotLoaded = GetJobValidationSettingEnabled(typeof(LantavoSimpleCheckPaperRollSheetSizeNotLoaded), true);
      JobValidationMissingFonts = GetJobValidationSettingEnabled(typeof(LantavoSimpleCheckMissingFonts), true);
      JobValidationMediaFixed = GetJobValidationSettingEnabled(typeof(LantavoSimpleCheckMediaFixed), true);
    }

    /// <summary>
    /// Looks up the entry by check type; when none exists it traces a warning and returns the given
    /// fallback.
    /// </summary>
    private bool GetJobValidationSettingEnabled(System.Type type, bool enabled)
    {
      var item = _clientSettingController.ClientSetting.JobValidationSettings.GetValue(type);
      if (item != null)
        return item.Enabled;
      LantavoTracer.TraceWarning($"JobValidationSettings: {type} not found! Fallback: {(enabled ? "enabled" : "disabled")}.");
      return enabled;
    }

    /// <summary>
    /// Writes the toggle into the entry for the check type; without an entry the change is only
    /// traced and lives on in the view model alone.
    /// </summary>
    private void SetJobValidationSettingEnabled(System.Type type, bool enabled)
    {
      var item = _clientSettingController.ClientSetting.JobValidationSettings.GetValue(type);
      if (item != null)
        item.Enabled = enabled;
      else
        LantavoTracer.TraceWarning($"JobValidationSettings: {type} not found! Request: {(enabled ? "enabled" : "disabled")}.");
    }

    /// <summary>
    /// The queue pane needs the queue feature names, and the history pane additionally needs a
    /// positive queue size. For example, active features with QueueSize 0 give queue allowed and
    /// history not allowed.
    /// </summary>
    private void UpdatePaneJobQueueHistoryAllowed()
    {
      var result = _featureManager.FeatureActive("QueueView", "QueueEdit", "QueueAdmin");
      PaneJobQueueAllowed = result;
      PaneJobHistoryAllowed = result && _settingController.Setting.HistoryQueueSetting.QueueSize > 0;
    }

    /// <summary>
    /// Reads FileImportMode separately for each flag; the guard stops This_PropertyChanged from
    /// recomputing the mode until both booleans are set.
    /// </summary>
    private void ProcessFileImportMode()
    {
      _fileImportModeChangedInClientSetting = true;
      UseReversePrintOrder = _clientSettingController.ClientSetting.FileImportMode.HasFlag(LantavoFileImportMode.Reverse);
      UseNumericalOrder = _clientSettingController.ClientSetting.FileImportMode.HasFlag(LantavoFileImportMode.NumericalOrder);
      _fileImportModeChangedInClientSetting = false;
    }

    /// <summary>
    /// Called after the user changes either check box; the result replaces the stored mode as a
    /// whole.
    /// </summary>
    private void CalculateAndSetFileImportMode()
    {
      var fileImportMode = LantavoFileImportMode.Normal;
      // Both flags start from Normal and are OR-ed in, so the stored mode always reflects exactly
      // the two check boxes; for example numerical on and reverse off gives NumericalOrder
      // alone, and both off gives Normal.
      fileImportMode = UseNumericalOrder ? fileImportMode | LantavoFileImportMode.NumericalOrder : fileImportMode;
      fileImportMode = UseReversePrintOrder ? fileImportMode | LantavoFileImportMode.Reverse : fileImportMode;
      // If the setting reports this write, ClientSetting_PropertyChanged calls
      // ProcessFileImportMode, which reads back the same two flags; the setters' equality checks
      // then end the round.
      _clientSettingController.ClientSetting.FileImportMode = fileImportMode;
    }

    /// <summary>
    /// Exposed to derived classes; its IsLoggedOn is the first condition of every base
    /// administration check.
    /// </summary>
    protected ILantavoConnectionController ConnectionController { get; }

    /// <summary>
    /// A change is written to the client setting by This_PropertyChanged, and setting changes come
    /// back through ClientSetting_PropertyChanged.
    /// </summary>
    public LantavoFilePickerType DefaultFilePicker
    {
      get => _defaultFilePicker;
      set
      {
        if (_defaultFilePicker == value)
          return;
        _defaultFilePicker = value;
        OnPropertyChanged(DefaultFilePickerPropertyName);
      }
    }

    public System.Collections.Generic.IEnumerable<LantavoFilePickerType> AvailableFilePickers { get; }

    /// <summary>
    /// Set only by UpdatePaneJobQueueHistoryAllowed and raised only on an actual change.
    /// </summary>
    public bool PaneJobQueueAllowed
    {
      get => _paneJobQueueAllowed;
      private set
      {
        if (value == _paneJobQueueAllowed)
          return;

        _paneJobQueueAllowed = value;
        OnPropertyChanged(PaneJobQueueAllowedPropertyName);
      }
    }

    public bool PaneJobHistoryAllowed
    {
      get => _paneJobHistoryAllowed;
      private set
      {
        if (value == _paneJobHistoryAllowed)
          return;

        _paneJobHistoryAllowed = value;
        OnPropertyChanged(PaneJobHistoryAllowedPropertyName);
      }
    }

    /// <summary>
    /// Kept in step with the client setting in both directions, like DefaultFilePicker.
    /// </summary>
    public LantavoFileSelectionMode FileSelectionMode
    {
      get => _fileSelectionMode;
      set
      {
        if (_fileSelectionMode == value)
          return;
        _fileSelectionMode = value;
        OnPropertyChanged(FileSelectionModePropertyName);
      }
    }

    public System.Collections.Generic.IEnumerable<LantavoFileSelectionMode> FileSelectionModes { get; }

    /// <summary>
    /// A user change rebuilds the combined file import mode, unless the change comes from loading
    /// the setting.
    /// </summary>
    public bool UseNumericalOrder
    {
      get => _useNumericalOrder;
      set
      {
        if (_useNumericalOrder == value)
          return;
        _useNumericalOrder = value;
        OnPropertyChanged(UseNumericalOrderPropertyName);
      }
    }

    public bool UseReversePrintOrder
    {
      get => _useReversePrintOrder;
      set
      {
        if (_useReversePrintOrder == value)
          return;
        _useReversePrintOrder = value;
        OnPropertyChanged(UseReversePrintOrderPropertyName);
      }
    }

    /// <summary>
    /// Synced with the client setting in both directions through the two property-changed handlers.
    /// </summary>
    public bool KeepOversizedPrints
    {
      get => _keepOversizedPrints;
      set
      {
        if (_keepOversizedPrints == value)
          return;
        _keepOversizedPrints = value;
        OnPropertyChanged(KeepOversizedPrintsPropertyName);
      }
    }

    /// <summary>
    /// Pane toggles write nothing to the client setting; each change only sends a visibility
    /// message through the translation map.
    /// </summary>
    public bool PaneJobCreatorChecked
    {
      get => _paneJobCreatorChecked;
      set
      {
        if (value == _paneJobCreatorChecked)
          return;

        _paneJobCreatorChecked = value;
        OnPropertyChanged(PaneJobCreatorCheckedPropertyName);
      }
    }

    public bool PaneJobQueueChecked
    {
      get => _paneJobQueueChecked;
      set
      {
        if (value == _paneJobQueueChecked)
          return;

        _paneJobQueueChecked = value;
        OnPropertyChanged(PaneJobQueueCheckedPropertyName);
      }
    }

    public bool PaneJobHistoryChecked
    {
      get => _paneJobHistoryChecked;
      set
      {
        if (value == _paneJobHistoryChecked)
          return;

        _paneJobHistoryChecked = value;
        OnPropertyChanged(PaneJobHistoryCheckedPropertyName);
      }
    }

    public bool PanePreviewChecked
    {
      get => _panePreviewChecked;
      set
      {
        if (value == _panePreviewChecked)
          return;

        _panePreviewChecked = value;
        OnPropertyChanged(PanePreviewCheckedPropertyName);
      }
    }

    public bool PanePrinterStatusChecked
    {
      get => _panePrinterStatusChecked;
      set
      {
        if (value == _panePrinterStatusChecked)
          return;

        _panePrinterStatusChecked = value;
        OnPropertyChanged(PanePrinterStatusCheckedPropertyName);
      }
    }

    public bool PaneScannerStatusChecked
    {
      get => _paneScannerStatusChecked;
      set
      {
        if (value == _paneScannerStatusChecked)
          return;

        _paneScannerStatusChecked = value;
        OnPropertyChanged(PaneScannerStatusCheckedPropertyName);
      }
    }

    /// <summary>
    /// Each job validation toggle is written to its check entry by This_PropertyChanged after the
    /// constructor has attached that handler.
    /// </summary>
    public bool JobValidationClippingInPrinterMargins
    {
      get => _jobValidationClippingInPrinterMargins;
      set
      {
        if (value == _jobValidationClippingInPrinterMargins)
          return;

        _jobValidationClippingInPrinterMargins = value;
        OnPropertyChanged(nameof(JobValidationClippingInPrinterMargins));
      }
    }

    public bool JobValidationImageClipping
    {
      get => _jobValidationImageClipping;
      set
      {
        if (value == _jobValidationImageClipping)
          return;

        _jobValidationImageClipping = value;
        OnPropertyChanged(nameof(JobValidationImageClipping));
      }
    }

    public bool JobValidationPageClipping
    {
      get => _jobValidationPageClipping;
      set
      {
        if (value == _jobValidationPageClipping)
          return;

        _jobValidationPageClipping = value;
        OnPropertyChanged(nameof(JobValidationPageClipping));
      }
    }

    public bool JobValidationPaperTypeNotLoaded
    {
      get => _jobValidationPaperTypeNotLoaded;
      set
      {
        if (value == _jobValidationPaperTypeNotLoaded)
          return;

        _jobValidationPaperTypeNotLoaded = value;
        OnPropertyChanged(nameof(JobValidationPaperTypeNotLoaded));
      }
    }

    public bool JobValidationPaperRollSheetSizeNotLoaded
    {
      get => _jobValidationPaperRollSheetSizeNotLoaded;
      set
      {
        if (value == _jobValidationPaperRollSheetSizeNotLoaded)
          return;

        _jobValidationPaperRollSheetSizeNotLoaded = value;
        OnPropertyChanged(nameof(JobValidationPaperRollSheetSizeNotLoaded));
      }
    }

    public bool JobValidationMissingFonts
    {
      get => _jobValidationMissingFonts;
      set
      {
        if (value == _jobValidationMissingFonts)
          return;

        _jobValidationMissingFonts = value;
        OnPropertyChanged(nameof(JobValidationMissingFonts));
      }
    }

    /// <summary>
    /// Plain auto-property without change notification; it is set from outside and passed to both
    /// import and export.
    /// </summary>
    public string StampImagePath { get; set; }

    /// <summary>
    /// Unlike the other validation toggles, this backing field starts false, but
    /// InitializeJobValidation still falls back to true when its entry is missing.
    /// </summary>
    public bool JobValidationMediaFixed
    {
      get => _jobValidationMediaFixed;
      set
      {
        if (_jobValidationMediaFixed == value)
          return;

        _jobValidationMediaFixed = value;
        OnPropertyChanged(nameof(JobValidationMediaFixed));
      }
    }

    /// <summary>
    /// Recomputes the enabled flags on login state changes.
    /// </summary>
    protected void TriggerPresetEditorCommandExecuteChange()
    {
      // Runs on the caller's thread, not through the dispatcher, and unlike
      // FeatureManager_FeaturesChanged it does not refresh the pane permissions.
      CalculateFoldingPresetAdministrationCommandEnabled();
      CalculateMachineNotificationAdministrationCommandEnabled();
      CalculateJobNotificationAdministrationCommandEnabled();
      CalculateMeteredNotificationAdministrationCommandEnabled();
      CalculateScanQualityPresetAdministrationCommandEnabled();
      CalculatePrintQualityPresetAdministrationCommandEnabled();
      CalculateHpglPresetAdministrationCommandEnabled();
      CalculatePsPresetAdministrationCommandEnabled();
      CalculateTechnicalLabelPresetAdministrationCommandEnabled();
      CalculateStampPresetAdministrationCommandEnabled();
      CalculateMediaSetupAdministrationCommandEnabled();
      CalculateTemplateAdministrationCommandEnabled();
      CalculateScalingPlacementPresetAdministrationCommandEnabled();
      CalculatePageSizeAdministrationCommandEnabled();
      CalculateFileFormatOutputPresetAdministrationCommandEnabled();
    }

    /// <summary>
    /// The base rule ignores the notification type: logged on plus the PresetSetup and PresetAdmin
    /// feature names. Overrides may treat the types differently.
    /// </summary>
    protected virtual bool CanOpenNotificationAdministration([UsedImplicitly] LantavoNotificationTypes notificationTypes)
    {
      return ConnectionController.IsLoggedOn && _featureManager.FeatureActive("PresetSetup", "PresetAdmin");
    }

    /// <summary>
    /// Starts from the login state and then adds a feature check that depends on the list entry
    /// type.
    /// </summary>
    protected virtual bool CanOpenPresetAdministration(System.Type listEntryType)
    {
      var result = ConnectionController.IsLoggedOn;

      // Media presets use the CreateMedia feature name and skip the preset feature names.
      if (listEntryType == typeof(LantavoMediaPreset))
        result = result && _featureManager.FeatureActive("CreateMedia");
      else if (listEntryType == typeof(LantavoJobTemplateSubset))
        result = result && _featureManager.FeatureActive("TemplateSetup", "PresetAdmin");
      else
      {
        // Folding also needs a folder on the target. For example, being logged on with the preset
        // features active but HasFolder false gives false.
        if (listEntryType == typeof(LantavoFoldingPreset))
          result = result && _targetController.HasFolder;
        result = result && _featureManager.FeatureActive("PresetSetup", "PresetAdmin");
      }

      return result;
    }

    /// <summary>
    /// Detaches each handler the constructor attached; the static events in particular would
    /// otherwise keep referencing this instance.
    /// </summary>
    public override void Cleanup()
    {
      LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
      LantavoConversion.StaticPropertyChanged -= Conversion_StaticPropertyChanged;

      _clientSettingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;
      _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
      _targetController.PropertyChanged -= TargetController_PropertyChanged;
      ConnectionController.PropertyChanged -= ConnectionController_PropertyChanged;
      _settingController.Setting.HistoryQueueSetting.PropertyChanged -= HistoryQueueSetting_PropertyChanged;

      PropertyChanged -= This_PropertyChanged;
      // Passing null removes the folder subscription and clears the host printer field.
      RegisterHostPrinter(null);

      // Base cleanup runs after this class has released its own subscriptions.
      base.Cleanup();
    }

    /// <summary>
    /// Detaches from the previous printer's folder before replacing it, so registering the same
    /// printer again never doubles the subscription; a printer without a folder gets no
    /// subscription.
    /// </summary>
    private void RegisterHostPrinter(LantavoInstalledPrinter newPrinter)
    {
      // The null-conditional skips a null printer, and the folder check skips a printer whose
      // state reports no folder.
      if (_hostPrinter?.PrinterStateInfo.Folder != null)
        _hostPrinter.PrinterStateInfo.Folder.Installed.PropertyChanged -= FolderInstalled_PropertyChanged;

      _hostPrinter = newPrinter;

      if (_hostPrinter?.PrinterStateInfo.Folder != null)
        _hostPrinter.PrinterStateInfo.Folder.Installed.PropertyChanged += FolderInstalled_PropertyChanged;
    }

    #endregion
  }
}
