/*
 * Keeps a list of roll preview sections in step with the job creator's pages, areas, panels and
 * print settings, and with the selected feeder. Change events are subscribed down two chains: job
 * creator to current job item to print setting, and job pages to job areas to job panels, their
 * rectangles and the area settings. Each relevant change calls RefreshSections, which hands the
 * work to a named task execution helper that dispatches RefreshSectionWithoutDelay. That method
 * gets grouped preview objects from the derived class and turns them into sections, splitting on
 * top position when paper cut saving is on. It then reconciles them into the existing list and
 * updates PrintSize.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoRollPreviewViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Roll width used when no roll feeder with a selected size is available; it only sets
        /// PrintSize.Width, because no sections are built in that case.
        /// </summary>
        private const double _fallbackRollWidth = 914;

        /// <summary>
        /// Created lazily on the first RefreshSections call and reused for every later one, so all
        /// refresh requests go through the same helper.
        /// </summary>
        private LantavoTaskExecutionHelper _refreshSectionsHelper;

        /// <summary>
        /// Backing list behind RollSections. It is also the lock object for every read and mutation
        /// of the sections, both in UpdateSectionsFrom and in the job page collection handler.
        /// </summary>
        private readonly ObservableCollection<LantavoRollPreviewSection> _rollSections = new ObservableCollection<LantavoRollPreviewSection>();

        /// <summary>
        /// The JobPages collection instance currently subscribed to, kept so its pages and
        /// CollectionChanged handler can be detached when the job creator swaps the collection.
        /// </summary>
        private ObservableCollection<LantavoJobPage> _backupJobCreatorViewModelJobPages;

        /// <summary>
        /// The current job item that CurrentJobItem_PropertyChanged is attached to, kept so the
        /// handler can be detached when the job creator replaces it.
        /// </summary>
        private LantavoJobItem _currentJobItemBackup;

        /// <summary>
        /// The print setting that PrintSettingBuckup_PropertyChanged is attached to, kept so the
        /// subscription can be moved to a new print setting.
        /// </summary>
        private LantavoPrintSetting _printSettingBuckup;

        /// <summary>
        /// Every job page that RegisterJobPage has subscribed to. UnregisterJobPage removes
        /// entries, and a Reset of the page collection uses this list to find what must be
        /// detached.
        /// </summary>
        private readonly List<LantavoJobPage> _registeredJobPages;

        private LantavoFeederInfo _selectedFeeder;

        public abstract LantavoHostPrinterViewModel HostPrinterViewModel { get; }
        public abstract LantavoClientJobCreatorViewModelBase JobCreatorViewModel { get; }

        /// <summary>
        /// Created once with NaN width and height; UpdateSectionsFrom changes Width and Height in
        /// place, so the instance stays the same for its whole life.
        /// </summary>
        public LantavoMillimeterSize PrintSize { get; }

        /// <summary>
        /// Read-only view over _rollSections, so consumers see every insert, move and removal made
        /// during reconciliation without being able to change the list.
        /// </summary>
        public ReadOnlyObservableCollection<LantavoRollPreviewSection> RollSections { get; }

        public LantavoFeederInfo SelectedFeeder
        {
            get => _selectedFeeder;
            // Assigning the same instance does nothing. A new value first queues a section refresh
            // and then raises the change notification.
            set
            {
                if (_selectedFeeder != value)
                {
                    _selectedFeeder = value;
                    RefreshSections();
                    OnPropertyChanged(nameof(SelectedFeeder));
                }
            }
        }

        protected ILantavoSettingController SettingController { get; }

        /// <summary>
        /// JobCreatorViewModel is abstract and is read here, before a derived constructor body
        /// runs, so a derived class must be able to return a usable instance at this point or the
        /// subscription throws.
        /// </summary>
        protected LantavoRollPreviewViewModelBase(ILantavoSettingController settingController)
        {
            SettingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
            PrintSize = new LantavoMillimeterSize(double.NaN, double.NaN);
            RollSections = new ReadOnlyObservableCollection<LantavoRollPreviewSection>(_rollSections);
            _registeredJobPages = new List<LantavoJobPage>();
            // The field is already null here, so the setter's equality check skips both the
            // refresh and the notification.
            SelectedFeeder = null;

            JobCreatorViewModel.PropertyChanged += JobCreatorViewModel_PropertyChanged;

            // Attaches to the current pages and job item right away, so changes made before the
            // first JobCreatorViewModel property change are still tracked. Both calls also queue a
            // refresh.
            HandleJobCreatorViewModelJobPagesPropertyChanged();
            HandleJobCreatorViewModelCurrentJobItemChanged();
        }

        /// <summary>
        /// Every handler in this class funnels into this method. It does no section work itself:
        /// the worker passed to the helper performs it, and the method name is passed to RunAsync
        /// as the caller label.
        /// </summary>
        public void RefreshSections()
        {
            if (_refreshSectionsHelper == null)
            {
                _refreshSectionsHelper = new LantavoTaskExecutionHelper("Refresh-Sections")
                    .SetWorker(UpdateRefreshSectionsViaExecutionHelperAsync);
            }

            _refreshSectionsHelper.RunAsync(nameof(RefreshSections));
        }

        /// <summary>
        /// Each inner sequence is one group of preview objects that becomes one section, or several
        /// when paper cut saving splits it by top position. A null result counts as no groups, and
        /// null groups are dropped.
        /// </summary>
        protected abstract IEnumerable<IEnumerable<LantavoRollPreviewObject>> DetermineRollPreviewObjects();

        /// <summary>
        /// True only when the area's requested feeder type, its requested media size id and its
        /// media all match. An area with no MediaIdentifier gives null for the comparison, which
        /// fails the == true test, so it is never requested.
        /// </summary>
        protected static bool IsRequested(LantavoJobArea jobArea, LantavoMediaIdentifier mediaIdentifier, int mediaSizeId, LantavoFeederType feederType)
        {
            if (jobArea is null)
            {
                throw new ArgumentNullException(nameof(jobArea));
            }

            if (mediaIdentifier is null)
            {
                throw new ArgumentNullException(nameof(mediaIdentifier));
            }

            return jobArea.RequestedFeederType == feederType
                && jobArea.RequestedFeederMediaSizeId == mediaSizeId
                && jobArea.MediaIdentifier?.IsSameMedia(mediaIdentifier) == true;
        }

        /// <summary>
        /// Marshals the refresh onto the dispatcher at normal priority. Nothing follows the await,
        /// so ConfigureAwait(false) only keeps the continuation off the captured context.
        /// </summary>
        private async Task UpdateRefreshSectionsViaExecutionHelperAsync()
        {
            await LantavoDispatcherHelper.RunNormalPriorityAsync(RefreshSectionWithoutDelay).ConfigureAwait(false);
        }

        /// <summary>
        /// Sections are built only for a selected feeder that has a selected size and is of type
        /// Roll. Otherwise an empty group list is passed, which removes every existing section once
        /// a print setting exists.
        /// </summary>
        private void RefreshSectionWithoutDelay()
        {
            // The null-conditional chain yields no value when there is no feeder or no selected
            // size, so the pattern fails and the fallback branch runs. The Feeder itself is read
            // without a null check.
            if (SelectedFeeder?.SelectedSize?.X
                is double selectedRollWidth
                && SelectedFeeder.Feeder.Type is LantavoFeederType.Roll)
            {
                UpdateSectionsFrom(
                    DetermineRollPreviewObjects() ?? Array.Empty<IEnumerable<LantavoRollPreviewObject>>(),
                    selectedRollWidth);
            }
            else
            {
                UpdateSectionsFrom(Array.Empty<IEnumerable<LantavoRollPreviewObject>>(), _fallbackRollWidth);
            }
        }

        /// <summary>
        /// Reconciles in place so that sections which are value-equal to new ones keep their
        /// existing instances and positions as far as possible. Example: existing [A,B,C] and new
        /// [C,A,D]. The first pass removes B, leaving [A,C]. The second moves C to 0, leaves A at 1
        /// and inserts D at 2, giving [C,A,D].
        /// </summary>
        private void UpdateSectionsFrom(IEnumerable<IEnumerable<LantavoRollPreviewObject>> rollObjectsPerSection, double rollWidth)
        {
            if (rollObjectsPerSection is null)
            {
                return;
            }

            // Without a current job item or print setting the method returns early, leaving both
            // the sections and PrintSize as they were.
            var printSetting = JobCreatorViewModel?.CurrentJobItem?.PrintSetting;
            if (printSetting is null)
            {
                return;
            }

            var counter = 0;

            // Sections are built outside the lock; only the comparison and mutation of
            // _rollSections happen while holding it.
            var rollSections = CreateRollSections(rollObjectsPerSection, rollWidth, printSetting.SavePaperCut);

            lock (_rollSections)
            {
                // Remove unnecessary sections
                while (counter < _rollSections.Count)
                {
                    // The counter only advances when a section is kept, because RemoveAt shifts
                    // the next element into the same index.
                    if (rollSections.Any(x => x.ValueEquals(_rollSections[counter], true)))
                    {
                        counter++;
                    }
                    else
                    {
                        _rollSections.RemoveAt(counter);
                    }
                }

                // Add/move missing sections
                counter = 0;
                foreach (var rollSection in rollSections)
                {
                    // Only positions at or after counter are searched, since earlier positions
                    // already hold sections placed for earlier new entries.
                    var existingSection = _rollSections.Skip(counter).FirstOrDefault(x => x.ValueEquals(rollSection, true));

                    if (existingSection is null)
                    {                                    // _rollSections doesn't already contain this roll section.
                        _rollSections.Insert(counter, rollSection); // Insert section into _rollSections at current index.
                    }
                    else
                    {
                        var index = _rollSections.IndexOf(existingSection);
                        if (index != counter)
                        {
                            _rollSections.Move(index, counter);
                        }
                    }
                    counter++;
                }

                // Removes whatever is left past the last placed section. Example: existing [A,A]
                // and new [A] leave the second A here, and it is dropped.
                while (_rollSections.Count > counter)
                {
                    _rollSections.RemoveAt(counter);
                }
            }

            PrintSize.Width = rollWidth;
            // Height is the sum of all section heights after reconciliation, so an empty section
            // list gives zero.
            PrintSize.Height = _rollSections.Select(rs => rs.PrintSize.Height).Sum();
        }

        /// <summary>
        /// Null groups are filtered out first, so the index i matches the filtered list.
        /// </summary>
        private static List<LantavoRollPreviewSection> CreateRollSections(IEnumerable<IEnumerable<LantavoRollPreviewObject>> rollObjectsPerSection, double rollWidth, bool savePaperCut)
        {
            var rollSections = new List<LantavoRollPreviewSection>();

            IList<IEnumerable<LantavoRollPreviewObject>> rollObjects = rollObjectsPerSection.Where(x => x != null).ToList();

            // With paper cut saving, one group can become several sections. A new section starts
            // wherever the next object's top position differs from the previous one. Example: tops
            // 0,0,50,50,120 give three sections holding two, two and one object. Only the last of
            // these is given ShowCutLine = true.
            if (savePaperCut)
            {
                for (int i = 0; i < rollObjects.Count(); i++)
                {
                    var firstRO = rollObjects[i].FirstOrDefault();

                    var rollSection = new LantavoRollPreviewSection();
                    var rollSubSection = new List<LantavoRollPreviewObject>();

                    // An empty group skips the loop and still produces one empty section with a
                    // cut line.
                    if (firstRO != null)
                    {
                        var currentTopPosition = firstRO.PrintPosition.Top;

                        foreach (var ro in rollObjects[i])
                        {
                            if (ro.PrintPosition.Top != currentTopPosition)
                            {
                                rollSection.UpdateRollObjectsFrom(rollSubSection, rollWidth);
                                rollSections.Add(rollSection);

                                rollSection = new LantavoRollPreviewSection();
                                rollSubSection = new List<LantavoRollPreviewObject>();

                                currentTopPosition = ro.PrintPosition.Top;
                            }
                            // Resets the object's own top position after it has been compared, so
                            // every object in a section starts at the top of that section. This
                            // changes the objects supplied by DetermineRollPreviewObjects.
                            ro.PrintPosition.Top = 0;
                            rollSubSection.Add(ro);
                        }
                    }

                    rollSection.ShowCutLine = true;
                    rollSection.UpdateRollObjectsFrom(rollSubSection, rollWidth);
                    rollSections.Add(rollSection);
                }
            }
            else
            {
                // Without paper cut saving, each group maps to exactly one section with a cut
                // line, so the section at index i belongs to group i.
                for (int i = 0; i < rollObjects.Count; i++)
                {
                    rollSections.Add(new LantavoRollPreviewSection() { ShowCutLine = true });
                    rollSections[i].UpdateRollObjectsFrom(rollObjects[i], rollWidth);
                }
            }

            return rollSections;
        }

        /// <summary>
        /// Detaches from the previous job item before attaching to the new one, so at most one job
        /// item is observed. The print setting is only rebound when the new item is not null.
        /// </summary>
        private void HandleJobCreatorViewModelCurrentJobItemChanged()
        {
            if (_currentJobItemBackup != null)
            {
                _currentJobItemBackup.PropertyChanged -= CurrentJobItem_PropertyChanged;
            }

            _currentJobItemBackup = JobCreatorViewModel.CurrentJobItem;

            if (_currentJobItemBackup != null)
            {
                HandlePrintSettingChanged(_currentJobItemBackup.PrintSetting);

                _currentJobItemBackup.PropertyChanged += CurrentJobItem_PropertyChanged;
            }

            RefreshSections();
        }

        /// <summary>
        /// Moves the print setting subscription to the given instance; a null argument just
        /// detaches from the previous one.
        /// </summary>
        private void HandlePrintSettingChanged(LantavoPrintSetting printSetting)
        {
            if (_printSettingBuckup != null)
            {
                _printSettingBuckup.PropertyChanged -= PrintSettingBuckup_PropertyChanged;
            }

            _printSettingBuckup = printSetting;

            if (_printSettingBuckup != null)
            {
                _printSettingBuckup.PropertyChanged += PrintSettingBuckup_PropertyChanged;
            }

            RefreshSections();
        }

        /// <summary>
        /// The old collection's pages are unregistered before its CollectionChanged handler is
        /// removed, and the new collection's pages are registered before its handler is added.
        /// </summary>
        private void HandleJobCreatorViewModelJobPagesPropertyChanged()
        {
            if (_backupJobCreatorViewModelJobPages != null)
            {
                UnregisterJobPages(_backupJobCreatorViewModelJobPages);
                _backupJobCreatorViewModelJobPages.CollectionChanged -= JobPages_CollectionChanged;
            }

            _backupJobCreatorViewModelJobPages = JobCreatorViewModel.JobPages;

            if (_backupJobCreatorViewModelJobPages != null)
            {
                RegisterJobPages(_backupJobCreatorViewModelJobPages);
                _backupJobCreatorViewModelJobPages.CollectionChanged += JobPages_CollectionChanged;
            }

            RefreshSections();
        }

        private void UnregisterJobPages(IEnumerable<LantavoJobPage> jobPages)
        {
            if (jobPages == null)
            {
                return;
            }
            foreach (var jobPage in jobPages)
            {
                UnregisterJobPage(jobPage);
            }
        }

        /// <summary>
        /// Removes this class's handlers from the page, its areas and their panels. The cast
        /// requires JobAreas to be an ObservableCollection at runtime.
        /// </summary>
        private void UnregisterJobPage(LantavoJobPage jobPage)
        {
            if (jobPage is null)
            {
                return;
            }

            jobPage.PropertyChanged -= JobPage_PropertyChanged;
            UnregisterJobAreas(jobPage.JobAreas);
            _registeredJobPages.Remove(jobPage);
            ((ObservableCollection<LantavoJobArea>)jobPage.JobAreas).CollectionChanged -= JobAreas_CollectionChanged;
        }

        /// <summary>
        /// Null collections and null pages are ignored at each level, so registering a partial
        /// hierarchy does not throw.
        /// </summary>
        private void RegisterJobPages(IEnumerable<LantavoJobPage> jobPages)
        {
            if (jobPages == null)
            {
                return;
            }

            foreach (var jobPage in jobPages)
            {
                RegisterJobPage(jobPage);
            }
        }

        /// <summary>
        /// The page is added to _registeredJobPages even if it is already present, so registering a
        /// page twice gives two list entries and doubled handlers.
        /// </summary>
        private void RegisterJobPage(LantavoJobPage jobPage)
        {
            if (jobPage is null)
            {
                return;
            }

            jobPage.PropertyChanged += JobPage_PropertyChanged;
            _registeredJobPages.Add(jobPage);
            RegisterJobAreas(jobPage.JobAreas);
            ((ObservableCollection<LantavoJobArea>)jobPage.JobAreas).CollectionChanged += JobAreas_CollectionChanged;
        }

        private void RegisterJobAreas(IEnumerable<LantavoJobArea> jobAreas)
        {
            if (jobAreas == null)
            {
                return;
            }

            foreach (var jobArea in jobAreas)
            {
                RegisterJobArea(jobArea);
            }
        }

        private void UnregisterJobAreas(IEnumerable<LantavoJobArea> jobAreas)
        {
            if (jobAreas == null)
            {
                return;
            }

            foreach (var jobArea in jobAreas)
            {
                UnregisterJobArea(jobArea);
            }
        }

        /// <summary>
        /// Besides the area and its panels, this subscribes to PlacementSetting,
        /// PrintQualitySetting and EffectiveScalingPlacement. These are dereferenced without
        /// checks, so each must be non-null. JobPanels must be an ObservableCollection for the
        /// cast.
        /// </summary>
        private void RegisterJobArea(LantavoJobArea jobArea)
        {
            if (jobArea is null)
            {
                return;
            }

            jobArea.PropertyChanged += JobArea_PropertyChanged;
            RegisterJobPanels(jobArea.JobPanels);
            ((ObservableCollection<LantavoJobPanel>)jobArea.JobPanels).CollectionChanged += JobPanels_CollectionChanged;
            jobArea.PlacementSetting.PropertyChanged += PlacementSetting_PropertyChanged;
            jobArea.PrintQualitySetting.PropertyChanged += PrintQualitySetting_PropertyChanged;
            jobArea.EffectiveScalingPlacement.PropertyChanged += EffectiveScalingPlacement_PropertyChanged;
        }

        /// <summary>
        /// Must detach the same set of handlers that RegisterJobArea attaches, or the area keeps
        /// calling back into this view model after it is removed.
        /// </summary>
        private void UnregisterJobArea(LantavoJobArea jobArea)
        {
            if (jobArea is null)
            {
                return;
            }

            jobArea.PropertyChanged -= JobArea_PropertyChanged;
            ((ObservableCollection<LantavoJobPanel>)jobArea.JobPanels).CollectionChanged -= JobPanels_CollectionChanged;
            jobArea.PlacementSetting.PropertyChanged -= PlacementSetting_PropertyChanged;
            jobArea.PrintQualitySetting.PropertyChanged -= PrintQualitySetting_PropertyChanged;
            jobArea.EffectiveScalingPlacement.PropertyChanged -= EffectiveScalingPlacement_PropertyChanged;

            UnregisterJobPanels(jobArea.JobPanels);
        }

        private void RegisterJobPanels(IEnumerable<LantavoJobPanel> jobPanels)
        {
            if (jobPanels == null)
            {
                return;
            }

            foreach (var jobPanel in jobPanels)
            {
                RegisterJobPanel(jobPanel);
            }
        }

        private void UnregisterJobPanels(IEnumerable<LantavoJobPanel> jobPanels)
        {
            if (jobPanels == null)
            {
                return;
            }

            foreach (var jobPanel in jobPanels)
            {
                UnregisterJobPanel(jobPanel);
            }
        }

        /// <summary>
        /// Listens both to the panel and to its Rectangle's ComplexPropertyChanging event, so
        /// geometry edits refresh the preview as well.
        /// </summary>
        private void RegisterJobPanel(LantavoJobPanel jobPanel)
        {
            if (jobPanel is null)
            {
                return;
            }

            jobPanel.PropertyChanged += JobPanel_PropertyChanged;
            jobPanel.Rectangle.ComplexPropertyChanging += Rectangle_ComplexPropertyChanging;
        }

        private void UnregisterJobPanel(LantavoJobPanel jobPanel)
        {
            if (jobPanel is null)
            {
                return;
            }

            jobPanel.PropertyChanged -= JobPanel_PropertyChanged;
            jobPanel.Rectangle.ComplexPropertyChanging -= Rectangle_ComplexPropertyChanging;
        }

        /// <summary>
        /// Like the other event handlers here, this traces exceptions instead of letting them
        /// escape to the code that raised the event.
        /// </summary>
        private void Rectangle_ComplexPropertyChanging(object sender, EventArgs e)
        {
            try
            {
                RefreshSections();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                RefreshSections();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only the three properties that IsRequested compares cause a refresh.
                switch (e.PropertyName)
                {
                    case nameof(LantavoJobArea.RequestedFeederType):
                    case nameof(LantavoJobArea.RequestedFeederMediaSizeId):
                    case nameof(LantavoJobArea.MediaIdentifier):
                        RefreshSections();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void EffectiveScalingPlacement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // nameof yields only the last identifier, so these cases match "ScalingFactor"
                    // and "OutputRotation".
                    case nameof(LantavoJobArea.EffectiveScalingPlacement.ScalingFactor):
                    case nameof(LantavoJobArea.EffectiveScalingPlacement.OutputRotation):
                        RefreshSections();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PrintQualitySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Only a change of color mode refreshes; other print quality properties are
                    // ignored.
                    case nameof(LantavoPrintQualitySetting.ColorMode):
                        RefreshSections();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void CurrentJobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Set count, collation and ordering changes refresh directly. A replaced
                // PrintSetting is rebound through HandlePrintSettingChanged, which also queues a
                // refresh.
                switch (e.PropertyName)
                {
                    case nameof(LantavoJobItem.SetCount):
                    case nameof(LantavoJobItem.SetCollate):
                    case nameof(LantavoJobItem.JobOrdering):
                        RefreshSections();
                        break;

                    case nameof(LantavoJobItem.PrintSetting):
                        // The new setting is read from the sender; if the sender is not a
                        // LantavoJobItem, null is passed and the old setting is only detached.
                        HandlePrintSettingChanged((sender as LantavoJobItem)?.PrintSetting);
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PlacementSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                RefreshSections();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void PrintSettingBuckup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                RefreshSections();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobCreatorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // nameof yields the bare property names "JobPages" and "CurrentJobItem"; other
                // properties are ignored.
                switch (e.PropertyName)
                {
                    case nameof(JobCreatorViewModel.JobPages):
                        HandleJobCreatorViewModelJobPagesPropertyChanged();
                        break;

                    case nameof(JobCreatorViewModel.CurrentJobItem):
                        HandleJobCreatorViewModelCurrentJobItemChanged();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Keeps subscriptions in line with the page collection but refreshes only when the change
        /// can affect the shown sections. Added pages count if they request the selected media,
        /// size and feeder. Removed, moved or replaced pages count if they supplied a roll object
        /// currently on screen. Missing item lists always force a refresh.
        /// </summary>
        private void JobPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                var relevantSectionChanges = false;

                // The feeder criteria are read once, before handling the change, and apply to
                // every page in this event.
                LantavoMediaIdentifier mediaIdentifier = SelectedFeeder?.SelectedMediaInfoSubset?.Identifier;
                // A feeder with no selected size yields no size id, so added pages are still
                // registered.
                int? mediaSizeId = SelectedFeeder?.SelectedSize?.Id;
                LantavoFeederType? feederType = SelectedFeeder?.Feeder.Type;

                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e?.NewItems is { } ni)
                        {
                            foreach (LantavoJobPage jobPage in ni)
                            {
                                RegisterJobPage(jobPage);

                                // Placeholder pages are registered but never trigger a refresh. If
                                // any feeder criterion is missing, added pages do not trigger one
                                // either.
                                if (!jobPage.IsPlaceholderItem
                                    && mediaIdentifier is not null
                                    && mediaSizeId is { } someMediaSizeId
                                    && feederType is { } someFeederType)
                                {
                                    relevantSectionChanges |= jobPage.JobAreas.Any(
                                        ja => ja is not null && IsRequested(ja, mediaIdentifier, someMediaSizeId, someFeederType));
                                }
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Can't register new job pages, because e?.NewItems is null.");
                            relevantSectionChanges = true;
                        }
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        if (e?.OldItems is { } oi)
                        {
                            foreach (LantavoJobPage jobPage in oi)
                            {
                                UnregisterJobPage(jobPage);

                                // Taken under the section lock because UpdateSectionsFrom mutates
                                // _rollSections under the same lock.
                                lock (_rollSections)
                                {
                                    relevantSectionChanges |= _rollSections
                                        .SelectMany(rs => rs.RollObjects)
                                        .Any(ro => ro?.JobPanel?.JobArea?.JobPage == jobPage);
                                }
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Can't unregister new job pages, because e?.OldItems is null.");
                            relevantSectionChanges = true;
                        }
                        break;

                    // Moved pages keep their subscriptions; only whether they are shown decides
                    // the refresh.
                    case NotifyCollectionChangedAction.Move:
                        if (e?.OldItems is { } oi2)
                        {
                            foreach (LantavoJobPage jobPage in oi2)
                            {
                                lock (_rollSections)
                                {
                                    relevantSectionChanges |= _rollSections
                                        .SelectMany(rs => rs.RollObjects)
                                        .Any(ro => ro?.JobPanel?.JobArea?.JobPage == jobPage);
                                }
                            }
                        }
                        else
                        {
                            relevantSectionChanges = true;
                        }
                        break;

                    case NotifyCollectionChangedAction.Replace:
                        if (e?.OldItems is { } oi3)
                        {
                            foreach (LantavoJobPage jobPage in oi3)
                            {
                                UnregisterJobPage(jobPage);

                                lock (_rollSections)
                                {
                                    relevantSectionChanges |= _rollSections
                                        .SelectMany(rs => rs.RollObjects)
                                        .Any(ro => ro?.JobPanel?.JobArea?.JobPage == jobPage);
                                }
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Can't unregister new job pages, because e?.OldItems is null.");
                            relevantSectionChanges = true;
                        }

                        // A replace is handled as a removal of the old items followed by an
                        // addition of the new ones, using the same tests as the Remove and Add
                        // cases.
                        if (e?.NewItems is { } ni2)
                        {
                            foreach (LantavoJobPage jobPage in ni2)
                            {
                                RegisterJobPage(jobPage);

                                if (!jobPage.IsPlaceholderItem
                                    && mediaIdentifier is not null
                                    && mediaSizeId is { } someMediaSizeId
                                    && feederType is { } someFeederType)
                                {
                                    relevantSectionChanges |= jobPage.JobAreas.Any(
                                        ja => ja is not null && IsRequested(ja, mediaIdentifier, someMediaSizeId, someFeederType));
                                }
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Can't register new job pages, because e?.NewItems is null.");
                            relevantSectionChanges = true;
                        }
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        // Iterates a copy because UnregisterJobPage removes each page from
                        // _registeredJobPages during the loop.
                        foreach (LantavoJobPage jobPage in _registeredJobPages.ToList())
                        {
                            UnregisterJobPage(jobPage);

                            lock (_rollSections)
                            {
                                relevantSectionChanges |= _rollSections
                                    .SelectMany(rs => rs.RollObjects)
                                    .Any(ro => ro?.JobPanel?.JobArea?.JobPage == jobPage);
                            }
                        }
                        break;
                }

                if (relevantSectionChanges)
                {
                    RefreshSections();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Add and Remove keep area subscriptions in step; any other action only triggers the
        /// refresh. A refresh is queued after every change, even a null argument.
        /// </summary>
        private void JobAreas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e is not null)
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            if (e?.NewItems is { } ni)
                            {
                                foreach (LantavoJobArea jobArea in ni)
                                {
                                    RegisterJobArea(jobArea);
                                }
                            }
                            break;

                        case NotifyCollectionChangedAction.Remove:
                            if (e?.OldItems is { } oi)
                            {
                                foreach (LantavoJobArea jobArea in oi)
                                {
                                    UnregisterJobArea(jobArea);
                                }
                            }
                            break;
                    }
                }

                RefreshSections();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Same pattern one level down: panels added or removed are registered or unregistered, and
        /// every change queues a refresh.
        /// </summary>
        private void JobPanels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e is not null)
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            if (e?.NewItems is { } ni)
                            {
                                foreach (LantavoJobPanel jobPanel in ni)
                                {
                                    RegisterJobPanel(jobPanel);
                                }
                            }
                            break;

                        case NotifyCollectionChangedAction.Remove:
                            if (e?.OldItems is { } oi)
                            {
                                foreach (LantavoJobPanel jobPanel in oi)
                                {
                                    UnregisterJobPanel(jobPanel);
                                }
                            }
                            break;
                    }
                }

                RefreshSections();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
