/*
 * Keeps the Files and Directories lists of one drive's root folder in step with the disk, and
 * switches a change watcher for that folder on and off. UpdateChildren rebuilds both lists from a
 * full listing. UpdateChildTask, CreateChildTask, DeleteChildTask and RenameChildTask each apply
 * one path change, and they call one another when a change turns out to be of another kind. The
 * Task-returning methods hand back unstarted tasks, and list changes run through
 * LantavoDispatcherHelper.RunNormalPriorityAsync with a per-list lock around lookups and edits.
 * Two CollectionChanged handlers mirror both lists into FilesAndDirectories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Root entries are split into Files, which holds plain file wrappers, and Directories, which
    /// holds folder wrappers together with link wrappers built from .lnk files. The single-path
    /// methods keep both lists in the order given by CompareWith: a new or renamed entry goes
    /// directly in front of the first existing entry that sorts after it, or to the end when none
    /// does.
    /// </summary>
    public class LantavoDriveInfoWrapper : LantavoObservableDirectoryWrapperBase
    {
        #region Constants
        /// <summary>
        /// Passed to GetFilesAndLinks on every full refresh. With false, the root's link files are
        /// also read, and those that are directory links are merged into Directories beside the
        /// real folders.
        /// </summary>
        private const bool _disableLinks = false;
        #endregion

        #region Fields
        /// <summary>
        /// Serializes the two CollectionChanged handlers, so the mirroring into FilesAndDirectories
        /// done for Files and for Directories never runs at the same time. It is separate from the
        /// two list locks below, which guard Files and Directories themselves.
        /// </summary>
        private readonly object _syncFilesAndDirectories;
        /// <summary>
        /// Guards Directories for lookups made on background tasks and for edits made in dispatcher
        /// callbacks. The lock is taken for one step at a time and released between steps, so an
        /// entry found in one step may be gone by the next; the index checks in CreateChildTask
        /// cover that case.
        /// </summary>
        private readonly object _directoriesLockObject = new object();
        /// <summary>
        /// Plays the same role for Files that the directory lock plays for Directories, and is
        /// likewise released between the lookup steps and the dispatcher edit.
        /// </summary>
        private readonly object _filesLockObject = new object();
        /// <summary>
        /// Supplies the IsProviderActive flag which, together with IsExpanded and IsSelected,
        /// decides whether the watcher runs. It is also handed on to every link and directory
        /// wrapper created here, so children follow the same provider.
        /// </summary>
        private readonly ILantavoIsActiveProvider _isActiveProvider;
        /// <summary>
        /// Sorts the combined sequence of folders and directory links by Name in UpdateChildren,
        /// before that sequence is merged into Directories.
        /// </summary>
        private readonly LantavoWindowsSortComparer _windowsSortComparer = new LantavoWindowsSortComparer();
        #endregion

        #region Properties
        /// <summary>
        /// Set once in the constructor and never null afterwards. Its Name, for example "C:\", is
        /// the identity compared by Equals and the value copied into FullName and DisplayName.
        /// </summary>
        public DriveInfo DriveInfo { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// The base constructor receives the root path through null-conditional access, so it runs
        /// with a null path before the driveInfo check below is reached. This_PropertyChanged is
        /// attached last, so assigning Name, FullName and DisplayName here, and the isExpanded
        /// value handed to the base, do not call EvaluateWatcherCondition from this class. The
        /// watcher is first evaluated when IsExpanded, IsSelected or the provider's
        /// IsProviderActive changes.
        /// </summary>
        public LantavoDriveInfoWrapper(
            DriveInfo driveInfo,
            IEnumerable<System.Text.RegularExpressions.Regex> regexesForExcludedFileExtensions,
            IEnumerable<System.Text.RegularExpressions.Regex> regexesForLinks,
            ILantavoDirectoryWrapper parent,
            ILantavoIsActiveProvider isActiveProvider,
            bool isExpanded)
            : base(driveInfo?.RootDirectory?.FullName, regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
        {
            if (driveInfo == null)
            {
                throw new ArgumentNullException("driveInfo");
            }
            DriveInfo = driveInfo;
            _syncFilesAndDirectories = new object();
            if (isActiveProvider == null)
            {
                throw new ArgumentNullException("isActiveProvider");
            }
            _isActiveProvider = isActiveProvider;
            // Each of these four subscriptions is removed again in Dispose(true); any subscription
            // added here needs a matching removal there.
            _isActiveProvider.PropertyChanged += IsActiveProvider_PropertyChanged;
            Files.CollectionChanged += Files_CollectionChanged;
            Directories.CollectionChanged += Directories_CollectionChanged;
            // Name holds the label returned by LantavoDriveLabel.GetDriveLabel for the drive name,
            // while FullName and DisplayName keep the raw drive name. Later, only Name is replaced
            // by UpdatePartialDataFrom.
            Name = LantavoDriveLabel.GetDriveLabel(DriveInfo.Name);
            FullName = DriveInfo.Name;
            DisplayName = FullName;
            PropertyChanged += This_PropertyChanged;
        }
        #endregion

        #region Methodes
        /// <summary>
        /// Starts a full refresh in the background without waiting for it. The test compares the
        /// whole flag value, so only a status of exactly Pending blocks a new run; a combined value
        /// such as Pending | Error does not.
        /// </summary>
        public override void Update()
        {
            if (UpdateStatus != LantavoUpdateStatus.Pending)
            {
                // UpdateChildren returns an unstarted task, so Start is required here; the task is
                // not awaited, and errors show up only in UpdateStatus and the trace.
                UpdateChildren().Start();
            }
        }
        /// <summary>
        /// Unlike Update, this returns the refresh task unstarted and without looking at
        /// UpdateStatus, so the caller must call Start. Because UpdateChildren blocks inside its
        /// outer task until the async body is done, awaiting the started task waits for the whole
        /// refresh.
        /// </summary>
        public override Task UpdateTask()
        {
            return UpdateChildren();
        }

        /// <summary>
        /// Refreshes the entry for one path that exists on disk. A temporary wrapper built from the
        /// path supplies fresh data and is compared with existing entries by Equals. It is never
        /// added to a list and is disposed on every exit. Existing named files are split into link
        /// files and plain files, and every other path is handled as a directory. The task is
        /// returned unstarted.
        /// </summary>
        public override Task UpdateChildTask(string path)
        {
            return new Task(async () =>
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The parameter {0} is null, empty or contains only whitespaces", "path"));
                }

                try
                {
                    // A path counts as a file only when it has a non-empty file name and
                    // File.Exists is true. A path ending in a separator, a folder, or a path that
                    // no longer exists goes to the directory branch below.
                    if (!string.IsNullOrWhiteSpace(Path.GetFileName(path)) && File.Exists(path))
                    {
                        try
                        {
                            // Link files are looked up in Directories, not Files, because link
                            // wrappers are stored among the directory entries. The extension test
                            // ignores case, so "App.LNK" is handled like "app.lnk".
                            if (string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
                            {
                                LantavoLinkWrapper newLinkWrapper = null;
                                try
                                {
                                    newLinkWrapper =
                                        new LantavoLinkWrapper(
                                            new FileInfo(path),
                                            false,
                                            RegexesForExcludedFileExtensions,
                                            RegexesForLinks,
                                            this,
                                            _isActiveProvider,
                                            false);
                                    ILantavoDirectoryWrapper foundLinkWrapper;
                                    lock (_directoriesLockObject)
                                    {
                                        foundLinkWrapper =
                                            Directories.FirstOrDefault(x => x.Equals(newLinkWrapper));
                                    }
                                    // Four outcomes follow from the link's target and from whether
                                    // an equal entry is listed. A listed directory link is
                                    // refreshed in place, and an unlisted one is added through
                                    // CreateChildTask. A listed link that is no longer a directory
                                    // link is removed through DeleteChildTask. An unlisted link to
                                    // a file needs nothing.
                                    if (newLinkWrapper.IsDirectoryLink)
                                    {
                                        if (foundLinkWrapper is { })
                                        {
                                            // The data copy is made on the dispatcher because the
                                            // entry belongs to the observable Directories list;
                                            // only the lookup above ran on this background task,
                                            // under the lock.
                                            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                            {
                                                foundLinkWrapper.UpdatePartialDataFrom(newLinkWrapper);
                                            }).ConfigureAwait(false);
                                            LantavoTracer.TraceInfo("Updated directory link (path: {0}).", path);
                                            return;
                                        }
                                        // CreateChildTask hands back an unstarted task, so it must
                                        // be started before the await; awaiting a task that was
                                        // never started would not complete.
                                        var createTask = CreateChildTask(path);
                                        createTask.Start();
                                        await createTask.ConfigureAwait(false);
                                        return;
                                    }
                                    if (foundLinkWrapper is { })
                                    {
                                        // DeleteChildTask builds its own link wrapper from the
                                        // same path and removes the entry equal to it, which is
                                        // the entry found here.
                                        var deleteTask = DeleteChildTask(path);
                                        deleteTask.Start();
                                        await deleteTask.ConfigureAwait(false);
                                        return;
                                    }
                                    LantavoTracer.TraceInfo("Update isn't necessary, because the link points to a file (path: {0}).", path);
                                    return;
                                }
                                finally
                                {
                                    // Disposing here covers every exit: the early returns, the
                                    // hand-offs to CreateChildTask and DeleteChildTask (which
                                    // build their own wrappers), and any exception. The temporary
                                    // wrapper is never stored in Directories.
                                    if (newLinkWrapper is { })
                                    {
                                        newLinkWrapper.Dispose();
                                        newLinkWrapper = null;
                                    }
                                }
                            }
                            // For a plain file, a fresh file wrapper is matched by Equals against
                            // Files. The matching entry takes its data and keeps its position in
                            // the list.
                            var newFile = new LantavoFileInfoWrapper(new FileInfo(path));
                            ILantavoFileWrapper oldFile;
                            lock (_filesLockObject)
                            {
                                oldFile = Files.FirstOrDefault(x => x.Equals(newFile));
                            }
                            if (oldFile is { })
                            {
                                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                {
                                    oldFile.UpdatePartialDataFrom(newFile);
                                }).ConfigureAwait(false);
                                LantavoTracer.TraceInfo("Updated directory wrapper (path: {0}).", path);
                                return;
                            }
                            // A plain file that exists on disk but has no entry is only traced
                            // here and is not added; adding happens only through CreateChildTask.
                            LantavoTracer.TraceInfo("Can't update file with the path {0}, because it doesn't exist.", path);

                        }
                        catch (ArgumentNullException ex)
                        {
                            // Errors from building FileInfo or the wrappers for this one path are
                            // traced and end the task; the lists stay unchanged.
                            LantavoTracer.TraceException(ex);
                        }
                        catch (ArgumentException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                        catch (System.Security.SecurityException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                        catch (PathTooLongException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                        catch (NotSupportedException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Creating a DirectoryInfo does not check the disk, so Exists is the
                            // real test. A path that is neither an existing named file nor an
                            // existing folder ends at the trace after this block.
                            var directoryInfo = new DirectoryInfo(path);
                            if (directoryInfo.Exists)
                            {
                                LantavoDirectoryInfoWrapper newDirectory = null;
                                try
                                {
                                    // The temporary folder wrapper is built with the same
                                    // arguments as the wrappers created in a full refresh, so
                                    // Equals can compare it with listed entries. The finally block
                                    // disposes it whether or not a match was found.
                                    newDirectory = new LantavoDirectoryInfoWrapper(
                                        directoryInfo,
                                        false,
                                        RegexesForExcludedFileExtensions,
                                        RegexesForLinks,
                                        this,
                                        _isActiveProvider,
                                        false);

                                    ILantavoDirectoryWrapper oldDirectory;
                                    lock (_directoriesLockObject)
                                    {
                                        oldDirectory = Directories.FirstOrDefault(x => x.Equals(newDirectory));
                                    }

                                    if (oldDirectory is { })
                                    {
                                        // An ArgumentException from UpdatePartialDataFrom is
                                        // caught inside the dispatcher callback, so it is traced
                                        // there and does not leave the callback.
                                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                        {
                                            try
                                            {
                                                oldDirectory.UpdatePartialDataFrom(newDirectory);
                                                LantavoTracer.TraceInfo("Updated directory wrapper (Path: \"{0}\").", path);
                                            }
                                            catch (ArgumentException ex)
                                            {
                                                LantavoTracer.TraceException(ex);
                                            }
                                        }).ConfigureAwait(false);
                                        return;
                                    }
                                    LantavoTracer.TraceInfo("Can't update wrapped directory, because the it's not in the collection: (Path: \"{0}\")", path);
                                    return;
                                }
                                catch (ArgumentException)
                                {
                                    // These inner handlers cover building the temporary wrapper
                                    // and the lookup, and they end the task. The outer handlers
                                    // further down cover failures from creating the DirectoryInfo
                                    // and reading Exists.
                                    LantavoTracer.TraceWarning("Can't update wrapped directory, because the path is invalid (Value: \"{0}\").", path);
                                    return;
                                }
                                catch (PathTooLongException)
                                {
                                    LantavoTracer.TraceWarning("Can't update wrapped directory, because the path is too long (Value: \"{0}\").", path);
                                    return;
                                }
                                catch (System.Security.SecurityException)
                                {
                                    LantavoTracer.TraceWarning("Can't update wrapped directory, because the user doesn't have the required permission to access it (Value: \"{0}\").", path);
                                    return;
                                }
                                finally
                                {
                                    if (newDirectory is { })
                                    {
                                        newDirectory.Dispose();
                                        newDirectory = null;
                                    }
                                }
                            }
                            LantavoTracer.TraceInfo("Can't update child, because it doesn't exist: {0}", path);
                            return;
                        }
                        catch (ArgumentException)
                        {
                            LantavoTracer.TraceWarning("Can't update wrapped directory, because the path is invalid (Value: \"{0}\").", path);
                        }
                        catch (PathTooLongException)
                        {
                            LantavoTracer.TraceWarning("Can't update wrapped directory, because the path is too long (Value: \"{0}\").", path);
                        }
                        catch (System.Security.SecurityException)
                        {
                            LantavoTracer.TraceWarning("Can't update wrapped directory, because the user doesn't have the required permission to access it (Value: \"{0}\").", path);
                        }
                    }
                }
                catch (ArgumentException ex)
                {
                    LantavoTracer.TraceException(ex);
                    LantavoTracer.TraceInfo("Can't update child do to an invalid path: {0}", path);
                }
            });
        }

        /// <summary>
        /// Adds a wrapper for a path that now exists on disk, at its sorted position. An entry that
        /// is equal by Equals is never added twice. Link files go to Directories, other files to
        /// Files unless their name is excluded, and existing folders to Directories. For example,
        /// with three entries where the first one that sorts after the new entry is at index 1, the
        /// new entry is inserted at 1 and the former entry moves to 2. The task is returned
        /// unstarted.
        /// </summary>
        public override Task CreateChildTask(string path)
        {
            return new Task(async () =>
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The parameter {0} is null, empty or contains only whitespaces", "path"));
                }

                try
                {

                    if (!string.IsNullOrWhiteSpace(Path.GetFileName(path)) && File.Exists(path))
                    {
                        try
                        {
                            if (string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
                            {
                                LantavoLinkWrapper linkWrapper = null;
                                try
                                {
                                    // The new link wrapper becomes the list entry itself, so it is
                                    // disposed in finally only if it was not handed over to
                                    // Directories.
                                    linkWrapper = new LantavoLinkWrapper(
                                        new FileInfo(path),
                                        false,
                                        RegexesForExcludedFileExtensions,
                                        RegexesForLinks,
                                        this,
                                        _isActiveProvider,
                                        false);

                                    lock (_directoriesLockObject)
                                    {
                                        var foundDirectory = Directories.FirstOrDefault(x => x.Equals(linkWrapper));
                                        if (foundDirectory != null)
                                        {
                                            LantavoTracer.TraceInfo("Can't add LinkWrapper object, because it's already in the collection: {0}", path);
                                            return;
                                        }
                                    }

                                    ILantavoDirectoryWrapper newIndirectSibling;
                                    lock (_directoriesLockObject)
                                    {
                                        // The first existing entry whose CompareWith against the
                                        // new wrapper is positive marks the insert position.
                                        // Inserting at that entry's index puts the new wrapper
                                        // directly in front of it, and when no entry qualifies the
                                        // wrapper is appended.
                                        newIndirectSibling = Directories.FirstOrDefault(x => x.CompareWith(linkWrapper) > 0);
                                    }

                                    if (newIndirectSibling == null)
                                    {
                                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                        {
                                            lock (_directoriesLockObject)
                                            {
                                                Directories.Add(linkWrapper);
                                                // Clearing the captured variable inside the callback
                                                // hands the wrapper over to Directories. The lambda
                                                // shares the variable with this method, so after the
                                                // await the finally block sees null and does not
                                                // dispose the entry that is now in the list.
                                                linkWrapper = null;
                                            }
                                            LantavoTracer.TraceInfo("Added new directory wrapper (Path: \"{0}\").", path);
                                        }).ConfigureAwait(false);
                                        return;
                                    }

                                    var indexOfNewIndirectLinkSibling = 0;
                                    lock (_directoriesLockObject)
                                    {
                                        indexOfNewIndirectLinkSibling = Directories.IndexOf(newIndirectSibling);
                                    }
                                    // The lock is released between finding the sibling and reading
                                    // its index. If the sibling was removed in between, IndexOf
                                    // returns -1 and the new entry is not inserted; this is only
                                    // traced, and finally disposes the wrapper.
                                    if (indexOfNewIndirectLinkSibling < 0 || indexOfNewIndirectLinkSibling >= Directories.Count)
                                    {
                                        LantavoTracer.TraceWarning("Index is out of range. Can't add new DirectoryWrapper object. (Path: \"{0}\").", path);
                                        return;
                                    }
                                    await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                    {
                                        lock (_directoriesLockObject)
                                        {
                                            Directories.Insert(indexOfNewIndirectLinkSibling, linkWrapper);
                                            linkWrapper = null;
                                        }
                                        LantavoTracer.TraceInfo("Inserted new directory wrapper (Path: \"{0}\") at index {1}.", path, indexOfNewIndirectLinkSibling);
                                    }).ConfigureAwait(false);
                                    return;
                                }
                                finally
                                {
                                    if (linkWrapper != null)
                                    {
                                        linkWrapper.Dispose();
                                        linkWrapper = null;
                                    }
                                }
                            }

                            // Exclusion regexes are tested against the upper-cased file name only,
                            // so they must match upper-case text or ignore case. For example,
                            // "notes.tmp" is tested as "NOTES.TMP". Link files returned earlier
                            // and are not tested against these regexes here.
                            if (RegexesForExcludedFileExtensions.Any(regex => regex.IsMatch(Path.GetFileName(path).ToUpperInvariant())))
                            {
                                return;
                            }

                            // File wrappers need no finally block like the link and folder
                            // wrappers do, because nothing in this method disposes them.
                            var newFile = new LantavoFileInfoWrapper(new FileInfo(path));
                            lock (_filesLockObject)
                            {
                                var foundFile = Files.FirstOrDefault(x => x.Equals(newFile));
                                if (foundFile != null)
                                {
                                    LantavoTracer.TraceInfo("File already exists. Can't create a new file with the same name.");
                                    return;
                                }
                            }

                            ILantavoFileWrapper newIndirectFileSibling;
                            lock (_filesLockObject)
                            {
                                newIndirectFileSibling = Files.FirstOrDefault(x => x.CompareWith(newFile) > 0);
                            }
                            if (newIndirectFileSibling == null)
                            {
                                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                {
                                    // Files is changed on the dispatcher, so
                                    // Files_CollectionChanged, which mirrors the change into
                                    // FilesAndDirectories, runs there as well.
                                    lock (_filesLockObject)
                                    {
                                        Files.Add(newFile);
                                    }
                                }).ConfigureAwait(false);
                                LantavoTracer.TraceInfo("Added new file wrapper (Path: {0})", path);
                                return;
                            }

                            var indexOfNewIndirectSibling = 0;
                            lock (_filesLockObject)
                            {
                                indexOfNewIndirectSibling = Files.IndexOf(newIndirectFileSibling);
                            }

                            // Same check as for links: -1 means the sibling left Files between the
                            // two lock sections. The new file is then dropped with only a trace.
                            if (indexOfNewIndirectSibling < 0 || indexOfNewIndirectSibling >= Files.Count)
                            {
                                LantavoTracer.TraceInfo("Index is out of range. Can't add new FileWrapper object.");
                                return;
                            }

                            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                            {
                                lock (_filesLockObject)
                                {
                                    Files.Insert(indexOfNewIndirectSibling, newFile);
                                }
                            }).ConfigureAwait(false);
                            LantavoTracer.TraceInfo("Inserted new file wrapper (Path: \"{0}\") at index {1}.", path, indexOfNewIndirectSibling);
                            return;
                        }
                        catch (ArgumentNullException ex)
                        {
                            LantavoTracer.TraceException(ex);
                            return;
                        }
                        catch (ArgumentException ex)
                        {
                            LantavoTracer.TraceException(ex);
                            return;
                        }
                    }
                    // Reached only when the path is not an existing named file, because every path
                    // through the file branch above returns. Existing folders are added; anything
                    // else is reported as of unknown type.
                    try
                    {
                        var directoryInfo = new DirectoryInfo(path);
                        if (directoryInfo.Exists)
                        {
                            LantavoDirectoryInfoWrapper newDirectory = null;
                            try
                            {
                                newDirectory = new LantavoDirectoryInfoWrapper(
                                    directoryInfo,
                                    false,
                                    RegexesForExcludedFileExtensions,
                                    RegexesForLinks,
                                    this,
                                    _isActiveProvider,
                                    false);

                                // This uses the same duplicate check, sorted insert and hand-over
                                // by clearing the variable as the link branch. A wrapper that is
                                // not added is disposed by the finally block, whether it was a
                                // duplicate, had a stale sibling index, or failed with an
                                // exception.
                                lock (_directoriesLockObject)
                                {
                                    var foundDirectory = Directories.FirstOrDefault(x => x.Equals(newDirectory));
                                    if (foundDirectory != null)
                                    {
                                        LantavoTracer.TraceWarning("Directory wrapper already exists. Can't create a new directory with the same name. (Path: \"{0}\")", path);
                                        return;
                                    }
                                }

                                ILantavoDirectoryWrapper newIndirectSibling;
                                lock (_directoriesLockObject)
                                {
                                    newIndirectSibling = Directories.FirstOrDefault(x => x.CompareWith(newDirectory) > 0);
                                }

                                if (newIndirectSibling == null)
                                {
                                    await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                    {
                                        lock (_directoriesLockObject)
                                        {
                                            Directories.Add(newDirectory);
                                            newDirectory = null;
                                        }
                                        LantavoTracer.TraceInfo("Added new directory wrapper (Path: \"{0}\").", path);
                                    }).ConfigureAwait(false);
                                    return;
                                }

                                var indexOfNewIndirectSibling = 0;
                                lock (_directoriesLockObject)
                                {
                                    indexOfNewIndirectSibling = Directories.IndexOf(newIndirectSibling);
                                }
                                if (indexOfNewIndirectSibling < 0 || indexOfNewIndirectSibling >= Directories.Count)
                                {
                                    LantavoTracer.TraceWarning("Index is out of range. Can't add new DirectoryWrapper object. (Path: \"{0}\").", path);
                                    return;
                                }

                                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                {
                                    lock (_directoriesLockObject)
                                    {
                                        Directories.Insert(indexOfNewIndirectSibling, newDirectory);
                                        newDirectory = null;
                                    }
                                    LantavoTracer.TraceInfo("Inserted new directory wrapper (Path: \"{0}\") at index {1}.", path, indexOfNewIndirectSibling);
                                }).ConfigureAwait(false);
                            }
                            catch (ArgumentException)
                            {
                                LantavoTracer.TraceWarning("Can't create wrapped directory, because the path is invalid (Value: \"{0}\").", path);
                            }
                            catch (PathTooLongException)
                            {
                                LantavoTracer.TraceWarning("Can't create wrapped directory, because the path is too long (Value: \"{0}\").", path);
                            }
                            catch (System.Security.SecurityException)
                            {
                                LantavoTracer.TraceWarning("Can't create wrapped directory, because the user doesn't have the required permission to access it (Value: \"{0}\").", path);
                            }
                            finally
                            {
                                if (newDirectory is { })
                                {
                                    newDirectory.Dispose();
                                    newDirectory = null;
                                }
                            }
                        }
                        else
                        {
                            // Reached when the path is neither an existing named file nor an
                            // existing folder at the time this task runs, for example when it was
                            // removed again before then.
                            LantavoTracer.TraceInfo("Can't create child, because it's type is unknown: {0}", path);
                        }
                    }
                    catch (ArgumentException)
                    {
                        LantavoTracer.TraceWarning("Can't create wrapped directory, because the path is invalid (Value: \"{0}\").", path);
                    }
                    catch (PathTooLongException)
                    {
                        LantavoTracer.TraceWarning("Can't create wrapped directory, because the path is too long (Value: \"{0}\").", path);
                    }
                    catch (System.Security.SecurityException)
                    {
                        LantavoTracer.TraceWarning("Can't create wrapped directory, because the user doesn't have the required permission to access it (Value: \"{0}\").", path);
                    }
                }
                catch (ArgumentException ex)
                {
                    LantavoTracer.TraceException(ex);
                    LantavoTracer.TraceInfo("Can't create child do to an invalid path: {0}", path);
                }
            });
        }

        /// <summary>
        /// Removes the entry for a path without any File.Exists or Directory.Exists check. It tries
        /// a link entry in Directories first, then a file entry matched by name, and then a folder
        /// entry matched by full path. The folder search runs only when the first stage removed
        /// nothing. Removed link and folder wrappers are disposed after their removal; removed file
        /// wrappers are not. The task is returned unstarted.
        /// </summary>
        public override Task DeleteChildTask(string path)
        {
            return new Task(async () =>
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The parameter {0} is null, empty or contains only whitespaces", "path"));
                }

                // found stays false unless the first stage removed an entry, and that flag alone
                // decides whether the folder search below runs. An empty file name, a name that
                // matches nothing, or a caught error therefore all fall through to the folder
                // search.
                var fileName = string.Empty;
                bool found = false;

                try
                {
                    // For "C:\Data\report.txt" this gives "report.txt". For a path ending in a
                    // separator it gives an empty string, which skips the first stage entirely.
                    fileName = Path.GetFileName(path);

                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        try
                        {
                            if (string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
                            {
                                LantavoLinkWrapper linkWrapper = null;
                                try
                                {
                                    linkWrapper = new LantavoLinkWrapper(
                                        new FileInfo(path),
                                        false,
                                        RegexesForExcludedFileExtensions,
                                        RegexesForLinks,
                                        this,
                                        _isActiveProvider,
                                        false);

                                    ILantavoDirectoryWrapper foundDirectory;
                                    lock (_directoriesLockObject)
                                    {
                                        foundDirectory = Directories.FirstOrDefault(x => x.Equals(linkWrapper));
                                    }

                                    if (foundDirectory != null)
                                    {
                                        // The entry is taken out on the dispatcher first and
                                        // disposed only after that call has completed, so the list
                                        // no longer holds it when Dispose runs.
                                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                        {
                                            lock (_directoriesLockObject)
                                            {
                                                Directories.Remove(foundDirectory);
                                            }
                                        }).ConfigureAwait(false);
                                        found = true;
                                        foundDirectory.Dispose();
                                        foundDirectory = null;

                                        LantavoTracer.TraceInfo("Removed file wrapper (Path: {0}).", path);
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Can't delete LinkWrapper object, because it's not in the collection: {0}", path);
                                    }
                                }
                                finally
                                {
                                    if (linkWrapper != null)
                                    {
                                        linkWrapper.Dispose();
                                        linkWrapper = null;
                                    }
                                }

                            }
                            else
                            {
                                ILantavoFileWrapper oldFile;
                                lock (_filesLockObject)
                                {
                                    // Files are matched by DisplayName against the bare file name,
                                    // ignoring case, instead of by Equals with a new wrapper as in
                                    // the other methods. Only the first match is removed.
                                    oldFile = Files.FirstOrDefault(x => string.Equals(x.DisplayName, fileName, StringComparison.OrdinalIgnoreCase));
                                }

                                if (oldFile != null)
                                {
                                    await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                    {
                                        lock (_filesLockObject)
                                        {
                                            Files.Remove(oldFile);
                                        }
                                    }).ConfigureAwait(false);
                                    found = true;
                                    LantavoTracer.TraceInfo("Removed file wrapper (Path: {0}).", path);
                                }
                                else
                                {
                                    LantavoTracer.TraceInfo("Can't delete FileWrapper object, because it's not in the collection: {0}", path);
                                }
                            }
                        }
                        catch (ArgumentNullException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                        catch (ArgumentException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                        catch (FileNotFoundException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    }
                }
                catch (ArgumentException ex)
                {
                    LantavoTracer.TraceException(ex);
                    LantavoTracer.TraceInfo("Can't delete file child do to an invalid path: {0}", path);
                }

                if (found)
                {
                    return;
                }

                try
                {
                    var path2 = path;
                    ILantavoDirectoryWrapper oldDirectory;
                    lock (_directoriesLockObject)
                    {
                        // Folders are matched by FullName against the whole path, ignoring case.
                        // For example, "c:\data" removes the entry whose FullName is "C:\Data",
                        // while the first stage would have looked for a file with DisplayName
                        // "data".
                        oldDirectory = Directories.FirstOrDefault(x => string.Equals(x.FullName, path2, StringComparison.OrdinalIgnoreCase));
                    }
                    if (oldDirectory is { })
                    {
                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                        {
                            lock (_directoriesLockObject)
                            {
                                Directories.Remove(oldDirectory);
                            }
                        }).ConfigureAwait(false);
                        // As in the link stage, the wrapper is disposed only after the dispatcher
                        // call that removed it has completed.
                        oldDirectory.Dispose();
                        oldDirectory = null;
                        LantavoTracer.TraceInfo("Removed directory wrapper (Path: {0})", path);
                        return;
                    }
                    LantavoTracer.TraceInfo("Can't delete DirectoryWrapper object, because it's not in the collection: {0}", path);
                }
                catch (ArgumentNullException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return;
                }
                catch (ArgumentException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return;
                }
                catch (PathTooLongException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return;
                }
                catch (System.Security.SecurityException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return;
                }
            });
        }

        /// <summary>
        /// Applies a rename by finding the entry under its old name and copying fresh data into it
        /// from a temporary wrapper built on the new path. The existing wrapper object is kept
        /// rather than removed and re-added, and plain files and folders are then moved to their
        /// sorted place. The new path decides the branch: an existing named file, either a link or
        /// a plain file, or else a folder. A plain file whose new name is excluded is removed, and
        /// one without an old entry is created. The task is returned unstarted.
        /// </summary>
        public override Task RenameChildTask(string oldPath, string newPath)
        {
            return new Task(async () =>
            {
                if (string.IsNullOrWhiteSpace(oldPath))
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The parameter {0} is null, empty or contains only whitespaces", "oldPath"));
                }
                if (string.IsNullOrWhiteSpace(newPath))
                {
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The parameter {0} is null, empty or contains only whitespaces", "newPath"));
                }

                try
                {
                    // Both names come from the path strings alone. For example, renaming
                    // "C:\a.txt" to "C:\b.txt" gives newFileName "b.txt" and oldFileName "a.txt".
                    var newFileName = Path.GetFileName(newPath);
                    var oldFileName = Path.GetFileName(oldPath);

                    // The kind of entry is decided only from the new path; oldPath is never
                    // checked on disk.
                    if (!string.IsNullOrWhiteSpace(newFileName) && File.Exists(newPath))
                    {
                        try
                        {
                            var fileInfo = new FileInfo(newPath);
                            if (string.Equals(Path.GetExtension(newPath), ".lnk", StringComparison.OrdinalIgnoreCase))
                            {
                                LantavoLinkWrapper linkWrapper = null;
                                try
                                {
                                    linkWrapper =
                                        new LantavoLinkWrapper(
                                            fileInfo,
                                            false,
                                            RegexesForExcludedFileExtensions,
                                            RegexesForLinks,
                                            this,
                                            _isActiveProvider,
                                            false);
                                    // The listed link is found by Name compared with the old file
                                    // name without its extension, ignoring case; for
                                    // "C:\Tools.lnk" that is "Tools". Its data is refreshed from
                                    // the new wrapper, and its position in Directories is not
                                    // changed in this branch.
                                    var oldNameWithoutEx = Path.GetFileNameWithoutExtension(oldPath);
                                    ILantavoDirectoryWrapper foundLinkWrapper;
                                    lock (_directoriesLockObject)
                                    {
                                        foundLinkWrapper =
                                            Directories.FirstOrDefault(x => string.Equals(x.Name, oldNameWithoutEx, StringComparison.OrdinalIgnoreCase));
                                    }
                                    if (foundLinkWrapper != null)
                                    {
                                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                        {
                                            foundLinkWrapper.UpdatePartialDataFrom(linkWrapper);
                                        }).ConfigureAwait(false);
                                        LantavoTracer.TraceInfo("Updated link wrapper (old path: {0}; new path: {1})", oldPath, newPath);
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceInfo("Can't update LinkWrapper object, because it's not in the collection: {0}", oldFileName);
                                    }
                                }
                                finally
                                {
                                    if (linkWrapper != null)
                                    {
                                        linkWrapper.Dispose();
                                        linkWrapper = null;
                                    }
                                }
                            }
                            else
                            {
                                var renamedFile = new LantavoFileInfoWrapper(fileInfo);
                                ILantavoFileWrapper oldFile;
                                lock (_filesLockObject)
                                {
                                    oldFile =
                                        Files.FirstOrDefault(
                                            x => string.Equals(x.DisplayName, oldFileName, StringComparison.OrdinalIgnoreCase));
                                }

                                // If no entry has the old DisplayName, the rename is treated as a
                                // new file and passed to CreateChildTask in the else branch.
                                if (oldFile != null)
                                {
                                    // The exclusion test happens before the data copy below, so
                                    // the entry still carries the old DisplayName that
                                    // DeleteChildTask looks for when given oldPath.
                                    if (RegexesForExcludedFileExtensions.Any(regex => regex.IsMatch(Path.GetFileName(newPath).ToUpperInvariant())))
                                    {
                                        var deleteTask = DeleteChildTask(oldPath);
                                        deleteTask.Start();
                                        await deleteTask.ConfigureAwait(false);
                                        return;
                                    }
                                    await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                    {
                                        oldFile.UpdatePartialDataFrom(renamedFile);
                                    }).ConfigureAwait(false);
                                    LantavoTracer.TraceInfo("Renamed file wrapper (old path: {0}; new path: {1})", oldPath, newPath);
                                    ILantavoFileWrapper foundFile;
                                    lock (_filesLockObject)
                                    {
                                        // The sibling search runs after the data copy and compares
                                        // against renamedFile. The first entry that sorts after it
                                        // becomes the target position.
                                        foundFile = Files.FirstOrDefault(x => x.CompareWith(renamedFile) > 0);
                                    }
                                    // No entry sorts after the renamed file, so it goes to the
                                    // last index. Count is read inside the lock on the dispatcher,
                                    // so that index matches the list at the moment of the move.
                                    if (foundFile == null)
                                    {
                                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                        {
                                            lock (_filesLockObject)
                                            {
                                                LantavoNewToolsPortable.Move(Files, oldFile, Files.Count - 1, false, false);
                                            }
                                        }).ConfigureAwait(false);
                                        LantavoTracer.TraceInfo("Moved file wrapper to the end of the collection.");
                                    }
                                    else
                                    {
                                        var newIndex = 0;
                                        var oldIndex = 0;
                                        lock (_filesLockObject)
                                        {
                                            newIndex = Files.IndexOf(foundFile);
                                            oldIndex = Files.IndexOf(oldFile);
                                        }
                                        // An entry directly before the found one is already in place.
                                        // When moving down, the target index drops by one, because
                                        // taking the item out shifts everything after it. For
                                        // example, with old 1 and found 5, the item ends up at 4,
                                        // directly in front of the found entry.
                                        if (newIndex < oldIndex || newIndex - oldIndex > 1)
                                        {
                                            // Moving up needs no adjustment. With old 6 and found
                                            // 2, Files.Move(6, 2) puts the item at 2 and shifts
                                            // the found entry to 3, directly behind it.
                                            if (oldIndex < newIndex)
                                            {
                                                newIndex--;
                                            }
                                            await
                                            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                            {
                                                lock (_filesLockObject)
                                                {
                                                    Files.Move(oldIndex, newIndex);
                                                }
                                            }).ConfigureAwait(false);
                                            LantavoTracer.TraceInfo("Moved file wrapper to its new position (old index: {0}; new index: {1}).", oldIndex, newIndex);
                                        }
                                        else
                                        {
                                            LantavoTracer.TraceInfo("Move isn't necessary.");
                                        }
                                    }
                                }
                                else
                                {
                                    LantavoTracer.TraceInfo("Can't rename FileWrapper, because it's not in the collection. (Old path: {0}; New path: {1}). Trying to create a new file wrapper.", oldPath, newPath);
                                    // CreateChildTask returns an unstarted task, so it is started
                                    // before the await; it adds the file at its sorted position
                                    // unless it is excluded or already listed.
                                    var createTask = CreateChildTask(newPath);
                                    createTask.Start();
                                    await createTask.ConfigureAwait(false);
                                }
                            }
                        }
                        catch (ArgumentNullException ex)
                        {
                            LantavoTracer.TraceException(ex);
                            return;
                        }
                        catch (ArgumentException ex)
                        {
                            LantavoTracer.TraceException(ex);
                            return;
                        }
                        catch (System.Security.SecurityException ex)
                        {
                            LantavoTracer.TraceException(ex);
                            return;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            LantavoTracer.TraceException(ex);
                            return;
                        }
                        catch (PathTooLongException ex)
                        {
                            LantavoTracer.TraceException(ex);
                            return;
                        }
                        catch (NotSupportedException ex)
                        {
                            LantavoTracer.TraceException(ex);
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            var directoryInfo = new DirectoryInfo(newPath);
                            // A DirectoryInfo reads no disk state when created, so its Name can be
                            // taken from oldPath whether or not that folder still exists; for
                            // "C:\Old" it is "Old".
                            var oldDirectoryName = new DirectoryInfo(oldPath).Name;
                            if (directoryInfo.Exists)
                            {
                                LantavoDirectoryInfoWrapper renamedDirectoryWrapper = null;
                                try
                                {
                                    renamedDirectoryWrapper =
                                        new LantavoDirectoryInfoWrapper(
                                            directoryInfo,
                                            false,
                                            RegexesForExcludedFileExtensions,
                                            RegexesForLinks,
                                            this,
                                            _isActiveProvider,
                                            false);

                                    ILantavoDirectoryWrapper oldDirectoryWrapper;
                                    lock (_directoriesLockObject)
                                    {
                                        // The old entry is the first one whose Name equals the
                                        // last segment of oldPath, ignoring case, so a link entry
                                        // with the same Name would be found as well.
                                        oldDirectoryWrapper =
                                            Directories.FirstOrDefault(x => string.Equals(x.Name, oldDirectoryName, StringComparison.OrdinalIgnoreCase));
                                    }

                                    if (oldDirectoryWrapper != null)
                                    {
                                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                        {
                                            try
                                            {
                                                oldDirectoryWrapper.UpdatePartialDataFrom(renamedDirectoryWrapper);
                                                LantavoTracer.TraceInfo("Updated directory wrapper (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
                                            }
                                            catch (ArgumentException ex)
                                            {
                                                LantavoTracer.TraceException(ex);
                                            }
                                        }).ConfigureAwait(false);

                                        ILantavoDirectoryWrapper newIndirectSibling;
                                        lock (_directoriesLockObject)
                                        {
                                            newIndirectSibling =
                                                Directories.FirstOrDefault(
                                                    x => x.CompareWith(renamedDirectoryWrapper) > 0);
                                        }

                                        // The repositioning mirrors the file branch. The wrapper
                                        // is moved to the end when nothing sorts after the renamed
                                        // wrapper, and otherwise in front of the first entry that
                                        // does.
                                        if (newIndirectSibling == null)
                                        {
                                            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                            {
                                                try
                                                {
                                                    lock (_directoriesLockObject)
                                                    {
                                                        // An ArgumentOutOfRangeException from this move is
                                                        // caught inside the dispatcher callback and traced,
                                                        // so the rename task ends normally.
                                                        LantavoNewToolsPortable.Move(Directories, oldDirectoryWrapper, Directories.Count - 1, false, false);
                                                    }
                                                    LantavoTracer.TraceInfo("Updated directory wrapper has been moved to the end of the collection.");
                                                }
                                                catch (ArgumentOutOfRangeException ex)
                                                {
                                                    LantavoTracer.TraceThisCannotHappen("The target index of a move operation for a directory wrapper is out of range (NewIndex: {0}; OldPath:{1}, NewPath:{2})", Directories.Count - 1, oldPath, newPath);
                                                    LantavoTracer.TraceException(ex);
                                                }
                                            }).ConfigureAwait(false);
                                        }
                                        else
                                        {
                                            var newIndex = 0;
                                            var oldIndex = 0;
                                            lock (_directoriesLockObject)
                                            {
                                                newIndex = Directories.IndexOf(newIndirectSibling);
                                                oldIndex = Directories.IndexOf(oldDirectoryWrapper);
                                            }
                                            // Same rule as for files: an entry directly before
                                            // the found one is left alone, and the target is
                                            // reduced by one when moving down.
                                            if (newIndex < oldIndex || newIndex - oldIndex > 1)
                                            {
                                                if (oldIndex < newIndex)
                                                {
                                                    newIndex--;
                                                }
                                                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                                {
                                                    try
                                                    {
                                                        lock (_directoriesLockObject)
                                                        {
                                                            Directories.Move(oldIndex, newIndex);
                                                        }
                                                        LantavoTracer.TraceInfo("Updated directory wrapper has been moved to the index {0} of the collection.", newIndex);
                                                    }
                                                    catch (ArgumentOutOfRangeException ex)
                                                    {
                                                        LantavoTracer.TraceThisCannotHappen("The target index of a move operation for a directory wrapper is out of range (NewIndex: {0}; OldPath:{1}, NewPath:{2})", newIndex, oldPath, newPath);
                                                        LantavoTracer.TraceException(ex);
                                                    }
                                                }).ConfigureAwait(false);
                                            }
                                            else
                                            {
                                                LantavoTracer.TraceInfo("Move isn't necessary.");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A missing folder entry is only traced here, while the
                                        // file branch falls back to CreateChildTask.
                                        LantavoTracer.TraceInfo("Can't rename DirectoryWrapper, because it's not in the collection. Old path: {0}; New path: {1}", oldPath, newPath);
                                    }
                                }
                                catch (ArgumentException)
                                {
                                    LantavoTracer.TraceWarning("Can't rename wrapped directory, because the new path is invalid (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
                                }
                                catch (PathTooLongException)
                                {
                                    LantavoTracer.TraceWarning("Can't rename wrapped directory, because the new path is too long (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
                                }
                                catch (System.Security.SecurityException)
                                {
                                    LantavoTracer.TraceWarning("Can't rename wrapped directory, because the user doesn't have the required permission to access it (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
                                }
                                finally
                                {
                                    // The renamed wrapper only supplies data and a sort key and is
                                    // never added to Directories, so it is disposed on every exit.
                                    if (renamedDirectoryWrapper is { })
                                    {
                                        renamedDirectoryWrapper.Dispose();
                                        renamedDirectoryWrapper = null;
                                    }
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceInfo("Can't rename wrapped directory, because the new path doesn't exist (OldPath: \"{0}\"; NewPath: \"{1}\";)", oldPath, newPath);
                            }
                        }
                        catch (ArgumentException)
                        {
                            LantavoTracer.TraceWarning("Can't rename wrapped directory, because the new path is invalid (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
                        }
                        catch (PathTooLongException)
                        {
                            LantavoTracer.TraceWarning("Can't rename wrapped directory, because the new path is too long (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
                        }
                        catch (System.Security.SecurityException)
                        {
                            LantavoTracer.TraceWarning("Can't rename wrapped directory, because the user doesn't have the required permission to access it (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
                        }
                    }
                }
                catch (ArgumentException ex)
                {
                    LantavoTracer.TraceException(ex);
                    LantavoTracer.TraceInfo("Can't create child do to an invalid path: {0}", oldPath);
                }
            });
        }

        /// <summary>
        /// Copies only Name from the other wrapper; FullName, DisplayName and DriveInfo keep the
        /// values set in the constructor. A null argument throws ArgumentNullException.
        /// </summary>
        public override void UpdatePartialDataFrom(ILantavoDirectoryWrapper other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            Name = other.Name;
        }

        #region event-handling methods
        /// <summary>
        /// Only a change of IsProviderActive re-evaluates the watcher; other provider properties
        /// and a null event argument are ignored.
        /// </summary>
        private void IsActiveProvider_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName == nameof(ILantavoIsActiveProvider.IsProviderActive))
            {
                EvaluateWatcherCondition();
            }
        }

        /// <summary>
        /// Reacts to this wrapper's own IsExpanded and IsSelected changes, the other two inputs of
        /// the watcher condition.
        /// </summary>
        private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e is { } && (e.PropertyName == IsExpandedPropertyName || e.PropertyName == IsSelectedPropertyName))
            {
                EvaluateWatcherCondition();
            }
        }

        /// <summary>
        /// Mirrors changes of Directories into FilesAndDirectories under _syncFilesAndDirectories.
        /// Add, Remove and Replace are copied item by item. A Move reaches the default case and
        /// changes nothing there.
        /// </summary>
        private void Directories_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e is { })
            {
                lock (_syncFilesAndDirectories)
                {
                    switch (e.Action)
                    {
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                            {
                                // Removing old items before adding new ones makes Replace act as a
                                // swap. For Add only NewItems is set and for Remove only OldItems,
                                // so the null tests pick the half that applies.
                                if (e.OldItems != null)
                                {
                                    foreach (var item in e.OldItems)
                                    {
                                        FilesAndDirectories.Remove(item);
                                    }
                                }
                                if (e.NewItems != null)
                                {
                                    foreach (var item in e.NewItems)
                                    {
                                        FilesAndDirectories.Add(item);
                                    }
                                }
                                return;
                            }
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                            {
                                // Remove files, that are not available anymore
                                foreach (var fileWrapper in FilesAndDirectories.Where(x => x is ILantavoFileWrapper).ToList())
                                {
                                    FilesAndDirectories.Remove(fileWrapper);
                                }
                                return;
                            }
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Does the same mirroring for Files. On Reset, every file wrapper is removed from
        /// FilesAndDirectories, because a Reset event carries no OldItems that could say which
        /// entries went away.
        /// </summary>
        private void Files_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e != null)
            {
                lock (_syncFilesAndDirectories)
                {
                    switch (e.Action)
                    {
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                            {
                                if (e.OldItems != null)
                                {
                                    foreach (var item in e.OldItems)
                                    {
                                        FilesAndDirectories.Remove(item);
                                    }
                                }
                                if (e.NewItems != null)
                                {
                                    foreach (var item in e.NewItems)
                                    {
                                        FilesAndDirectories.Add(item);
                                    }
                                }
                                return;
                            }
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                            {
                                // Remove files, that are not available anymore
                                foreach (var fileWrapper in FilesAndDirectories.Where(x => x is ILantavoFileWrapper).ToList())
                                {
                                    FilesAndDirectories.Remove(fileWrapper);
                                }
                                return;
                            }
                        default:
                            break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the watcher only while the provider is active and this node is expanded or
        /// selected. For example, an active provider with a collapsed but selected node starts it,
        /// and an inactive provider always stops it. The three change handlers call this on each
        /// relevant change, so StartWatcher and StopWatcher can be called while already in that
        /// state.
        /// </summary>
        private void EvaluateWatcherCondition()
        {
            if (_isActiveProvider.IsProviderActive && (IsExpanded || IsSelected))
            {
                StartWatcher();
            }
            else
            {
                StopWatcher();
            }
        }

        /// <summary>
        /// Performs a full refresh of the root folder. The outer task is unstarted, and its action
        /// runs the async body through Task.Run and blocks on it, so the outer task ends only when
        /// the refresh is done. The steps are: set Pending, list the root, merge files into Files,
        /// merge folders and directory links into Directories, and clear Pending. GetFiles and
        /// GetDirectories run on the pool thread, but wrappers are created only when
        /// UpdateSortedFrom enumerates the lazy sequences inside the dispatcher callbacks.
        /// </summary>
        private Task UpdateChildren()
        {
            return new Task(() => Task.Run(async () =>
            {
                await
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        // This assigns rather than adds the flag, so an Error left over from an
                        // earlier run is cleared when a new run starts.
                        UpdateStatus = LantavoUpdateStatus.Pending;
                    }).ConfigureAwait(false);

                // Update files
                var oldFilesAndLinks = GetFilesAndLinks(_disableLinks);

                // UpdateSortedFrom receives the filtered file sequence and a callback that copies
                // data from its second wrapper into its first, the same UpdatePartialDataFrom used
                // by the single-path methods.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    try
                    {
                        lock (_filesLockObject)
                        {
                            Files.UpdateSortedFrom(oldFilesAndLinks.Item1, (x, y) =>
                            {
                                x.UpdatePartialDataFrom(y);
                            });
                        }
                    }
                    catch (ArgumentNullException)
                    {
                        LantavoTracer.TraceThisCannotHappen("The collection of filtered files is null.");
                        // Errors are added with |=, so Pending stays set until the last step
                        // clears it. Error then remains in UpdateStatus until the next run assigns
                        // Pending.
                        UpdateStatus |= LantavoUpdateStatus.Error;
                    }
                    catch (ArgumentException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        UpdateStatus |= LantavoUpdateStatus.Error;
                    }
                }).ConfigureAwait(false);

                // Update directories
                var oldDirectories = GetDirectories();
                // Item2 is null when links are disabled and an empty list after a listing error;
                // only a non-empty sequence is appended to the folders.
                if (oldFilesAndLinks.Item2 != null && oldFilesAndLinks.Item2.Any())
                {
                    oldDirectories = oldDirectories.Concat(oldFilesAndLinks.Item2);
                }
                // Folders and directory links are sorted together by Name with
                // _windowsSortComparer. A link named "Music" therefore lands among the folders by
                // its name rather than after all of them.
                oldDirectories = oldDirectories.OrderBy(x => x.Name, _windowsSortComparer);

                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    try
                    {
                        lock (_directoriesLockObject)
                        {
                            // Of the extra callbacks, the third is null. The one taking a single
                            // wrapper disposes it, and the one taking a pair disposes its second
                            // wrapper. Both dispose through Task.Run, so Dispose does not run on
                            // the dispatcher thread inside this callback.
                            Directories.UpdateSortedFrom(oldDirectories, (x, y) =>
                            {
                                x.UpdatePartialDataFrom(y);
                            }, null, oldDirectory =>
                            {
                                Task.Run(() =>
                                {
                                    oldDirectory.Dispose();
                                });
                            }, (oldDirectory, newDirectory) =>
                            {
                                Task.Run(() =>
                                {
                                    newDirectory.Dispose();
                                });
                            });
                        }
                    }
                    catch (ArgumentNullException)
                    {
                        LantavoTracer.TraceThisCannotHappen("The collection of directories is null.");
                        UpdateStatus |= LantavoUpdateStatus.Error;
                    }
                    catch (ArgumentException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        UpdateStatus |= LantavoUpdateStatus.Error;
                    }
                }).ConfigureAwait(false);

                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    // Only the Pending bit is removed, so an Error added during this run stays set
                    // after the refresh ends.
                    UpdateStatus &= ~LantavoUpdateStatus.Pending;
                }).ConfigureAwait(false);

                LantavoTracer.TraceInfo("Update children finished.");
            }).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Returns the root's non-excluded files as Item1 and, unless links are disabled, as Item2
        /// the files selected by FilterAccordingFileExclusions with RegexesForLinks that are
        /// directory links. Both sequences are lazy, so new wrappers are created each time one is
        /// enumerated. GetFiles runs here, so its errors are caught below. On a caught error, both
        /// items are empty lists and Error is set on the dispatcher.
        /// </summary>
        private Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>> GetFilesAndLinks(bool disableLinks)
        {
            try
            {
                var files = DriveInfo.RootDirectory.GetFiles();
                // The same array from GetFiles is filtered twice: with
                // RegexesForExcludedFileExtensions and false for Item1, and with RegexesForLinks
                // and true for Item2.
                var filteredFiles = LantavoSettingController.FilterAccordingFileExclusions(files, x => x.FullName, false, RegexesForExcludedFileExtensions);
                var convertedFiles = filteredFiles.Select(x => new LantavoFileInfoWrapper(x));

                IEnumerable<ILantavoDirectoryWrapper> convertedLinks = null;
                if (!disableLinks)
                {
                    var filteredLinks = LantavoSettingController.FilterAccordingFileExclusions(files, x => x.FullName, true, RegexesForLinks);
                    convertedLinks = filteredLinks.Select(x => new LantavoLinkWrapper(x, false, RegexesForExcludedFileExtensions, RegexesForLinks, this, _isActiveProvider, false)).Where(x => x.IsDirectoryLink);
                }

                return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(convertedFiles, convertedLinks);
            }
            catch (DirectoryNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                // RunNormalPriorityAsync is not awaited in this synchronous method, so the Error
                // flag may be set only after the empty result has been returned.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());
            }
            catch (ArgumentNullException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());
            }
            catch (UnauthorizedAccessException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());
            }
        }

        /// <summary>
        /// Lists the root's subfolders, leaving out those with the Hidden attribute, and wraps each
        /// one as a folder wrapper. GetDirectories is called when the query is built, so listing
        /// errors are caught here. The Hidden test and wrapper creation run later, when the query
        /// is enumerated, outside these handlers.
        /// </summary>
        private IEnumerable<ILantavoDirectoryWrapper> GetDirectories()
        {
            try
            {
                return from directory in DriveInfo.RootDirectory.GetDirectories()
                       where !directory.Attributes.HasFlag(FileAttributes.Hidden)
                       select new LantavoDirectoryInfoWrapper(directory, false, RegexesForExcludedFileExtensions, RegexesForLinks, this, _isActiveProvider, false);
            }
            catch (DirectoryNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                // Each handler returns an empty list and sets Error on the dispatcher without
                // waiting, so the refresh goes on with no folders from the listing.
                return new List<LantavoDirectoryInfoWrapper>();
            }
            catch (System.Security.SecurityException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new List<LantavoDirectoryInfoWrapper>();
            }
            catch (UnauthorizedAccessException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new List<LantavoDirectoryInfoWrapper>();
            }
            catch (ArgumentNullException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new List<LantavoDirectoryInfoWrapper>();
            }
            catch (FileNotFoundException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new List<LantavoDirectoryInfoWrapper>();
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new List<LantavoDirectoryInfoWrapper>();
            }
            catch (PathTooLongException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new List<LantavoDirectoryInfoWrapper>();
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    UpdateStatus |= LantavoUpdateStatus.Error;
                });
                return new List<LantavoDirectoryInfoWrapper>();
            }
        }
        #endregion

        #region Overridden
        /// <summary>
        /// Two drive wrappers are equal when their drive names match ignoring case, for example
        /// "c:\" and "C:\". Any object that is not a LantavoDriveInfoWrapper is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as LantavoDriveInfoWrapper;
            if (other == null)
            {
                return false;
            }
            var left = DriveInfo;
            var right = other.DriveInfo;
            if (left != null && right != null)
            {
                return string.Equals(left.Name, right.Name, StringComparison.OrdinalIgnoreCase);
            }
            return left == null && right == null;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(LantavoDriveInfoWrapper left, LantavoDriveInfoWrapper right)
        {
            // Handles null on either side: two nulls are equal, and for null == wrapper the
            // right-hand test gives false. Otherwise Equals decides.
            return left?.Equals(right) ?? right is null;
        }

        public static bool operator !=(LantavoDriveInfoWrapper left, LantavoDriveInfoWrapper right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Removes the four subscriptions made in the constructor, but only on the first call with
        /// disposing true. The base Dispose is called on every call, including calls with disposing
        /// false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    if (_isActiveProvider is { })
                    {
                        _isActiveProvider.PropertyChanged -= IsActiveProvider_PropertyChanged;
                    }
                    Files.CollectionChanged -= Files_CollectionChanged;
                    Directories.CollectionChanged -= Directories_CollectionChanged;
                    PropertyChanged -= This_PropertyChanged;
                }
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
