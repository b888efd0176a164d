using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers {
    /// <summary>
    /// Represents a mailbox as a top level entry of the source tree view.
    /// </summary>
    /// <seealso cref="De.Lantavo.Common.LantavoMailboxInfo" />
    /// <seealso cref="De.Lantavo.Client.XamlTools.ViewModelHelpers.ILantavoDirectoryWrapper" />
    public class LantavoMailboxWrapper
        : LantavoDirectoryWrapperBase {
        /// <summary>
        /// The mailbox controller.
        /// </summary>
        private readonly ILantavoMailboxController _mailboxController;

        /// <summary>
        /// The synchronize files and directories - used by the Files_CollectionChanged and the Directories_CollectionsChanged method.
        /// </summary>
        private readonly object _syncFilesAndDirectories = new object();

        /// <summary>
        /// Gets the mailbox information object.
        /// </summary>
        public LantavoMailboxInfo MailboxInfoObject { get; }

        /// <summary>
        /// The sort comparer to sort the files and foders in windows fasion.
        /// </summary>
        private readonly LantavoWindowsSortComparer _windowsSortComparer = new LantavoWindowsSortComparer();

        /// <summary>
        /// The root object
        /// </summary>
        private LantavoMailboxObject _rootObject;


        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMailboxWrapper" /> class.
        /// </summary>
        /// <param name="mailboxController">The mailbox controller.</param>
        /// <param name="mailboxInfo">The mailbox information.</param>
        /// <param name="regexesForExcludedFileExtensions">The regular expressions for excluded file extensions.</param>
        /// <param name="regexesForLinks">The regular expressions for links.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="isExpanded">A value indicating whether this <see cref="LantavoMailboxWrapper" /> is expanded.</param>
        /// <exception cref="System.ArgumentNullException">mailboxController or mailboxInfo</exception>
        public LantavoMailboxWrapper(ILantavoMailboxController mailboxController, LantavoMailboxInfo mailboxInfo, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, bool isExpanded)
            : base(regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded) {
            // Both are required, because every refresh goes through the controller with the Id of
            // this mailbox.
            _mailboxController = mailboxController ?? throw new ArgumentNullException("mailboxController");
            MailboxInfoObject = mailboxInfo ?? throw new ArgumentNullException("mailboxInfo");

            Name        = mailboxInfo.DisplayName;
            FullName    = mailboxInfo.DisplayFullPath;
            DisplayName = FullName;

            // Renames of the mailbox info are pushed into this node through
            // MailboxInfo_PropertyChanged.
            mailboxInfo.PropertyChanged += MailboxInfo_PropertyChanged;

            Files.CollectionChanged                                              += Files_CollectionChanged;
            Directories.CollectionChanged                                        += Directories_CollectionChanged;
            // This node listens to its own PropertyChanged so that a change of Name reloads the
            // children.
            PropertyChanged                                                      += This_PropertyChanged;
        }

        /// <summary>
        /// Updates the data of this LantavoDirectoryWrapper from the server or another source.
        /// </summary>
        public override void Update() {
            UpdateChildren();
        }

        /// <summary>
        /// Updates the partial data from another file wrapper.
        /// </summary>
        /// <param name="other">The file wrapper from which the data for partially updating this instance is derived.</param>
        /// <exception cref="ArgumentNullException">other</exception>
        public override void UpdatePartialDataFrom(ILantavoDirectoryWrapper other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            // Name is left untouched here, because setting it would reload the children through
            // This_PropertyChanged.
            FullName    = other.FullName;
            DisplayName = other.DisplayName;
        }

        /// <summary>
        /// Handles the PropertyChanged event for this instance.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Exceptions are traced rather than passed back into whatever code raised
            // PropertyChanged.
            try {
                if (e.PropertyName == NamePropertyName) {
                    UpdateChildren();
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the MailboxInfo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void MailboxInfo_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                // Setting Name here also reloads the children, through This_PropertyChanged.
                if (e.PropertyName == DisplayNamePropertyName) {
                    Name = MailboxInfoObject.DisplayName;
                }
                else if (e.PropertyName == nameof(LantavoMailboxInfo.DisplayFullPath)) {
                    // DisplayName follows FullName, matching the constructor.
                    FullName    = MailboxInfoObject.DisplayFullPath;
                    DisplayName = FullName;
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Directories control - this overwrites the numerous
        /// HandlePropertiesChangedEventArgs calls for each added or removed file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void Directories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Exceptions are traced rather than passed back into the code that modified
            // Directories.
            try {
                // Same lock as Files_CollectionChanged, since both handlers write into the one
                // combined collection.
                lock (_syncFilesAndDirectories) {
                    switch (e.Action) {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        // Removal runs before adding, so a Replace swaps the old entry for the new
                        // one.
                        if (e.OldItems != null) {
                            foreach (var oldItem in e.OldItems) {
                                FilesAndDirectories.Remove(oldItem);
                            }
                        }

                        if (e.NewItems != null) {
                            foreach (var newItem in e.NewItems) {
                                FilesAndDirectories.Add(newItem);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        foreach (var item in FilesAndDirectories.Where(x => x is ILantavoDirectoryWrapper).ToList()) {
                            FilesAndDirectories.Remove(item);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Files control - this overwrites the numerous
        /// HandlePropertiesChangedEventArgs calls for each added or removed file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Exceptions are traced rather than passed back into the code that modified Files.
            try {
                lock (_syncFilesAndDirectories) {
                    switch (e.Action) {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null) {
                            foreach (var oldItem in e.OldItems) {
                                FilesAndDirectories.Remove(oldItem);
                            }
                        }

                        if (e.NewItems != null) {
                            foreach (var newItem in e.NewItems) {
                                FilesAndDirectories.Add(newItem);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        foreach (var item in FilesAndDirectories.Where(x => x is ILantavoFileWrapper).ToList()) {
                            FilesAndDirectories.Remove(item);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Updates the files and directories.
        /// </summary>
        private void UpdateChildren() {
            // The plain assignment makes Pending the only flag, which clears an Error left by an
            // earlier refresh.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                                                           UpdateStatus = LantavoUpdateStatus.Pending;
                                                       });
            // Loading takes two steps. The first request fetches the root object for the mailbox
            // Id; the callback stores it and calls this method again to fetch its children. Later
            // refreshes skip the first step.
            if (_rootObject == null) {
                _mailboxController.GetRootObjectForMailboxRoot(MailboxInfoObject.Id, UpdateFilesAndDirectories);
            }
            else {
                _mailboxController.GetChildrenForMailboxObject(_rootObject, UpdateFilesAndDirectories);
            }
        }

        /// <summary>
        /// Updates the files and directories of this instance.
        /// </summary>
        /// <param name="children">The children.</param>
        /// <param name="mailboxError">Contains information about a error which may have occurred during the process of executing the command asynchronously.</param>
        private void UpdateFilesAndDirectories(IEnumerable<LantavoMailboxObject> children, LantavoMailboxError mailboxError) {
            if (children != null) {
                var rootObject = children.Where(x => x.IsRoot);
                if (rootObject != null) {
                    // A root response is exactly one element, and that element is marked as root.
                    // The early return skips the Pending clear below, because the second
                    // UpdateChildren call sets Pending again and clears it itself.
                    if ((children.Count() == 1) && (rootObject.Count() == 1)) {
                        _rootObject = children.First();
                        UpdateChildren();
                        return;
                    }
                    else if (rootObject.Count() > 1) {
                        // More than one root is reported as an error, and the root object stays
                        // unset, so the next refresh asks for the root again.
                        LantavoTracer.TraceThisCannotHappen("The call for the root object of the mailbox with the id {0} returned more than one element.", MailboxInfoObject.Id);
                        LantavoDispatcherHelper.RunNormalPriorityAsync(
                                                                   () => {
                                                                       UpdateStatus |= LantavoUpdateStatus.Error;
                                                                   });
                    }
                    else {
                        // Any other result is treated as the children of the root, and root
                        // entries are filtered out of both files and folders.
                        LantavoDispatcherHelper.RunNormalPriorityAsync(
                                                                   () => {
                                                                       //update the files
                                                                       var filteredFileUiModels = LantavoSettingController.FilterAccordingFileExclusions(
                                                                                                                                                     children.Where(x => x.IsFile && !x.IsRoot)
                                                                                                                                                 , x => x.DisplayName
                                                                                                                                                 , false
                                                                                                                                                 , RegexesForExcludedFileExtensions)
                                                                                                                          .Select(x => new LantavoMailboxFileWrapper(x));

                                                                       try {
                                                                           // Matching files are updated in place; a failure
                                                                           // only sets Error, and the folders below are still
                                                                           // updated.
                                                                           Files.UpdateSortedFrom(filteredFileUiModels
                                                                                                , (x, y) => x.UpdatePartialDataFrom(y));
                                                                       }
                                                                       catch (ArgumentNullException) {
                                                                           LantavoTracer.TraceThisCannotHappen("The collection of filtered files is null.");
                                                                           UpdateStatus |= LantavoUpdateStatus.Error;
                                                                       }
                                                                       catch (ArgumentException ex) {
                                                                           LantavoTracer.TraceException(ex);
                                                                           UpdateStatus |= LantavoUpdateStatus.Error;
                                                                       }


                                                                       //update the folders
                                                                       IEnumerable<LantavoMailboxDirectoryWrapper> mailboxDirectories = children.Where(x => !x.IsFile && !x.IsRoot).Select(
                                                                        x => new LantavoMailboxDirectoryWrapper(_mailboxController, x, RegexesForExcludedFileExtensions, RegexesForLinks, this, false));
                                                                       // Folders are ordered by FullName with the
                                                                       // Windows-style comparer before they are merged into
                                                                       // Directories.
                                                                       mailboxDirectories = mailboxDirectories.OrderBy(x => x.FullName, _windowsSortComparer);

                                                                       // The wrappers handed to these delegates are
                                                                       // disposed through Task.Run, off the UI thread.
                                                                       Directories.UpdateSortedCollectionFrom(mailboxDirectories, null, x => {
                                                                                                                                            Task.Run(()=>x.Dispose());
                                                                                                                                        }, (x,y) => {
                                                                                                                                            Task.Run(()=>y.Dispose());
                                                                                                                                        });
                                                                   });
                    }


                }
            }
            else if (mailboxError != null) {
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                                                           () => {
                                                               UpdateStatus |= LantavoUpdateStatus.Error;
                                                           });
            }
            else {
                LantavoTracer.TraceThisCannotHappen("The parameters of the callback UpdateFilesAndDirectories doesn't contain any information.");
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                                                           () => {
                                                               UpdateStatus |= LantavoUpdateStatus.Error;
                                                           });
            }

            // This is queued after the branch's dispatcher work at the same priority, so Pending
            // is cleared only after that work has run, and an Error flag is kept.
            LantavoDispatcherHelper.RunNormalPriorityAsync(
                                                       () => {
                                                           UpdateStatus &= ~LantavoUpdateStatus.Pending;
                                                       });
        }

        #region Equals, GetHashCode and Operators overloading

        /// <inheritdoc />
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (!(obj is LantavoMailboxWrapper other)) {
                return false;
            }

            LantavoMailboxInfo leftMailbox  = MailboxInfoObject;
            LantavoMailboxInfo rightMailbox = other.MailboxInfoObject;
            if ((leftMailbox == null) || (rightMailbox == null)) {
                return (leftMailbox == null) && (rightMailbox == null);
            }


            // Two mailbox wrappers are equal when their mailbox Ids match, regardless of name or
            // path.
            return leftMailbox.Id == rightMailbox.Id;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(LantavoMailboxWrapper left, LantavoMailboxWrapper right) {
            // The casts to object avoid re-entering this operator when checking for null.
            if ((object)left != null) {
                return left.Equals(right);
            }

            return (object)right == null;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(LantavoMailboxWrapper left, LantavoMailboxWrapper right) {
            return !(left == right);
        }
        #endregion
    }
}
