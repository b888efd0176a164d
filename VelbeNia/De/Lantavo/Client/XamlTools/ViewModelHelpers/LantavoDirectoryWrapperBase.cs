using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using De.Lantavo.Common;
using De.Lantavo.Client.XamlTools.ViewHelpers;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Abstract base for directory nodes in the tree. Each setter raises PropertyChanged only when
    /// the value actually changes. Subclasses supply Update and UpdatePartialDataFrom and set Name,
    /// FullName, DisplayName and UpdateStatus.
    /// </summary>
    public abstract class LantavoDirectoryWrapperBase : ILantavoDirectoryWrapper
    {
        /// <summary>
        /// The <see cref="IsExpanded" /> property's name.
        /// </summary>
        public const string IsExpandedPropertyName = "IsExpanded";

        /// <summary>
        /// Gets an indication whether the instance is expanded or not.
        /// </summary>
        /// <returns>Whether the instance is expanded or not</returns>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Setting the same value again raises no notification, so bindings and listeners
                // react only to real changes.
                if (_isExpanded == value)
                {
                    return;
                }

                _isExpanded = value;
                OnPropertyChanged(IsExpandedPropertyName);
            }
        }

        private bool _isExpanded;

        /// <summary>
        /// The <see cref="IsSelected" /> property's name.
        /// </summary>
        public const string IsSelectedPropertyName = "IsSelected";

        /// <summary>
        /// Gets an indication whether the instance is selected or not.
        /// </summary>
        /// <returns>Whether the instance is selected or not</returns>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(IsSelectedPropertyName);
            }
        }

        private bool _isSelected;

        /// <summary>
        /// The <see cref="Files" /> property's name.
        /// </summary>
        public const string FilesPropertyName = "Files";

        /// <summary>
        /// Gets the files as an observable collection.
        /// </summary>
        /// <value>The files.</value>
        public ObservableCollection<ILantavoFileWrapper> Files
        {
            get
            {
                return _files;
            }

            private set
            {
                // This compares references only. Assigning the same collection instance raises
                // nothing, so changes to the contents are reported by the collection's own events,
                // not by this property.
                if (_files == value)
                {
                    return;
                }

                _files = value;
                OnPropertyChanged(FilesPropertyName);
            }
        }

        private ObservableCollection<ILantavoFileWrapper> _files = new ObservableCollection<ILantavoFileWrapper>();

        /// <summary>
        /// The <see cref="Directories" /> property's name.
        /// </summary>
        public const string DirectoriesPropertyName = "Directories";

        /// <summary>
        /// Gets the subdirectories as an observable collection.
        /// </summary>
        /// <value>The subdirectories.</value>
        public ObservableCollection<ILantavoDirectoryWrapper> Directories
        {
            get
            {
                return _directories;
            }

            private set
            {
                if (_directories == value)
                {
                    return;
                }

                _directories = value;
                OnPropertyChanged(DirectoriesPropertyName);
            }
        }

        private ObservableCollection<ILantavoDirectoryWrapper> _directories = new ObservableCollection<ILantavoDirectoryWrapper>();

        /// <summary>
        /// The <see cref="FilesAndDirectories" /> property's name.
        /// </summary>
        public const string FilesAndDirectoriesPropertyName = "FilesAndDirectories";

        /// <summary>
        /// Gets the files, subdirectories an as an observable collection.
        /// </summary>
        /// <value>The files and directories.</value>
        public ObservableCollection<object> FilesAndDirectories
        {
            get
            {
                return _filesAndDirectories;
            }

            private set
            {
                if (_filesAndDirectories == value)
                {
                    return;
                }

                _filesAndDirectories = value;
                OnPropertyChanged(FilesAndDirectoriesPropertyName);
            }
        }

        private ObservableCollection<object> _filesAndDirectories = new ObservableCollection<object>();

        /// <summary>
        /// The <see cref="Name"/> property's name.
        /// </summary>
        public const string NamePropertyName = "Name";

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            protected set
            {
                // String == compares ordinally and is case-sensitive, so a change in letter case
                // alone counts as a change.
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(NamePropertyName);
            }
        }

        private string _name = string.Empty;

        /// <summary>
        /// The <see cref="UpdateStatus"/> property's name.
        /// </summary>
        public const string UpdateStatusPropertyName = "UpdateStatus";

        private LantavoUpdateStatus _updateStatus;

        /// <summary>
        /// Gets the status of the last update.
        /// </summary>
        public LantavoUpdateStatus UpdateStatus
        {
            get
            {
                return _updateStatus;
            }

            protected set
            {
                // The worker relies on this notification to resume its search, so a status that is
                // set to its current value again does not wake it.
                if (_updateStatus == value)
                {
                    return;
                }

                _updateStatus = value;
                OnPropertyChanged(UpdateStatusPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="FullName"/> property's name.
        /// </summary>
        public const string FullPathPropertyName = "FullName";

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string FullName
        {
            get
            {
                return _fullName;
            }

            protected set
            {
                if (_fullName == value)
                {
                    return;
                }

                _fullName = value;
                // The constant is named FullPath but holds "FullName", which matches the property,
                // so bindings to FullName are updated.
                OnPropertyChanged(FullPathPropertyName);
            }
        }

        private string _fullName = string.Empty;

        /// <summary>
        /// The <see cref="DisplayName"/> property's name.
        /// </summary>
        public const string DisplayNamePropertyName = "DisplayName";

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            protected set
            {
                if (_displayName == value)
                {
                    return;
                }

                _displayName = value;
                OnPropertyChanged(DisplayNamePropertyName);
            }
        }

        private string _displayName = string.Empty;

        /// <summary>
        /// Returns the same object as Parent, seen as ILantavoParentAwareObject. It is null for a
        /// root node and after Dispose(true).
        /// </summary>
        public ILantavoParentAwareObject GetParent
        {
            get { return Parent; }
        }

        public abstract void UpdatePartialDataFrom(ILantavoDirectoryWrapper other);

        /// <summary>
        /// Updates the directory wrapper.
        /// </summary>
        public abstract void Update();

        /// <summary>
        /// Gets the compiled regular expressions to test a file name against.
        /// </summary>
        protected IEnumerable<Regex> RegexesForExcludedFileExtensions { get; private set; }

        /// <summary>
        /// Gets the compiled regular expressions to test a file name (link and directory) against.
        /// </summary>
        protected IEnumerable<Regex> RegexesForLinks { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="LantavoDirectoryWrapperBase"/> has been disposed.
        /// </summary>
        protected bool Disposed { get; private set; }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        public ILantavoDirectoryWrapper Parent { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoDirectoryWrapperBase"/> class.
        /// </summary>
        /// <param name="regexesForExcludedFileExtensions"></param>
        /// <param name="regexesForLinks"></param>
        /// <param name="parent">The parent.</param>
        protected LantavoDirectoryWrapperBase(IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, bool isExpanded)
        {
            // Both regex sequences are required and a null throws. The parent may be null, which
            // marks a root node.
            RegexesForExcludedFileExtensions = regexesForExcludedFileExtensions ?? throw new ArgumentNullException("regexesForExcludedFileExtensions");
            RegexesForLinks = regexesForLinks ?? throw new ArgumentNullException("regexesForLinks");

            Parent = parent;
            // This goes through the setter, but no handler can be attached yet while the
            // constructor runs.
            IsExpanded = isExpanded;
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing.
            if (!Disposed)
            {
                if (disposing)
                {
                    // The parent reference is dropped only on an explicit Dispose. Disposed
                    // becomes true in both cases.
                    Parent = null;
                }

                Disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by the <see cref="LantavoDirectoryWrapperBase"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Makes it possible to sort the directories
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>
        /// A value indicating the relative order of the names of the two directories
        /// </returns>
        public int CompareWith(ILantavoDirectoryWrapper other)
        {
            // A null other sorts before this node. Names compare ordinally ignoring case, so
            // "alpha" comes before "Beta".
            if (other == null) return 1;
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The Set methods replace the whole collection instance and raise a change for it. The
        /// given reference is stored as is, with no null check.
        /// </summary>
        public void SetFiles(ObservableCollection<ILantavoFileWrapper> files)
        {
            Files = files;
        }

        public void SetDirectories(ObservableCollection<ILantavoDirectoryWrapper> directories)
        {
            Directories = directories;
        }

        public void SetFilesAndDirectories(ObservableCollection<object> filesAndDirectories)
        {
            FilesAndDirectories = filesAndDirectories;
        }
    }
}
