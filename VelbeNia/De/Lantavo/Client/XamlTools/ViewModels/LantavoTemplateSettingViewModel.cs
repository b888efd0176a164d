using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.Models;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public class LantavoTemplateSettingViewModel : LantavoControlViewModel
    {
        public const string UsedPrintTemplatePropertyName = "UsedPrintTemplate";

        public const string UsedCopyTemplatePropertyName = "UsedCopyTemplate";

        public const string UsedScanTemplatePropertyName = "UsedScanTemplate";

        /// <summary>
        /// The provider of the templates (user template source)
        /// </summary>
        private readonly ILantavoJobTemplateSubsetProvider _jobTemplateSubsetProvider;

        /// <summary>
        /// The setting controller. Responsible for persistent storage of the settings.
        /// </summary>
        private readonly ILantavoClientSettingController<LantavoWpfClientSettingBase> _settingController;

        /// <summary>
        /// The clone of the ConnectionSetting of the settings.
        /// </summary>
        private readonly LantavoClientConnectionSetting _connectionSetting;

        /// <summary>
        /// The connection controller gives information about the online state.
        /// </summary>
        private readonly ILantavoConnectionController _connectionController;

        /// <summary>
        /// The authentication provider gives information about the authenticated user.
        /// This is a relicite of a time when templates were differentiated by user.
        /// </summary>
        private readonly ILantavoAuthenticationProvider _authenticationProvider;

        /// <summary>
        /// Template for the standard template (Command Template_Machine_Default).
        /// </summary>
        private readonly LantavoJobTemplateSubset _templateMachineDefault;

        /// <summary>
        /// Template for the standard template (Command Template_LastJob).
        /// </summary>
        private readonly LantavoJobTemplateSubset _templateLastJob;

        /// <summary>
        /// The template setting for the print jobs
        /// </summary>
        private readonly LantavoClientTemplateSetting _workingPrintTemplateSetting;

        /// <summary>
        /// The template setting for the scan jobs
        /// </summary>
        private readonly LantavoClientTemplateSetting _workingScanTemplateSetting;

        /// <summary>
        /// The template setting for the copy jobs
        /// </summary>
        private readonly LantavoClientTemplateSetting _workingCopyTemplateSetting;

        /// <summary>
        /// The source of the templates for print.
        /// </summary>
        public LantavoObservableCollection<LantavoJobTemplateSubset> AvailablePrintTemplates { get; }

        /// <summary>
        /// The source of the templates for copy.
        /// </summary>
        public LantavoObservableCollection<LantavoJobTemplateSubset> AvailableCopyTemplates { get; }

        /// <summary>
        /// The source of the templates for scan.
        /// </summary>
        public LantavoObservableCollection<LantavoJobTemplateSubset> AvailableScanTemplates { get; }

        /// <summary>
        /// The template for print jobs selected by the user.
        /// </summary>
        private LantavoJobTemplateSubset _usedPrintTemplate;
        /// <summary>
        /// The template for print jobs selected by the user.
        /// </summary>
        public LantavoJobTemplateSubset UsedPrintTemplate
        {
            get
            {
                return _usedPrintTemplate;
            }

            set
            {
                if (value != _usedPrintTemplate)
                {
                    _usedPrintTemplate = value;
                    OnPropertyChanged(UsedPrintTemplatePropertyName);
                }
            }
        }

        /// <summary>
        /// The template for copy jobs selected by the user.
        /// </summary>
        private LantavoJobTemplateSubset _usedCopyTemplate;
        /// <summary>
        /// The template for copy jobs selected by the user.
        /// </summary>
        public LantavoJobTemplateSubset UsedCopyTemplate
        {
            get
            {
                return _usedCopyTemplate;
            }

            set
            {
                if (value != _usedCopyTemplate)
                {
                    _usedCopyTemplate = value;
                    OnPropertyChanged(UsedCopyTemplatePropertyName);
                }
            }
        }

        /// <summary>
        /// The template for scan jobs selected by the user.
        /// </summary>
        private LantavoJobTemplateSubset _usedScanTemplate;
        /// <summary>
        /// The template for scan jobs selected by the user.
        /// </summary>
        public LantavoJobTemplateSubset UsedScanTemplate
        {
            get
            {
                return _usedScanTemplate;
            }

            set
            {
                if (value != _usedScanTemplate)
                {
                    _usedScanTemplate = value;
                    OnPropertyChanged(UsedScanTemplatePropertyName);
                }
            }
        }

        [Inject]
        public LantavoTemplateSettingViewModel(
            ILantavoJobTemplateSubsetProvider jobTemplateSubsetProvider,
            ILantavoConnectionController connectionController,
            ILantavoAuthenticationProvider authenticationProvider,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> settingController)
        {
            _jobTemplateSubsetProvider = jobTemplateSubsetProvider ??
                                         throw new ArgumentNullException(nameof(jobTemplateSubsetProvider));
            _settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
            // The two standard entries get random ids, so they never match a stored id. They are
            // recognised by reference in SetUsedTemplateToTemplateSetting and by template type in
            // GetCurrentTemplate.
            _templateMachineDefault = new(Guid.NewGuid(), string.Empty, "KipSysKDefault", LantavoTemplateType.MachineDefault);
            _templateLastJob = new(Guid.NewGuid(), string.Empty, "KipSysKLastJob", LantavoTemplateType.LastJob);
            // Display names are set before the entries go into the lists and are set again on
            // every culture change.
            SetStandardTemplateNames();
            AvailablePrintTemplates = new LantavoObservableCollection<LantavoJobTemplateSubset>
            {
                _templateMachineDefault,
                _templateLastJob
            };
            AvailableCopyTemplates = new LantavoObservableCollection<LantavoJobTemplateSubset>
            {
                _templateMachineDefault,
                _templateLastJob
            };
            AvailableScanTemplates = new LantavoObservableCollection<LantavoJobTemplateSubset>
            {
                _templateMachineDefault,
                _templateLastJob
            };

            // The handler is subscribed before the initial fill. Each list starts with the two
            // standard entries, followed by the provider's templates matching that job type; print
            // also accepts MachineTransferPrint templates.
            _jobTemplateSubsetProvider.JobTemplateSubsetsChanged += JobTemplateSubsetProvider_JobTemplateSubsetsChanged;
            AvailablePrintTemplates.AddRange(_jobTemplateSubsetProvider.JobTemplateSubsets.Where(x =>
                x.JobType.HasAny(LantavoJobTypes.HpKipPrint | LantavoJobTypes.MachineTransferPrint)));
            AvailableScanTemplates.AddRange(_jobTemplateSubsetProvider.JobTemplateSubsets.Where(x =>
                x.JobType.HasAny(LantavoJobTypes.HpKipScan)));
            AvailableCopyTemplates.AddRange(_jobTemplateSubsetProvider.JobTemplateSubsets.Where(x =>
                x.JobType.HasAny(LantavoJobTypes.HpKipCopy)));
            // All three start on the machine default. Through This_PropertyChanged this already
            // writes the working settings, but it happens before they are created, so the
            // handler's exception is traced and swallowed.
            UsedPrintTemplate = _templateMachineDefault;
            UsedScanTemplate = _templateMachineDefault;
            UsedCopyTemplate = _templateMachineDefault;

            _settingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
            PropertyChanged += This_PropertyChanged;
            _workingPrintTemplateSetting = new LantavoClientTemplateSetting(LantavoJobTypes.HpKipPrint);
            _workingPrintTemplateSetting.PropertyChanged += WorkingTemplateSetting_PropertyChanged;
            _workingScanTemplateSetting = new LantavoClientTemplateSetting(LantavoJobTypes.HpKipScan);
            _workingScanTemplateSetting.PropertyChanged += WorkingTemplateSetting_PropertyChanged;
            _workingCopyTemplateSetting = new LantavoClientTemplateSetting(LantavoJobTypes.HpKipCopy);
            _workingCopyTemplateSetting.PropertyChanged += WorkingTemplateSetting_PropertyChanged;

            // This is a private copy of the active connection setting; changes reach the stored
            // setting only through UpdateConnectionSetting. Subscribing before UpdateFrom lets a
            // collection change during the copy reload the working settings.
            _connectionSetting = new LantavoClientConnectionSetting();
            _connectionSetting.TemplateSettings.CollectionChanged += TemplateSettings_CollectionChanged;
            if (_settingController.ClientSetting.ActiveConnectionSetting != null)
                _connectionSetting.UpdateFrom(_settingController.ClientSetting.ActiveConnectionSetting);

            // A print entry is always ensured. Scan and copy entries are created on first
            // propagation in PropagateTemplateSettingToConnectionSetting.
            if (!_connectionSetting.TemplateSettings.Any(x => x.JobTypes.HasFlag(LantavoJobTypes.HpKipPrint)))
                _connectionSetting.TemplateSettings.Add(new LantavoClientTemplateSetting(LantavoJobTypes.HpKipPrint));

            // This runs after the working settings exist, so the selections are re-resolved from
            // them.
            RefreshAvailableTemplates();
            LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
        }

        private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a culture change renames the standard entries; other static properties are
                // ignored.
                if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
                    SetStandardTemplateNames();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Event handler for when the templates change (e.g. user logs off, templates cease to exist).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void JobTemplateSubsetProvider_JobTemplateSubsetsChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                // Template changes are ignored unless a user is logged on and authenticated. This
                // keeps a logoff, which empties the provider's list, from resetting stored user
                // selections to MachineDefault.
                if (_connectionController.IsLoggedOn && _authenticationProvider.Authentication != null)
                {
                    // Order matters: the lists are rebuilt first, the stored settings are reloaded
                    // next, and only then are user templates that no longer exist in the fresh
                    // lists reset to MachineDefault.
                    RefreshAvailableTemplates();
                    RefreshWorkingTemplateSettingFromClientSetting();
                    CheckTemplateSettingForInvalidUserTemplate(_workingPrintTemplateSetting,
                        AvailablePrintTemplates);
                    CheckTemplateSettingForInvalidUserTemplate(_workingScanTemplateSetting,
                        AvailableScanTemplates);
                    CheckTemplateSettingForInvalidUserTemplate(_workingCopyTemplateSetting,
                        AvailableCopyTemplates);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void TemplateSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                RefreshWorkingTemplateSettingFromClientSetting();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Captures change to the ClientSetting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The event arguments.</param>
        private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of the active connection refreshes the local copy. A null active
                // connection keeps the previous copy.
                if (e.PropertyName == nameof(_settingController.ClientSetting.ActiveConnectionSetting))
                {
                    if (_settingController.ClientSetting.ActiveConnectionSetting != null)
                        _connectionSetting.UpdateFrom(_settingController.ClientSetting.ActiveConnectionSetting);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Captures changes to the <see cref="LantavoClientTemplateSetting.NewJobTemplateId" />
        /// and <see cref="LantavoClientTemplateSetting.NewJobTemplateType" />
        /// of the workingTemplateSetting.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The event arguments.</param>
        private void WorkingTemplateSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A type change re-resolves all three selections, since the sender is not checked.
                // With type UserTemplate and an id not yet set, the result can be null, which
                // This_PropertyChanged ignores.
                if (e.PropertyName == nameof(LantavoClientTemplateSetting.NewJobTemplateType))
                {
                    UsedPrintTemplate = GetCurrentTemplate(_workingPrintTemplateSetting, AvailablePrintTemplates);
                    UsedScanTemplate = GetCurrentTemplate(_workingScanTemplateSetting, AvailableScanTemplates);
                    UsedCopyTemplate = GetCurrentTemplate(_workingCopyTemplateSetting, AvailableCopyTemplates);
                }

                // An id change only re-resolves selections whose type is UserTemplate.
                // FirstOrDefault returns null when the id is not offered, and a null selection is
                // never propagated.
                if (e.PropertyName == nameof(LantavoClientTemplateSetting.NewJobTemplateId))
                {
                    if (_workingPrintTemplateSetting.NewJobTemplateType == LantavoTemplateType.UserTemplate)
                        UsedPrintTemplate = AvailablePrintTemplates.FirstOrDefault(x => x.Id == _workingPrintTemplateSetting.NewJobTemplateId);
                    if (_workingCopyTemplateSetting.NewJobTemplateType == LantavoTemplateType.UserTemplate)
                        UsedCopyTemplate = AvailableCopyTemplates.FirstOrDefault(x => x.Id == _workingCopyTemplateSetting.NewJobTemplateId);
                    if (_workingScanTemplateSetting.NewJobTemplateType == LantavoTemplateType.UserTemplate)
                        UsedScanTemplate = AvailableScanTemplates.FirstOrDefault(x => x.Id == _workingScanTemplateSetting.NewJobTemplateId);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Base reaction to the UsedPrintTemplate, UsedCopyTemplate and UsedScanTemplate property changes.
        /// This is where the settings are propagated to the ClientSetting and the
        /// parsistency of the settings is initiated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="changedEventArgs"></param>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs changedEventArgs)
        {
            try
            {
                bool changed = false;
                if (changedEventArgs.PropertyName == UsedPrintTemplatePropertyName)
                {
                    if (UsedPrintTemplate != null)
                    {
                        SetUsedTemplateToTemplateSetting(_workingPrintTemplateSetting, UsedPrintTemplate);
                        // While the server is offline a print selection only updates the working
                        // setting, leaves the connection setting untouched and is not saved. Scan
                        // below has no such check and always propagates.
                        if (!_connectionController.ServerType.IsOffline())
                        {
                            PropagateTemplateSettingToConnectionSetting(_workingPrintTemplateSetting,
                                LantavoJobTypes.HpKipPrint);
                            changed = true;
                        }
                    }
                }
                else if (changedEventArgs.PropertyName == UsedScanTemplatePropertyName)
                {
                    if (UsedScanTemplate != null)
                    {
                        SetUsedTemplateToTemplateSetting(_workingScanTemplateSetting, UsedScanTemplate);
                        PropagateTemplateSettingToConnectionSetting(_workingScanTemplateSetting,
                            LantavoJobTypes.HpKipScan);
                        changed = true;
                    }
                }
                else if (changedEventArgs.PropertyName == UsedCopyTemplatePropertyName)
                {
                    if (UsedCopyTemplate != null)
                    {
                        SetUsedTemplateToTemplateSetting(_workingCopyTemplateSetting, UsedCopyTemplate);
                        if (!_connectionController.ServerType.IsOffline())
                        {
                            PropagateTemplateSettingToConnectionSetting(_workingCopyTemplateSetting,
                                LantavoJobTypes.HpKipCopy);
                            changed = true;
                        }
                    }
                }

                // The non-short-circuit & evaluates both operands; the result is the same as &&.
                // The settings are only persisted while logged on and only when a selection was
                // actually propagated.
                if (_connectionController.IsLoggedOn & changed)
                {
                    //If we are logged on to a server and there was some change to the template settings, store it.
                    _settingController.ClientSetting.UpdateConnectionSetting(_connectionSetting);
                    _settingController.BackupClientSetting();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void SetStandardTemplateNames()
        {
            _templateMachineDefault.DisplayName =
                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum(LantavoTemplateType.MachineDefault);
            _templateLastJob.DisplayName =
                LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForEnum(LantavoTemplateType.LastJob);
        }

        /// <summary>
        /// Refreshes the list of available templates for Print, Scan and Copy.
        /// </summary>
        private void RefreshAvailableTemplates()
        {
            RefreshAvailableTemplates(AvailablePrintTemplates, LantavoJobTypes.HpKipPrint | LantavoJobTypes.MachineTransferPrint);
            RefreshAvailableTemplates(AvailableScanTemplates, LantavoJobTypes.HpKipScan);
            RefreshAvailableTemplates(AvailableCopyTemplates, LantavoJobTypes.HpKipCopy);

            LantavoJobTemplateSubset usedJobTemplate =
                GetCurrentTemplate(_workingPrintTemplateSetting, AvailablePrintTemplates);
            // A null result, such as a user template that has disappeared, leaves the current
            // selection unchanged; CheckTemplateSettingForInvalidUserTemplate handles the reset.
            if (usedJobTemplate != null)
                UsedPrintTemplate = usedJobTemplate;

            usedJobTemplate =
                GetCurrentTemplate(_workingScanTemplateSetting, AvailableScanTemplates);
            if (usedJobTemplate != null)
                UsedScanTemplate = usedJobTemplate;

            usedJobTemplate =
                GetCurrentTemplate(_workingCopyTemplateSetting, AvailableCopyTemplates);
            if (usedJobTemplate != null)
                UsedCopyTemplate = usedJobTemplate;
        }

        /// <summary>
        /// Reads the new list of templates for a job type from the user manager.
        /// Updates the corresponding collection of the all templates.
        /// </summary>
        /// <param name="allTemplates">The collection of all templates for a job type situation.</param>
        /// <param name="jobTypes">The job types of the situation.</param>
        private void RefreshAvailableTemplates(LantavoObservableCollection<LantavoJobTemplateSubset> allTemplates,
            LantavoJobTypes jobTypes)
        {
            // The list is rebuilt with the standard entries first and is merged by id, so existing
            // item instances, including the standard ones, keep their identity.
            List<LantavoJobTemplateSubset> currentSortedTemplates = new()
            {
                _templateMachineDefault,
                _templateLastJob
            };
            currentSortedTemplates.AddRange(_jobTemplateSubsetProvider.JobTemplateSubsets.Where(x =>
                x.JobType.HasAny(jobTypes)));
            // Merging by IdComparer instead of replacing the collection keeps bound selections
            // valid when a template still exists.
            allTemplates.UpdateCollectionFrom(currentSortedTemplates, LantavoJobTemplateSubset.IdComparer);
        }

        private static void CheckTemplateSettingForInvalidUserTemplate(LantavoClientTemplateSetting templateSetting,
            ObservableCollection<LantavoJobTemplateSubset> allTemplates)
        {
            // Only user templates can become invalid. Setting the type raises
            // WorkingTemplateSetting_PropertyChanged, which moves the selection to the machine
            // default.
            if (templateSetting.NewJobTemplateType == LantavoTemplateType.UserTemplate &&
                !allTemplates.Any(x => x.Id == templateSetting.NewJobTemplateId))
                templateSetting.NewJobTemplateType = LantavoTemplateType.MachineDefault;
        }

        /// <summary>
        /// Gets the <see cref="LantavoJobTemplateSubset" />, that is reresented by the setting NewJobTemplateType and
        /// the NewJobTemplateId of the LantavoClientTemplateSetting.
        /// </summary>
        /// <param name="workingTemplateSetting">LantavoClientTemplateSetting to be examined.</param>
        /// <param name="availableTemplates">List of actually available Templates</param>
        /// <returns>The LantavoJobTemplateSubset or null if not existing.</returns>
        private LantavoJobTemplateSubset GetCurrentTemplate(LantavoClientTemplateSetting workingTemplateSetting,
            IEnumerable<LantavoJobTemplateSubset> availableTemplates)
        {
            LantavoJobTemplateSubset currentTemplate = null;
            switch (workingTemplateSetting.NewJobTemplateType)
            {
                case LantavoTemplateType.MachineDefault:
                    currentTemplate = _templateMachineDefault;
                    break;
                case LantavoTemplateType.LastJob:
                    currentTemplate = _templateLastJob;
                    break;
                case LantavoTemplateType.UserTemplate:
                    // An empty id with type UserTemplate yields null rather than a match.
                    if (workingTemplateSetting.NewJobTemplateId != Guid.Empty)
                        currentTemplate = availableTemplates.FirstOrDefault(x =>
                            x.Id == workingTemplateSetting.NewJobTemplateId);
                    break;
                // An unknown type falls back to the machine default and is traced.
                default:
                    currentTemplate = _templateMachineDefault;
                    LantavoTracer.TraceThisCannotHappen("Invalid value of {0}: {1}",
                        nameof(LantavoClientTemplateSetting.NewJobTemplateType),
                        workingTemplateSetting.NewJobTemplateType);
                    break;
            }

            return currentTemplate;
        }

        /// <summary>
        /// Propagates the selected template into the NewJobTemplateId and NewJobTemplateTyp properties of
        /// the workingTemplateSetting.
        /// </summary>
        /// <param name="workingTemplateSetting">LantavoClientTemplateSetting to be written.</param>
        /// <param name="usedTemplate">LantavoJobTemplateSubset to be set.</param>
        private void SetUsedTemplateToTemplateSetting(LantavoClientTemplateSetting workingTemplateSetting,
            LantavoJobTemplateSubset usedTemplate)
        {
            try
            {
                // The handler is detached while the working setting is written, so writing type
                // and id here does not echo back into UsedXxxTemplate through
                // WorkingTemplateSetting_PropertyChanged; the finally block reattaches it even on
                // the early return for null.
                workingTemplateSetting.PropertyChanged -= WorkingTemplateSetting_PropertyChanged;
                LantavoTemplateType templateType = LantavoTemplateType.MachineDefault;
                Guid usedTemplateId = Guid.Empty;
                if (usedTemplate == null)
                    return;
                // The standard entries are compared by reference because their ids are random per
                // instance.
                if (usedTemplate == _templateLastJob)
                    templateType = LantavoTemplateType.LastJob;
                else if (usedTemplate == _templateMachineDefault)
                    templateType = LantavoTemplateType.MachineDefault;
                else if (usedTemplate != null)
                {
                    usedTemplateId = usedTemplate.Id;
                    templateType = LantavoTemplateType.UserTemplate;
                }

                // Type is written before id. A user template is identified by both values, and for
                // the standard templates the id is reset to Guid.Empty.
                workingTemplateSetting.NewJobTemplateType = templateType;
                workingTemplateSetting.NewJobTemplateId = usedTemplateId;
            }
            finally
            {
                workingTemplateSetting.PropertyChanged += WorkingTemplateSetting_PropertyChanged;
            }
        }

        /// <summary>
        /// Makes the ConnectionSetting equal to the workingTemplateSetting.
        /// </summary>
        /// <param name="workingTemplateSetting">The setting to be propagated.</param>
        /// <param name="jobTypes">The type of the job (hence of the to be used template).</param>
        private void PropagateTemplateSettingToConnectionSetting(LantavoClientTemplateSetting workingTemplateSetting,
            LantavoJobTypes jobTypes)
        {
            // The first entry whose flags contain the job type is used; if there is none, one is
            // created. The entry is updated in place.
            LantavoClientTemplateSetting existingSetting = _connectionSetting.TemplateSettings.FirstOrDefault(x =>
                x.JobTypes.HasFlag(jobTypes));
            if (existingSetting == null)
            {
                existingSetting = new LantavoClientTemplateSetting(jobTypes);
                existingSetting.UpdateFrom(workingTemplateSetting);
                _connectionSetting.TemplateSettings.Add(existingSetting);
            }

            existingSetting.UpdateFrom(workingTemplateSetting);
        }

        /// <summary>
        /// Makes the workingTemplateSetting equal to the ConnectionSetting.
        /// </summary>
        /// <param name="workingTemplateSetting">The setting to be filled.</param>
        /// <param name="jobTypes">The type of the job (hence of the to be used template).</param>
        private void UpdateTemplateSettingFromConnectionSetting(LantavoClientTemplateSetting workingTemplateSetting,
            LantavoJobTypes jobTypes)
        {
            LantavoClientTemplateSetting existingSetting = _connectionSetting.TemplateSettings.FirstOrDefault(x =>
                x.JobTypes.HasFlag(jobTypes));

            // If no stored entry exists for the job type, only the type is reset to MachineDefault
            // and the id keeps its previous value.
            if (existingSetting != null)
                workingTemplateSetting.UpdateFrom(existingSetting);
            else
                workingTemplateSetting.NewJobTemplateType = LantavoTemplateType.MachineDefault;
        }

        /// <summary>
        /// Transportic the settings from the ClientSetting to the templateSettings.
        /// </summary>
        private void RefreshWorkingTemplateSettingFromClientSetting()
        {
            try
            {
                // This_PropertyChanged is detached while the working settings are reloaded from
                // the connection setting, so values read from storage are not written straight
                // back into the connection setting and saved again.
                PropertyChanged -= This_PropertyChanged;
                UpdateTemplateSettingFromConnectionSetting(_workingPrintTemplateSetting,
                    LantavoJobTypes.HpKipPrint);
                UpdateTemplateSettingFromConnectionSetting(_workingScanTemplateSetting,
                    LantavoJobTypes.HpKipScan);
                UpdateTemplateSettingFromConnectionSetting(_workingCopyTemplateSetting,
                    LantavoJobTypes.HpKipCopy);
            }
            finally
            {
                PropertyChanged += This_PropertyChanged;
            }
        }

        public override void Cleanup()
        {
            _jobTemplateSubsetProvider.JobTemplateSubsetsChanged -= JobTemplateSubsetProvider_JobTemplateSubsetsChanged;
            _settingController.ClientSetting.PropertyChanged -= ClientSetting_PropertyChanged;
            // Handlers are detached so that the long-lived provider, settings and static
            // localization do not keep this instance alive.
            if (_connectionSetting != null)
            {
                _connectionSetting.TemplateSettings.CollectionChanged -= TemplateSettings_CollectionChanged;
            }

            LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
            base.Cleanup();
        }
    }
}
