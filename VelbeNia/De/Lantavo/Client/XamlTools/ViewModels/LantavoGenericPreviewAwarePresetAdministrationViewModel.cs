/*
 * Extends the preset editor with a preview of the active job. It listens for active-job-key
 * messages and rebuilds a job info holder for that key. It offers the holder's non-placeholder
 * pages as a simple page list, and maps the chosen simple page back to the holder's selected page.
 * The constructor registers for these messages and immediately queries the current key, so the
 * first holder appears without waiting for a change. Derived classes call TriggerSettingUpdate
 * when settings change, and a one-shot timer collapses bursts of calls into a single
 * DoUpdateCurrentSetting after 100 ms of quiet. Cleanup detaches the handler, timer event and
 * messenger registration, and Dispose releases the timer.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Helpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.Views.Windows;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoGenericPreviewAwarePresetAdministrationViewModel<TListEntry>
        : LantavoGenericPresetAdministrationViewModel<TListEntry>, IDisposable
        where TListEntry : class, ILantavoListEntry, new()
    {
        /// <summary>
        /// Milliseconds delay between showing settings preview segue
        /// </summary>
        private const double REFRESH_SETTING_DELAY = 100;
        private readonly ILantavoJobItemsController _jobItemsController;

        [Inject]
        protected LantavoGenericPreviewAwarePresetAdministrationViewModel(
            ILantavoListEntryController<TListEntry> controller,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager,
            ILantavoJobItemsController jobItemsController)
            : base(controller, userAccountingController, featureManager)
        {
            _jobItemsController = jobItemsController ?? throw new ArgumentNullException(nameof(jobItemsController));

            // One-shot: the timer fires once per Start, which TriggerSettingUpdate relies on to
            // debounce.
            _refreshSettingDelayTimer.AutoReset = false;
            _refreshSettingDelayTimer.Elapsed += RefreshSettingDelayTimer_Elapsed;

            PropertyChanged += LantavoGenericPreviewAwarePresetAdministrationViewModel_PropertyChanged;

            // Listen to the active job key changed messages
            // ReSharper disable once ArrangeLocalFunctionBodyBlock
            WeakReferenceMessenger.Default.Register<LantavoActiveJobKeyMessageObject>(
                this,
                (r, m) =>
                {
                    // The messenger holds this recipient weakly, and Cleanup still unregisters it
                    // explicitly.
                    HandleActiveJobKeyChanged(m);
                });
            // Trigger exactly one refresh
            WeakReferenceMessenger.Default.Send(new LantavoQueryActiveJobKeyMessageObject());
        }

        /// <summary>
        /// A null message is traced and ignored. The holder swap runs on the dispatcher: the old
        /// holder is cleaned up, then a new one is built for the key and updated. The page list is
        /// refreshed by a separate dispatcher call.
        /// </summary>
        protected virtual void HandleActiveJobKeyChanged(LantavoActiveJobKeyMessageObject messageObject)
        {
            if (messageObject == null)
            {
                LantavoTracer.TraceError($"{nameof(messageObject)} is null");
                return;
            }

            try
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () =>
                    {
                        _jobKey = messageObject.JobKey;
                        JobInfoHolder?.Cleanup();
                        JobInfoHolder = new LantavoJobInfoHolderWithSelectedJobPage(_jobItemsController, _jobKey);
                        JobInfoHolder.Update();
                    });
                UpdateSimpleJobPages();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void LantavoGenericPreviewAwarePresetAdministrationViewModel_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            try
            {
                // Maps the chosen simple page back to the holder's unitary page by job page Id. A
                // null selection, or no page with that Id, sets the holder's selection to null.
                if (e.PropertyName == nameof(SelectedSimpleJobPage))
                {
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        LantavoUnitaryJobPage newSelectedJobPage = null;
                        if (SelectedSimpleJobPage != null)
                            newSelectedJobPage = JobInfoHolder?.UnitaryJobPages?.FirstOrDefault(
                                x => x.ModelJobPage.Id == SelectedSimpleJobPage.JobPageId);

                        JobInfoHolder.SelectedUnitaryJobPage = newSelectedJobPage;
                    });
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Interval of REFRESH_SETTING_DELAY milliseconds. Stop and Start are serialized by the
        /// lock object below.
        /// </summary>
        private readonly Timer _refreshSettingDelayTimer = new Timer(REFRESH_SETTING_DELAY);
        private readonly object _refreshSettingDelayTimerLock = new object();

        /// <summary>
        /// No synchronizing object is set, so this is raised on a thread-pool thread and
        /// DoUpdateCurrentSetting does not run on the UI thread. Its exceptions are traced, not
        /// rethrown.
        /// </summary>
        private void RefreshSettingDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                DoUpdateCurrentSetting();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Implemented by derived editors to refresh the preview for the current settings. It is
        /// called only from the timer's Elapsed handler.
        /// </summary>
        protected abstract void DoUpdateCurrentSetting();

        public const string JobInfoHolderPropertyName = "JobInfoHolder";

        private LantavoJobInfoHolderWithSelectedJobPage _jobInfoHolder;

        public LantavoJobInfoHolderWithSelectedJobPage JobInfoHolder
        {
            get { return _jobInfoHolder; }
            protected set
            {
                if (_jobInfoHolder == value)
                    return;
                _jobInfoHolder = value;
                OnPropertyChanged(JobInfoHolderPropertyName);
            }
        }

        /// <summary>
        /// The instance stays the same; UpdateSimpleJobPages changes its contents in place.
        /// </summary>
        private ObservableCollection<LantavoSimpleJobPage> _simpleJobPages = new ObservableCollection<LantavoSimpleJobPage>();

        public static readonly string SimpleJobPagesPropertyName = "SimpleJobPages";

        public ObservableCollection<LantavoSimpleJobPage> SimpleJobPages
        {
            get
            {
                return _simpleJobPages;
            }
            private set
            {
                if (_simpleJobPages != value)
                {
                    _simpleJobPages = value;
                    OnPropertyChanged(SimpleJobPagesPropertyName);
                }
            }
        }

        public static readonly string SelectedSimpleJobPagePropertyName = "SelectedSimpleJobPage";
        private LantavoSimpleJobPage _selectedSimpleJobPage;

        public LantavoSimpleJobPage SelectedSimpleJobPage
        {
            get { return _selectedSimpleJobPage; }
            set
            {
                if (_selectedSimpleJobPage != value)
                {
                    _selectedSimpleJobPage = value;
                    OnPropertyChanged(nameof(SelectedSimpleJobPage));
                }
            }
        }


        /// <summary>
        /// Guid.Empty until the first active-job-key message is handled.
        /// </summary>
        private Guid _jobKey = Guid.Empty;

        private void UpdateSimpleJobPages()
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    // Pages flagged as placeholders are left out. Each remaining page becomes a
                    // display name plus its job page Id, and that Id is what the selection handler
                    // later uses to find the page again.
                    var newPages = JobInfoHolder?.UnitaryJobPages != null
                                       ? JobInfoHolder.UnitaryJobPages.Where(y => !y.ModelJobPage.IsPlaceholderItem)
                                           .Select(
                                               x => new LantavoSimpleJobPage(
                                                   LantavoSimpleJobPage.CreateSimpleJobPageDisplayName(
                                                       x.ModelJobPage),
                                                   x.ModelJobPage.Id)).ToList()
                                       : null;
                    // With no holder or no pages, the target is an empty list, so the collection
                    // is emptied.
                    newPages ??= new System.Collections.Generic.List<LantavoSimpleJobPage>();
                    SimpleJobPages.UpdateCollectionFrom(newPages, LantavoSimpleJobPage.SimpleJobPageComparer);
                });
        }

        /// <summary>
        /// Restarting the timer on every call postpones the update. For example, calls at 0, 40 and
        /// 90 ms give one DoUpdateCurrentSetting at about 190 ms.
        /// </summary>
        protected void TriggerSettingUpdate()
        {
            lock (_refreshSettingDelayTimerLock)
            {
                _refreshSettingDelayTimer.Stop();
                _refreshSettingDelayTimer.Start();
            }
        }

        public override void Cleanup()
        {
            // The holder is cleaned up first, then the handlers and messenger registration are
            // removed before base cleanup. The timer itself is released only by Dispose.
            JobInfoHolder?.Cleanup();
            PropertyChanged -= LantavoGenericPreviewAwarePresetAdministrationViewModel_PropertyChanged;
            _refreshSettingDelayTimer.Elapsed -= RefreshSettingDelayTimer_Elapsed;
            WeakReferenceMessenger.Default.Unregister<LantavoActiveJobKeyMessageObject>(this);
            base.Cleanup();
        }

        #region IDisposable

        private bool _disposed;

        /// <summary>
        /// The flag makes repeated calls do nothing, and only the disposing path releases the
        /// timer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _refreshSettingDelayTimer?.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // ReSharper disable once GCSuppressFinalizeForTypeWithoutDestructor
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
