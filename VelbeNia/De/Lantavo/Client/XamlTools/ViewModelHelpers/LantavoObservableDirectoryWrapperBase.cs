/*
 * Base for directory nodes that follow one path with a FileSystemWatcher and apply its changes one
 * at a time. Watcher handlers never touch children directly: each asks the subclass for a Task
 * from one of the abstract factories and queues it in a BlockingCollection. A single long-running
 * consumer takes queued tasks in arrival order, starts each and waits for it before the next, so
 * changes never overlap. StartWatcher starts the consumer before the watcher, StopWatcher removes
 * the watcher before stopping the consumer, and a watcher error or Dispose tears down both.
 */
namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    using System;
    using System.IO;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    using De.Lantavo.Common;

    public abstract class LantavoObservableDirectoryWrapperBase : LantavoDirectoryWrapperBase
    {
        //
        // Filesystem watcher for certain directories.
        //

        private FileSystemWatcher _watcher;

        /// <summary>
        /// Set and cleared together with _consumerTask; both are null while no consumer runs.
        /// </summary>
        private CancellationTokenSource _consumerCancellationToken;

        private Task _consumerTask;

        /// <summary>
        /// Fixed at construction and used each time StartWatcher has to create a new watcher.
        /// </summary>
        private readonly string _pathToObserve;

        //
        // Filesystem events handled.
        //

        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            // A watcher error ends observation entirely; nothing in this class restarts it.
            LantavoTracer.TraceWarning(@"An error occurred in the FileSystemWatcher for the path {0}.", _watcher.Path);
            StopWatcher();
        }

        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (e != null)
            {
                // The old path travels with the new one, so the subclass can locate the existing
                // child before renaming it.
                _pendingWmiEvents.Add(RenameChildTask(e.OldFullPath, e.FullPath));
            }
        }

        private void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (e != null)
            {
                _pendingWmiEvents.Add(DeleteChildTask(e.FullPath));
            }
        }

        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            if (e != null)
            {
                _pendingWmiEvents.Add(CreateChildTask(e.FullPath));
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (e != null)
            {
                _pendingWmiEvents.Add(UpdateChildTask(e.FullPath));
            }
        }

        //
        // Handle the filesystem observers.
        //

        private void StartConsumer()
        {
            // Makes repeated calls harmless: a second consumer is never started while one exists.
            if (_consumerTask == null)
            {
                _consumerCancellationToken = new CancellationTokenSource();
                // LongRunning is used because the loop blocks on the queue for the whole life of
                // the consumer.
                _consumerTask = Task.Factory.StartNew(
                    () =>
                    {
                        try
                        {
                            // Blocks until a task is queued; cancelling the token ends the loop
                            // with OperationCanceledException, and disposing the queue ends it
                            // with ObjectDisposedException, both swallowed.
                            foreach (var action in _pendingWmiEvents.GetConsumingEnumerable(_consumerCancellationToken.Token))
                            {
                                // Start is called on each queued task, so the factories must
                                // return unstarted tasks; a task that fails surfaces through Wait
                                // as AggregateException, is traced, and the loop carries on.
                                action.Start();
                                try
                                {
                                    action.Wait();
                                }
                                catch (AggregateException ae)
                                {
                                    LantavoTracer.TraceException(ae);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    },
                    _consumerCancellationToken.Token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
            }
        }

        private void StopConsumer()
        {
            // Does nothing when no consumer was started, so calling it twice or before
            // StartWatcher is harmless.
            if (_consumerCancellationToken != null && _consumerTask != null)
            {
                _consumerCancellationToken.Cancel();
                try
                {
                    // If cancellation came before the consumer ran, Wait throws AggregateException
                    // for the cancelled task, which is traced at VeryVerbose.
                    _consumerTask.Wait();
                }
                catch (ObjectDisposedException ode)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.VeryVerbose, ode);
                }
                catch (AggregateException ae)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.VeryVerbose, ae);
                }
                // The token source is disposed only after the consumer has stopped, since the loop
                // still reads its token until then.
                _consumerCancellationToken.Dispose();
                try
                {
                    _consumerTask.Dispose();
                }
                catch (InvalidOperationException ioe)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.VeryVerbose, ioe);
                }
                // Clearing both fields lets a later StartConsumer create a fresh consumer.
                _consumerCancellationToken = null;
                _consumerTask = null;
            }
        }

        private void CleanupWatcher()
        {
            if (_watcher != null)
            {
                // Handlers are detached first, so no more tasks get queued while the watcher shuts
                // down.
                _watcher.Changed -= Watcher_Changed;
                _watcher.Created -= Watcher_Created;
                _watcher.Deleted -= Watcher_Deleted;
                _watcher.Renamed -= Watcher_Renamed;
                _watcher.Error -= Watcher_Error;

                try
                {
                    _watcher.EnableRaisingEvents = false;
                    _watcher.Dispose();
                }
                catch (ObjectDisposedException ode)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.VeryVerbose, ode);
                }
                catch (PlatformNotSupportedException pnse)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.VeryVerbose, pnse);
                    // If turning off events throws, disposal is still attempted from the handler.
                    _watcher.Dispose();
                }
                catch (FileNotFoundException fne)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.VeryVerbose, fne);
                    _watcher.Dispose();
                }
                catch (ArgumentException are)
                {
                    LantavoTracer.TraceException(LantavoTraceLevels.VeryVerbose, are);
                    _watcher.Dispose();
                }

                _watcher = null;
            }
        }

        protected void StartWatcher()
        {
            // Start the monitoring process, so that the directory entries update automatically.

            StartConsumer();

            // Set by any caught setup failure; it triggers the full teardown below.
            var forceCleanup = false;
            try
            {
                if (_watcher == null)
                {
                    FileSystemWatcher tempWatcher = null;
                    try
                    {
                        // Watches only the path's direct entries, for name changes of files and
                        // directories as well as size, write-time and access-time changes.
                        tempWatcher = new FileSystemWatcher(_pathToObserve, @"*.*")
                            {
                                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess,
                                IncludeSubdirectories = false
                            };

                        tempWatcher.Changed += Watcher_Changed;
                        tempWatcher.Created += Watcher_Created;
                        tempWatcher.Deleted += Watcher_Deleted;
                        tempWatcher.Renamed += Watcher_Renamed;
                        tempWatcher.Error += Watcher_Error;

                        // tempWatcher is cleared once _watcher owns the instance, so the finally
                        // block disposes it only when setup failed before that handover.
                        _watcher = tempWatcher;
                        tempWatcher = null;
                    }
                    finally
                    {
                        tempWatcher?.Dispose();
                    }
                }

                // Also runs when a watcher already exists, so calling StartWatcher again turns
                // events back on.
                _watcher.EnableRaisingEvents = true;
            }
            catch (FileNotFoundException fnfe)
            {
                forceCleanup = true;
                LantavoTracer.TraceException(fnfe);
            }
            catch (PlatformNotSupportedException pnse)
            {
                forceCleanup = true;
                LantavoTracer.TraceException(pnse);
            }
            catch (ObjectDisposedException ode)
            {
                forceCleanup = true;
                LantavoTracer.TraceException(ode);
            }
            catch (ArgumentNullException ane)
            {
                forceCleanup = true;
                LantavoTracer.TraceException(ane);
            }
            catch (ArgumentException ae)
            {
                forceCleanup = true;
                LantavoTracer.TraceException(ae);
            }
            catch (PathTooLongException ptle)
            {
                forceCleanup = true;
                LantavoTracer.TraceException(ptle);
            }

            // The consumer that was started above is stopped too, leaving nothing running; a later
            // StartWatcher can try again from scratch.
            if (forceCleanup)
            {
                StopConsumer();
                CleanupWatcher();
            }
        }

        protected void StopWatcher()
        {
            // The watcher goes first so no new tasks are queued while the consumer is being
            // stopped.
            CleanupWatcher();
            StopConsumer();
        }

        //
        // Constructor ..
        //

        protected LantavoObservableDirectoryWrapperBase(
            string pathToObserve,
            IEnumerable<Regex> regexesForExcludedFileExtensions, 
            IEnumerable<Regex> regexesForLinks,
            ILantavoDirectoryWrapper parent, 
            bool isExpanded)
            : base(regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
        {
            if (pathToObserve == null)
            {
                throw new ArgumentNullException(nameof(pathToObserve));
            }

            // A blank path throws ArgumentNullException as well, not ArgumentException.
            if (string.IsNullOrWhiteSpace(pathToObserve))
            {
                throw new ArgumentNullException(nameof(pathToObserve));
            }

            // A missing directory does not stop construction; it shows up later when StartWatcher
            // builds the watcher, through an exception caught there.
            if (!Directory.Exists(pathToObserve))
            {
                // Currently we do not want to do anything, maybe it is a UNC path 
                // and the RPC server is not available.
            }

            _pathToObserve = pathToObserve;
        }

        // Tasks and subtasks ...

        private BlockingCollection<Task> _pendingWmiEvents = new BlockingCollection<Task>();

        /// <summary>
        /// UpdateTask is not queued anywhere in this class; the other four feed the queue from the
        /// watcher handlers, and each must return an unstarted task.
        /// </summary>
        public abstract Task UpdateTask();
        public abstract Task UpdateChildTask(string path);
        public abstract Task CreateChildTask(string path);
        public abstract Task DeleteChildTask(string path);
        public abstract Task RenameChildTask(string oldPath, string newPath);

        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    CleanupWatcher();
                    // Unlike StopConsumer, this path does not catch exceptions from disposing the
                    // task.
                    if (_consumerCancellationToken != null && _consumerTask != null)
                    {
                        _consumerCancellationToken.Cancel();
                        try
                        {
                            _consumerTask.Wait();
                        }
                        catch (AggregateException ae)
                        {
                            LantavoTracer.TraceException(LantavoTraceLevels.VeryVerbose, ae);
                        }
                        _consumerCancellationToken.Dispose();
                        _consumerTask.Dispose();
                        _consumerCancellationToken = null;
                        _consumerTask = null;
                    }

                    // The queue is disposed only after the consumer has stopped, so the loop is no
                    // longer reading from it.
                    if (_pendingWmiEvents != null)
                    {
                        _pendingWmiEvents.Dispose();
                        _pendingWmiEvents = null;
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
