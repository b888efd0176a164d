/*
 * Tracks which job a view model works on and keeps three views of it in step: the job key, the job
 * info looked up for that key, and the job item and first working-template file taken from that
 * info. The key arrives in WeakReferenceMessenger active-key messages. A key change looks up the
 * info, and an info change writes its key back on the dispatcher. Controller add or remove events
 * for the current key, and property changes of the current info, refresh the derived values.
 * Derived classes hook in through the virtual Handle and Register methods.
 */
using System.ComponentModel;
using De.Lantavo.Client.Common.Controllers;
using System;
using System.Linq;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using static System.FormattableString;

namespace De.Lantavo.Client.XamlTools.ViewModels {
    public abstract class LantavoJobAwareViewModelBase : LantavoControlViewModel {
        public const string
            JobKeyPropertyName = "JobKey",
            CurrentJobItemPropertyName = "CurrentJobItem",
            CurrentJobInfoPropertyName = "CurrentJobInfo",
            WorkingFileTemplatePropertyName = "WorkingFileTemplate",
            HasJobItemPropertyName = "HasJobItem";

        private LantavoJobItem _currentJobItem = default;
        private ILantavoClientJobInfoReadOnly _currentJobInfo = default;
        private Guid _jobKey = Guid.Empty;
        private LantavoJobFile _workingFileTemplate = default;
        private bool _hasJobItem = default;

        protected ILantavoJobItemsController JobItemsController { get; }

        /// <summary>
        /// Setting the same key raises nothing, which is what ends the key and info round trip in
        /// This_PropertyChanged.
        /// </summary>
        protected Guid JobKey {
            get { return _jobKey; }
            set {
                if (_jobKey != value) {
                    _jobKey = value;
                    OnPropertyChanged(JobKeyPropertyName);
                }
            }
        }

        public LantavoJobItem CurrentJobItem {
            get { return _currentJobItem; }
            private set {
                if (_currentJobItem != value) {
                    _currentJobItem = value;
                    OnPropertyChanged(CurrentJobItemPropertyName);
                }
            }
        }

        public ILantavoClientJobInfoReadOnly CurrentJobInfo {
            get => _currentJobInfo;
            // The event is raised only after SetJobInfo has swapped subscriptions and refreshed
            // the job item and template, so listeners see matching derived values.
            set {
                if (_currentJobInfo != value) {
                    SetJobInfo(value);
                    OnPropertyChanged(CurrentJobInfoPropertyName);
                }
            }
        }

        public LantavoJobFile WorkingFileTemplate {
            get {
                return _workingFileTemplate;
            }
            set {
                if (_workingFileTemplate == value) {
                    return;
                }
                _workingFileTemplate = value;
                OnPropertyChanged(WorkingFileTemplatePropertyName);
            }
        }

        protected bool HasJobItem {
            get { return _hasJobItem; }
            private set {
                if (_hasJobItem != value) {
                    _hasJobItem = value;
                    OnPropertyChanged(HasJobItemPropertyName);
                }
            }
        }

        /// <summary>
        /// These values are assigned before This_PropertyChanged is attached and equal the
        /// defaults, so no lookup runs here.
        /// </summary>
        protected LantavoJobAwareViewModelBase(ILantavoJobItemsController jobItemsController) {
            this.JobItemsController = jobItemsController ?? throw new ArgumentNullException(nameof(jobItemsController));
            this.CurrentJobItem = null;
            this.CurrentJobInfo = null;
            this.JobKey = Guid.Empty;

            jobItemsController.JobInfoChanged += JobItemsController_JobInfoChanged;
            _jobKey = Guid.Empty;
            PropertyChanged += This_PropertyChanged;

            // The handler is registered before the query is sent, so an active-key message sent in
            // response already reaches this instance.
            WeakReferenceMessenger.Default.Register<LantavoActiveJobKeyMessageObject>(
                this, (r, m) => {
                    HandleActiveJobKeyChanged(m);
                });
            
            WeakReferenceMessenger.Default.Send(
                new LantavoQueryActiveJobKeyMessageObject());
        }

        protected virtual void HandleActiveJobKeyChanged(LantavoActiveJobKeyMessageObject messageObject) {
            if (messageObject is null){
                LantavoTracer.TraceError(Invariant($"{nameof(messageObject)} is null"));
            } else {
                try {
                    // The key is set on the dispatcher because its change event leads to a job
                    // info lookup and to updates of bound properties; the catch covers only the
                    // scheduling.
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                        JobKey = messageObject.JobKey;
                    });
                }
                catch (Exception ex) {
                    LantavoTracer.TraceException(ex);
                }            
            }
        }

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                switch(e.PropertyName) {
                    case JobKeyPropertyName:
                        // A lookup runs only when the current info is missing, has no key, or has
                        // another key. Example: the info holds K1 and the key becomes K2, so the
                        // info for K2 is looked up; its change sets JobKey to K2 again, which is
                        // equal, so the loop stops. If the lookup returns null, the key stays K2
                        // and CurrentJobInfo becomes null.
                        if ((CurrentJobInfo is null) ||
                            !CurrentJobInfo.JobKey.HasValue ||
                            (CurrentJobInfo.JobKey.Value != JobKey)) {

                            CurrentJobInfo = JobItemsController.GetJobInfoOrNullByKey(JobKey);
                        }
                        break;
                    case CurrentJobInfoPropertyName:
                        // Info without a key leaves JobKey unchanged; the key is written after
                        // this handler returns.
                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                            if (!(CurrentJobInfo is null)
                                && CurrentJobInfo.JobKey.HasValue) {
                                JobKey = CurrentJobInfo.JobKey.Value;
                            }
                        });
                        break;
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobInfo_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                switch(e.PropertyName) {
                    case nameof(ILantavoClientJobInfoReadOnly.JobItem):
                        // This uses CurrentJobInfo rather than the sender; SetJobInfo keeps only
                        // the current info subscribed by detaching the old one first.
                        this.SetJobItem(CurrentJobInfo.JobItem);
                        break;
                    case nameof(ILantavoClientJobInfoReadOnly.WorkingTemplate):
                        if (CurrentJobInfo?.WorkingTemplate is null) {
                            WorkingFileTemplate = null ;
                        } else {
                            // FirstOrDefault gives null when the template has no files, the same
                            // as when there is no template.
                            WorkingFileTemplate = CurrentJobInfo.WorkingTemplate.JobFiles
                                .FirstOrDefault();
                        }
                        break;
                    case nameof(ILantavoClientJobInfoReadOnly.RequiresValidation):
                        this.HandleRequiresValidationChanged();
                        break;
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobItemsController_JobInfoChanged(object sender, LantavoJobInfoChangedEventArgs e) {
            try {
                // Controller events are handled on the dispatcher; the event arguments are
                // captured and read when that work runs.
                LantavoDispatcherHelper.RunNormalPriorityAsync(true, () => {
                    this.HandleJobInfoChanged(e.Action, e.JobKey, e.NewJobInfo);
                });
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        protected void SetJobInfo(ILantavoClientJobInfoReadOnly jobInfo) {
            this.UnregisterJobInfo(this.CurrentJobInfo);
            this.RegisterJobInfo(jobInfo);
            // Subscriptions are swapped before the field changes, and no CurrentJobInfo event is
            // raised here: the setter raises it, while Cleanup calls this method directly.
            this._currentJobInfo = jobInfo;
            this.HandleJobInfoChanged();
        }

        private void SetJobItem(LantavoJobItem jobItem) {
            // The old item is unregistered before the new one is registered and stored, so
            // overrides detach from the same item they attached to.
            this.UnregisterJobItem(this.CurrentJobItem);
            this.RegisterJobItem(jobItem);
            this.CurrentJobItem = jobItem;
            this.HandleJobItemChanged();
        }

        protected virtual void HandleRequiresValidationChanged() {
        }

        protected virtual void HandleJobInfoChanged(LantavoJobInfoChangedAction action, Guid jobKey, ILantavoClientJobInfoReadOnly newJobInfo) {
            // Events for other jobs are ignored. Add replaces the info even when one is already
            // set, Remove clears it, and other actions do nothing.
            if (jobKey == this.JobKey) {
                switch (action) {
                case LantavoJobInfoChangedAction.Add:
                    this.CurrentJobInfo = newJobInfo;
                    break;
                case LantavoJobInfoChangedAction.Remove:
                    this.CurrentJobInfo = null;
                    break;
                }
            }
        }

        protected virtual void HandleJobItemChanged() {
            // HasJobItem follows CurrentJobItem after every SetJobItem; an override that skips
            // this base call leaves it unchanged.
            this.HasJobItem = !(this.CurrentJobItem is null);
        }

        protected virtual void HandleJobInfoChanged() {
            // Clearing the info also clears the item and template, so nothing from the previous
            // job stays shown.
            if (CurrentJobInfo is null) {
                this.SetJobItem(null);
                this.WorkingFileTemplate = null;
            } else {
                this.SetJobItem(CurrentJobInfo.JobItem);
                if (CurrentJobInfo.WorkingTemplate is null) {
                    WorkingFileTemplate = null;
                }  else {
                    WorkingFileTemplate = CurrentJobInfo.WorkingTemplate.JobFiles.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Empty hooks called by SetJobItem, unregister for the old item before register for the
        /// new one; either may receive null.
        /// </summary>
        protected virtual void UnregisterJobItem(
            LantavoJobItem jobItem) {
        }

        protected virtual void RegisterJobItem(
            LantavoJobItem jobItem) {
        }

        /// <summary>
        /// Null info, as at start-up or from Cleanup, is skipped.
        /// </summary>
        protected virtual void UnregisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo) {
            if (!(jobInfo is null)) {
                jobInfo.PropertyChanged -= JobInfo_PropertyChanged;
            }
        }

        protected virtual void RegisterJobInfo(ILantavoClientJobInfoReadOnly jobInfo) {
            if (!(jobInfo is null)) {
                jobInfo.PropertyChanged += JobInfo_PropertyChanged;
            }
        }

        public override void Cleanup() {
            this.JobItemsController.JobInfoChanged -= JobItemsController_JobInfoChanged;
            // SetJobInfo(null) detaches from the current info and clears the job item and
            // template, raising their change events but not CurrentJobInfo's.
            this.SetJobInfo(null);
            WeakReferenceMessenger.Default.Unregister<LantavoActiveJobKeyMessageObject>(this);
            base.Cleanup();
        }
    }

}
