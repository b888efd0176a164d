using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers {
    /// <summary>
    /// Wraps an entry in a mailbox system which is a subfolder/-directory.
    /// </summary>
    /// <seealso cref="De.Lantavo.Common.LantavoMailboxObject" />
    /// <seealso cref="De.Lantavo.Client.XamlTools.ViewModelHelpers.ILantavoDirectoryWrapper" />
    public class LantavoMailboxDirectoryWrapper
        : LantavoDirectoryWrapperBase {
        /// <summary>
        /// The mailbox controller.
        /// </summary>
        private readonly ILantavoMailboxController _mailboxController;

        /// <summary>
        /// Gets the mailbox information object.
        /// </summary>
        public LantavoMailboxObject OriginalMailboxObject { get; }

        /// <summary>
        /// An object for syncing the files and directories in the viewmodel.
        /// </summary>
        private readonly object _syncFilesAndDirectories;

        /// <summary>
        /// The sort comparer to sort the files and foders in windows fasion.
        /// </summary>
        private readonly LantavoWindowsSortComparer _windowsSortComparer = new LantavoWindowsSortComparer();


        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMailboxDirectoryWrapper" /> class.
        /// </summary>
        /// <param name="mailboxController">The mailbox controller.</param>
        /// <param name="mailboxObject">The mailbox object which should be wrapped.</param>
        /// <param name="regexesForExcludedFileExtensions">The collection with regexes for the excluded file extensions.</param>
        /// <param name="regexesForLinks">The collection with regexes for the recognized links.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="isExpanded">Gets or sets a value indicating whether this <see cref="LantavoMailboxDirectoryWrapper" /> is expanded.</param>
        /// <exception cref="System.ArgumentNullException">mailboxController or mailboxObject</exception>
        public LantavoMailboxDirectoryWrapper(ILantavoMailboxController mailboxController, LantavoMailboxObject mailboxObject, IEnumerable<Regex> regexesForExcludedFileExtensions, IEnumerable<Regex> regexesForLinks, ILantavoDirectoryWrapper parent, bool isExpanded)
            : base(regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded) {
            // Both are required, because every refresh asks the controller for the children of
            // this mailbox object.
            _mailboxController = mailboxController ?? throw new ArgumentNullException("mailboxController");
            OriginalMailboxObject = mailboxObject ?? throw new ArgumentNullException("mailboxObject");
            // This lock object belongs to this instance and is shared by both collection handlers,
            // so changes to Files and Directories are merged into FilesAndDirectories one at a
            // time.
            _syncFilesAndDirectories = new object();
            // Subscribed before any Update runs, so the first load is already mirrored into
            // FilesAndDirectories.
            Files.CollectionChanged += Files_CollectionChanged;
            Directories.CollectionChanged += Directories_CollectionChanged;

            // Name holds the short label and FullName the display path; the tree shows the full
            // path as DisplayName.
            Name = OriginalMailboxObject.DisplayName;
            FullName = OriginalMailboxObject.DisplayFullPath;
            DisplayName = FullName;
        }

        /// <summary>
        /// Updates the data of this LantavoDirectoryWrapper from the server or another source.
        /// </summary>
        public override void Update() {
            // Returns at once; the children arrive later through the controller callback.
            UpdateFilesAndFolders();
        }

        /// <summary>
        /// Updates the partial data from another file wrapper.
        /// </summary>
        /// <param name="other">The file wrapper from which the data for partially updating this instance is derived.</param>
        /// <exception cref="System.ArgumentNullException">other</exception>
        public override void UpdatePartialDataFrom(ILantavoDirectoryWrapper other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            // Only the naming fields are copied. Files, directories and the wrapped mailbox object
            // of this instance are kept, so an existing node keeps its loaded children when a
            // refreshed copy is merged into it.
            Name = other.Name;
            FullName = other.FullName;
            DisplayName = other.DisplayName;
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Directories control - this overwrites the numerous
        /// HandlePropertiesChangedEventArgs calls for each added or removed file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Directories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // An event without arguments is ignored instead of throwing inside the code that
            // raised it.
            if ((e == null)) {
                return;
            }

            // Same lock as Files_CollectionChanged, since both handlers write into the one
            // combined collection.
            lock (_syncFilesAndDirectories) {
                switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    // Replace reports both old and new items, so removal runs before adding; for
                    // example, replacing A by B removes A and then adds B. Add sets only NewItems
                    // and Remove only OldItems.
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
                // Reset carries no item lists, so the combined collection is pruned by type
                // instead of by the event's items. Move and any other action leave
                // FilesAndDirectories unchanged.
                case NotifyCollectionChangedAction.Reset:
                    foreach (var item in FilesAndDirectories.Where(x => x is ILantavoDirectoryWrapper).ToList()) {
                        FilesAndDirectories.Remove(item);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Files control - this overwrites the numerous HandlePropertiesChangedEventArgs
        /// calls for each added or removed file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if ((e == null)) {
                return;
            }

            // Same lock as Directories_CollectionChanged, since both handlers write into the one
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
                    foreach (var item in FilesAndDirectories.Where(x => x is ILantavoFileWrapper).ToList()) {
                        FilesAndDirectories.Remove(item);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Updates the files and folders.
        /// </summary>
        private void UpdateFilesAndFolders() {
            // Status is set on the UI thread. The plain assignment makes Pending the only flag,
            // which clears an Error left by an earlier refresh.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                                                           UpdateStatus = LantavoUpdateStatus.Pending;
                                                       });
            // The callback may run on another thread, so UpdateFilesAndDirectories posts every UI
            // change to the dispatcher.
            _mailboxController.GetChildrenForMailboxObject(OriginalMailboxObject, UpdateFilesAndDirectories);
        }

        /// <summary>
        /// Updates the files and directories of this instance.
        /// </summary>
        /// <param name="children">The children.</param>
        /// <param name="mailboxError">Contains information about a error which may have occurred during the process of executing the command asynchronously.</param>
        private void UpdateFilesAndDirectories(IEnumerable<LantavoMailboxObject> children, LantavoMailboxError mailboxError) {
            // Children take precedence over mailboxError. When both are null, the call is traced
            // and flagged as an error.
            if ((children != null)) {
                // Filtering and collection updates run on the dispatcher, because Files and
                // Directories raise CollectionChanged into bound views.
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                                                           () => {
                                                               //update the files
                                                               var filteredFileUiModels = LantavoSettingController.FilterAccordingFileExclusions(
                                                                                                                                             children.Where(x => x.IsFile && !x.IsRoot)
                                                                                                                                         , x => x.DisplayName
                                                                                                                                         , false
                                                                                                                                         , RegexesForExcludedFileExtensions)
                                                                                                              .Select(x => new LantavoMailboxFileWrapper(x));

                                                               // Matching files are updated in place through
                                                               // UpdatePartialDataFrom, so an existing entry keeps
                                                               // its instance while its size, timestamp and name
                                                               // are refreshed. A failure here only sets Error; the
                                                               // folders below are still updated.
                                                               try {
                                                                   Files.UpdateSortedFrom(filteredFileUiModels
                                                                                        , (x, y) => x.UpdatePartialDataFrom(y));
                                                               }
                                                               catch (ArgumentNullException) {
                                                                   LantavoTracer.TraceThisCannotHappen("The collection of filtered files is null.");
                                                                   // The flag is combined with |= so that Pending stays
                                                                   // set; it is cleared by the last dispatcher call.
                                                                   UpdateStatus |= LantavoUpdateStatus.Error;
                                                               }
                                                               catch (ArgumentException ex) {
                                                                   LantavoTracer.TraceException(ex);
                                                                   UpdateStatus |= LantavoUpdateStatus.Error;
                                                               }

                                                               //update the folders
                                                               IEnumerable<LantavoMailboxDirectoryWrapper> mailboxDirectories = children.Where(x => !x.IsFile && !x.IsRoot).Select(
                                                                x => new LantavoMailboxDirectoryWrapper(_mailboxController, x, RegexesForExcludedFileExtensions, RegexesForLinks, this, false));
                                                               // New directory wrappers are built unexpanded with
                                                               // this node as parent, then ordered by FullName with
                                                               // the Windows-style comparer before they are merged
                                                               // into Directories.
                                                               mailboxDirectories = mailboxDirectories.OrderBy(x => x.FullName, _windowsSortComparer);
                                                               Directories.UpdateSortedCollectionFrom(mailboxDirectories);
                                                           });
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

            // This is queued after the branch's own dispatcher work at the same priority, so
            // Pending is cleared only after that work has run, and an Error flag is kept.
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

            // Two directory wrappers are equal when their mailbox objects are equal, regardless of
            // name or expansion state.
            if (!(obj is LantavoMailboxDirectoryWrapper other)) {
                return false;
            }

            LantavoMailboxObject leftMailbox  = OriginalMailboxObject;
            LantavoMailboxObject rightMailbox = other.OriginalMailboxObject;
            // The constructor rejects a null mailbox object, so this branch only decides the case
            // where both sides are null.
            if ((leftMailbox == null) || (rightMailbox == null)) {
                return (leftMailbox == null) && (rightMailbox == null);
            }


            return leftMailbox.Equals(rightMailbox);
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
        public static bool operator ==(LantavoMailboxDirectoryWrapper left, LantavoMailboxDirectoryWrapper right) {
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
        public static bool operator !=(LantavoMailboxDirectoryWrapper left, LantavoMailboxDirectoryWrapper right) {
            return !(left == right);
        }
        #endregion
    }
}
