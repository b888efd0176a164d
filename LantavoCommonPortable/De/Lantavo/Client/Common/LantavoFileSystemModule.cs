using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using IOPath = System.IO.Path;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides the basic functions for accessing and browsing the filesystem on the PC.
    /// </summary>
    public sealed class LantavoFileSystemModule : ILantavoMailboxModule, INotifyPropertyChanged
    {
        private readonly LantavoFileSystemFactory _fileSystemFactory;
        /// <summary>
        /// Built once in the constructor and returned unchanged by GetRoot.
        /// </summary>
        private readonly LantavoMailboxObject _root;

        #region properties

        /// <summary>
        /// Mailbox information of the <see cref="ILantavoMailboxModule"/>.
        /// </summary>
        public LantavoMailboxInfo MailboxInfo { get; }

        private bool _initialized;

        /// <summary>
        /// Flag that indicates if the <see cref="LantavoFileSystemModule"/> is initialized.
        /// </summary>
        public bool Initialized
        {
            get { return _initialized; }
            private set
            {
                if (_initialized == value)
                {
                    return;
                }
                _initialized = value;
                OnPropertyChanged(InitializedPropertyName);
            }
        }

        public const string InitializedPropertyName = nameof(Initialized);

        /// <summary>
        /// Type of the device <see cref="ILantavoMailboxModule"/> is linked to.
        /// </summary>
        public LantavoDeviceType DeviceType => LantavoDeviceType.LocalHardDrive;
        #endregion
        #region constructor(s) and destructor(es)

        /// <summary>
        /// Creates a new instance of <see cref="LantavoFileSystemModule"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if the given mailbox information are null.</exception>
        /// <param name="mailboxInfo">Mailbox information to initialize the module with.</param>
        public LantavoFileSystemModule(LantavoMailboxInfo mailboxInfo)
        {
            // The value is already false, so this raises no PropertyChanged.
            Initialized = false;

            if (mailboxInfo == null)
            {
                throw new ArgumentNullException("mailboxInfo");
            }
            MailboxInfo = mailboxInfo;

            // The root is built only from the mailbox id and display name, and it is the only
            // object flagged as root. GetParent returns it unchanged.
            _root = new LantavoMailboxObject(mailboxInfo.Id,
                mailboxInfo.DisplayName,
                0,
                mailboxInfo.DisplayName,
                false,
                true,
                null,
                mailboxInfo.DisplayName);

            _fileSystemFactory = new LantavoFileSystemFactory();
        }
        #endregion
        #region methods

        /// <summary>
        /// Initializes the <see cref="LantavoFileSystemModule"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the module is already initialized.</exception>
        public void Initialize()
        {
            if (Initialized)
            {
                throw new InvalidOperationException("Module is already initialized.");
            }

            Initialized = true;
        }

        /// <summary>
        /// Checks whether a file exists on a local device or not.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if the mailbox identifier is null.</exception>
        /// <param name="mailboxIdentifier">Identifier in the mailbox.</param>
        /// <returns>Result value that indicates whether the local file is existing or not.</returns>
        public bool FileExists(string mailboxIdentifier)
        {
            if (mailboxIdentifier == null)
            {
                throw new ArgumentNullException("mailboxIdentifier");
            }

            // Errors map as follows. An access error counts as an existing file. An invalid path
            // is rethrown. A null-argument error from the file object gives false.
            try
            {
                var file = new LantavoFileInfo(mailboxIdentifier);

                return file.Exists;
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
                return true;
            }
            catch (LantavoPathException)
            {
                throw;
            }

            return false;
        }

        /// <summary>
        /// Gets the root of the PC.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the module isn't initialized.</exception>
        /// <returns>A <see cref="LantavoMailboxObject"/> that represents the root.</returns>
        public LantavoMailboxObject GetRoot()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            return _root;
        }

        /// <summary>
        /// Gets the parent of the given <see cref="LantavoMailboxObject"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the module isn't initialized.</exception>
        /// <exception cref="ArgumentNullException">Thrown if given <see cref="LantavoMailboxObject"/> is null.</exception>
        /// <param name="mailboxObject"><see cref="LantavoMailboxObject"/> to get the parent from.</param>
        /// <returns>A <see cref="LantavoMailboxObject"/> that represents the parent of the given <see cref="LantavoMailboxObject"/>, or null if something goes wrong.</returns>
        public LantavoMailboxObject GetParent(LantavoMailboxObject mailboxObject)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            if (mailboxObject == null)
            {
                throw new ArgumentNullException("mailboxObject");
            }

            try
            {
                var directory = _fileSystemFactory.CreateDirectoryInfo(mailboxObject.FullPath);

                var result = mailboxObject;

                // A root, or a folder without a parent, comes back as the same object. Null means
                // a file-system error was caught.
                if (!mailboxObject.IsRoot)
                {
                    var parent = directory.Parent;
                    if (parent != null)
                    {
                        // Parents are never flagged as root. A drive root's Parent is null, so
                        // going up from it returns the same object.
                        result = new LantavoMailboxObject(MailboxInfo.Id,
                            parent.FullName,
                            0,
                            parent.Name,
                            false,
                            false,
                            null,
                            parent.Name);
                    }
                }

                return result;
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            catch (LantavoIOException)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets the children of the given <see cref="LantavoMailboxObject"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the module isn't initialized.</exception>
        /// <exception cref="ArgumentNullException">Thrown if given <see cref="LantavoMailboxObject"/> is null.</exception>
        /// <param name="mailboxObject"><see cref="LantavoMailboxObject"/> to get the parent from.</param>
        /// <returns>A list of <see cref="LantavoMailboxObject"/> that represents the children of the given <see cref="LantavoMailboxObject"/>.</returns>
        public IEnumerable<LantavoMailboxObject> GetChildren(LantavoMailboxObject mailboxObject)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            if (mailboxObject == null)
            {
                throw new ArgumentNullException("mailboxObject");
            }

            var result = new List<LantavoMailboxObject>();

            // A file has no children, so an empty list is returned, not null.
            if (!mailboxObject.IsFile)
            {
                result = GetChildren(mailboxObject.FullPath);
            }

            return result;
        }

        /// <summary>
        /// Returns, in order: whether the name was taken, the new free path, the originally
        /// requested path, the naming schema and the counter.
        /// </summary>
        public Tuple<bool, string, string, string, int> TestPath(LantavoMailboxTestPathObject testPathObject)
        {
            if (testPathObject == null)
            {
                throw new ArgumentNullException("testPathObject");
            }

            // GetDirectories rejects a blank folder, so an empty or whitespace destination throws
            // ArgumentNullException here.
            var children = GetChildren(testPathObject.FileDestinationFolder);

           var result= CheckIfPathExists(testPathObject, children);

            return new Tuple<bool, string, string, string, int>(result.Item1,result.Item2,result.Item3,result.Item4,result.Item5);
        }

        private Tuple<bool, string, string, string, int> CheckIfPathExists(
            LantavoMailboxTestPathObject testPathObject, 
            IEnumerable<LantavoMailboxObject> children)
        {
            LantavoMailboxObject path = null;

            var namingSchemaCounter = MailboxInfo.NamingSchemaCounter;
            // A missing extension is traced and treated as empty, so "scan" becomes "scan.".
            var extension = testPathObject.OutputFileTypeExtension ?? "";
            if (testPathObject.OutputFileTypeExtension == null)
                LantavoTracer.TraceError("DefaultExtension not set in FileFormat. Using String.Empty.");

            var fileNameWithExtension = testPathObject.FileName + "." + extension;

            var pathExists = false;
            var resultingPathWithoutFilenameWithExtension = testPathObject.FileName;
            var resultingNamingSchema = testPathObject.NamingSchema;

            var pathWithoutFilenameComplete = String.Empty;
            var resultingPathWithFilenameWithExtensionComplete = String.Empty;

            try
            {
                // Leading backslashes are removed because Path.Combine keeps only a rooted second
                // part. "\scan.pdf" would lose the "USB" prefix; trimmed, it gives "USB\scan.pdf".
                var filenamePathTrimmed = fileNameWithExtension.TrimStart(@"\".ToCharArray());
                pathWithoutFilenameComplete = IOPath.Combine("USB", filenamePathTrimmed);
            }
            catch (ArgumentNullException e)
            {
                LantavoTracer.TraceException(e, "Can't create file path out of these values: {0}; {1}; {2}", GetRoot()?.DisplayFullPath ?? String.Empty, testPathObject.FileDestinationFolder, fileNameWithExtension);
            }
            catch (ArgumentException e)
            {
                LantavoTracer.TraceException(e, "Can't create file path out of these values: {0}; {1}; {2}", GetRoot()?.DisplayFullPath ?? String.Empty, testPathObject.FileDestinationFolder, fileNameWithExtension);
            }

            // If the schema had to be corrected, numbering restarts at 1 instead of continuing the
            // mailbox counter.
            var tempResultingNamingSchema = LantavoMailboxInfo.CheckOrCreateValidNamingSchema(testPathObject.NamingSchema);

            if (!string.Equals(tempResultingNamingSchema, resultingNamingSchema, StringComparison.Ordinal)) {
                resultingNamingSchema = tempResultingNamingSchema;
                namingSchemaCounter = 1;
            }

            do
            {
                // Names match the children's DisplayName case-insensitively. Each taken name is
                // replaced by the schema expansion for the current counter and tested again until
                // no child matches.
                path = children.FirstOrDefault(x => String.Equals(x.DisplayName, fileNameWithExtension, StringComparison.OrdinalIgnoreCase));

                if (path != null)
                {
                    pathExists = true;
                    var tempNamesInfo = LantavoMailboxInfo.ExpandNamingSchema(resultingNamingSchema, namingSchemaCounter);
                    resultingPathWithoutFilenameWithExtension = tempNamesInfo.Item1;
                    // ExpandNamingSchema may return an updated schema. Later expansions in this
                    // loop use it.
                    if (!String.IsNullOrEmpty(tempNamesInfo.Item2))
                    {
                        LantavoTracer.TraceInfo("Updated naming schema from {0} to {1}", resultingNamingSchema, tempNamesInfo.Item2);
                        resultingNamingSchema = tempNamesInfo.Item2;
                    }

                    fileNameWithExtension = resultingPathWithoutFilenameWithExtension + "." + extension;
                    namingSchemaCounter++;
                }
            } while (path != null);

            resultingPathWithFilenameWithExtensionComplete =
                IOPath.Combine("USB", fileNameWithExtension);

            // A renamed result reports the counter actually used, one less than the loop left.
            // Example: start at 3, "scan.pdf" taken, expansion 3 free, so the loop ends at 4 and 3
            // is returned. If the name was free, the strings are empty and the counter is returned
            // as is.
            return new Tuple<bool, string, string, string, int>(
                pathExists,
                pathExists ? resultingPathWithFilenameWithExtensionComplete : String.Empty,
                pathExists ? pathWithoutFilenameComplete : String.Empty,
                pathExists ? resultingNamingSchema : String.Empty,
                pathExists ? namingSchemaCounter - 1 : namingSchemaCounter
                );
        }

        /// <summary>
        /// Gets the children of a specified folder path.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the module isn't initialized.</exception>
        /// <exception cref="ArgumentNullException">Thrown if given folder path is null or empty.</exception>
        /// <param name="folderPath">Folder path to get the children from.</param>
        /// <returns>A list of <see cref="LantavoMailboxObject"/> that represents the children of the given folder path.</returns>
        private List<LantavoMailboxObject> GetChildren(string folderPath)
        {
            // Directories come first, then files. GetDirectories also rejects a blank path before
            // GetFiles runs.
            var result = new List<LantavoMailboxObject>();
            result.AddRange(GetDirectories(folderPath));
            result.AddRange(GetFiles(folderPath));

            return result;
        }

        /// <summary>
        /// Gets the files of a specified folder path.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the module isn't initialized.</exception>
        /// <exception cref="ArgumentNullException">Thrown if given folder path is null.</exception>
        /// <param name="folderPath">Folder path to get the children form.</param>
        /// <returns>A list of <see cref="LantavoMailboxObject"/> that represents the children of the given folder path.</returns>
        private IEnumerable<LantavoMailboxObject> GetFiles(string folderPath)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            var result = new List<LantavoMailboxObject>();
            try
            {
                // File-system errors are swallowed, so the folder may contribute no files.
                var directory = _fileSystemFactory.CreateDirectoryInfo(folderPath);

                result.AddRange(directory.GetFiles().Select(x => new LantavoMailboxObject(MailboxInfo.Id,
                    x.FullPath,
                    x.Size,
                    x.FullPath,
                    true,
                    false,
                    x.Timestamp,
                    x.Name)));
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            catch (LantavoIOException)
            {
            }

            return result;
        }

        /// <summary>
        /// Gets the directories of a specified folder path.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the module isn't initialized.</exception>
        /// <exception cref="ArgumentNullException">Thrown if given folder path is null or empty.</exception>
        /// <param name="folderPath">Folder path to get the children form.</param>
        /// <returns>A list of <see cref="LantavoMailboxObject"/> that represents the children of the given folder path.</returns>
        private IEnumerable<LantavoMailboxObject> GetDirectories(string folderPath)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Module isn't initialized.");
            }
            if (String.IsNullOrWhiteSpace(folderPath))
            {
                throw new ArgumentNullException("folderPath");
            }

            var result = new List<LantavoMailboxObject>();
            try
            {
                var directories = _fileSystemFactory.CreateDirectoryInfo(folderPath).GetDirectories();

                var accessableDirectories = new List<ILantavoDirectoryInfo>();
                foreach (var item in directories)
                {
                    try
                    {
                        // Each subfolder is probed by listing its own subfolders. Folders that
                        // deny access are left out, but any other error skips all folders through
                        // the outer catch.
                        item.GetDirectories();
                        accessableDirectories.Add(item);
                    }
                    catch (LantavoAccessException)
                    {

                    }
                }

                result.AddRange(accessableDirectories.Select(x => new LantavoMailboxObject(MailboxInfo.Id,
                    x.FullName,
                    0,
                    x.FullName,
                    false,
                    false,
                    null,
                    x.Name)));
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            catch (LantavoIOException)
            {
            }

            return result;
        }
        #endregion
        #region INotifyPropertyChanged Implementation
        /// <summary>
        /// Event if a property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
