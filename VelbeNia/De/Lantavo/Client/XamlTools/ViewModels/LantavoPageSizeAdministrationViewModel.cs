/*
 * Edits one page size entry (name, width, height and a page size group chosen from a list or typed
 * as free text) on top of the generic entry editor base, which calls the copy, check and save
 * hooks overridden here. The active page size groups of the group controller are mirrored into
 * ActiveUserPageSizeGroups: they are filled in Initialize and refreshed through a
 * collection-changed subscription that the constructor adds and Cleanup removes. Any property
 * change on this view model recalculates whether the reset and save commands are enabled. On save,
 * a typed group name that matches no selected group is saved as a new group first, and its
 * activity flags are then merged into the result of the base save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.Input;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.Tracing;


namespace De.Lantavo.Client.XamlTools.ViewModels
{
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoPageSizeAdministrationViewModel : LantavoEntryEditorViewModel<LantavoPageSizeHelper>
    {
        /// <summary>
        /// Supplies the page size helper controller to the base class, plus the group and main
        /// group controllers used for the group list and for new groups.
        /// </summary>
        private readonly ILantavoPageSizeController _pageSizeController;

        public const string PageSizeNamePropertyName = "PageSizeName";


        /// <summary>
        /// Edited name, written to the item's DisplayName.
        /// </summary>
        private string _pageSizeName;

        public const string PageSizeWidthPropertyName = "PageSizeWidth";


        private double _pageSizeWidth;

        public const string PageSizeHeightPropertyName = "PageSizeHeight";


        private double _pageSizeHeight;

        public const string ActiveUserPageSizeGroupsPropertyName = "ActiveUserPageSizeGroups";

        public const string SelectedUserPageSizeGroupTextPropertyName = "SelectedUserPageSizeGroupText";


        /// <summary>
        /// Free text of the group field, always stored trimmed or empty; on save it is matched
        /// case-insensitively against the display names of the active groups.
        /// </summary>
        private string _selectedUserPageSizeGroupText;

        public const string SelectedUserPageSizeGroupPropertyName = "SelectedUserPageSizeGroup";

        
        /// <summary>
        /// Null when the typed text does not pick an existing group, which makes
        /// SaveEditorItemAsync create a group first.
        /// </summary>
        private LantavoPageSizeGroupHelper? _selectedUserPageSizeGroup;


        /// <summary>
        /// The base constructor runs with pageSizeController?.PageSizeHelperController, so the null
        /// check on pageSizeController itself only happens after the base has received a null
        /// helper controller.
        /// </summary>
        [Ninject.Inject]
        public LantavoPageSizeAdministrationViewModel(ILantavoPageSizeController pageSizeController, ILantavoUserAccountingController userAccountingController, ILantavoFeatureManager featureManager) : 
                                                                                                                                                base(pageSizeController?.PageSizeHelperController,
                                                                                                                                                     userAccountingController,
                                                                                                                                                     featureManager)
        {
            this.PresetsFilteredByUser = false;
            this._pageSizeController = pageSizeController ?? throw new ArgumentNullException(nameof(pageSizeController));

            // Starts empty and is filled by Initialize or by the first change of the controller's
            // active group list.
            ActiveUserPageSizeGroups = new LantavoObservableCollection<LantavoPageSizeGroupHelper>();

            ((System.Collections.Specialized.INotifyCollectionChanged)this._pageSizeController.PageSizeGroupHelperController.ActiveListEntries).CollectionChanged += ActiveUserPageSizeGroupHelpers_CollectionChanged;

            // Subscribing to its own event means base class property changes also trigger command
            // recalculation.
            this.PropertyChanged += This_PropertyChanged;
        }


        /// <summary>
        /// Drag and drop stays disabled whatever the base logic would decide.
        /// </summary>
        protected override void UpdateAllowDragDrop()
        {
            this.AllowDragDrop = false;
        }


        public override void Initialize()
        {
            base.Initialize();

            // Groups are loaded after the base initialization, and only then can
            // CopyDataToViewModelFromItem find a group by Id.
            UpdateActiveUserPageSizeGroups();
        }


        /// <summary>
        /// Unsubscribing removes the controller list's reference to this view model through its
        /// handler.
        /// </summary>
        public override void Cleanup()
        {
            ((System.Collections.Specialized.INotifyCollectionChanged)this._pageSizeController.PageSizeGroupHelperController.ActiveListEntries).CollectionChanged -= ActiveUserPageSizeGroupHelpers_CollectionChanged;

            this.PropertyChanged -= This_PropertyChanged;

            base.Cleanup();
        }


        public string PageSizeName
        {
            get
            {
                return this._pageSizeName;
            }
            set
            {
                // Skipping equal values avoids a notification and with it a recalculation of the
                // commands.
                if (this._pageSizeName == value)
                {
                    return;
                }

                this._pageSizeName = value;

                OnPropertyChanged(PageSizeNamePropertyName);
            }
        }


        public double PageSizeWidth
        {
            get
            {
                return this._pageSizeWidth;
            }
            set
            {
                if (this._pageSizeWidth == value)
                {
                    return;
                }

                this._pageSizeWidth = value;

                OnPropertyChanged(PageSizeWidthPropertyName);
            }
        }


        public double PageSizeHeight
        {
            get
            {
                return this._pageSizeHeight;
            }
            set
            {
                if (this._pageSizeHeight == value)
                {
                    return;
                }

                this._pageSizeHeight = value;

                OnPropertyChanged(PageSizeHeightPropertyName);
            }
        }


        public LantavoObservableCollection<LantavoPageSizeGroupHelper> ActiveUserPageSizeGroups
        {
            get;
            private set;
        }


        public string SelectedUserPageSizeGroupText
        {
            get
            {
                return this._selectedUserPageSizeGroupText;
            }
            set
            {
                // The comparison uses the raw value before trimming, so setting "A4 " while "A4"
                // is stored still raises a notification although the stored text stays "A4".
                if (this._selectedUserPageSizeGroupText != value)
                {
                    // Null becomes String.Empty, so validation and name matching never see null.
                    if (String.IsNullOrEmpty(value))
                    {
                        this._selectedUserPageSizeGroupText = String.Empty;
                    }
                    else
                    {
                        this._selectedUserPageSizeGroupText = value.Trim();
                    }

                    OnPropertyChanged(SelectedUserPageSizeGroupTextPropertyName);
                }
            }
        }


        public LantavoPageSizeGroupHelper? SelectedUserPageSizeGroup
        {
            get
            {
                return this._selectedUserPageSizeGroup;
            }
            set
            {
                if (this._selectedUserPageSizeGroup != value)
                {
                    this._selectedUserPageSizeGroup = value;

                    OnPropertyChanged(SelectedUserPageSizeGroupPropertyName);
                }
            }
        }


        /// <summary>
        /// Width and height may each be zero but not both, and neither may be negative: 0 x 297
        /// passes, 0 x 0 fails. A group text made only of spaces is trimmed to empty and fails.
        /// </summary>
        protected override bool CheckDataOfViewModel()
        {
            return
                base.CheckDataOfViewModel() &&
                !String.IsNullOrEmpty(PageSizeName) &&
                !String.IsNullOrEmpty(SelectedUserPageSizeGroupText) &&
                PageSizeWidth >= 0 &&
                PageSizeHeight >= 0 &&
                (PageSizeWidth > 0 || PageSizeHeight > 0)
            ;
        }


        /// <summary>
        /// A null item means a new entry, which gets an empty name and 210 x 297. The group is
        /// looked up by Id among the active groups and stays null when that group is not active.
        /// The group text is not set here.
        /// </summary>
        protected override void CopyDataToViewModelFromItem(LantavoPageSizeHelper? item)
        {
            base.CopyDataToViewModelFromItem(item);

            if (item != null)
            {
                this.PageSizeName = item.DisplayName;
                this.PageSizeWidth = item.Width;
                this.PageSizeHeight = item.Height;
                this.SelectedUserPageSizeGroup = this.ActiveUserPageSizeGroups.FirstOrDefault(x => x.Id == item.PageSizeGroupHelper.Id);
            }
            else
            {
                this.PageSizeName = String.Empty;
                this.PageSizeWidth = 210;
                this.PageSizeHeight = 297;
                this.SelectedUserPageSizeGroup = null;
            }
        }


        /// <summary>
        /// item is dereferenced without a null check, so callers must pass an item.
        /// </summary>
        protected override void CopyDataFromViewModelToItem(LantavoPageSizeHelper? item)
        {
            base.CopyDataFromViewModelToItem(item);

            item.DisplayName = PageSizeName;

            // Smaller side becomes width and larger side becomes height: 297 x 210 is stored as
            // 210 x 297.
            item.Width = Math.Min(PageSizeWidth, PageSizeHeight);
            item.Height = Math.Max(PageSizeWidth, PageSizeHeight);

            // SingleOrDefault throws if two active groups share the display name when case is
            // ignored.
            var activeGroup = this.ActiveUserPageSizeGroups.SingleOrDefault(x => String.Equals(x.DisplayName, SelectedUserPageSizeGroupText, StringComparison.OrdinalIgnoreCase));

            if (activeGroup != null)
            {
                item.PageSizeGroupHelper.CopyContentFrom(activeGroup, false);
            }
            else
            {
                // An unmatched name is stored as a new group with zero ids, and AdjustGroupEntry
                // below then assigns a main group.
                item.PageSizeGroupHelper.DisplayName = SelectedUserPageSizeGroupText;
                item.PageSizeGroupHelper.Id = 0;
                item.PageSizeGroupHelper.MainGroupId = 0;
                item.PageSizeGroupHelper.PageSizeMainGroup.Id = 0;
            }
            
            AdjustGroupEntry(item.PageSizeGroupHelper);
        }


        /// <summary>
        /// The group is saved before the item so that the item's new group exists first. Each base
        /// result keeps its IsActive only if the group result with the same Value and Id is also
        /// active. For example, base ("A4", 5, true) combined with group ("A4", 5, false) gives
        /// false. A base result without a group match keeps its own flag, and group results without
        /// a base counterpart are dropped.
        /// </summary>
        protected override async Task<IEnumerable<(string Value, int Id, bool IsActive)>> SaveEditorItemAsync(bool isActive)
        {
            var saveGroupAsyncResult = Enumerable.Empty<(string Value, int Id, bool IsActive)>();

            if (SelectedUserPageSizeGroup == null && !String.IsNullOrWhiteSpace(SelectedUserPageSizeGroupText))
            {
                saveGroupAsyncResult = await this.SaveGroupAsync().ConfigureAwait(true);
            }

            var saveCurrentAsyncResult = await base.SaveEditorItemAsync(isActive).ConfigureAwait(true);

            var result = new List<(string Value, int Id, bool IsActive)>();

            foreach (var current in saveCurrentAsyncResult)
            {
                // Casting to the nullable tuple lets FirstOrDefault return null for "no match"
                // instead of a default tuple.
                var foundInGroupResult = saveGroupAsyncResult?.Where(x => x.Value == current.Value && x.Id == current.Id).Cast<(string Value, int Id, bool IsActive)?>().FirstOrDefault();

                var isActiveFlag = current.IsActive && (foundInGroupResult?.IsActive ?? true);
                
                result.Add((current.Value, current.Id, isActiveFlag));
            }

            return result;
        }


        /// <summary>
        /// Marks a group as custom, visible and active. A main group Id of zero or less is replaced
        /// by the main group entry with Id 2, and Single throws if there is not exactly one such
        /// entry.
        /// </summary>
        private void AdjustGroupEntry(LantavoPageSizeGroupHelper groupEntry)
        {
            groupEntry.TagType = LantavoTagType.Custom;
            groupEntry.IsVisible = true;
            groupEntry.IsActive = true;

            if (groupEntry.PageSizeMainGroup.Id <= 0)
            {
                groupEntry.PageSizeMainGroup = this._pageSizeController.PageSizeMainGroupController.AllListEntries.Single(x => x.Id == 2);
            }
        }


        private void UpdateActiveUserPageSizeGroups()
        {
            // Syncs the bound collection with the controller's active list, using the Id comparer
            // to match entries.
            this.ActiveUserPageSizeGroups.UpdateCollectionFrom(this._pageSizeController.PageSizeGroupHelperController.ActiveListEntries, LantavoPageSizeGroupHelper.IdComparer);
        }


        /// <summary>
        /// Raised by the controller's collection, so exceptions are traced rather than passed back
        /// to it.
        /// </summary>
        private void ActiveUserPageSizeGroupHelpers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                UpdateActiveUserPageSizeGroups();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }


        private void This_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                this.CalculateResetEditorItemCommandEnabled();
                this.CalculateSaveEditorItemCommandEnabled();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }


        /// <summary>
        /// Creates a group that carries only the typed name and prepares it as
        /// CopyDataFromViewModelToItem prepares an item's group, then returns the controller's save
        /// task unawaited.
        /// </summary>
        private Task<IEnumerable<(string Value, int Id, bool IsActive)>> SaveGroupAsync()
        {
            var groupEntry = new LantavoPageSizeGroupHelper
            {
                DisplayName = SelectedUserPageSizeGroupText,
            };

            AdjustGroupEntry(groupEntry);

            return this._pageSizeController.PageSizeGroupHelperController.AddOrUpdateListEntryAsync(groupEntry);
        }
    }
}
