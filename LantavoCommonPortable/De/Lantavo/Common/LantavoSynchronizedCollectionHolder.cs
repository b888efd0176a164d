/*
 * Mirrors a source sequence as wrappers in an ObservableCollection. Setting SourceItems subscribes
 * to its CollectionChanged when it offers one, and every change runs Synchronize. Synchronize
 * first drops and cleans wrappers whose source item is gone, then walks the sources in order,
 * creating missing wrappers and moving existing ones to the source's position. _map pairs each
 * source item with its wrapper, so a wrapper survives reordering and SetSelectedItemViaSourceItem
 * can find it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Keeps Items, a collection of wrappers (TTarget), in step with SourceItems: each source
    /// item gets one wrapper made by convert, kept while the item stays, and handed to clean when
    /// it leaves. SelectedItem is one of the wrappers; losing its source item clears it.
    /// </summary>
    public class LantavoSynchronizedCollectionHolder<TSource, TTarget> : INotifyPropertyChanged
        where TSource : class
        where TTarget : class
    {
        private readonly Func<TSource, TTarget> _convert;
        private readonly Action<TSource, TTarget> _clean;
        /// <summary>
        /// Looks up sources by object identity when the reference comparer fits TSource, else by
        /// default equality.
        /// </summary>
        private readonly Dictionary<TSource, TTarget> _map = new Dictionary<TSource, TTarget>(ReferenceEqualityComparer.Instance as IEqualityComparer<TSource> ?? EqualityComparer<TSource>.Default);
        private IEnumerable<TSource> _sourceItems;
        private TTarget _selectedItem;

        public LantavoSynchronizedCollectionHolder(Func<TSource, TTarget> convert, Action<TSource, TTarget> clean)
        {
            _convert = convert ?? throw new ArgumentNullException("convert");
            _clean = clean;
            Items = new ObservableCollection<TTarget>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<TTarget> Items { get; }

        public IEnumerable<TSource> SourceItems
        {
            get { return _sourceItems; }
            set
            {
                // Assigning the same instance again does not resync; only its CollectionChanged
                // events or a different instance do.
                if (ReferenceEquals(_sourceItems, value)) return;
                // Unsubscribing from the old collection stops its later changes from reshaping
                // Items.
                if (_sourceItems is INotifyCollectionChanged oldNotifier) oldNotifier.CollectionChanged -= Source_CollectionChanged;
                _sourceItems = value;
                if (_sourceItems is INotifyCollectionChanged newNotifier) newNotifier.CollectionChanged += Source_CollectionChanged;
                Synchronize();
                OnPropertyChanged(nameof(SourceItems));
            }
        }

        public TTarget SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (ReferenceEquals(_selectedItem, value)) return;
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Selects the wrapper of sourceItem (null if it has none).
        /// </summary>
        public void SetSelectedItemViaSourceItem(TSource sourceItem)
        {
            TTarget target = null;
            if (sourceItem != null) _map.TryGetValue(sourceItem, out target);
            SelectedItem = target;
        }

        /// <summary>
        /// Detaches from the source and hands every wrapper to clean.
        /// </summary>
        public void Cleanup()
        {
            if (_sourceItems is INotifyCollectionChanged notifier) notifier.CollectionChanged -= Source_CollectionChanged;
            _sourceItems = null;
            // A snapshot is taken so every wrapper is cleaned before the map and Items are
            // emptied.
            foreach (var pair in _map.ToList())
            {
                _clean?.Invoke(pair.Key, pair.Value);
            }
            _map.Clear();
            Items.Clear();
            SelectedItem = null;
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Synchronize();
        }

        private void Synchronize()
        {
            // Null entries are skipped and never get a wrapper.
            List<TSource> sources = (_sourceItems ?? Enumerable.Empty<TSource>()).Where(x => x != null).ToList();
            // keep must match items the same way _map does, or live items would be treated as
            // removed.
            HashSet<TSource> keep = new HashSet<TSource>(sources, ReferenceEqualityComparer.Instance as IEqualityComparer<TSource>);

            // ToList is needed because _map is modified inside the loop.
            foreach (var pair in _map.Where(p => !keep.Contains(p.Key)).ToList())
            {
                _map.Remove(pair.Key);
                Items.Remove(pair.Value);
                _clean?.Invoke(pair.Key, pair.Value);
                if (ReferenceEquals(pair.Value, _selectedItem)) SelectedItem = null;
            }

            // Example: with Items [wA, wB] and sources [B, A, C], i=0 moves wB from 1 to 0, i=1
            // finds wA already in place, and i=2 inserts wC, giving [wB, wA, wC].
            for (int i = 0; i < sources.Count; i++)
            {
                if (!_map.TryGetValue(sources[i], out TTarget target))
                {
                    target = _convert(sources[i]);
                    _map[sources[i]] = target;
                    // Math.Min keeps the insert index in range when Items is shorter than i, as
                    // when a source item appears twice.
                    Items.Insert(Math.Min(i, Items.Count), target);
                    continue;
                }
                int index = Items.IndexOf(target);
                // A repeated source item finds its wrapper already placed earlier and may be
                // skipped here, so Items can hold fewer entries than sources.
                if (index != i && index >= 0 && i < Items.Count) Items.Move(index, i);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
