using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Collections.Generic;

using De.Lantavo.Common;

namespace De.Lantavo.GraphicsEngine
{
	/// <summary>Provides a manager to handle the creation of multiple graphics engine cores for asynchronous parallel processing.</summary>
	/// <seealso cref="System.IDisposable"/>
	/// <seealso cref="ILantavoGraphicsCoreCommandManager"/>
	public class LantavoGraphicsCoreCommandManager : ILantavoGraphicsCoreCommandManager, IDisposable
	{
		#region Fields

		private LantavoPrioritizedCollection<LantavoGffCommand, LantavoGffCommand> _priorityQueue = null;
		private LantavoGraphicsCoreManager _graphicsCoreManager = null;

		private bool _disposed = false;
		private bool _initialized = false;
		private readonly String _gffPipeAndAppDomainNamePrefix = null;
		private readonly ReaderWriterLockSlim _priorityQueueLock = new ReaderWriterLockSlim();
		/// <summary>
		/// Elapsed runs on a thread-pool thread, 200 ms after the last restart.
		/// </summary>
		private readonly System.Timers.Timer _processNextCommandTimer = new System.Timers.Timer(200);
		private readonly object _processNextCommandTimerLock = new object();
		#endregion

		#region Constructor / Destructor

		/// <summary>Initializes a new instance of the <see cref="LantavoGraphicsCoreCommandManager"/> class.</summary>
		/// <param name="gffPipeAndAppDomainNamePrefix">The pipe and application domain name prefix of the GFF pool to create.</param>
		public LantavoGraphicsCoreCommandManager(String gffPipeAndAppDomainNamePrefix)
		{
			_gffPipeAndAppDomainNamePrefix = gffPipeAndAppDomainNamePrefix;

			CreateGraphicsCoreManager();

			// Each start fires at most once. It fires again only after
			// RestartProcessNextCommandTimer is called, so a burst of adds or engine events causes
			// a single ProcessNextCommand call.
			_processNextCommandTimer.AutoReset = false;
			_processNextCommandTimer.Elapsed += ProcessNextCommandTimer_Elapsed;
		}

		#endregion

		#region Events

		/// <summary>Occurs when The graphics core manager receives a scanner status result.</summary>
		public event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

		private void OnScannerStatusReceived(LantavoScannerStatusEventArgs e)
		{
			LantavoNewToolsPortable.Raise<LantavoScannerStatusEventArgs>(this.ScannerStatusReceived, this, e);
		}

		/// <summary>Occurs when an executing command of the graphics engine has finished successfully.</summary>
		public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

		private void OnExecutingCommandFinished(LantavoExecutingCommandEventArgs e)
		{
			LantavoNewToolsPortable.Raise<LantavoExecutingCommandEventArgs>(this.ExecutingCommandFinished, this, e);
		}

		/// <summary>Occurs when an executing command of the graphics engine has failed.</summary>
		public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

		private void OnExecutingCommandError(LantavoExecutingCommandEventArgs eventArgs)
		{
			LantavoNewToolsPortable.Raise<LantavoExecutingCommandEventArgs>(this.ExecutingCommandError, this, eventArgs);
		}

		/// <summary>Occurs when an executing command of the graphics engine was cancelled before beeing executed by an engine.</summary>
		public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandCanceled;

		private void OnExecutingCommandCanceled(LantavoExecutingCommandEventArgs eventArgs)
		{
			LantavoNewToolsPortable.Raise<LantavoExecutingCommandEventArgs>(this.ExecutingCommandCanceled, this, eventArgs);
		}

		/// <summary>Occurs when a multi page postscript has splitted up one page to many (the postscript contains end of page operators) and are available to enqueue and execute.</summary>
		public event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;
		private void OnExecutingCommandMultipagePs(LantavoExecutingCommandMultipagePsEventArgs e)
		{
			LantavoNewToolsPortable.Raise<LantavoExecutingCommandMultipagePsEventArgs>(this.ExecutingCommandMultipagePs, this, e);
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Elapsed runs on a pool thread with no caller to catch exceptions. Failures are traced
		/// and swallowed. This includes the ObjectDisposedException or InvalidOperationException
		/// thrown when the timer fires after Dispose or StopEngine.
		/// </summary>
		private void ProcessNextCommandTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				ProcessNextCommand();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void OnGraphicsCoreManagerExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
		{
			// Events are re-raised with new args, so subscribers see this manager as the sender. A
			// finished command frees an engine, so the timer is restarted to start the next queued
			// command.
			OnExecutingCommandFinished(new LantavoExecutingCommandEventArgs(e.CommandParameter, e.Result));
			RestartProcessNextCommandTimer();
		}

		private void OnGraphicsCoreManagerExecutingCommandError(object sender, LantavoExecutingCommandEventArgs e)
		{
			OnExecutingCommandError(new LantavoExecutingCommandEventArgs(e.CommandParameter, e.Result));
			RestartProcessNextCommandTimer();
		}

		/// <summary>
		/// A newly initialized core can take work, so queued commands are retried.
		/// </summary>
		private void OnGraphicsCoreInitialized(object sender, EventArgs e)
		{
			RestartProcessNextCommandTimer();
		}

		/// <summary>
		/// The split pages are reported to subscribers, who may enqueue them as new commands.
		/// </summary>
		private void OnGraphicsCoreManagerExecutingCommandMultipagePs(object sender, LantavoExecutingCommandMultipagePsEventArgs e)
		{
			OnExecutingCommandMultipagePs(new LantavoExecutingCommandMultipagePsEventArgs(e.CommandParameter, e.PageFilePath, e.PageIndex));
			RestartProcessNextCommandTimer();
		}

		private void GraphicsCoreManager_ScannerStatusReceived(object sender, LantavoScannerStatusEventArgs e)
		{
			OnScannerStatusReceived(e);
		}

		/// <summary>
		/// Stop followed by Start resets the 200 ms countdown rather than adding a second firing.
		/// The lock keeps concurrent restarts from interleaving the two calls.
		/// </summary>
		private void RestartProcessNextCommandTimer()
		{
			lock (_processNextCommandTimerLock)
			{
				_processNextCommandTimer.Stop();
				_processNextCommandTimer.Start();
			}
		}

		#endregion

		#region Private Methods

		private void CreateGraphicsCoreManager()
		{
			_graphicsCoreManager = new LantavoGraphicsCoreManager(_gffPipeAndAppDomainNamePrefix);
			_graphicsCoreManager.CoreInitialized += OnGraphicsCoreInitialized;
			_graphicsCoreManager.ExecutingCommandFinished += OnGraphicsCoreManagerExecutingCommandFinished;
			_graphicsCoreManager.ExecutingCommandError += OnGraphicsCoreManagerExecutingCommandError;
			_graphicsCoreManager.ExecutingCommandMultipagePs += OnGraphicsCoreManagerExecutingCommandMultipagePs;
			_graphicsCoreManager.ScannerStatusReceived += GraphicsCoreManager_ScannerStatusReceived;
		}

		private void StopGraphicsCoreManager()
		{
			if (_graphicsCoreManager != null)
			{
				_graphicsCoreManager.ExecutingCommandFinished -= OnGraphicsCoreManagerExecutingCommandFinished;
				_graphicsCoreManager.ExecutingCommandError -= OnGraphicsCoreManagerExecutingCommandError;
				_graphicsCoreManager.ExecutingCommandMultipagePs -= OnGraphicsCoreManagerExecutingCommandMultipagePs;
				_graphicsCoreManager.CoreInitialized -= OnGraphicsCoreInitialized;
				_graphicsCoreManager.ScannerStatusReceived -= GraphicsCoreManager_ScannerStatusReceived;

				_graphicsCoreManager.Dispose();
				_graphicsCoreManager = null;
			}
		}

		#endregion

		#region Methods

		/// <summary>Initializes the core manager.</summary>
		/// <param name="numberOfGraphicsCores">The number of graphics cores.</param>
		/// <param name="killIdleGraphicsEngines">Indicates whether to kill idle engines immediately or not.</param>
		/// <param name="graphicsEngineDataPath">The graphics engine data path.</param>
		/// <param name="graphicsEngineDebugPath">The graphics engine debug path.</param>
		/// <param name="verbose">if set to <c>true</c> the cores are to run in verbose mode.</param>
		/// <param name="maximumTextRenderSize">Maximum size of the text that is to be rendered by the graphics engines.</param>
		/// <param name="useCheckGamutEx"><c>True</c> if the graphics engines should use the CheckGamutEx check, otherwise <c>False</c>.</param>
		/// <exception cref="ObjectDisposedException">LantavoGraphicsCoreManager</exception>
		/// <exception cref="ArgumentException">The number of graphics cores to create must not be zero or less. - numberOfGraphicsCores</exception>
		public void Initialize(Int32 numberOfGraphicsCores, Boolean killIdleGraphicsEngines, String graphicsEngineDataPath, String graphicsEngineDebugPath, Boolean verbose, Int32 maximumTextRenderSize, Boolean useCheckGamutEx)
		{
			LantavoTracer.TraceInfo("Creating {0} GFF Cores...", numberOfGraphicsCores);

			if (_disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (_initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, this.GetType().FullName));

			// The value must be 1 or more. Zero or a negative count is rejected before any core is
			// created.
			if (numberOfGraphicsCores < 1)
				throw new ArgumentException("The number of graphics cores to create must not be zero or less.", "numberOfGraphicsCores");

			// After StopEngine the core manager is null and must be recreated with its event
			// subscriptions. On first use the constructor has already created it.
			if (_graphicsCoreManager == null)
				CreateGraphicsCoreManager();

			try
			{
				_graphicsCoreManager.Initialize(numberOfGraphicsCores, killIdleGraphicsEngines, graphicsEngineDataPath, graphicsEngineDebugPath, verbose, maximumTextRenderSize, useCheckGamutEx);
			}
			catch (FileNotFoundException e)
			{
				// _initialized stays false and no queue is created, so Initialize can be called
				// again.
				throw new InvalidOperationException("Graphics core failed to initialize", e);
			}

			// The queue is created here, not in the constructor. Re-initializing after StopEngine
			// replaces it, which drops any commands still queued. Order comes from
			// ComparePriority.
			_priorityQueue = new LantavoPrioritizedCollection<LantavoGffCommand, LantavoGffCommand>(x => x, (p, q) => p.ComparePriority(q));

			_initialized = true;
			LantavoTracer.TraceInfo("Creating {0} GFF Cores -> success.", numberOfGraphicsCores);
		}

		/// <summary>Adds a graphics engine command from the parameter object.  The command is executed by the first available engine.</summary>
		/// <param name="parameter">The parameter object to create the engine command from.</param>
		/// <param name="referenceId">The command reference identifier.</param>
		/// <exception cref="ObjectDisposedException">LantavoGraphicsCoreManager</exception>
		/// <exception cref="ArgumentNullException">parameter</exception>
		public void AddCommandFromParameter(LantavoGffCommandParameter parameter, Int64 referenceId)
		{
			if (_disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (!_initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, this.GetType().FullName));

			if (parameter == null)
				throw new ArgumentNullException("parameter");

			var gffCommand = new LantavoGffCommand(parameter, referenceId);
			_priorityQueueLock.EnterWriteLock();
			try
			{
				// The second argument places the command after queued commands of equal priority.
				// Refused commands are requeued with false in ProcessNextCommand.
				_priorityQueue.Include(gffCommand, false);
				// LowResRequest scanner commands are not logged, to avoid flooding the log.
				if (!gffCommand.IsScannerCommand(LantavoScannerCommand.LowResRequest)) { // Too much logs on printers with many scanner...
					LantavoTracer.TraceInfo("Enqueued graphics engine command {0} of type {1}", gffCommand.ReferenceId, gffCommand.CommandType); // To detect graphic engine hanging.
				}
			}
			finally
			{
				_priorityQueueLock.ExitWriteLock(); 
			}
			// The restart happens after the write lock is released, so the timer callback does not
			// block on this add.
			RestartProcessNextCommandTimer();
		}

		/// <summary>Adds a graphics engine command from the parameter object.  The command is executed by the first available engine.</summary>
		/// <param name="parameter">The parameter object to create the engine command from.</param>
		/// <exception cref="ObjectDisposedException">LantavoGraphicsCoreManager</exception>
		/// <exception cref="ArgumentNullException">parameter</exception>
		public void AddCommandFromParameter(LantavoGffCommandParameter parameter)
		{
			// A reference id of 0 is used when the caller has none. Clearing by id 0 removes all
			// such commands together.
			AddCommandFromParameter(parameter, 0);
		}

		/// <summary>Clears the core manager's command queue.</summary>
		/// <exception cref="ObjectDisposedException">LantavoGraphicsCoreManager</exception>
		public Int32 ClearAllCommands()
		{
			if (_disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (!_initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, this.GetType().FullName));

			var commandCount = 0;

			_priorityQueueLock.EnterWriteLock();
			try
			{
				// This overload raises no ExecutingCommandCanceled events, unlike the predicate
				// overload. The returned count is taken under the same lock as the clear, so it
				// matches what was removed.
				commandCount = _priorityQueue.Count;
				_priorityQueue.Clear();
			}
			finally
			{
				_priorityQueueLock.ExitWriteLock();
			}

			return commandCount;
		}

		/// <summary>Clears all commands that match the specified reference identifier.
		/// <para>Only commands that have not been started are cleared.</para></summary>
		/// <param name="referenceId">Reference identifier of the commands to clear.</param>
		/// <exception cref="ObjectDisposedException">LantavoGraphicsCoreManager</exception>
		/// <returns>Count of cleared commands.</returns>
		public Int32 ClearAllCommands(Int64 referenceId)
		{
			return ClearAllCommands(x => x.ReferenceId == referenceId);
		}

		/// <summary>Clears all commands that match the specified predicate.
		/// <para>Only commands that have not been started are cleared.</para></summary>
		/// <param name="predicate">Predicate to match commands to clear.  Example: x => x.CommandType.Equals(GraphicsCommandType.RenderJob)</param>
		/// <returns>Count of cleared commands.</returns>
		public Int32 ClearAllCommands(Func<LantavoGffCommand, Boolean> predicate)
		{
			if (_disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (!_initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, this.GetType().FullName));

			if (predicate == null)
				throw new ArgumentNullException("predicate");

			var clearedCount = 0;
			_priorityQueueLock.EnterWriteLock();
			try
			{
				// ToList takes a snapshot, so Remove does not modify the sequence being
				// enumerated.
				foreach (var command in _priorityQueue.Where(predicate).ToList())
				{
					_priorityQueue.Remove(command);
					// Canceled events are raised while the write lock is held. A handler that
					// calls back into this manager on the same thread will hit a
					// ReaderWriterLockSlim recursion error, because the lock is created without
					// recursion support.
					this.OnExecutingCommandCanceled(new LantavoExecutingCommandEventArgs(command.CommandParameter, null));
					clearedCount++;
				}
			}
			finally
			{
				_priorityQueueLock.ExitWriteLock();
			}

			return clearedCount;
		}

		/// <summary>Executes the next available graphics engine command.</summary>
		/// <exception cref="ObjectDisposedException">LantavoGraphicsCoreManager</exception>
		public void ProcessNextCommand()
		{
			if (_disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (!_initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, this.GetType().FullName));

			var isProcessing = true;

			// The upgradeable read lock can be held by only one thread at a time, so concurrent
			// ProcessNextCommand calls run one after another. Readers can still enumerate while
			// the queue is checked. The write lock is taken only for each dequeue.
			_priorityQueueLock.EnterUpgradeableReadLock();
			try
			{
				// The loop stops when the queue is empty or after the first command that no engine
				// accepted.
				while ((_priorityQueue.Any() && isProcessing))
				{
					_priorityQueueLock.EnterWriteLock();
					try
					{
						LantavoGffCommand command;
						if (_priorityQueue.TryRemoveFirst(out command))
						{
							if (command == null)
							{
								LantavoTracer.TraceError("Got NULL from gff command queue");
								// The write lock is released by the finally below before Any() is
								// checked again, so a null entry is dropped and the next one is
								// tried.
								continue;
							}

							// A false result means no engine accepted the command. It does not
							// mean the command failed; failures arrive later through
							// ExecutingCommandError.
							if (_graphicsCoreManager.StartGffCommand(command) == false)
							{
								// The refused command goes back into the queue with asFirst set to
								// false, and the loop ends so it is not retried in a tight spin.
								// The next attempt comes from the timer, restarted by a finished,
								// error, multipage or core-initialized event, or by a new add.
								_priorityQueue.Include(command, asFirst: false); //Failed to process this cmd requeue
								isProcessing = false;

								if (!command.IsScannerCommand(LantavoScannerCommand.LowResRequest))
									LantavoTracer.TraceWarning("Could not successfully start a {0} command (Ref: {1}), probably queue busy.", command.CommandType, command.ReferenceId);
							}
							else if (!command.IsScannerCommand(LantavoScannerCommand.LowResRequest))
								LantavoTracer.TraceInfo("Started GffCommand '{0}' ObjId={3} JobId={2} Rank={1}", command.CommandParameter.CommandType, command.CommandParameter.JobRank, LantavoNewToolsPortable.ReflectionGetValueObject(command.CommandParameter.Tag, "_printObject.JobId"), LantavoNewToolsPortable.ReflectionGetValueObject(command.CommandParameter.Tag, "_printObject.Id"));
						}
						else
							LantavoTracer.TraceWarning(LantavoCommonResource.MethodMemberNull, "command");
					}
					finally { _priorityQueueLock.ExitWriteLock(); }
				}
			}
			finally { _priorityQueueLock.ExitUpgradeableReadLock(); }
		}

		/// <summary>
		/// Stops the graphic engine, but doesn't dispose the pool object.
		/// Can be started again with Initialize()
		/// </summary>
		public void StopEngine()
		{
			// The flag is cleared first, so calls made while the core manager is being torn down
			// fail with InvalidOperationException instead of reaching a null core manager.
			_initialized = false;
			StopGraphicsCoreManager();
		}

		/// <summary>Requests the core for single scanner input.</summary>
		/// <exception cref="ObjectDisposedException">LantavoGraphicsCoreManager</exception>
		public void RequestCoreForScanner()
		{
			if (_disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			if (!_initialized)
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, this.GetType().FullName));

			_graphicsCoreManager.RequestCoreForScanner();
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources, False to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// The core manager is disposed before the timer. A timer firing in between
					// hits the exception handling in ProcessNextCommandTimer_Elapsed.
					_graphicsCoreManager?.Dispose();

					if (_processNextCommandTimer != null)
					{
						// Unsubscribing before Dispose keeps an already scheduled firing from
						// calling back into the disposed queue lock.
						_processNextCommandTimer.Elapsed -= ProcessNextCommandTimer_Elapsed;
						_processNextCommandTimer.Dispose();
					}
					_priorityQueueLock?.Dispose();
				}

				// The flag is set even when disposing is false, so later calls still throw
				// ObjectDisposedException.
				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
