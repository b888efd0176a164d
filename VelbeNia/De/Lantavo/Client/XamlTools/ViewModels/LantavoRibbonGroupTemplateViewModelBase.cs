/*
 * Enables and runs a ribbon group's commands for saving the current job as a template and applying
 * a stored template to the selected pages. Events from the job's file list, the template subset
 * provider, the feature manager, the selection holder and a scan setting validity checker all
 * queue recomputations on the dispatcher at normal priority. Those recomputations update the
 * private flags _canSaveTemplate and _canApplyTemplate, and the flags are then copied into the
 * bindable enabled properties. Saving takes two steps: the command only broadcasts a request for a
 * template name, and the reply comes back through the weak messenger into HandleMessageObject,
 * which asks the controller to create the template. Cleanup removes the handlers and the messenger
 * registration that the constructor added.
 */
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Documents.Controller;
using De.Lantavo.Common;
using De.Lantavo.Common.AssemblyExtensionAttribute;
using De.Lantavo.Common.GuestExtensionClasses;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using Infragistics.Controls.Editors;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;

#nullable enable

namespace De.Lantavo.Client.XamlTools.ViewModels
{    
    /// <summary>
    /// Derived classes pass in the dependencies through the protected constructor. CurrentJobItem,
    /// JobKey and JobItemsController come from the base class.
    /// </summary>
    public abstract class LantavoRibbonGroupTemplateViewModelBase : LantavoJobAwareViewModelBase
    {

        #region Fields

        private readonly ILantavoJobTemplateSubsetProvider _jobTemplateSubsetProvider;
        private readonly ILantavoAuthenticationProvider _authenticationProvider;
        private readonly ILantavoFeatureManager _featureManager;
        private readonly LantavoJobSelectedItemsHolder2 _selectedItemsHolder2;

        /// <summary>
        /// Holds the last value computed by TriggerUpdateSaveTemplate and is written only inside
        /// its dispatcher callback. SaveTemplateCommandEnabled mirrors this value.
        /// </summary>
        private bool _canSaveTemplate;
        private bool _canApplyTemplate;
        /// <summary>
        /// Checks the scan setting of a single selected job file. The save flag consults IsValid
        /// only while a ScanSetting is assigned.
        /// </summary>
        private readonly LantavoScanSettingValidityChecker _validityChecker;

        #endregion

        #region Commands

        private RelayCommand? _saveTemplateCommand;

        /// <summary>
        /// Command for saving the current job as a template.
        /// </summary>
        public RelayCommand SaveTemplateCommand =>
            _saveTemplateCommand ??= new RelayCommand(() =>
            {
                // Exceptions are traced instead of propagating out of the command invocation.
                try
                {
                    SaveTemplate();
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            });

        private bool _saveTemplateCommandEnabled;

        /// <summary>
        /// Command enabled state
        /// </summary>
        public bool SaveTemplateCommandEnabled
        {
            get { return _saveTemplateCommandEnabled; }
            private set
            {
                // The equality check means PropertyChanged is raised only on an actual change.
                if (_saveTemplateCommandEnabled != value)
                {
                    _saveTemplateCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        private void CalculateSaveTemplateCommandEnabled()
        {
            SaveTemplateCommandEnabled =_canSaveTemplate;
        }

        private RelayCommand<Guid>? _applyTemplateCommand;

        /// <summary>
        /// The command parameter is the id of the template that is applied to the currently
        /// selected items.
        /// </summary>
        public RelayCommand<Guid> ApplyTemplateCommand =>
            _applyTemplateCommand ??= new RelayCommand<Guid>(templateId =>
            {
                try
                {
                    ApplyTemplate(templateId);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            });

        private bool _applyTemplateCommandEnabled;

        /// <summary>
        /// Command enabled state
        /// </summary>
        public bool ApplyTemplateCommandEnabled
        {
            get { return _applyTemplateCommandEnabled; }
            private set
            {
                if (_applyTemplateCommandEnabled != value)
                {
                    _applyTemplateCommandEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        private void CalculateApplyTemplateCommandEnabled()
        {
            ApplyTemplateCommandEnabled = _canApplyTemplate;
        }

        #endregion

        #region Properties

        public ObservableCollection<LantavoJobTemplateSubset> AvailableTemplates { get; }

        /// <summary>
        /// True only when at least one template is listed and applying is allowed. The value is
        /// computed in UpdateApplyTemplatePossible.
        /// </summary>
        public bool ApplyTemplatePossible
        {
            get => _applyTemplatePossible;
            private set
            {
                if (_applyTemplatePossible == value)
                {
                    return;
                }

                _applyTemplatePossible = value;
                OnPropertyChanged(ApplyTemplatePossiblePropertyName);
            }
        }

        public const string ApplyTemplatePossiblePropertyName = nameof(ApplyTemplatePossible);

        private bool _applyTemplatePossible;

        #endregion

        #region Constructor

        protected LantavoRibbonGroupTemplateViewModelBase(ILantavoJobItemsController jobItemsController,
            ILantavoJobTemplateSubsetProvider jobTemplateSubsetProvider,
            ILantavoAuthenticationProvider authenticationProvider,
            ILantavoFeatureManager featureManager,
            ILantavoProviders providers)
            : base(jobItemsController)
        {
            // Each dependency is checked for null before any event subscription is made, so a
            // failed construction leaves no handlers attached.
            _jobTemplateSubsetProvider = jobTemplateSubsetProvider ?? throw new ArgumentNullException(nameof(jobTemplateSubsetProvider));
            _featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
            if (providers is null)
            {
                throw new ArgumentNullException(nameof(providers));
            }
            // providers is checked first so that its SelectedItemsHolder2 can be read. A missing
            // holder raises ArgumentException rather than ArgumentNullException.
            if (providers.SelectedItemsHolder2 is null)
            {
                throw new ArgumentException(
                    LantavoNewToolsPortable.ExceptionFormat("{0}.{1} is null", nameof(providers), nameof(providers.SelectedItemsHolder2)));
            }

            // The collection is created before the provider subscription, so
            // RefreshAvailableTemplates never sees it as null.
            AvailableTemplates = new ObservableCollection<LantavoJobTemplateSubset>();
            _jobTemplateSubsetProvider.JobTemplateSubsets.CollectionChanged += JobTemplateSubsets_CollectionChanged;

            _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;

            // The same message type carries both the outgoing request and the reply, so
            // HandleMessageObject has to filter what it receives.
            WeakReferenceMessenger.Default.Register<LantavoAskUserForStringMessageObject>(this, (r, m) => HandleMessageObject(m));

            _selectedItemsHolder2 = providers.SelectedItemsHolder2;
            _selectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;

            _validityChecker = new LantavoScanSettingValidityChecker();
            _validityChecker.PropertyChanged += ValidityChecker_PropertyChanged;
        }

        #endregion

        #region  Methodes

        /// <summary>
        /// With no current job, the list is emptied.
        /// </summary>
        private void RefreshAvailableTemplates()
        {
            if (CurrentJobItem is null)
            {
                AvailableTemplates.Clear();
                return;
            }

            // HasFlag requires every bit of the job's type to be set on the template. For example,
            // a template with type A|B matches a job of type B, but it does not match a job of
            // type A|C.
            AvailableTemplates.ClearAndAdd(_jobTemplateSubsetProvider.JobTemplateSubsets.Where(x => x.JobType.HasFlag(CurrentJobItem.JobType)));
        }

        private void HandleMessageObject(LantavoAskUserForStringMessageObject messageObject)
        {
            try
            {
                // The method returns when the message is null (null != false is true), when it is
                // a request (including the one SaveTemplate sends), or when its request type is
                // not TemplateName. Only replies for a template name continue past this point.
                if (messageObject?.IsRequest != false || messageObject.RequestType != LantavoAskUserForStringRequestType.TemplateName)
                {
                    return;
                }

                if (messageObject.IsValid)
                {
                    var save = true;

                    // The match is on DisplayName, but only among the templates filtered for the
                    // current job type. Any answer other than Yes cancels the save.
                    if (AvailableTemplates.Any(x => x.DisplayName == messageObject.RequestedString))
                    {
                        var messageBoxText = LantavoLocalization.Format(LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ConfirmTemplateOverwriteText"), messageObject.RequestedString);
                        var caption = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_ConfirmTemplateOverwrite");
                        if (MessageBox.Show(messageBoxText, caption, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            save = false;
                        }
                    }

                    if (save)
                    {
                        // A template is tied to a user only when an authenticated user exists and
                        // is not the guest SID. Otherwise userSid stays "-1" and
                        // createTemplateForUser stays false.
                        var createTemplateForUser = _authenticationProvider.Authentication?.User != null && _authenticationProvider.Authentication?.User.Sid != _authenticationProvider.UserSidGuest;
                        var userSid = "-1";
                        if (createTemplateForUser)
                        {
                            userSid = _authenticationProvider.Authentication.User.Sid;
                        }

                        var jobPage = _selectedItemsHolder2.SelectedItems.ElementAtOrDefault(0) as LantavoJobPage;
                        // If the first selected item is not a job page, or it belongs to the
                        // current job, the template is built from the job, with that page passed
                        // in (possibly null). A page from another job leads to the
                        // working-template path instead.
                        if (jobPage is null || jobPage.JobItem == CurrentJobItem)
                        {
                            JobItemsController.CreateTemplateFromJob(JobKey, messageObject.RequestedString, _selectedItemsHolder2.SelectedItems.ElementAtOrDefault(0) as LantavoJobPage, userSid, createTemplateForUser);
                        }
                        else
                        {
                            JobItemsController.CreateTemplateFromWorkingTemplate(JobKey, messageObject.RequestedString, userSid, createTemplateForUser);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only the request is sent here, with a null string. The name arrives later as a reply
        /// message.
        /// </summary>
        private static void SaveTemplate()
        {
            WeakReferenceMessenger.Default.Send(new LantavoAskUserForStringMessageObject(LantavoAskUserForStringRequestType.TemplateName, null));
        }

        /// <summary>
        /// Requires a current job that has at least one non-placeholder page, or a selection holder
        /// with children. For example, a job with only placeholder pages and no children yields
        /// false.
        /// </summary>
        private bool CanSaveOrApplyTemplate()
        {
            return CurrentJobItem != null
                && (CurrentJobItem.JobPages.Any(x => !x.IsPlaceholderItem)
                    || (_selectedItemsHolder2?.HasChildren ?? false));
        }

        private void TriggerUpdateSaveTemplate()
        {
            // The work runs later on the dispatcher, so the caller returns before the flag
            // changes.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // Saving also requires the "TemplateSetup" feature to be active.
                var newCanSaveTemplate = CanSaveOrApplyTemplate() && _featureManager.FeatureActive("TemplateSetup");
                // When no single job file is selected, ScanSetting is null and validity is not
                // taken into account.
                if (newCanSaveTemplate && _validityChecker.ScanSetting is not null)
                {
                    newCanSaveTemplate &= _validityChecker.IsValid;
                }

                //only assign if new value is distinct to avoid unnecessary collection changed events
                if (newCanSaveTemplate != _canSaveTemplate)
                {
                    _canSaveTemplate = newCanSaveTemplate;
                    CalculateSaveTemplateCommandEnabled();
                }
            });
        }


        private void TriggerUpdateApplyTemplate()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // Applying additionally requires the selection holder to be editable.
                var newCanApplyTemplate = CanSaveOrApplyTemplate() && _selectedItemsHolder2.IsEditable;

                //only assign if new value is distinct to avoid unnecessary collection changed events
                if (newCanApplyTemplate != _canApplyTemplate)
                {
                    _canApplyTemplate = newCanApplyTemplate;
                    CalculateApplyTemplateCommandEnabled();
                    // ApplyTemplatePossible is recomputed here only when the apply flag changes.
                    // Template list changes recompute it through their own paths.
                    UpdateApplyTemplatePossible();
                }
            });
        }

        private void ApplyTemplate(Guid templateId)
        {
            // Items that are not job pages become null entries in the sequence passed to the
            // controller.
            var jobPages = _selectedItemsHolder2.SelectedItems.Select(x => x as LantavoJobPage);
            JobItemsController.ApplyTemplate(JobKey, templateId, jobPages, true);

            // After applying, a struct-changed update is broadcast for the holder's job, and the
            // selection change is re-raised so that dependent views refresh.
            WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(_selectedItemsHolder2.JobId, LantavoJobChangeCategory.StructChanged));
            _selectedItemsHolder2.SendSelectedItemsChanged();
        }

        /// <summary>
        /// Both flags are recomputed and the template list is refreshed for the new job. The
        /// refresh and the possible-state update are queued together so that ApplyTemplatePossible
        /// uses the refreshed list.
        /// </summary>
        protected override void HandleJobItemChanged()
        {
            base.HandleJobItemChanged();

            TriggerUpdateSaveTemplate();
            TriggerUpdateApplyTemplate();

            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                RefreshAvailableTemplates();
                UpdateApplyTemplatePossible();
            });
        }

        /// <summary>
        /// Detaching from the outgoing job's files stops its changes from triggering recomputation
        /// here.
        /// </summary>
        protected override void UnregisterJobItem(LantavoJobItem? jobItem)
        {
            base.UnregisterJobItem(jobItem);
            if (jobItem != null)
            {
                jobItem.JobFiles.CollectionChanged -= JobFiles_CollectionChanged;
            }
        }

        /// <summary>
        /// Adding or removing files of the registered job recomputes both flags through
        /// JobFiles_CollectionChanged.
        /// </summary>
        protected override void RegisterJobItem(LantavoJobItem? jobItem)
        {
            base.RegisterJobItem(jobItem);
            if (jobItem != null)
            {
                jobItem.JobFiles.CollectionChanged += JobFiles_CollectionChanged;
            }
        }

        private void UpdateApplyTemplatePossible()
        {
            ApplyTemplatePossible = AvailableTemplates.Any() && _canApplyTemplate;
        }

        /// <summary>
        /// ScanSetting is assigned only when exactly one job page is selected. Zero or several
        /// selected pages clear it, which makes the save flag ignore validity.
        /// </summary>
        private void UpdateScanSettingValidityChecker()
        {
            var selectedJobFiles = _selectedItemsHolder2.SelectedJobPages.Select(x => x.JobFile);
            if (selectedJobFiles.Count() == 1)
            {
                // The null-conditional handles a selected page whose JobFile is null.
                _validityChecker.ScanSetting = selectedJobFiles.First()?.ScanSetting;
            }
            else
            {
                _validityChecker.ScanSetting = null;
            }
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Feature changes affect only the save flag, because only that flag checks
        /// "TemplateSetup".
        /// </summary>
        private void FeatureManager_FeaturesChanged(object? sender, EventArgs e)
        {
            try
            {
                TriggerUpdateSaveTemplate();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The handler is async void so that it can await the dispatcher work. Exceptions thrown by
        /// that work surface at the await and are traced here.
        /// </summary>
        private async void JobTemplateSubsets_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    RefreshAvailableTemplates();
                    UpdateApplyTemplatePossible();
                }).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                TriggerUpdateSaveTemplate();
                TriggerUpdateApplyTemplate();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SelectedItemsHolder2_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Editability affects only the apply flag. Any other property names fall
                    // through and are ignored.
                    case nameof(_selectedItemsHolder2.IsEditable):
                        TriggerUpdateApplyTemplate();
                        break;
                    case nameof(_selectedItemsHolder2.SelectedItems):
                        TriggerUpdateSaveTemplate();
                        TriggerUpdateApplyTemplate();
                        // When the checker update changes IsValid, ValidityChecker_PropertyChanged
                        // triggers the save recomputation again with the new validity.
                        LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateScanSettingValidityChecker);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ValidityChecker_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only IsValid matters here, because the save flag reads nothing else from the
                // checker.
                if (e.PropertyName == nameof(_validityChecker.IsValid))
                {
                    TriggerUpdateSaveTemplate();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        /// <summary>
        /// Removes the subscriptions and messenger registration made in the constructor before the
        /// base cleanup runs.
        /// </summary>
        public override void Cleanup()
        {
            if (_jobTemplateSubsetProvider != null && _jobTemplateSubsetProvider.JobTemplateSubsets != null)
            {
                _jobTemplateSubsetProvider.JobTemplateSubsets.CollectionChanged -= JobTemplateSubsets_CollectionChanged;
            }

            if (_featureManager != null)
            {
                _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
            }

            if (_validityChecker != null)
            {
                // ScanSetting is cleared so that the checker no longer holds a job file's setting.
                _validityChecker.ScanSetting = null;
                _validityChecker.PropertyChanged -= ValidityChecker_PropertyChanged;
            }

            // After this, replies for a template name are no longer handled by this instance.
            WeakReferenceMessenger.Default.Unregister<LantavoAskUserForStringMessageObject>(this);

            base.Cleanup();
        }
    }
}
