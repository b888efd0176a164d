using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// A list entry the user may leave out of an import or export.
    /// </summary>
    public class LantavoEnabledListEntry : INotifyPropertyChanged
    {
        private bool _isEnabled = true;

        public LantavoEnabledListEntry(ILantavoListEntry listEntry)
        {
            ListEntry = listEntry ?? throw new ArgumentNullException(nameof(listEntry));
        }

        public ILantavoListEntry ListEntry { get; }

        public string DisplayName => ListEntry.DisplayName;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The list entries of one kind, each of which may be enabled. <see cref="IsEnabled"/> is true
    /// when all are, false when none is and null otherwise; setting it sets all.
    /// </summary>
    public class LantavoEnabledListEntriesContainer : INotifyPropertyChanged
    {
        public LantavoEnabledListEntriesContainer(Type entryType)
        {
            FullName = (entryType ?? throw new ArgumentNullException(nameof(entryType))).FullName;
        }

        public LantavoEnabledListEntriesContainer(LantavoListEntriesContainer source)
        {
            FullName = (source ?? throw new ArgumentNullException(nameof(source))).FullName;
            Resources = source.Resources;
            Add(source.Entries);
        }

        public string FullName { get; }

        /// <summary>The short name of the kind, for display.</summary>
        public string Name => FullName?.Substring(FullName.LastIndexOf('.') + 1);

        public ObservableCollection<LantavoEnabledListEntry> Entries { get; } = new ObservableCollection<LantavoEnabledListEntry>();

        public List<LantavoBinaryEntryContainer> Resources { get; set; }

        public bool? IsEnabled
        {
            get
            {
                if (Entries.All(x => x.IsEnabled))
                {
                    return true;
                }
                return Entries.Any(x => x.IsEnabled) ? (bool?)null : false;
            }
            set
            {
                if (value.HasValue)
                {
                    foreach (var entry in Entries)
                    {
                        entry.IsEnabled = value.Value;
                    }
                }
            }
        }

        public void Add(IEnumerable<ILantavoListEntry> entries)
        {
            foreach (var entry in (entries ?? Enumerable.Empty<ILantavoListEntry>()).Where(x => x != null))
            {
                var enabledEntry = new LantavoEnabledListEntry(entry);
                enabledEntry.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(IsEnabled));
                Entries.Add(enabledEntry);
            }
            OnPropertyChanged(nameof(IsEnabled));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The kinds of list entries offered for an import or export. <see cref="IsEnabled"/> is true
    /// when all kinds are fully enabled, false when none is and null otherwise.
    /// </summary>
    public class LantavoEnabledListOfEnabledListEntriesContainer : INotifyPropertyChanged
    {
        public ObservableCollection<LantavoEnabledListEntriesContainer> Entries { get; } = new ObservableCollection<LantavoEnabledListEntriesContainer>();

        public int Count => Entries.Count;

        public bool? IsEnabled
        {
            get
            {
                if (Entries.All(x => x.IsEnabled == true))
                {
                    return true;
                }
                return Entries.All(x => x.IsEnabled == false) ? false : (bool?)null;
            }
        }

        public void Add(LantavoEnabledListEntriesContainer entries)
        {
            if (entries == null)
            {
                return;
            }
            entries.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(IsEnabled));
            Entries.Add(entries);
            OnPropertyChanged(nameof(IsEnabled));
        }

        public void Clear()
        {
            Entries.Clear();
            OnPropertyChanged(nameof(IsEnabled));
        }

        /// <summary>
        /// Replaces the content with the kinds of <paramref name="source"/> the filter selects, all
        /// entries enabled.
        /// </summary>
        public void UpdateFrom(LantavoListOfListEntriesContainer source, Func<LantavoListEntriesContainer, bool> filter)
        {
            Clear();
            foreach (var entries in (source ?? throw new ArgumentNullException(nameof(source))).Entries.Where(filter ?? (x => true)))
            {
                Add(new LantavoEnabledListEntriesContainer(entries));
            }
        }

        /// <summary>
        /// Counts the entries of the kinds the filter selects.
        /// </summary>
        public static int GetNumberOfFilteredEntries(LantavoListOfListEntriesContainer source, Func<LantavoListEntriesContainer, bool> filter)
        {
            return (source ?? throw new ArgumentNullException(nameof(source))).Entries.Where(filter ?? (x => true)).Sum(x => x.Entries.Count);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
