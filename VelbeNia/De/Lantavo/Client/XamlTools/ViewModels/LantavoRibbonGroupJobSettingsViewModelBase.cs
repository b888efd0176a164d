/*
 * Keeps a ribbon group's job settings in two-way sync with the current job item supplied by the
 * base class. Item changes reach JobItem_PropertyChanged and are copied into the bindable
 * properties. Property changes go back to the item through This_PropertyChanged, while
 * _updatingSetCount stops a count that came from the item from being written back. Count changes
 * are broadcast on the shared messenger, and a jump from one copy to several turns collation on.
 * The allowed secure printing modes come from user accounting and the feature manager and are
 * re-checked on each change, falling back to a permitted mode when the current one is no longer
 * allowed.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Derived classes must pass non-null controllers and must call Cleanup to detach the event
    /// handlers and messenger registrations the constructor sets up.
    /// </summary>
    public abstract class LantavoRibbonGroupJobSettingsViewModelBase : LantavoJobAwareViewModelBase
    {
        private readonly ILantavoUserAccountingController _userAccountingController;

        private readonly ILantavoClientSettingController<LantavoWpfClientSettingBase> _clientSettingController;

        /// <summary>
        /// True only while JobItem_PropertyChanged copies the item's count into SetCount, so that
        /// This_PropertyChanged does not push the same value back to the item.
        /// </summary>
        private bool _updatingSetCount;

        private readonly ILantavoFeatureManager _featureManager;

        private bool _setCollate;

        public const string SetCollatePropertyName = "SetCollate";

        private int _setCount;

        public const string SetCountPropertyName = "SetCount";

        private string _jobTitle;

        public const string JobTitlePropertyName = "JobTitle";

        private bool _enableCollate;

        public const string EnableCollatePropertyName = "EnableCollate";

        private bool _enabledSetCount;

        public const string EnabledSetCountPropertyName = "EnabledSetCount";

        private bool _enableJobItemSettings;

        public const string EnableJobItemSettingsPropertyName = "EnableJobItemSettings";

        private bool _doPrintJobSeparator;

        public const string DoPrintJobSeparatorPropertyName = "DoPrintJobSeparator";

        private bool _doPrintSetSeparator;

        public const string DoPrintSetSeparatorPropertyName = "DoPrintSetSeparator";

        private LantavoSecurePrintingMode _securePrintingMode;

        public const string SecurePrintingModePropertyName = "SecurePrintingMode";

        private string _securePrintingToken;

        public const string SecurePrintingTokenPropertyName = "SecurePrintingToken";

        private bool _allowSecurityModeNone;

        public const string AllowSecurityModeNonePropertyName = "AllowSecurityModeNone";

        private bool _allowSecurityModeRequireUser;

        public const string AllowSecurityModeRequireUserPropertyName = "AllowSecurityModeRequireUser";

        /// <summary>
        /// Created lazily by the SetSecurePrintingModeCommand getter.
        /// </summary>
        private RelayCommand<LantavoSecurePrintingMode> _setSecurePrintingModeCommand;

        public bool SetCollate
        {
            get
            {
                return _setCollate;
            }
            set
            {
                if (_setCollate != value)
                {
                    _setCollate = value;
                    OnPropertyChanged(SetCollatePropertyName);
                }
            }
        }

        public int SetCount
        {
            get
            {
                return _setCount;
            }
            set
            {
                if (_setCount != value)
                {
                    // The old value is kept so the message can report the transition and not just
                    // the new count.
                    int oldSetCount = _setCount;
                    _setCount = value;
                    OnPropertyChanged(SetCountPropertyName);
                    // The default messenger delivers this to every registered instance of this
                    // class, this one included; for example, going from 1 to 3 makes
                    // HandleMessageObject turn SetCollate on.
                    WeakReferenceMessenger.Default.Send(new LantavoSetCountMessageObject(oldSetCount, _setCount));
                }
            }
        }

        public string JobTitle
        {
            get
            {
                return _jobTitle;
            }
            set
            {
                if (_jobTitle != value)
                {
                    _jobTitle = value;
                    OnPropertyChanged(JobTitlePropertyName);
                }
            }
        }

        /// <summary>
        /// Set only inside this class: true when the current item's SetCount is above 1, so a count
        /// of 2 gives true and a count of 1 gives false; it is false when no item is current.
        /// </summary>
        public bool EnableCollate
        {
            get
            {
                return _enableCollate;
            }
            private set
            {
                if (_enableCollate != value)
                {
                    _enableCollate = value;
                    OnPropertyChanged(EnableCollatePropertyName);
                }
            }
        }

        /// <summary>
        /// True while a job item is current; ResetOwnProperties clears it.
        /// </summary>
        public bool EnabledSetCount
        {
            get
            {
                return _enabledSetCount;
            }
            private set
            {
                if (_enabledSetCount != value)
                {
                    _enabledSetCount = value;
                    OnPropertyChanged(EnabledSetCountPropertyName);
                }
            }
        }

        /// <summary>
        /// True while a job item is current; ResetOwnProperties clears it.
        /// </summary>
        public bool EnableJobItemSettings
        {
            get
            {
                return _enableJobItemSettings;
            }
            private set
            {
                if (_enableJobItemSettings != value)
                {
                    _enableJobItemSettings = value;
                    OnPropertyChanged(EnableJobItemSettingsPropertyName);
                }
            }
        }

        public bool DoPrintJobSeparator
        {
            get
            {
                return _doPrintJobSeparator;
            }
            set
            {
                if (_doPrintJobSeparator != value)
                {
                    _doPrintJobSeparator = value;
                    OnPropertyChanged(DoPrintJobSeparatorPropertyName);
                }
            }
        }

        public bool DoPrintSetSeparator
        {
            get
            {
                return _doPrintSetSeparator;
            }
            set
            {
                if (_doPrintSetSeparator != value)
                {
                    _doPrintSetSeparator = value;
                    OnPropertyChanged(DoPrintSetSeparatorPropertyName);
                }
            }
        }

        public LantavoSecurePrintingMode SecurePrintingMode
        {
            get
            {
                return _securePrintingMode;
            }
            set
            {
                if (_securePrintingMode != value)
                {
                    _securePrintingMode = value;
                    OnPropertyChanged(SecurePrintingModePropertyName);
                }
            }
        }

        public string SecurePrintingToken
        {
            get
            {
                return _securePrintingToken;
            }
            set
            {
                if (_securePrintingToken != value)
                {
                    _securePrintingToken = value;
                    OnPropertyChanged(SecurePrintingTokenPropertyName);
                }
            }
        }

        /// <summary>
        /// Mirrors whether user accounting lists None among the allowed modes;
        /// AdjustSecurePrintingModeIfNeeded uses it to choose a fallback.
        /// </summary>
        public bool AllowSecurityModeNone
        {
            get
            {
                return _allowSecurityModeNone;
            }

            private set
            {
                if (value != _allowSecurityModeNone)
                {
                    _allowSecurityModeNone = value;
                    OnPropertyChanged(AllowSecurityModeNonePropertyName);
                }
            }
        }

        /// <summary>
        /// Holds the result of DetermineAllowSecurityModeRequireUser and is refreshed when the
        /// allowed modes or the features change.
        /// </summary>
        public bool AllowSecurityModeRequireUser
        {
            get
            {
                return _allowSecurityModeRequireUser;
            }

            private set
            {
                if (value != _allowSecurityModeRequireUser)
                {
                    _allowSecurityModeRequireUser = value;
                    OnPropertyChanged(AllowSecurityModeRequireUserPropertyName);
                }
            }
        }

        public RelayCommand<LantavoSecurePrintingMode> SetSecurePrintingModeCommand
        {
            get
            {
                // Built on first access, and later reads return the same instance. It passes
                // askForPinIfNeeded as true, so choosing RequirePin can send a PIN request, and
                // exceptions are traced instead of propagating.
                return _setSecurePrintingModeCommand ??
                       (_setSecurePrintingModeCommand = new RelayCommand<LantavoSecurePrintingMode>(
                           x =>
                           {
                               try
                               {
                                   DoSetSecurePrintingMode(x, true);
                               }
                               catch (Exception ex)
                               {
                                   LantavoTracer.TraceException(ex);
                               }
                           }));
            }
        }

        protected LantavoRibbonGroupJobSettingsViewModelBase(ILantavoJobItemsController jobItemsController,
            ILantavoUserAccountingController userAccountingController,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoFeatureManager featureManager)
            : base(jobItemsController)
        {
            // Each dependency is required, and a null one throws before any handler is attached.
            _userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));
            _clientSettingController = clientSettingController ?? throw new ArgumentNullException(nameof(clientSettingController));
            _featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));

            _clientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
            _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;

            WeakReferenceMessenger.Default.Register<LantavoAskUserForStringMessageObject>(this, (r, m) => HandleMessageObject(m));

            // The reset runs before This_PropertyChanged and the set-count registration are
            // attached, so the initial SetCount change from 0 to 1 is neither pushed to a job item
            // nor handled here.
            ResetOwnProperties();

            _userAccountingController.AllowedSecurePrintingModes.CollectionChanged += AllowedSecurePrintingModes_CollectionChanged;
            // The backing fields are written directly, so no PropertyChanged is raised for these
            // flags during construction.
            _allowSecurityModeNone = _userAccountingController.AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.None);
            _allowSecurityModeRequireUser = DetermineAllowSecurityModeRequireUser();

            // Attached only after the initial values are in place; from here on, property changes
            // are mirrored to the current job item.
            PropertyChanged += This_PropertyChanged;

            WeakReferenceMessenger.Default.Register<LantavoSetCountMessageObject>(
                this,
                (recipient, message) =>  HandleMessageObject(message));
        }

        /// <summary>
        /// Feature changes can switch HoldJobsForUserLogin, so the RequireUser permission is
        /// recomputed on the dispatcher at normal priority and the mode is adjusted if it became
        /// forbidden. The try/catch keeps a failure from escaping this async void handler.
        /// </summary>
        private async void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            try
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        AllowSecurityModeRequireUser = DetermineAllowSecurityModeRequireUser();
                        AdjustSecurePrintingModeIfNeeded();
                    })
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only FileImportMode matters here; it re-applies the reverse order flag to the
                // current job item.
                if (e.PropertyName == nameof(LantavoWpfClientSettingBase.FileImportMode))
                {
                    UpdateJobItemImportOrderFromClientSettingImportMode();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private async void AllowedSecurePrintingModes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(
                          () =>
                              {
                                  // Both permissions are recomputed before
                                  // AdjustSecurePrintingModeIfNeeded runs, because it reads these
                                  // fresh flags to pick a fallback.
                                  AllowSecurityModeNone = _userAccountingController
                                      .AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.None);

                                  AllowSecurityModeRequireUser = DetermineAllowSecurityModeRequireUser();
                                  AdjustSecurePrintingModeIfNeeded();
                              })
                      .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Copies the one changed property from the job item into this view model, then refreshes
        /// the enable flags.
        /// </summary>
        private void JobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CurrentJobItem == null)
            {
                return;
            }

            try
            {
                if (e.PropertyName == SetCollatePropertyName)
                {
                    SetCollate = CurrentJobItem.SetCollate;
                }
                else if (e.PropertyName == SetCountPropertyName)
                {
                    // The flag marks the count as coming from the item, so This_PropertyChanged
                    // skips the write-back. The set-count message still goes out, so a change from
                    // 1 to 3 on the item still turns SetCollate on, and that collate value is
                    // pushed back to the item.
                    _updatingSetCount = true;
                    SetCount = CurrentJobItem.SetCount;
                    _updatingSetCount = false;
                }
                else if (e.PropertyName == JobTitlePropertyName)
                {
                    JobTitle = CurrentJobItem.JobTitle;
                }
                else if (e.PropertyName == DoPrintJobSeparatorPropertyName)
                {
                    DoPrintJobSeparator = CurrentJobItem.DoPrintJobSeparator;
                }
                else if (e.PropertyName == DoPrintSetSeparatorPropertyName)
                {
                    DoPrintSetSeparator = CurrentJobItem.DoPrintSetSeparator;
                }
                else if (e.PropertyName == SecurePrintingModePropertyName)
                {
                    SecurePrintingMode = CurrentJobItem.SecurePrintingMode;
                }
                else if (e.PropertyName == SecurePrintingTokenPropertyName)
                {
                    SecurePrintingToken = CurrentJobItem.SecurePrintingToken;
                }

                // Recomputed after any item property change, whichever property it was; for
                // example, SetCount 3 gives true and SetCount 1 gives false.
                EnableCollate = CurrentJobItem.SetCount > 1;
                EnabledSetCount = true;
                EnableJobItemSettings = true;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Pushes the changed property to the current job item and does nothing when no item is
        /// current.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (CurrentJobItem != null)
                {
                    if (e.PropertyName == SetCollatePropertyName)
                    {
                        CurrentJobItem.SetCollate = SetCollate;
                    }
                    else if (e.PropertyName == SetCountPropertyName)
                    {
                        // Skipped when the count was copied from the item itself.
                        if (!_updatingSetCount)
                        {
                            // The count is written on a thread-pool thread, then an update message
                            // announces a ParentRelatedValueChange for the job's key.
                            Task.Run(
                                () =>
                                    {
                                        CurrentJobItem.SetCount = SetCount;
                                        WeakReferenceMessenger.Default.Send(
                                            new LantavoUpdateViewModelJobMessageObject(
                                                CurrentJobItem.JobKey,
                                                LantavoJobChangeCategory.ParentRelatedValueChange));
                                    });
                        }
                    }
                    else if (e.PropertyName == JobTitlePropertyName)
                    {
                        CurrentJobItem.JobTitle = JobTitle;
                    }
                    else if (e.PropertyName == DoPrintJobSeparatorPropertyName)
                    {
                        CurrentJobItem.DoPrintJobSeparator = DoPrintJobSeparator;
                    }
                    else if (e.PropertyName == DoPrintSetSeparatorPropertyName)
                    {
                        CurrentJobItem.DoPrintSetSeparator = DoPrintSetSeparator;
                    }
                    else if (e.PropertyName == SecurePrintingTokenPropertyName)
                    {
                        CurrentJobItem.SecurePrintingToken = SecurePrintingToken;
                    }
                    else if (e.PropertyName == SecurePrintingModePropertyName)
                    {
                        CurrentJobItem.SecurePrintingMode = SecurePrintingMode;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Turns collation on only when the count goes from exactly 1 to more than 1: a change from
        /// 1 to 4 sets it, but a change from 2 to 4 or from 0 to 1 does not. It never turns
        /// collation off.
        /// </summary>
        private void HandleMessageObject(LantavoSetCountMessageObject messageObject)
        {
            try
            {
                if ((messageObject.OldSetCount == 1) && (messageObject.NewSetCount > 1))
                {
                    SetCollate = true;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HandleMessageObject(LantavoAskUserForStringMessageObject messageObject)
        {
            try
            {
                // Accepts only replies, not requests, of type PrintingPin that carry no Tag.
                if ((messageObject == null) || messageObject.IsRequest
                    || (messageObject.RequestType != LantavoAskUserForStringRequestType.PrintingPin)
                    || (messageObject.Tag != null))
                {
                    return;
                }

                // An invalid reply leaves the current token unchanged.
                if (messageObject.IsValid)
                {
                    SecurePrintingToken = messageObject.RequestedString;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// RequireUser is allowed only if user accounting lists it and either no claim set is
        /// loaded (null or empty) or HoldJobsForUserLogin is active. For example, a listed mode
        /// with a claim set that lacks that feature gives false.
        /// </summary>
        private bool DetermineAllowSecurityModeRequireUser()
        {
            return _userAccountingController.AllowedSecurePrintingModes.Contains(LantavoSecurePrintingMode.RequireUser)
                   && (string.IsNullOrEmpty(_featureManager.CurrentClaimSet)
                   || _featureManager.FeatureActive("HoldJobsForUserLogin"));
        }

        /// <summary>
        /// Falls back without prompting for a PIN. A RequireUser mode that is no longer allowed
        /// becomes None when None is allowed, otherwise RequirePin, and a forbidden None becomes
        /// RequirePin. RequirePin itself is never changed here.
        /// </summary>
        private void AdjustSecurePrintingModeIfNeeded()
        {
            if ((SecurePrintingMode == LantavoSecurePrintingMode.RequireUser) && (!AllowSecurityModeRequireUser))
            {
                if (AllowSecurityModeNone)
                {
                    DoSetSecurePrintingMode(LantavoSecurePrintingMode.None, false);
                }
                else
                {
                    DoSetSecurePrintingMode(LantavoSecurePrintingMode.RequirePin, false);
                }
            }
            else if ((SecurePrintingMode == LantavoSecurePrintingMode.None) && (!AllowSecurityModeNone))
            {
                DoSetSecurePrintingMode(LantavoSecurePrintingMode.RequirePin, false);
            }
        }

        private void DoSetSecurePrintingMode(LantavoSecurePrintingMode value, bool askForPinIfNeeded)
        {
            // Only RequirePin with askForPinIfNeeded sends a PIN request carrying the current
            // token. The mode switches only if the token is non-empty once Send returns, so with
            // no earlier token and no valid reply the mode stays as it was.
            if (value == LantavoSecurePrintingMode.RequirePin)
            {
                if (askForPinIfNeeded)
                {
                    WeakReferenceMessenger.Default.Send(
                        new LantavoAskUserForStringMessageObject(
                            LantavoAskUserForStringRequestType.PrintingPin,
                            null,
                            SecurePrintingToken));
                    if (!string.IsNullOrEmpty(SecurePrintingToken))
                    {
                        SecurePrintingMode = value;
                    }
                }
                else
                {
                    SecurePrintingMode = value;
                }
            }
            else
            {
                // Every other mode clears the token, so a token is kept only together with
                // RequirePin.
                SecurePrintingMode = value;
                SecurePrintingToken = string.Empty;
            }
        }

        /// <summary>
        /// These are the values shown when no job item is current. Nothing is written to an item,
        /// because This_PropertyChanged returns early without one and is not yet attached during
        /// construction.
        /// </summary>
        private void ResetOwnProperties()
        {
            SetCollate = false;
            SetCount = 1;
            JobTitle = string.Empty;
            EnableCollate = false;
            EnabledSetCount = false;
            EnableJobItemSettings = false;
            SecurePrintingToken = string.Empty;
            SecurePrintingMode = LantavoSecurePrintingMode.None;
        }

        private void UpdateJobItemImportOrderFromClientSettingImportMode()
        {
            var importMode = _clientSettingController.ClientSetting.FileImportMode;
            // The Reverse flag decides the item's job order: a mode containing Reverse gives true.
            // Nothing happens when no item is current.
            var reversed = importMode.HasFlag(LantavoFileImportMode.Reverse);
            CurrentJobItem?.SetReverseJobOrder(reversed);
        }

        protected override void UnregisterJobItem(LantavoJobItem jobItem)
        {
            if (jobItem != null)
            {
                // The handler is detached before the base class runs its own unregistration.
                jobItem.PropertyChanged -= JobItem_PropertyChanged;
            }

            base.UnregisterJobItem(jobItem);
        }

        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            if (jobItem != null)
            {
                // The handler is attached before the base class runs its own registration.
                jobItem.PropertyChanged += JobItem_PropertyChanged;
            }

            base.RegisterJobItem(jobItem);
        }

        protected override void HandleJobItemChanged()
        {
            // Loads every setting from the new item, or resets them all when no item is current,
            // before the base class handles the change.
            if (CurrentJobItem != null)
            {
                CurrentJobItem.PropertyChanged += JobItem_PropertyChanged;

                // This_PropertyChanged is detached around the count, so copying it from the item
                // does not start the background write-back; the set-count message is still sent.
                PropertyChanged -= This_PropertyChanged;
                SetCount = CurrentJobItem.SetCount;
                PropertyChanged += This_PropertyChanged;

                // SetCollate is read after SetCount, so the item's own value overrides any
                // collation the count message just switched on.
                SetCollate = CurrentJobItem.SetCollate;
                JobTitle = CurrentJobItem.JobTitle;
                EnableCollate = CurrentJobItem.SetCount > 1;
                EnabledSetCount = true;
                EnableJobItemSettings = true;
                DoPrintJobSeparator = CurrentJobItem.DoPrintJobSeparator;
                DoPrintSetSeparator = CurrentJobItem.DoPrintSetSeparator;
                SecurePrintingToken = CurrentJobItem.SecurePrintingToken;
                SecurePrintingMode = CurrentJobItem.SecurePrintingMode;

                // Applies the current import mode's reverse flag to the newly selected item.
                UpdateJobItemImportOrderFromClientSettingImportMode();
            }
            else
            {
                ResetOwnProperties();
            }

            base.HandleJobItemChanged();
        }

        public override void Cleanup()
        {
            // Detaches the handlers and messenger registrations made in the constructor before the
            // base cleanup runs.
            if (_userAccountingController != null)
            {
                _userAccountingController.AllowedSecurePrintingModes.CollectionChanged -= AllowedSecurePrintingModes_CollectionChanged;
            }

            if (_clientSettingController != null)
            {
                _clientSettingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;
            }

            if (_featureManager != null)
            {
                _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
            }

            PropertyChanged -= This_PropertyChanged;

            WeakReferenceMessenger.Default.Unregister<LantavoAskUserForStringMessageObject>(this);
            WeakReferenceMessenger.Default.Unregister<LantavoSetCountMessageObject>(this);
            WeakReferenceMessenger.Default
                .Unregister<CommunityToolkit.Mvvm.Messaging.Messages.PropertyChangedMessage<int>>(this);

            base.Cleanup();
        }
    }
}
