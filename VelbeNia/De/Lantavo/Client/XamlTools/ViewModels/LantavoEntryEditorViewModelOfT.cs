using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the list entries of a controller: offers the active entries (optionally only the
    /// current user's and public ones), loads the single selected entry into the editor fields,
    /// creates new entries (negative ids until saved) and saves, resets or tests the edited entry.
    /// Derived editors copy their fields in <see cref="CopyDataToViewModelFromItem"/> and
    /// <see cref="CopyDataFromViewModelToItem"/>.
    /// </summary>
    public abstract class LantavoEntryEditorViewModel<TListEntry> : LantavoEntryEditorViewModel, ILantavoAllowDragDrop
        where TListEntry : class, ILantavoListEntry, new()
    {
        public const string SelectedItemsPropertyName = nameof(SelectedItems);
        public const string IsEditorItemEditablePropertyName = nameof(IsEditorItemEditable);
        public const string EditorItemIdPropertyName = nameof(EditorItemId);
        public const string AllowDragDropPropertyName = nameof(AllowDragDrop);

        private readonly ILantavoListEntryController<TListEntry> _controller;
        private readonly Func<TListEntry, bool> _excludeFromSelectableItems;
        private readonly ILantavoUserAccountingController _userAccountingController;
        private int _lastNewItemId;
        private IEnumerable<TListEntry> _selectedItems;
        private TListEntry _editorItem;
        private int? _editorItemId;
        private bool _isEditorItemEditable;
        private bool _allowDragDrop;

        protected LantavoEntryEditorViewModel(
            ILantavoListEntryController<TListEntry> controller,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager)
            : this(controller, null, userAccountingController, featureManager)
        {
        }

        protected LantavoEntryEditorViewModel(
            ILantavoListEntryController<TListEntry> controller,
            Func<TListEntry, bool> excludeFromSelectableItems,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _excludeFromSelectableItems = excludeFromSelectableItems;
            _userAccountingController = userAccountingController;
            FeatureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));

            SelectableItems = new ObservableCollection<TListEntry>();
            NewEditorItemCommand = new RelayCommand(NewEditorItem);
            SaveEditorItemCommand = new AsyncRelayCommand(() => SaveEditorItemAsync(true), () => IsEditorItemEditable && CheckDataOfViewModel());
            ResetEditorItemCommand = new RelayCommand(() => CopyDataToViewModelFromItem(_editorItem), () => _editorItem != null);
            TestEditorItemCommand = new RelayCommand(DoTestEditorItem, () => TestEditorItemAvailable && _editorItem != null && CheckDataOfViewModel());
        }

        public ILantavoFeatureManager FeatureManager { get; }

        /// <summary>The entries offered for selection (saved ones and new, unsaved ones).</summary>
        public ObservableCollection<TListEntry> SelectableItems { get; }

        /// <summary>The selected entries; a single one is loaded into the editor.</summary>
        public IEnumerable<TListEntry> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems = value;
                OnPropertyChanged(SelectedItemsPropertyName);
                var items = value?.ToList();
                LoadEditorItem(items != null && items.Count == 1 ? items[0] : null);
            }
        }

        /// <summary>Id of the entry in the editor (negative while it is not saved), null if none.</summary>
        public int? EditorItemId
        {
            get { return _editorItemId; }
            private set
            {
                if (_editorItemId == value)
                    return;
                _editorItemId = value;
                OnPropertyChanged(EditorItemIdPropertyName);
            }
        }

        public bool IsEditorItemEditable
        {
            get { return _isEditorItemEditable; }
            private set
            {
                if (_isEditorItemEditable == value)
                    return;
                _isEditorItemEditable = value;
                OnPropertyChanged(IsEditorItemEditablePropertyName);
            }
        }

        /// <summary>Whether only the entries of the current user and the public ones are offered.</summary>
        public bool PresetsFilteredByUser { get; set; } = true;

        /// <summary>Whether the editor offers testing its entry.</summary>
        public bool TestEditorItemAvailable { get; protected set; }

        public bool AllowDragDrop
        {
            get { return _allowDragDrop; }
            protected set
            {
                if (_allowDragDrop == value)
                    return;
                _allowDragDrop = value;
                OnPropertyChanged(AllowDragDropPropertyName);
            }
        }

        public IRelayCommand NewEditorItemCommand { get; }
        public IAsyncRelayCommand SaveEditorItemCommand { get; }
        public IRelayCommand ResetEditorItemCommand { get; }
        public IRelayCommand TestEditorItemCommand { get; }

        public override void Initialize()
        {
            _controller.ActiveListEntriesUpdatedSuccessfully += Controller_ActiveListEntriesUpdatedSuccessfully;
            FeatureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
            UpdateSelectableItems();
            UpdateAllowDragDrop();
        }

        public override void Cleanup()
        {
            _controller.ActiveListEntriesUpdatedSuccessfully -= Controller_ActiveListEntriesUpdatedSuccessfully;
            FeatureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;
            base.Cleanup();
        }

        /// <summary>Removes the new (unsaved) entries from the offered ones; gives their names and ids.</summary>
        public override Task<IEnumerable<(string, int, bool)>> RemoveNewItemsAsync()
        {
            var newItems = SelectableItems.Where(x => x.Id < 0).ToList();
            foreach (var newItem in newItems)
                SelectableItems.Remove(newItem);
            if (_editorItem != null && _editorItem.Id < 0)
                LoadEditorItem(null);
            return Task.FromResult<IEnumerable<(string, int, bool)>>(newItems.Select(x => (x.DisplayName, x.Id, x.IsActive)).ToList());
        }

        /// <summary>Offers the controller's active entries again (sorted), keeping the new ones.</summary>
        protected void UpdateSelectableItems()
        {
            List<TListEntry> entries;
            lock (_controller.Synchronization)
            {
                entries = _controller.ActiveListEntries
                                     .Where(x => !x.Deleted && (_excludeFromSelectableItems == null || !_excludeFromSelectableItems(x)) && IsOfferedToUser(x))
                                     .OrderBy(x => x, LantavoListEntry.SortComparer)
                                     .ToList();
            }
            entries.AddRange(SelectableItems.Where(x => x.Id < 0));

            SelectableItems.Clear();
            foreach (var entry in entries)
                SelectableItems.Add(entry);
        }

        /// <summary>Sets <see cref="AllowDragDrop"/>; none by default.</summary>
        protected virtual void UpdateAllowDragDrop()
        {
            AllowDragDrop = false;
        }

        /// <summary>Whether the editor fields make a valid entry; there must be an entry in the editor.</summary>
        protected virtual bool CheckDataOfViewModel()
        {
            return _editorItem != null;
        }

        /// <summary>Shows an entry in the editor fields (null: the defaults).</summary>
        protected virtual void CopyDataToViewModelFromItem(TListEntry item)
        {
        }

        /// <summary>Writes the editor fields into an entry.</summary>
        protected virtual void CopyDataFromViewModelToItem(TListEntry item)
        {
        }

        /// <summary>Prepares a new entry: a negative id until it is saved.</summary>
        protected virtual void InitializeNewItem(TListEntry item)
        {
            item.Id = --_lastNewItemId;
            item.IsActive = true;
            item.IsVisible = true;
        }

        /// <summary>Tests the entry in the editor; nothing by default.</summary>
        protected virtual void DoTestEditorItem()
        {
        }

        /// <summary>Saves the edited entry (as active or not) through the controller and offers the entries again.</summary>
        protected virtual async Task<IEnumerable<(string Value, int Id, bool IsActive)>> SaveEditorItemAsync(bool isActive)
        {
            if (_editorItem == null)
                return Enumerable.Empty<(string, int, bool)>();

            var item = new TListEntry();
            item.CopyContentFrom(_editorItem);
            CopyDataFromViewModelToItem(item);
            item.IsActive = isActive;
            var result = await _controller.AddOrUpdateListEntryAsync(item).ConfigureAwait(true);

            if (_editorItem.Id < 0)
                SelectableItems.Remove(_editorItem);
            UpdateSelectableItems();
            return result;
        }

        protected void CalculateSaveEditorItemCommandEnabled() => SaveEditorItemCommand.NotifyCanExecuteChanged();

        protected void CalculateResetEditorItemCommandEnabled() => ResetEditorItemCommand.NotifyCanExecuteChanged();

        protected void CalculateTestEditorItemCommandEnabled() => TestEditorItemCommand.NotifyCanExecuteChanged();

        private bool IsOfferedToUser(TListEntry entry)
        {
            if (!PresetsFilteredByUser || string.IsNullOrEmpty(entry.UserSid))
                return true;
            var userSid = _userAccountingController?.Authentication?.User?.Sid;
            return userSid != null && entry.UserSid.Equals(userSid, StringComparison.OrdinalIgnoreCase);
        }

        private void NewEditorItem()
        {
            var item = new TListEntry();
            InitializeNewItem(item);
            SelectableItems.Add(item);
            SelectedItems = new[] { item };
        }

        private void LoadEditorItem(TListEntry item)
        {
            _editorItem = item;
            EditorItemId = item?.Id;
            IsEditorItemEditable = item != null;
            CopyDataToViewModelFromItem(item);
            CalculateSaveEditorItemCommandEnabled();
            CalculateResetEditorItemCommandEnabled();
            CalculateTestEditorItemCommandEnabled();
        }

        private void Controller_ActiveListEntriesUpdatedSuccessfully(object sender, EventArgs e)
        {
            _ = LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateSelectableItems);
        }

        private void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            UpdateAllowDragDrop();
        }
    }
}
