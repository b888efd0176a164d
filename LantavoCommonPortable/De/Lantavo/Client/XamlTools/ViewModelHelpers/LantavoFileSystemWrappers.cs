using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// State of a wrapper's background refresh (flags: an update can be pending and have failed).
    /// </summary>
    [Flags]
    public enum LantavoUpdateStatus
    {
        None = 0,
        Pending = 0x1,
        Error = 0x2,
        NotUpToDate = 0x4,
    }

    /// <summary>
    /// A node of the file tree that knows its parent (null for a root).
    /// </summary>
    public interface ILantavoParentAwareObject
    {
        ILantavoParentAwareObject GetParent { get; }
    }

    /// <summary>
    /// A folder node of the file picker tree (local folder, drive, network computer, mailbox).
    /// Sorted collections order directories by CompareWith (name, ordinal ignoring case).
    /// </summary>
    public interface ILantavoDirectoryWrapper : ILantavoParentAwareObject, INotifyPropertyChanged, IDisposable, IComparable<ILantavoDirectoryWrapper>
    {
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        ObservableCollection<ILantavoFileWrapper> Files { get; }
        ObservableCollection<ILantavoDirectoryWrapper> Directories { get; }
        ObservableCollection<object> FilesAndDirectories { get; }
        string Name { get; }
        string FullName { get; }
        string DisplayName { get; }
        LantavoUpdateStatus UpdateStatus { get; }
        ILantavoDirectoryWrapper Parent { get; }
        void Update();
        void UpdatePartialDataFrom(ILantavoDirectoryWrapper other);
        int CompareWith(ILantavoDirectoryWrapper other);
        void SetFiles(ObservableCollection<ILantavoFileWrapper> files);
        void SetDirectories(ObservableCollection<ILantavoDirectoryWrapper> directories);
        void SetFilesAndDirectories(ObservableCollection<object> filesAndDirectories);

        int IComparable<ILantavoDirectoryWrapper>.CompareTo(ILantavoDirectoryWrapper other) => CompareWith(other);
    }

    /// <summary>
    /// A file entry of the file picker (local file or mailbox object).
    /// </summary>
    public interface ILantavoFileWrapper : INotifyPropertyChanged, IComparable<ILantavoFileWrapper>
    {
        string FullName { get; }
        object OriginalItem { get; }
        string DisplayName { get; }
        string Extension { get; }
        long Size { get; }
        DateTime? LastModified { get; }
        bool IsSelected { get; set; }
        int SelectionCounter { get; set; }
        int CompareWith(ILantavoFileWrapper other);
        void UpdatePartialDataFrom(ILantavoFileWrapper other);
    }

    /// <summary>
    /// Common state of file wrappers; subclasses name the file (FullName, OriginalItem), fill
    /// the display values and take over data from a fresh wrapper of the same file.
    /// </summary>
    public abstract class LantavoFileWrapperBase : ILantavoFileWrapper
    {
        private string _displayName = string.Empty;
        private string _extension = string.Empty;
        private long _size;
        private DateTime? _lastModified;
        private bool _isSelected;
        private int _selectionCounter;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string FullName { get; }

        public abstract object OriginalItem { get; }

        public abstract void UpdatePartialDataFrom(ILantavoFileWrapper other);

        public string DisplayName
        {
            get { return _displayName; }
            protected set { SetField(ref _displayName, value, nameof(DisplayName)); }
        }

        public string Extension
        {
            get { return _extension; }
            protected set { SetField(ref _extension, value, nameof(Extension)); }
        }

        public long Size
        {
            get { return _size; }
            protected set { SetField(ref _size, value, nameof(Size)); }
        }

        public DateTime? LastModified
        {
            get { return _lastModified; }
            protected set { SetField(ref _lastModified, value, nameof(LastModified)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetField(ref _isSelected, value, nameof(IsSelected)); }
        }

        /// <summary>
        /// How often the file was picked (0 = not picked).
        /// </summary>
        public int SelectionCounter
        {
            get { return _selectionCounter; }
            set { SetField(ref _selectionCounter, value, nameof(SelectionCounter)); }
        }

        /// <summary>
        /// Orders by DisplayName, ordinal ignoring case; null sorts first.
        /// </summary>
        public int CompareWith(ILantavoFileWrapper other)
        {
            if (other == null) return 1;
            return string.Compare(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        public int CompareTo(ILantavoFileWrapper other)
        {
            return CompareWith(other);
        }

        public override string ToString()
        {
            return FullName;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
