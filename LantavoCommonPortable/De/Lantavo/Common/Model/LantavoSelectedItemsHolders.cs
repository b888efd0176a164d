using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    /// <summary>A selection that tells when its selected items change.</summary>
    public abstract class LantavoObservableSelectedItems : INotifyPropertyChanged
    {
        public const string SelectedItemsPropertyName = "SelectedItems";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Holds the selected items shared by the views. <see cref="UpdateSelectedItems"/> replaces them
    /// and raises <see cref="LantavoObservableSelectedItems.SelectedItemsPropertyName"/> when they differ.
    /// </summary>
    public abstract class LantavoSelectedItemsHolderBase<T> : LantavoObservableSelectedItems where T : class
    {
        private readonly object _lock = new object();
        private IReadOnlyList<T> _selectedItems = Array.Empty<T>();

        /// <summary>The selected items in selection order, without null and duplicates.</summary>
        public IReadOnlyList<T> SelectedItems
        {
            get
            {
                lock (_lock)
                {
                    return _selectedItems;
                }
            }
        }

        /// <summary>True when anything is selected.</summary>
        public bool HasChildren => SelectedItems.Count > 0;

        public void UpdateSelectedItems(IEnumerable<T> selectedItems)
        {
            var newItems = (selectedItems ?? Enumerable.Empty<T>()).Where(x => x != null).Distinct().ToList();
            lock (_lock)
            {
                if (newItems.SequenceEqual(_selectedItems))
                {
                    return;
                }
                _selectedItems = new ReadOnlyCollection<T>(newItems);
            }
            SendSelectedItemsChanged();
        }

        /// <summary>
        /// Tells that the selected items changed, also when the same items stay selected (e.g. after
        /// the job structure below them changed).
        /// </summary>
        public void SendSelectedItemsChanged()
        {
            OnSelectedItemsChanged();
            OnPropertyChanged(SelectedItemsPropertyName);
        }

        protected virtual void OnSelectedItemsChanged()
        {
        }
    }

    /// <summary>A selection of job areas.</summary>
    public class LantavoJobSelectedItemsHolder : LantavoSelectedItemsHolderBase<LantavoJobArea>
    {
    }

    /// <summary>
    /// The selection of the job creator: any nodes of the job tree (job, files, pages, areas, panels).
    /// It resolves them to the pages, areas and panels they cover: a node above the level gives all of
    /// that level below it, a node below gives the one it belongs to.
    /// </summary>
    public class LantavoJobSelectedItemsHolder2 : LantavoSelectedItemsHolderBase<ILantavoJobCreationListItem>
    {
        private bool _isEditable;

        /// <summary>The key of the job the selection belongs to; empty without a selection.</summary>
        public Guid JobId => SelectedItems.Select(x => x.GetAncestor<LantavoJobItem>(true)).FirstOrDefault(x => x != null)?.JobKey ?? Guid.Empty;

        public IReadOnlyList<LantavoJobPage> SelectedJobPages => Resolve<LantavoJobPage>();

        public IReadOnlyList<LantavoJobArea> SelectedJobAreas => Resolve<LantavoJobArea>();

        public IReadOnlyList<LantavoJobPanel> SelectedJobPanels => Resolve<LantavoJobPanel>();

        /// <summary>Panel when only panels (or nodes below them) are selected, else Area.</summary>
        public LantavoSelectionCategory SelectionCategory =>
            HasChildren && SelectedItems.All(x => x.GetAncestor<LantavoJobPanel>(true) != null) ? LantavoSelectionCategory.Panel : LantavoSelectionCategory.Area;

        /// <summary>Something is selected and all of it belongs to one job.</summary>
        public bool IsEditable
        {
            get => _isEditable;
            private set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    OnPropertyChanged(nameof(IsEditable));
                }
            }
        }

        protected override void OnSelectedItemsChanged()
        {
            var jobItems = SelectedItems.Select(x => x.GetAncestor<LantavoJobItem>(true)).Distinct().ToList();
            IsEditable = jobItems.Count == 1 && jobItems[0] != null;
        }

        private IReadOnlyList<TLevel> Resolve<TLevel>() where TLevel : class, ILantavoJobCreationListItem
        {
            var result = new List<TLevel>();
            foreach (var item in SelectedItems)
            {
                var ancestor = item.GetAncestor<TLevel>(true);
                if (ancestor != null)
                {
                    result.Add(ancestor);
                }
                else
                {
                    result.AddRange(Descendants(item).OfType<TLevel>());
                }
            }
            return result.Distinct().ToList();
        }

        private static IEnumerable<ILantavoJobCreationListItem> Descendants(ILantavoJobCreationListItem item)
        {
            foreach (var child in item.Children ?? Enumerable.Empty<ILantavoJobCreationListItem>())
            {
                if (child == null) continue;
                yield return child;
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
