/*
 * Keeps the client's view of the scanner in step with two sources: the stored scanner settings and
 * the server reached through the communication context. Setting changes arrive through
 * ScannerSetting_PropertyChanged and are copied into bindable properties. Server-side change types
 * are linked, through the dictionary handed to FinalizeConstructor, to task execution helpers.
 * Their workers fetch fresh values only while logged on and apply them on the dispatcher. The
 * public Set methods either send a value to the server when logged on, or write it into the
 * settings and save it. Saved settings then flow back into the properties through the
 * PropertyChanged handler.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoScannerController : LantavoController, ILantavoScannerController
    {
        // those three are used for updating the properties
        private readonly LantavoTaskExecutionHelper _executorUpdateAvailableScanners;

        private readonly LantavoTaskExecutionHelper _executorUpdateScanCounter;

        private readonly LantavoTaskExecutionHelper _executorUpdateScannerFirmwareAndSerialNumber;

        /// <summary>
        /// Its Setting object is changed in place and then passed back to UpdateSetting. Its
        /// ScannerSetting is observed for the values that feed the bindable properties.
        /// </summary>
        private readonly ILantavoSettingController _settingController;

        /// <summary>
        /// The Set methods read IsLoggedOn from this field, whereas the update workers read the
        /// inherited ConnectionController property.
        /// </summary>
        private readonly ILantavoConnectionController _connectionController;

        public LantavoScannerController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController,
            ILantavoSettingController settingController) : base(communicationContext, changesManager, connectionController)
        {
            // The null check throws before the handler is attached, so a missing settings
            // controller never leaves a half-wired subscription.
            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            _settingController.Setting.ScannerSetting.PropertyChanged += ScannerSetting_PropertyChanged;

            _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));

            // This collection is created only here and later cleared and refilled in place, so
            // anything bound to it keeps the same instance.
            AvailableScanners = new System.Collections.ObjectModel.ObservableCollection<LantavoScannerInfo>();

            // Like AvailableScanners, this instance is kept for the controller's lifetime; server
            // values are merged into it rather than replacing it.
            ScanCounter = new LantavoScanCounter();

            // Each helper is given a name and a worker; the worker is what runs when the helper is
            // triggered for its change type.
            _executorUpdateAvailableScanners = new LantavoTaskExecutionHelper("ScannerController-UpdateAvailableScanners")
                .SetWorker(UpdateAvailableScannersViaExecutionHelperAsync);
            _executorUpdateScanCounter = new LantavoTaskExecutionHelper("ScannerController-UpdateScanCounter")
                .SetWorker(UpdateScanCounterViaExecutionHelperAsync);
            _executorUpdateScannerFirmwareAndSerialNumber = new LantavoTaskExecutionHelper("ScannerController-UpdateScannerFirmwareAndSerialNumber")
                .SetWorker(UpdateScannerFirmwareAndSerialNumberViaExecutionHelperAsync);

            // Only the available-scanners helper is also listed in additionalExecutionHelpers; the
            // scan counter and firmware helpers appear only in the change dictionary.
            FinalizeConstructor(
                doSomethingAsync: null,
                changeDictionary: new ChangeDictionary
                {
                    // assigns change type AvailableScanners to _executorUpdateAvailableScanners
                    { LantavoChanges.AvailableScanners, _executorUpdateAvailableScanners },
                    // assigns change type ScanCounter to _executorUpdateScanCounter
                    { LantavoChanges.ScanCounter, _executorUpdateScanCounter },
                    // assigns change type ScannerFirmwareAndSerialNumber to _executorUpdateScannerFirmwareAndSerialNumber
                    { LantavoChanges.ScannerFirmwareAndSerialNumber, _executorUpdateScannerFirmwareAndSerialNumber },
                },
                additionalExecutionHelpers: new LantavoTaskExecutionHelper[]
                {
                    // for this type of object the available scanners helper depends on the Login state
                    _executorUpdateAvailableScanners,
                });
        }

        /// <summary>
        /// Maps each known ScannerSetting property name to the matching bindable property and
        /// ignores all other names. Exceptions are traced and swallowed, so a failing update does
        /// not reach the code that raised the setting's PropertyChanged.
        /// </summary>
        private void ScannerSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // ActiveScanner is looked up again by ScannerIndex. For example, with
                    // CurrentScannerId 2 and scanners of index 1 and 2 listed, the second one is
                    // chosen. If none matches, for example before the list is first filled,
                    // ActiveScanner becomes null.
                    case nameof(LantavoScannerSetting.CurrentScannerId):
                        {
                            // Id has changed, so lets update our actual scanner object.
                            ActiveScanner = AvailableScanners.FirstOrDefault(x => x.ScannerIndex == _settingController.Setting.ScannerSetting.CurrentScannerId);
                            break;
                        }
                    case nameof(LantavoScannerSetting.CurrentScannerFirmwareVersion):
                        {
                            ScannerFirmware = _settingController.Setting.ScannerSetting.CurrentScannerFirmwareVersion;
                            break;
                        }
                    case nameof(LantavoScannerSetting.CurrentScannerSerialNumber):
                        {
                            ScannerSerialNumber = _settingController.Setting.ScannerSetting.CurrentScannerSerialNumber;
                            break;
                        }
                    case nameof(LantavoScannerSetting.ScanSpeed):
                        {
                            ScanSpeed = _settingController.Setting.ScannerSetting.ScanSpeed;
                            break;
                        }
                    case nameof(LantavoScannerSetting.StartButtonEnabled):
                        {
                            StartButtonEnabled = _settingController.Setting.ScannerSetting.StartButtonEnabled;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #region properties

        /// <summary>
        /// These name constants are what the setters pass to OnPropertyChanged. Listeners can
        /// compare against them instead of literal strings.
        /// </summary>
        public const string ActiveScannerPropertyName = nameof(ActiveScanner);

        private LantavoScannerInfo _activeScanner;

        public LantavoScannerInfo ActiveScanner
        {
            get => _activeScanner;
            private set
            {
                // A notification is raised only when the value differs, so re-selecting the same
                // scanner raises nothing.
                if (value != _activeScanner)
                {
                    _activeScanner = value;
                    OnPropertyChanged(ActiveScannerPropertyName);
                }
            }
        }

        public const string ScannerFirmwarePropertyName = nameof(ScannerFirmware);
        private string _scannerFirmware;

        public string ScannerFirmware
        {
            get => _scannerFirmware;
            private set
            {
                // String != compares content, so setting equal text again raises no notification.
                if (value != _scannerFirmware)
                {
                    _scannerFirmware = value;
                    OnPropertyChanged(ScannerFirmwarePropertyName);
                }
            }
        }

        public const string ScannerSerialNumberPropertyName = nameof(ScannerSerialNumber);
        private string _scannerSerialNumber;

        public string ScannerSerialNumber
        {
            get => _scannerSerialNumber;
            private set
            {
                if (value != _scannerSerialNumber)
                {
                    _scannerSerialNumber = value;
                    OnPropertyChanged(ScannerSerialNumberPropertyName);
                }
            }
        }

        public const string StartButtonEnabledPropertyName = nameof(StartButtonEnabled);

        /// <summary>
        /// The constructor does not copy the stored setting, so this default of true holds until
        /// the setting's StartButtonEnabled changes.
        /// </summary>
        private bool _startButtonEnabled = true;

        public bool StartButtonEnabled
        {
            get => _startButtonEnabled;
            private set
            {
                if (value != _startButtonEnabled)
                {
                    _startButtonEnabled = value;
                    OnPropertyChanged(StartButtonEnabledPropertyName);
                }
            }
        }

        public const string ScanSpeedPropertyName = nameof(ScanSpeed);

        /// <summary>
        /// Speed200Dpi stays in effect until the stored ScanSpeed changes or SetScanSpeed is called
        /// with store set to false.
        /// </summary>
        private LantavoScanSpeed _scanSpeed = LantavoScanSpeed.Speed200Dpi;

        public LantavoScanSpeed ScanSpeed
        {
            get => _scanSpeed;
            private set
            {
                if (value != _scanSpeed)
                {
                    _scanSpeed = value;
                    OnPropertyChanged(ScanSpeedPropertyName);
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<LantavoScannerInfo> AvailableScanners { get; private set; }

        public LantavoScanCounter ScanCounter { get; private set; }

        #endregion properties

        #region methods to update the properties
        /// <summary>
        /// When logged off, or when the service returns null, the empty array is used, so the list
        /// is cleared instead of keeping stale scanners.
        /// </summary>
        private async Task UpdateAvailableScannersViaExecutionHelperAsync()
        {
            IEnumerable<LantavoScannerInfo> latestScannerInfos = (ConnectionController.IsLoggedOn
                    ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetAvailableScanners(), "service => service." + nameof(ILantavoService.ServiceGetAvailableScanners) + "()", nameof(UpdateAvailableScannersViaExecutionHelperAsync)).ConfigureAwait(false)
                    : null) ??
                Array.Empty<LantavoScannerInfo>();
            // The collection is changed on the dispatcher because its change notifications reach
            // bound UI. After ConfigureAwait(false), the code may be running off that thread.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                AvailableScanners.Clear();
                foreach (LantavoScannerInfo latestScannerInfo in latestScannerInfos)
                {
                    AvailableScanners.Add(latestScannerInfo);
                }

                // Resolving again after the refill is needed because the previously active object
                // is no longer in the list. If the stored id has no match, the result is null.
                ActiveScanner = AvailableScanners.FirstOrDefault(x => x.ScannerIndex == _settingController.Setting.ScannerSetting.CurrentScannerId);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the scanner list, a logged-off state or a null reply leaves the existing counter
        /// untouched rather than resetting it.
        /// </summary>
        private async Task UpdateScanCounterViaExecutionHelperAsync()
        {
            LantavoScanCounter latestScanCounter = ConnectionController.IsLoggedOn
                ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetScanCounter(), "service => service." + nameof(ILantavoService.ServiceGetScanCounter) + "()", nameof(UpdateScanCounterViaExecutionHelperAsync)).ConfigureAwait(false)
                : null;
            if (latestScanCounter != null)
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() => ScanCounter.Merge(latestScanCounter)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Both values are fetched one after the other. They are applied only if both are non-null,
        /// so a single missing value leaves both properties unchanged. The results go straight to
        /// the properties and are not written into the settings.
        /// </summary>
        private async Task UpdateScannerFirmwareAndSerialNumberViaExecutionHelperAsync()
        {
            bool getLatest = ConnectionController.IsLoggedOn;
            string latestScannerFirmware = getLatest
                ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetScannerFirmware(), "service => service." + nameof(ILantavoService.ServiceGetScannerFirmware) + "()", nameof(UpdateScannerFirmwareAndSerialNumberViaExecutionHelperAsync)).ConfigureAwait(false)
                : null;
            string latestScannerSerialNumber = getLatest
                ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetScannerSerialNumber(), "service => service." + nameof(ILantavoService.ServiceGetScannerSerialNumber) + "()", nameof(UpdateScannerFirmwareAndSerialNumberViaExecutionHelperAsync)).ConfigureAwait(false)
                : null;
            if (latestScannerFirmware != null && latestScannerSerialNumber != null)
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    ScannerFirmware = latestScannerFirmware;
                    ScannerSerialNumber = latestScannerSerialNumber;
                }).ConfigureAwait(false);
            }
        }
        #endregion methods to update the properties

        /// <summary>
        /// Only sends the value to the server; ScannerFirmware is not changed here. The task from
        /// ExecuteAsync is not awaited, so the method returns before the server call completes.
        /// </summary>
        public void SetScannerFirmware(string firmwareVersion)
        {
            if (_connectionController.IsLoggedOn)
            {
                CommunicationContext.ExecuteAsync(
                    service => service.ServiceUpdateScannerFirmware(firmwareVersion),
                    "service => service." + nameof(ILantavoService.ServiceUpdateScannerFirmware) + "(" + nameof(firmwareVersion) + ")",
                    nameof(SetScannerFirmware));
            }
            else
            {
                LantavoTracer.TraceWarning($"Currently not logged on. Hence '{nameof(SetScannerFirmware)}' was not executed on the server.");
            }
        }

        /// <summary>
        /// Works the same way as SetScannerFirmware: a server call that is not awaited, and no
        /// change to ScannerSerialNumber.
        /// </summary>
        public void SetScannerSerialNumber(string serialNumber)
        {
            if (_connectionController.IsLoggedOn)
            {
                CommunicationContext.ExecuteAsync(
                    service => service.ServiceUpdateScannerSerialNumber(serialNumber),
                    "service => service." + nameof(ILantavoService.ServiceUpdateScannerSerialNumber) + "(" + nameof(serialNumber) + ")",
                    nameof(SetScannerSerialNumber));
            }
            else
            {
                LantavoTracer.TraceWarning($"Currently not logged on. Hence '{nameof(SetScannerSerialNumber)}' was not executed on the server.");
            }
        }

        /// <summary>
        /// Unlike the two methods above, this calls the synchronous Execute. The null check runs
        /// only when logged on, so a null counter while logged off just produces the warning.
        /// </summary>
        public void SetScanCounter(LantavoScanCounter scanCounter)
        {
            if (_connectionController.IsLoggedOn)
            {
                if (scanCounter is null)
                {
                    throw new ArgumentNullException(nameof(scanCounter));
                }

                CommunicationContext.Execute(
                    service => service.ServiceUpdateScanCounter(scanCounter),
                    $"service.{nameof(ILantavoService.ServiceUpdateScanCounter)}({nameof(scanCounter)})",
                    nameof(SetScanCounter));
            }
            else
            {
                LantavoTracer.TraceWarning($"Currently not logged on. Hence '{nameof(SetScanCounter)}' was not executed on the server.");
            }
        }

        /// <summary>
        /// A null scanner is stored as index 0. The setting is written and saved only when the
        /// index differs; for example, going from 1 to 3 saves, and 3 to 3 does not. ActiveScanner
        /// is not set here; it follows through ScannerSetting_PropertyChanged.
        /// </summary>
        public void SetActiveScanner(LantavoScannerInfo newActiveScanner)
        {
            int newScannerIndex = 0;
            if (newActiveScanner != null)
            {
                newScannerIndex = newActiveScanner.ScannerIndex;
            }

            if (_settingController.Setting.ScannerSetting.CurrentScannerId != newScannerIndex)
            {
                _settingController.Setting.ScannerSetting.CurrentScannerId = newScannerIndex;
                _settingController.UpdateSetting(_settingController.Setting);
            }
        }

        /// <summary>
        /// With store set, the speed is persisted and ScanSpeed updates later through the settings
        /// handler. Without it, only the property changes and the stored setting keeps its old
        /// value. A later change of the stored ScanSpeed then overwrites this value.
        /// </summary>
        public void SetScanSpeed(LantavoScanSpeed newScanSpeed, bool store)
        {
            if(store)
            {
                _settingController.Setting.ScannerSetting.ScanSpeed = newScanSpeed;
                _settingController.UpdateSetting(_settingController.Setting);
            }
            else
            {
                ScanSpeed = newScanSpeed;
            }
        }

        /// <summary>
        /// Unlike SetActiveScanner, this writes and saves the setting even when the value is
        /// unchanged. StartButtonEnabled itself updates through the settings handler.
        /// </summary>
        public void SetStartButtonEnabled(bool newStartButtonEnabled)
        {
            _settingController.Setting.ScannerSetting.StartButtonEnabled = newStartButtonEnabled;
            _settingController.UpdateSetting(_settingController.Setting);
        }
    }
}
