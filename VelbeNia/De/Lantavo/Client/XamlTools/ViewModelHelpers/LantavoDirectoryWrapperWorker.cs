/*
 * Finds the wrapper for a path inside a tree of directory wrappers by walking down from a root
 * node and refreshing directories whose children are not loaded yet. StartWork runs PathSearch on
 * a thread-pool task. When no child or file matches, PathSearch subscribes to the current
 * directory's PropertyChanged, calls Update and returns. The handler then calls PathSearch again
 * once UpdateStatus goes back to None. The fields for the current directory, the last refreshed
 * directory and the cancel flag keep the search's position between these calls, and the result is
 * reported through FindPathFinished or FindPathCanceled.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using System.Linq;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    public class LantavoDirectoryWrapperWorker
    {
        public event EventHandler<LantavoFindPathFinishedEventArgs> FindPathFinished;
        protected virtual void OnFindPathFinished(LantavoFindPathFinishedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(FindPathFinished, this, e);
        }

        /// <summary>
        /// Wraps a directory match in event args whose IsDirectory is true.
        /// </summary>
        protected void OnFindPathFinished(ILantavoDirectoryWrapper directoryWrapper)
        {
            LantavoFindPathFinishedEventArgs eventArgs = new LantavoFindPathFinishedEventArgs(directoryWrapper);
            OnFindPathFinished(eventArgs);
        }

        /// <summary>
        /// Wraps a file match in event args whose IsDirectory is false.
        /// </summary>
        protected void OnFindPathFinished(ILantavoFileWrapper fileWrapper)
        {
            LantavoFindPathFinishedEventArgs eventArgs = new LantavoFindPathFinishedEventArgs(fileWrapper);
            OnFindPathFinished(eventArgs);
        }
        public event EventHandler<LantavoFindPathCanceledEventArgs> FindPathCanceled;
        protected virtual void OnFindPathCanceled(LantavoFindPathCanceledEventArgs e)
        {
            LantavoNewToolsPortable.Raise(FindPathCanceled, this, e);
        }

        protected void OnFindPathCanceled(string path, LantavoFindPathCancellationReason reason)
        {
            LantavoFindPathCanceledEventArgs eventArgs = new LantavoFindPathCanceledEventArgs(path, reason);
            OnFindPathCanceled(eventArgs);
        }

        public LantavoDirectoryWrapperWorker(ILantavoDirectoryWrapper root, string path)
        {
            _root = root ?? throw new ArgumentNullException("root");
            // If LantavoPath gives null or empty, the path's root is searched instead; for
            // example, Path.GetPathRoot turns "C:\data" into "C:\".
            _pathToFind = LantavoPath.GetDirectoryName(path);
            if (string.IsNullOrEmpty(_pathToFind))
            {
                _pathToFind = Path.GetPathRoot(path);
            }
            _cancelSearch = false;
        }

        public void StartWork()
        {
            // The search runs on a thread-pool thread, so the finished and canceled events are
            // raised off the calling thread, or on whatever thread raises the wrapper's
            // PropertyChanged when the search resumes.
            Task.Run(() => PathSearch());
        }

        public void CancelWork()
        {
            // Only sets the flag; the loop in PathSearch sees it at the start of its next pass and
            // reports Canceled there.
            _cancelSearch = true;
        }

        private void PathSearch()
        {
            // Only the first call starts at the root; calls made from the PropertyChanged handler
            // resume from the directory that was just refreshed.
            if (_startAtRoot)
            {
                _currentDirectoryWrapper = _root;
                _startAtRoot = false;
            }

            if (string.Equals(_currentDirectoryWrapper.FullName, _pathToFind, StringComparison.OrdinalIgnoreCase))
            {
                OnFindPathFinished(_currentDirectoryWrapper);
                return;
            }

            ILantavoDirectoryWrapper oldWrapper = _currentDirectoryWrapper;
            while (oldWrapper != null)
            {
                if (_cancelSearch)
                {
                    OnFindPathCanceled(_pathToFind, LantavoFindPathCancellationReason.Canceled);
                    return;
                }

                try
                {
                    // Takes the last child whose FullName is a case-insensitive prefix of the
                    // target. For "C:\a\bc" with children "C:\a\b" and "C:\a\bc", both match and
                    // the later one in the collection wins.
                    oldWrapper = _currentDirectoryWrapper.Directories.LastOrDefault(x => _pathToFind.StartsWith(x.FullName, StringComparison.OrdinalIgnoreCase));
                    if (oldWrapper != null)
                    {
                        if (string.Equals(oldWrapper.FullName, _pathToFind, StringComparison.OrdinalIgnoreCase))
                        {
                            OnFindPathFinished(oldWrapper);
                            break;
                        }
                        _currentDirectoryWrapper = oldWrapper;
                    }
                    else
                    {
                        // No child leads toward the target, so it must be a file here, or the
                        // children may not be loaded yet. In every branch below, oldWrapper is
                        // null, so the loop ends after this pass.
                        var fileWrapper = _currentDirectoryWrapper.Files.FirstOrDefault(x => String.Equals(_pathToFind, x.FullName, StringComparison.OrdinalIgnoreCase));
                        if (fileWrapper != null)
                        {
                            OnFindPathFinished(fileWrapper);
                        }
                        else if ((_lastUpdatedItem != null) && string.Equals(_lastUpdatedItem.FullName, _currentDirectoryWrapper.FullName, StringComparison.OrdinalIgnoreCase))
                        {
                            OnFindPathCanceled(_pathToFind, LantavoFindPathCancellationReason.PathNotFound);
                            break;
                        }
                        else
                        {
                            // Subscribes before calling Update so that a status change raised
                            // during Update is not missed; the search then returns and waits for
                            // the handler.
                            _lastUpdatedItem = _currentDirectoryWrapper;
                            _currentDirectoryWrapper.PropertyChanged += CurrentDirectoryWrapper_PropertyChanged;
                            _currentDirectoryWrapper.Update();
                        }
                    }

                }
                catch (InvalidOperationException)
                {

                }
            }
        }

        /// <summary>
        /// Reacts only to UpdateStatus. None (the refresh has finished) resumes the search and Error
        /// ends it as not found. Any other status keeps the subscription and keeps waiting.
        /// </summary>
        private void CurrentDirectoryWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                if (e.PropertyName == LantavoDirectoryWrapperBase.UpdateStatusPropertyName)
                {
                    if (_currentDirectoryWrapper.UpdateStatus == LantavoUpdateStatus.None)
                    {
                        // Unsubscribes before resuming so that later refreshes of this directory
                        // do not restart the search; PathSearch may subscribe again to a deeper
                        // directory.
                        _currentDirectoryWrapper.PropertyChanged -= CurrentDirectoryWrapper_PropertyChanged;
                        PathSearch();
                    }
                    else if (_currentDirectoryWrapper.UpdateStatus == LantavoUpdateStatus.Error)
                    {
                        _currentDirectoryWrapper.PropertyChanged -= CurrentDirectoryWrapper_PropertyChanged;
                        OnFindPathCanceled(_pathToFind, LantavoFindPathCancellationReason.PathNotFound);
                    }
                }
            }
        }

        private readonly ILantavoDirectoryWrapper _root;
        private readonly string _pathToFind;
        private bool _cancelSearch;
        /// <summary>
        /// Directory the search has reached so far; it is set from _root on the first pass.
        /// </summary>
        private ILantavoDirectoryWrapper _currentDirectoryWrapper;
        /// <summary>
        /// Last directory on which Update was called; used to stop after one refresh per directory.
        /// </summary>
        private ILantavoDirectoryWrapper _lastUpdatedItem;
        private bool _startAtRoot = true;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for the specific property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Only one of DirectoryWrapper and FileWrapper is set, and IsDirectory tells which; the other
    /// stays null.
    /// </summary>
    public class LantavoFindPathFinishedEventArgs : EventArgs
    {
        public ILantavoDirectoryWrapper DirectoryWrapper { get; private set; }
        public ILantavoFileWrapper FileWrapper { get; private set; }
        public bool IsDirectory { get; private set; }

        public LantavoFindPathFinishedEventArgs(ILantavoDirectoryWrapper directoryWrapper)
        {
            DirectoryWrapper = directoryWrapper;
            IsDirectory = true;
        }
        public LantavoFindPathFinishedEventArgs(ILantavoFileWrapper fileWrapper)
        {
            FileWrapper = fileWrapper;
            IsDirectory = false;
        }
    }

    public class LantavoFindPathCanceledEventArgs : EventArgs
    {
        public string Path { get; private set; }
        public LantavoFindPathCancellationReason Reason { get; private set; }

        public LantavoFindPathCanceledEventArgs(string path, LantavoFindPathCancellationReason reason)
        {
            Path = path;
            Reason = reason;
        }
    }
}
