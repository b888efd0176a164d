using De.Lantavo.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// This class manages graphics core processes, which can be used via the IPC channel.
    /// </summary>
    public class LantavoGraphicsCoreManager : IDisposable
    {
        /// <summary>
        /// Idle-kill delay in milliseconds (10 s). Each finished or failed command restarts the
        /// countdown, so cores are only stopped after 10 s with no command completing.
        /// </summary>
        private const int _killTimerInterval = 10 * 1000;
        private readonly string _gffPipeAndAppDomainNamePrefix;
        /// <summary>
        /// Pooled cores only. The scanner core in _coreForScanner is kept outside this list, so it
        /// is not counted against _numberOfGraphicsEngines and the idle-kill timer never removes
        /// it.
        /// </summary>
        private readonly List<ILantavoGraphicsCoreInstance> _listCores;
        private ReaderWriterLockSlim _listCoresLock;
        private ILantavoGraphicsCoreInstance _coreForScanner;
        private bool _disposed;
        private bool _initialized;
        private string _graphicsEngineDataPath;
        private string _graphicsEngineDebugPath;
        private int _numberOfGraphicsEngines;
        private int _maximumTextRenderSize;
        private bool _useCheckGamutEx;
        private bool _killIdleGraphicsEngines;
        private LantavoTimer _killTimer;

        /// <summary>
        /// Gets a value indicating whether verbose tracing is in effect.
        /// </summary>
        public bool Verbose { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoGraphicsCoreManager"/> class.
        /// </summary>
        /// <param name="gffPipeAndAppDomainNamePrefix">Prefix for named pipe and app domain name.</param>
        public LantavoGraphicsCoreManager(string gffPipeAndAppDomainNamePrefix)
        {
            _gffPipeAndAppDomainNamePrefix = gffPipeAndAppDomainNamePrefix;

            // create data structures
            _listCores = new List<ILantavoGraphicsCoreInstance>();

            // create locks
            _listCoresLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Called when a gff command is finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LantavoExecutingCommandEventArgs"/> instance containing the event data.</param>
        private void OnGffCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            if (sender is ILantavoGraphicsCoreInstance core)
            {
                // Busy is cleared before the event is raised, so a handler that starts the next
                // command can already get this core.
                core.Busy = false;
                OnExecutingCommandFinished(e);

                // This happens after the event, so a command started by a handler does not get its
                // new countdown stopped by this call.
                StartKillRequest(core);
            }
        }

        /// <summary>
        /// Called when a gff command finished with an error.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LantavoExecutingCommandEventArgs"/> instance containing the event data.</param>
        private void OnGffCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            if (sender is ILantavoGraphicsCoreInstance core)
            {
                // Same ordering as in OnGffCommandFinished: free the core first, then notify, then
                // restart the idle countdown.
                core.Busy = false;
                OnExecutingCommandError(e);

                StartKillRequest(core);
            }
        }

        /// <summary>
        /// Called when the gff sends multipage ps data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LantavoExecutingCommandMultipagePsEventArgs"/> instance containing the event data.</param>
        private void OnGffCommandMultipagePs(object sender, LantavoExecutingCommandMultipagePsEventArgs e)
        {
            OnExecutingCommandMultipagePs(e);
        }

        /// <summary>
        /// Called when [GFF core initialized].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnGffCoreInitialized(object sender, EventArgs e)
        {
            OnCoreInitialized(e);
        }

        /// <summary>
        /// Handles the ScannerStatusReceived event of the CoreForScanner control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LantavoScannerStatusEventArgs"/> instance containing the event data.</param>
        private void CoreForScanner_ScannerStatusReceived(object sender, LantavoScannerStatusEventArgs e)
        {
            OnScannerStatusReceived(e);
        }

        /// <summary>
        /// Occurs when the processing of a executing command is finished.
        /// </summary>
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        /// <summary>
        /// Raises the <see cref="ExecutingCommandFinished" /> event.
        /// </summary>
        /// <param name="e">The <see cref="LantavoExecutingCommandEventArgs"/> instance containing the event data.</param>
        public void OnExecutingCommandFinished(LantavoExecutingCommandEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandFinished, this, e);
        }

        /// <summary>
        /// Occurs when core was initialized.
        /// </summary>
        public event EventHandler<EventArgs> CoreInitialized;

        /// <summary>
        /// Raises the <see cref="CoreInitialized" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void OnCoreInitialized(EventArgs e)
        {
            LantavoNewToolsPortable.Raise(CoreInitialized, this, e);
        }

        /// <summary>
        /// Occurs when the processing of a executing command finished with an error.
        /// </summary>
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        /// <summary>
        /// Raises the <see cref="ExecutingCommandError" /> event.
        /// </summary>
        /// <param name="e">The <see cref="LantavoExecutingCommandEventArgs"/> instance containing the event data.</param>
        public void OnExecutingCommandError(LantavoExecutingCommandEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandError, this, e);
        }

        /// <summary>
        /// Occurs when next page as ps data is available after splitting data in pages (Ex: Multipages PS files in redump)
        /// </summary>
        public event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;

        /// <summary>
        /// Raises the <see cref="ExecutingCommandMultipagePs" /> event.
        /// </summary>
        /// <param name="e">The <see cref="LantavoExecutingCommandMultipagePsEventArgs"/> instance containing the event data.</param>
        public void OnExecutingCommandMultipagePs(LantavoExecutingCommandMultipagePsEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandMultipagePs, this, e);
        }

        /// <summary>
        /// Occurs when scanner status was received.
        /// </summary>
        public event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        /// <summary>
        /// Raises the <see cref="ScannerStatusReceived"/> event.
        /// </summary>
        private void OnScannerStatusReceived(LantavoScannerStatusEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ScannerStatusReceived, this, e);
        }

        /// <summary>
        /// Gets the next free graphics engine id.
        /// </summary>
        private int GetNextFreeGraphicsEngineId()
        {
            // Ids are 1 to _numberOfGraphicsEngines, and the lowest unused one is taken. For
            // example, with 3 engines and ids {1, 3} in use this returns 2. With {1, 2, 3} in use
            // it returns 4 and traces an error.
            var id = -1;

            _listCoresLock.EnterReadLock();
            List<int> listIds = null;
            try
            {
                // The ids are copied into a list so the search below can run after the read lock
                // is released.
                listIds = _listCores.Select(x => x.Id).ToList();
            }
            finally
            {
                _listCoresLock.ExitReadLock();
            }
            // The scanner core is not in _listCores, but its id names its pipe too, so it is
            // taken as well.
            if (_coreForScanner != null)
            {
                listIds.Add(_coreForScanner.Id);
            }
            for (var i = 1; i <= _numberOfGraphicsEngines; i++)
            {
                if (!listIds.Contains(i))
                {
                    id = i;
                    break;
                }
            }

            if (id == -1)
            {
                id = _numberOfGraphicsEngines + 1;
                LantavoTracer.TraceError("No free id found, using {0} instead", id);
            }
            return id;
        }

        /// <summary>
        /// Creates a new graphics core.
        /// </summary>
        private LantavoGraphicsCoreIpc CreateNewGraphicsCore()
        {
            var id = GetNextFreeGraphicsEngineId();

            // This uses an ownership hand-off. core is set to null only once setup has succeeded,
            // so the finally block disposes the instance only if the constructor or an event
            // subscription threw.
            LantavoGraphicsCoreIpc ret = null;
            LantavoGraphicsCoreIpc core = null;

            // create new core
            try
            {
                // create instance
                LantavoTracer.TraceInfo("Creating new core with id {0}", id);
                core = new LantavoGraphicsCoreIpc(_gffPipeAndAppDomainNamePrefix, id, _graphicsEngineDataPath, _graphicsEngineDebugPath, Verbose, _maximumTextRenderSize, _useCheckGamutEx);

                // register events
                core.CoreFailed += CoreInstanceFailure;
                core.ExecutingCommandFinished += OnGffCommandFinished;
                core.ExecutingCommandError += OnGffCommandError;
                core.ExecutingCommandMultipagePs += OnGffCommandMultipagePs;
                core.CoreInitialized += OnGffCoreInitialized;

                LantavoTracer.TraceInfo("Created new graphics engine core with id {0}", id);

                // The returned core is not added to _listCores. The caller owns it from here on.
                ret = core;
                core = null;
            }
            finally
            {
                core?.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Adds a new graphics core.
        /// </summary>
        private void AddNewGraphicsCore()
        {
            // This is called while a caller holds the upgradeable read lock
            // (CreateAllGraphicsEngineCores, GetAvailableCoreInstance, CoreInstanceFailure), so the
            // free id found here is not taken by another core before this one is added.
            // ReaderWriterLockSlim lets an upgradeable holder take the read and write locks used
            // here.
            var id = GetNextFreeGraphicsEngineId();

            LantavoGraphicsCoreIpc core = null;

            // create new core
            try
            {
                // create instance
                LantavoTracer.TraceInfo("Creating new core with id {0}", id);
                core = new LantavoGraphicsCoreIpc(_gffPipeAndAppDomainNamePrefix, id, _graphicsEngineDataPath, _graphicsEngineDebugPath, Verbose, _maximumTextRenderSize, _useCheckGamutEx);

                // register events
                core.CoreFailed += CoreInstanceFailure;
                core.ExecutingCommandFinished += OnGffCommandFinished;
                core.ExecutingCommandError += OnGffCommandError;
                core.ExecutingCommandMultipagePs += OnGffCommandMultipagePs;
                core.CoreInitialized += OnGffCoreInitialized;
                core.ScannerStatusReceived += CoreForScanner_ScannerStatusReceived;

                // add to list
                _listCoresLock.EnterWriteLock();
                try
                {
                    _listCores.Add(core);
                    // Once the core is in the list it is owned by the list, so the finally block
                    // must not dispose it.
                    core = null;
                }
                finally
                {
                    _listCoresLock.ExitWriteLock();
                }

                LantavoTracer.TraceInfo("Created new graphics engine core with id {0}", id);
            }
            finally
            {
                core?.Dispose();
            }
        }

        /// <summary>
        /// Creates all graphics engine cores.
        /// </summary>
        private void CreateAllGraphicsEngineCores()
        {
            // The upgradeable lock lets only one thread fill the pool at a time, while readers can
            // still run. AddNewGraphicsCore upgrades to the write lock for each insert.
            _listCoresLock.EnterUpgradeableReadLock();
            try
            {
                var currentCount = _listCores.Count;
                // Only the missing cores are created. If the list already holds the target count
                // or more, nothing happens.
                if (currentCount < _numberOfGraphicsEngines)
                {
                    // add additional cores
                    for (var i = currentCount; i < _numberOfGraphicsEngines; i++)
                    {
                        AddNewGraphicsCore();
                    }
                }
            }
            finally
            {
                _listCoresLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Get non-busy core instance, which can be used with next job.
        /// </summary>
        /// <param name="setBusyOnSuccess">if set to <c>true</c> set the returned instance to busy without changing "CurrentCommand".</param>
        /// <returns>Core instance to be used with next job.</returns>
        private ILantavoGraphicsCoreInstance GetAvailableCoreInstance(bool setBusyOnSuccess, bool preferScanCore)
        {
            // get the upgradeable_read lock
            ILantavoGraphicsCoreInstance core;
            // Only one thread can hold the upgradeable lock at a time. This makes the search and
            // the setting of Busy atomic, so two callers can never get the same core.
            _listCoresLock.EnterUpgradeableReadLock();
            try
            {
                // A scan command only ever uses the scanner core. If that core is busy,
                // uninitialized or missing, the result is null, and the call never falls back to
                // the pool.
                if (preferScanCore && _coreForScanner != null)
                {
                    if (!_coreForScanner.Busy && _coreForScanner.CurrentCommand == null && _coreForScanner.Initialized)
                    {
                        core = _coreForScanner;
                    }
                    else
                    {
                        core = null;
                    }
                }
                else
                {
                    // A core counts as free only if it is not Busy, has no CurrentCommand and has
                    // finished initializing.
                    core = _listCores.FirstOrDefault(x => !x.Busy && x.CurrentCommand == null && x.Initialized);
                    if (core == null)
                    {
                        // no free instance found
                        var numberOfCores = _listCores.Count;
                        // A core created here is not returned, because it is not yet Initialized.
                        // This call still yields null, and a later call can pick the new core once
                        // it reports CoreInitialized.
                        if (numberOfCores < _numberOfGraphicsEngines)
                        {
                            // create new core
                            AddNewGraphicsCore();
                            LantavoTracer.TraceInfo("Created a new core. {0} cores now in the list.", _listCores.Count);
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Cannot create a new core, because {0} cores are already running.", numberOfCores);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Found core {0} to be used with next job.", core.Id);
                    }
                }

                // Busy is set before the lock is released. StartGffCommand then calls
                // ExecuteCommand outside the lock without another caller taking the same core.
                if (core != null && setBusyOnSuccess)
                {
                    core.Busy = true;
                }
            }
            finally
            {
                _listCoresLock.ExitUpgradeableReadLock();
            }
            return core;
        }

        /// <summary>
        /// Called when a graphics core failed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CoreInstanceFailure(object sender, EventArgs e)
        {
            // Failure events that arrive after Dispose are ignored, so no replacement core is
            // created for a disposed manager.
            if (!_disposed)
            {
                if (sender is ILantavoGraphicsCoreInstance core)
                {
                    // remove instance from list
                    var removed = false;
                    var wasForScan = false;
                    // Failures are handled one at a time under the upgradeable lock, as every other
                    // creation of a core is, so a dying core is gone before its id is taken again and
                    // no two replacements take the same free id (the id names the pipe).
                    _listCoresLock.EnterUpgradeableReadLock();
                    try
                    {
                        _listCoresLock.EnterWriteLock();
                        try
                        {
                            // removed is false for the scanner core, because it is never in
                            // _listCores. That core is replaced by RequestCoreForScanner below, not by
                            // AddNewGraphicsCore.
                            removed = _listCores.Remove(core);
                        }
                        finally
                        {
                            _listCoresLock.ExitWriteLock();
                        }

                        // unregister core
                        UnregisterCore(core);

                        // check if this is the core for the scanner
                        wasForScan = ReferenceEquals(core, _coreForScanner);
                        if (wasForScan)
                        {
                            core.ScannerStatusReceived -= CoreForScanner_ScannerStatusReceived;
                            _coreForScanner = null;
                        }

                        LantavoTracer.TraceWarning("Graphics engine core with id {0} stopped unexpectedly", core.Id);
                        // Handlers are detached before disposal, so events raised during teardown no
                        // longer reach this manager.
                        LantavoNewToolsPortable.DisposeIfDisposable(core);

                        // Replacement happens only in always-running mode. In kill-idle mode the pool
                        // is refilled on demand by GetAvailableCoreInstance.
                        if (!_killIdleGraphicsEngines && removed)
                        {
                            // a core was removed, and we don'T want to kill idle graphics engines
                            // create new core to replace removed core
                            AddNewGraphicsCore();
                        }
                    }
                    finally
                    {
                        _listCoresLock.ExitUpgradeableReadLock();
                    }

                    // check if a new core should be created for scanner
                    if (wasForScan)
                    {
                        // This can throw if the manager is no longer initialized or has been
                        // disposed, because RequestCoreForScanner checks both.
                        RequestCoreForScanner();
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters the core.
        /// </summary>
        /// <param name="core">The core.</param>
        private void UnregisterCore(ILantavoGraphicsCoreInstance core)
        {
            core.CoreFailed -= CoreInstanceFailure;
            core.ExecutingCommandFinished -= OnGffCommandFinished;
            core.ExecutingCommandError -= OnGffCommandError;
            core.ExecutingCommandMultipagePs -= OnGffCommandMultipagePs;
            core.CoreInitialized -= OnGffCoreInitialized;
            core.ScannerStatusReceived -= CoreForScanner_ScannerStatusReceived;
        }

        /// <summary>
        /// Starts the kill request.
        /// </summary>
        /// <param name="core">The core.</param>
        private void StartKillRequest(ILantavoGraphicsCoreInstance core)
        {
            // In always-running mode no timer is ever created, so cores stay alive until Dispose
            // or failure.
            if (_killIdleGraphicsEngines)
            {
                // stop old timer
                if (_killTimer != null)
                {
                    // The previous timer is stopped and replaced rather than restarted, so only
                    // one pending kill action exists per manager.
                    _killTimer.Stop();
                    _killTimer = null;
                }

                // reset killtimer on every command finished event
                _killTimer = new LantavoTimer("GraphicsEngineKillTimer" + GetHashCode().ToString(CultureInfo.InvariantCulture),
                    _killTimerInterval, -1, false, KillTimerDoWorkAsync);
                _killTimer.Start();

                LantavoTracer.TraceDebug("Graphics core {0} started the kill timer", core.Id);
            }
        }

        /// <summary>
        /// Called by the kill timer.
        /// </summary>
        private async Task KillTimerDoWorkAsync(CancellationToken cancellationToken)
        {
            // The upgradeable lock is taken first so idle cores can be found without blocking
            // readers. The write lock is entered only when something will actually be removed.
            _listCoresLock.EnterUpgradeableReadLock();
            try
            {
                // find idle cores
                var idleCoresToKill = _listCores.Where(x => !x.Busy && x.CurrentCommand == null).ToList();

                if (idleCoresToKill.Any())
                {
                    _listCoresLock.EnterWriteLock();
                    try
                    {
                        // Each core is removed from the list and unsubscribed before disposal, so
                        // a CoreFailed event raised during disposal is not handled as a failure.
                        foreach (var coreToKill in idleCoresToKill)
                        {
                            LantavoTracer.TraceInfo("Stopping graphics engine with id {0}", coreToKill.Id);

                            // remove instance from list
                            _listCores.Remove(coreToKill);

                            // unregister core
                            UnregisterCore(coreToKill);

                            // dispose of the instance
                            LantavoNewToolsPortable.DisposeIfDisposable(coreToKill);
                        }
                    }
                    finally
                    {
                        _listCoresLock.ExitWriteLock();
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("No idle graphics engine in kill timer action.");
                }
            }
            finally
            {
                _listCoresLock.ExitUpgradeableReadLock();
            }
            // This await only satisfies the async Task signature required by the timer callback.
            await Task.FromResult<object>(null).ConfigureAwait(true);
        }

        /// <summary>
        /// Initializes the specified number of graphics cores to use with 64 bit graphics engine factory.
        /// </summary>
        /// <param name="numberOfGraphicsEnginesToUse">The number of graphics cores to use with 64 bit graphics engine factory.</param>
        /// <param name="killIdleGraphicsEngines">If true, kill instances if they aren't needed.</param>
        /// <param name="graphicsEngineDataPath">Path for graphics engine data files.</param>
        /// <param name="graphicsEngineDebugPath">Path for graphics engine debug files.</param>
        /// <param name="verbose">If true, verbose tracing is in effect.</param>
        /// <param name="maximumTextRenderSize">Maximum size in bytes of texts to be rendered by Tx5500.</param>
        /// <param name="useCheckGamutEx">If True, Tx5500 checkgamut mode DEE is used, otherwise DE1.</param>
        /// <exception cref="ArgumentException">The number of graphics cores to create must not be zero or less;numberOfGraphicsEnginesToUse</exception>
        /// <exception cref="FileNotFoundException">No GFF client available</exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public void Initialize(int numberOfGraphicsEnginesToUse, bool killIdleGraphicsEngines, string graphicsEngineDataPath, string graphicsEngineDebugPath, bool verbose, int maximumTextRenderSize, bool useCheckGamutEx)
        {
            // All checks run before any field is assigned, so a rejected call leaves the manager's
            // settings unchanged.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));
            }

            // At least one core is required. A value of 0 or less would also make
            // GetNextFreeGraphicsEngineId return 1 from its fallback path and trace an error every
            // time.
            if (numberOfGraphicsEnginesToUse < 1)
            {
                throw new ArgumentException("The number of graphics cores to create must not be zero or less.",
                    nameof(numberOfGraphicsEnginesToUse));
            }

            // check if Gff process client exists
            var processPath = LantavoGraphicsEngineFactoryFactory.ClientProcessPath();
            // The worker executable is checked up front, so a missing client fails here rather
            // than when each core starts.
            if (!File.Exists(processPath))
            {
                LantavoTracer.TraceWarning("No GFF client available at {0}", processPath);
                throw new FileNotFoundException("No GFF client available", processPath);
            }

            _graphicsEngineDataPath = graphicsEngineDataPath;
            _graphicsEngineDebugPath = graphicsEngineDebugPath;
            this.Verbose = verbose;
            _numberOfGraphicsEngines = numberOfGraphicsEnginesToUse;
            _killIdleGraphicsEngines = killIdleGraphicsEngines;
            _maximumTextRenderSize = maximumTextRenderSize;
            _useCheckGamutEx = useCheckGamutEx;

            // Clear list of cores
            try
            {
                // The list is emptied so that a new configuration starts from zero cores. Removed
                // entries are only logged by count.
                _listCoresLock.EnterWriteLock();
                if (_listCores.Any())
                {
                    LantavoTracer.TraceWarning(LantavoCommonResource.GraphicsCoresRemaining, _listCores.Count);
                    _listCores.Clear();
                }
            }
            finally
            {
                _listCoresLock.ExitWriteLock();
            }

            // if engines are will not be killed, create all graphics engines
            if (!_killIdleGraphicsEngines)
            {
                CreateAllGraphicsEngineCores();
            }

            _initialized = true;
        }

        /// <summary>
        /// Are there any free graphics cores?
        /// </summary>
        /// <param name="useScanCore">True if the check is to be done with scancore</param>
        /// <returns>true, if there is any free graphics core, false otherwise</returns>
        public bool AnyAvailableGraphicsCores(bool useScanCore)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            // The probe passes false so no core is reserved. The answer can be out of date by the
            // time StartGffCommand runs.
            var currentCore = GetAvailableCoreInstance(false, useScanCore);
            return currentCore != null;
        }

        /// <summary>
        /// Starts the GFF command.
        /// </summary>
        /// <param name="gffCommand">The GFF command.</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="ArgumentNullException">gffCommand</exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public bool StartGffCommand(LantavoGffCommand gffCommand)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (gffCommand == null)
            {
                throw new ArgumentNullException(nameof(gffCommand));
            }

            var ret = true;
            // Scan command types are routed to the dedicated scanner core only.
            var preferScanCore = gffCommand.CommandType == LantavoGffCommandType.ProcessScan || gffCommand.CommandType == LantavoGffCommandType.ProcessScanPs;

            if (gffCommand.CommandType == LantavoGffCommandType.Process || gffCommand.CommandType == LantavoGffCommandType.ProcessPs)
            {
                // Only one OnClickCheckGamut Process/ProcessPs command may run at a time across
                // the pool. A second one is rejected (returns false) rather than queued.
                if (gffCommand.CommandParameter.CommandPriority == LantavoGffCommandPriority.OnClickCheckGamut)
                {
                    // check if another of type OnClickCheckGamut-process is currently processing
                    _listCoresLock.EnterReadLock();
                    try
                    {
                        // Busy and CurrentCommand are both required, so a core that has just been
                        // reserved but has not yet received its command is not counted.
                        if (_listCores.Any(x =>
                            x.Busy && x.CurrentCommand != null && (x.CurrentCommand.CommandType == LantavoGffCommandType.Process || x.CurrentCommand.CommandType == LantavoGffCommandType.ProcessPs) &&
                            x.CurrentCommand.CommandParameter.CommandPriority == LantavoGffCommandPriority.OnClickCheckGamut))
                        {
                            // another core is currently processing an OnClickCheckGamut-process, so skip
                            ret = false;
                            LantavoTracer.TraceInfo("Cannot start command {0} of type {1} because another one still in processing",
                                gffCommand.ReferenceId, gffCommand.CommandType);
                        }
                    }
                    finally
                    {
                        _listCoresLock.ExitReadLock();
                    }
                }
            }

            if (ret)
            {
                // get an unused core
                var core = GetAvailableCoreInstance(true, preferScanCore);
                // The pending kill timer is stopped before the command starts, so it cannot stop
                // cores while work is in progress. A new countdown starts when this command
                // finishes.
                if (core != null)
                {
                    // stop kill timer, if it is running
                    if (_killTimer != null)
                    {
                        _killTimer.Stop();
                        _killTimer = null;
                    }

                    // start command in core
                    core.ExecuteCommand(gffCommand);
                }
                else
                {
                    // false means no suitable core was free. The caller is expected to retry
                    // later.
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Requests the core for scanner.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public void RequestCoreForScanner()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (!_initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            // The check and the creation run under the upgradeable lock, so two callers (a failure
            // of the scanner core and a request) never create two scanner cores, and the new core's
            // id is not taken by a pool core created meanwhile.
            _listCoresLock.EnterUpgradeableReadLock();
            try
            {
                // At most one scanner core exists. A repeated call while one is present does nothing.
                if (_coreForScanner == null)
                {
                    // no scanner core available, create a new one, but do NOT lock up the engine
                    // to prevent occupation probably forever by broken scanner (hardware disconnected, permanently called status etc.)
                    LantavoGraphicsCoreIpc core = null;
                    try
                    {
                        // This core is deliberately kept out of the pool (see the note below), so pool
                        // capacity and idle-kill never depend on scanner behaviour.
                        core = CreateNewGraphicsCore();
                        core.ScannerStatusReceived += CoreForScanner_ScannerStatusReceived;
                        _coreForScanner = core;
                        // From here _coreForScanner owns the core, so the finally block only disposes
                        // it if the event subscription threw.
                        core = null;
                    }
                    finally
                    {
                        core?.Dispose();
                    }
                }
            }
            finally
            {
                _listCoresLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _killTimer?.Dispose();
                    if (_listCoresLock != null)
                    {
                        // A read lock is enough here because the list itself is not changed. Cores
                        // are only unsubscribed and disposed.
                        _listCoresLock.EnterReadLock();
                        try
                        {
                            foreach (var coreInstance in _listCores)
                            {
                                if (coreInstance is LantavoGraphicsCoreIpc core)
                                {
                                    // Handlers are detached before Dispose, so CoreFailed raised
                                    // by teardown does not try to create replacement cores.
                                    UnregisterCore(core);
                                    core.Dispose();
                                }
                            }
                            if (_coreForScanner is LantavoGraphicsCoreIpc coreForScanner)
                            {
                                UnregisterCore(coreForScanner);
                                coreForScanner.ScannerStatusReceived -= CoreForScanner_ScannerStatusReceived;
                                coreForScanner.Dispose();
                            }
                        }
                        finally
                        {
                            _listCoresLock.ExitReadLock();

                            // Wait until all locks are closed.
                            while (_listCoresLock.WaitingReadCount > 0 || _listCoresLock.WaitingWriteCount > 0 || _listCoresLock.WaitingUpgradeCount > 0)
                            {
                                LantavoTracer.TraceDebug("Still locks waiting...");
                                Thread.Sleep(100);
                            }

                            _listCoresLock.Dispose();
                            _listCoresLock = null;
                        }
                    }
                }
                // This flag is set even when disposing is false, so later public calls throw
                // ObjectDisposedException.
                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
