/*
 * Drives one graphics-engine client over an IPC server and turns the client's replies into events
 * for a single current command. Once the server reports a connection, an init command is sent, and
 * its successful finish reply sets Initialized. A caller sets Busy and calls ExecuteCommand. That
 * stores CurrentCommand and then, on a pool thread under the write lock, stamps a fresh Guid,
 * attaches the command's handlers to this class's events and sends the request.
 * HandleClientResponse forwards intermediate replies as events. Terminal replies raise a finished
 * or error event, detach the handlers and clear the current command.
 */
using De.Lantavo.Common;
using De.Lantavo.Ipc;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Request and reply are matched only through _currentCommandGuid and CurrentCommand. Each
    /// Execute method sets both. ResetCoreForNextCommand clears both after every terminal reply.
    /// The class owns the IPC server it creates and disposes it in Dispose.
    /// </summary>
    internal sealed class LantavoGraphicsCoreIpc : ILantavoGraphicsCoreInstance, IDisposable
    {
        /// <summary>
        /// The trailing character stripped from the temp path before that path is quoted into the
        /// client's argument string.
        /// </summary>
        private static readonly char[] CHARS_TO_TRIM = { '\\' };

        /// <summary>
        /// Held by DoExecuteCommand for the whole dispatch, and by some terminal branches of
        /// HandleClientResponse. A completion handled on the IPC side therefore waits until the
        /// dispatch of that command has returned. A ReaderWriterLockSlim built with the default
        /// constructor does not allow recursion, so one thread must never enter it twice.
        /// </summary>
        private readonly ReaderWriterLockSlim _processhandlerlock = new ReaderWriterLockSlim();
        private readonly LantavoIpcServer _ipcServer;
        /// <summary>
        /// This flag and the settings below are stored only to be forwarded, unchanged, in the init
        /// command that HandleClientConnect sends.
        /// </summary>
        private readonly bool _verbose;
        private readonly string _graphicsEngineDataPath;
        private readonly string _graphicsEngineDebugPath;
        private readonly int _maximumTextRenderSize;
        private readonly bool _useCheckGamutEx;

        /// <summary>
        /// Guid of the request in flight. HandleClientConnect sets it for init, and each Execute
        /// method sets it for its command. Interrupt commands carry it. A reply whose Guid differs
        /// is only traced. ResetCoreForNextCommand sets it back to Guid.Empty.
        /// </summary>
        private Guid _currentCommandGuid;
        /// <summary>
        /// DateTime.Now ticks taken when dispatch begins. Every reply turns the difference into
        /// ExecutionTime. A difference of 25,000,000 ticks at 100 ns each reads as 2.5 seconds.
        /// </summary>
        private long _startTicks;
        private bool _disposed;

        /// <summary>
        /// Set by ExecuteCommand before dispatch and cleared after a terminal reply. It stays null
        /// during the init exchange, and the finish-reply branch relies on that.
        /// </summary>
        public LantavoGffCommand CurrentCommand { get; private set; }
        /// <summary>
        /// Read only by ExecuteCommand, which refuses to run while it is false. Nothing in this
        /// class sets or clears it, so the caller owns it around each command.
        /// </summary>
        public bool Busy { get; set; }
        /// <summary>
        /// Turns true on the first successful finish reply, which answers the init command, and is
        /// never reset here.
        /// </summary>
        public bool Initialized { get; private set; }
        public int Id { get; private set; }

        public LantavoGraphicsCoreIpc(string gffPipeAndAppDomainNamePrefix, int id, string graphicsEngineDataPath, string graphicsEngineDebugPath, bool verbose, int maximumTextRenderSize, bool useCheckGamutEx)
        {
            Id = id;
            _graphicsEngineDataPath = graphicsEngineDataPath;
            _graphicsEngineDebugPath = graphicsEngineDebugPath;
            _maximumTextRenderSize = maximumTextRenderSize;
            _useCheckGamutEx = useCheckGamutEx;
            _verbose = verbose;

            Initialized = false;

            // Combines the prefix, the core id and this process's id. Prefix "Gfx", id 3 and
            // process 4711 give "GfxGffPipe3.4711", so several cores and several host processes
            // get distinct pipe names.
            string serverPipeName = string.Format(CultureInfo.InvariantCulture, "{0}GffPipe{1}.{2}", gffPipeAndAppDomainNamePrefix, id, System.Diagnostics.Process.GetCurrentProcess().Id);
           
            _ipcServer = new LantavoIpcServer();
            // The three server events are wired before Start, so any event the server raises after
            // starting reaches these handlers.
            _ipcServer.DataReceived += HandleClientResponse;
            _ipcServer.ClientConnected += HandleClientConnect;
            _ipcServer.ConnectionFailed += HandleClientDisconnect;

            string path = LantavoNewTools.GetTempPath();
                        // Windows command-line parsing reads a backslash directly before a closing
                        // quote as an escaped quote. A temp path such as C:\Temp\ would then
                        // swallow its closing quote. TrimEnd removes every trailing backslash,
                        // which leaves C:\Temp.
                        if (path.EndsWith(new string(CHARS_TO_TRIM), StringComparison.OrdinalIgnoreCase))
                        {
                            path = path.TrimEnd(CHARS_TO_TRIM);
                        }
            // The quotes keep a temp path that contains spaces together as one argument.
            path = "\"" + path + "\"";

            // The argument string is the prefix, a space and the quoted temp path, for example:
            // Gfx "C:\Temp".
            _ipcServer.Start(LantavoGraphicsEngineFactoryFactory.ClientProcessPath(), serverPipeName, gffPipeAndAppDomainNamePrefix + " " + path);
        }

        /// <summary>
        /// Each event is raised through its On helper via LantavoNewToolsPortable.Raise. CoreFailed
        /// fires when the init reply reports failure and on every disconnect.
        /// </summary>
        public event EventHandler<EventArgs> CoreFailed;
        private void OnCoreFailed(EventArgs e)
        {
            LantavoNewToolsPortable.Raise(CoreFailed, this, e);
        }

        /// <summary>
        /// Raised once, when the init command's finish reply reports success.
        /// </summary>
        public event EventHandler<EventArgs> CoreInitialized;
        private void OnCoreInitialized(EventArgs e)
        {
            LantavoNewToolsPortable.Raise(CoreInitialized, this, e);
        }

        /// <summary>
        /// Raised for a successful terminal reply. Its result is the printer return info for print
        /// and the histogram for a histogram, and null for the other successful terminal replies.
        /// </summary>
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;
        private void OnExecutingCommandFinished(LantavoExecutingCommandEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandFinished, this, e);
        }

        /// <summary>
        /// Raised with the error from an error reply. A failed finish reply after init, or a
        /// disconnect during a command, raises it with a LantavoGffCallFailedException.
        /// </summary>
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;
        private void OnExecutingCommandError(LantavoExecutingCommandEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandError, this, e);
        }

        /// <summary>
        /// Gets the cost tracking handler of a print command only while that command is current.
        /// </summary>
        public event EventHandler<LantavoExecutingCommandCostTrackingEventArgs> ExecutingCommandCostTracking;
        private void OnExecutingCommandAccounting(LantavoExecutingCommandCostTrackingEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandCostTracking, this, e);
        }

        public event EventHandler<LantavoExecutingCommandProgressEventArgs> ExecutingCommandProgress;
        /// <summary>
        /// Subscribers can ask to stop by setting DoInterrupt on the args. Once Raise returns, an
        /// interrupt carrying the current Guid is sent to the client.
        /// </summary>
        private void OnExecutingCommandProgress(LantavoExecutingCommandProgressEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandProgress, this, e);
            if (e.DoInterrupt)
            {
                _ipcServer.SendCommand(new LantavoIpcCommandInterruptGff(_currentCommandGuid));
            }
        }

        public event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;
        /// <summary>
        /// Uses the same DoInterrupt rule as progress: a page listener can stop a multipage PS
        /// separation after any page.
        /// </summary>
        private void OnExecutingCommandMultipagePs(LantavoExecutingCommandMultipagePsEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandMultipagePs, this, e);
            if (e.DoInterrupt)
            {
                _ipcServer.SendCommand(new LantavoIpcCommandInterruptGff(_currentCommandGuid));
            }
        }

        public event EventHandler<LantavoExecutingCommandGraphicsDataEventArgs> ExecutingCommandGraphicsData;
        private void OnExecutingCommandGraphicsData(LantavoExecutingCommandGraphicsDataEventArgs e)
        {
            // EndOfData is captured before the handlers run, because a handler asks to stop by
            // setting it to true. If a reply arrives with false and a handler sets true, an
            // interrupt is sent. If the reply already carries true, nothing is sent.
            bool isEndOfData = e.EndOfData;
            LantavoNewToolsPortable.Raise(ExecutingCommandGraphicsData, this, e);
            if (!isEndOfData && e.EndOfData)
            {
                _ipcServer.SendCommand(new LantavoIpcCommandInterruptGff(_currentCommandGuid));
            }
        }

        public event EventHandler<LantavoExecutingCommandGraphicsDataInitEventArgs> ExecutingCommandGraphicsDataInit;
        private void OnExecutingCommandGraphicsDataInit(LantavoExecutingCommandGraphicsDataInitEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ExecutingCommandGraphicsDataInit, this, e);
        }

        public event EventHandler<LantavoFileDetailDetectEventArgs> SizeDetectInit;
        private void OnSizeDetectInit(LantavoFileDetailDetectEventArgs e)
        {
            LantavoNewToolsPortable.Raise(SizeDetectInit, this, e);
        }

        public event EventHandler<LantavoFileDetailDetectEventArgs> SizeDetectFinished;
        private void OnSizeDetectFinished(LantavoFileDetailDetectEventArgs e)
        {
            LantavoNewToolsPortable.Raise(SizeDetectFinished, this, e);
        }

        public event EventHandler<LantavoPageDetailDetectEventArgs> SizeDetectPageFinished;
        private void OnSizeDetectPageFinished(LantavoPageDetailDetectEventArgs e)
        {
            LantavoNewToolsPortable.Raise(SizeDetectPageFinished, this, e);
        }

        public event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;
        private void OnScannerStatusReceived(LantavoScannerStatusEventArgs e)
        {
            LantavoNewToolsPortable.Raise(ScannerStatusReceived, this, e);
        }


        /// <summary>
        /// Checks run in order: Busy, then Initialized, then null. A leftover CurrentCommand only
        /// produces a warning and is then replaced. The method returns as soon as dispatch is
        /// queued, so results arrive only through the events.
        /// </summary>
        public void ExecuteCommand(LantavoGffCommand gffCommand)
        {
            if (!Busy)
            {
                throw new InvalidOperationException("Graphics Core not set to be busy");
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (CurrentCommand != null)
            {
                LantavoTracer.TraceWarning("Unexpected current command. Should be null but is {0}", CurrentCommand.CommandType);
            }

            // The throw expression leaves CurrentCommand untouched when the argument is null.
            CurrentCommand = gffCommand ?? throw new ArgumentNullException(nameof(gffCommand));
            // The task is not kept, so an exception thrown during dispatch stays in that task and
            // never reaches the caller of ExecuteCommand.
            Task.Run(() => DoExecuteCommand(gffCommand));
        }

        private void DoExecuteCommand(LantavoGffCommand gffCommand)
        {
            if (gffCommand == null)
            {
                return;
            }

            // The write lock is held from the start time to the send. A terminal reply handled
            // under the lock cannot detach handlers or reset state while this dispatch is still
            // running.
            _processhandlerlock.EnterWriteLock();

            try
            {
                _startTicks = DateTime.Now.Ticks;

                // Scanner Status commands are left out of the info trace.
                if (!gffCommand.IsScannerCommand(LantavoScannerCommand.Status))
                {
                    LantavoTracer.TraceInfo("GFF {0}, starting command of type {1}", Id, gffCommand.CommandType);
                }

                // The progress handler is attached before the request is sent, so every progress
                // reply reaches it. A progress of 0 is raised at once to mark the start.
                // UnregisterGffCommand removes the handler again.
                if (gffCommand.CommandParameter.ProgressEventHandler != null)
                {
                    ExecutingCommandProgress += gffCommand.CommandParameter.ProgressEventHandler;
                    OnExecutingCommandProgress(new LantavoExecutingCommandProgressEventArgs(gffCommand.CommandParameter, 0));
                }

                // Each case casts the parameter with as to the type its Execute method expects.
                // Each Execute method attaches its handlers first and takes a fresh Guid before
                // sending. An unknown type is only traced.
                switch (gffCommand.CommandType)
                {
                    case LantavoGffCommandType.GetFileDetails:
                        ExecuteGetFileDetails(gffCommand.CommandParameter as LantavoGffCommandParameterSizeDetect);
                        break;
                    case LantavoGffCommandType.CreateHistogram:
                        ExecuteCreateHistogram(gffCommand.CommandParameter as LantavoGffCommandParameterHistogram);
                        break;
                    case LantavoGffCommandType.CreatePreview:
                        ExecuteCreatePreview(gffCommand.CommandParameter as LantavoGffCommandParameterPreview);
                        break;
                    case LantavoGffCommandType.CreatePreviewTile:
                        ExecuteCreatePreviewTile(gffCommand.CommandParameter as LantavoGffCommandParameterPreviewTiles);
                        break;
                    case LantavoGffCommandType.MultipagePsSeparation:
                        ExecuteGraphicsEngineCallMultipagePs(gffCommand.CommandParameter as LantavoGffCommandParameterMultipagePsSeparation);
                        break;
                    case LantavoGffCommandType.ScanDither:
                        ExecuteGraphicsEngineCallScanDither(gffCommand.CommandParameter as LantavoGffCommandParameterDither);
                        break;
                    case LantavoGffCommandType.ScanProcessing:
                        ExecuteGraphicsEngineCallScanProcessing(gffCommand.CommandParameter as LantavoGffCommandParameterScanProcessing);
                        break;
                    case LantavoGffCommandType.Scan:
                        ExecuteGraphicsEngineCallScan(gffCommand.CommandParameter as LantavoGffCommandParameterScan);
                        break;
                    case LantavoGffCommandType.Print:
                        ExecutePrint(gffCommand.CommandParameter as LantavoGffCommandParameterPrint);
                        break;
                    case LantavoGffCommandType.ScannerCommand:
                        ExecuteScannerCommand(gffCommand.CommandParameter as LantavoGffCommandParameterScanner);
                        break;
                    case LantavoGffCommandType.SeparatorSheet:
                        ExecuteSeparatorSheetCommand(gffCommand.CommandParameter as LantavoGffCommandParameterSeparatorSheet);
                        break;
                    default:
                        LantavoTracer.TraceError(@"LantavoGraphicsCoreIpc {0} - ExecuteCommand : No Valid Type !", Id);
                        break;
                }
            }
            finally
            {
                _processhandlerlock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Runs for each reply the IPC server delivers and dispatches on the reply's runtime type.
        /// A Guid mismatch is traced, but the reply is still applied to the current command.
        /// CurrentCommand is read once into a local, so every branch works on the same command.
        /// </summary>
        private void HandleClientResponse(object sender, LantavoDataReceivedEventArgs e)
        {
            try
            {
                LantavoIpcCommandBase command = e.Command;

                if (command.Info != _currentCommandGuid)
                {
                    LantavoTracer.TraceError("Ipc Client sent reply with a Guid not matching the current command");
                }

                LantavoGffCommand currentCommand = CurrentCommand;

                if (currentCommand != null)
                {
                    // Refreshed on every reply, so the last value is the time up to the terminal
                    // reply.
                    currentCommand.ExecutionTime = new TimeSpan(DateTime.Now.Ticks - _startTicks);
                }

                switch (command)
                {
                    // Progress, multipage PS page, graphics data, data init, cost tracking and
                    // page detail replies are intermediate. They raise events and leave the
                    // command current.
                    case LantavoIpcReplyProgress replyProgress:
                        {
                            OnExecutingCommandProgress(new LantavoExecutingCommandProgressEventArgs(currentCommand.CommandParameter, replyProgress.Progress));

                            break;
                        }
                    case LantavoIpcReplyMultipagePs replyMultipagePs:
                        {
                            OnExecutingCommandMultipagePs(new LantavoExecutingCommandMultipagePsEventArgs(currentCommand.CommandParameter, replyMultipagePs.PageFilePath, replyMultipagePs.PageIndex));

                            break;
                        }
                    case LantavoIpcReplyGraphicsData imageData:
                        {
                            OnExecutingCommandGraphicsData(new LantavoExecutingCommandGraphicsDataEventArgs(currentCommand.CommandParameter, imageData.GetData(), imageData.EndOfData));

                            break;
                        }
                    case LantavoIpcReplyGraphicsDataInit replyDataInit:
                        {
                            OnExecutingCommandGraphicsDataInit(new LantavoExecutingCommandGraphicsDataInitEventArgs(currentCommand.CommandParameter, replyDataInit.DataFormat));

                            break;
                        }
                    case LantavoIpcReplyCostTrackingData replyCostTracking:
                        {
                            OnExecutingCommandAccounting(new LantavoExecutingCommandCostTrackingEventArgs(currentCommand.CommandParameter, replyCostTracking.CostTrackingData, replyCostTracking.PrintObjectId));

                            break;
                        }
                    // Terminal reply for a scanner command. It raises the status, then a finished
                    // event with a null result, then cleans up without taking the lock.
                    case LantavoIpcReplyScannerStatus replyScannerStatus:
                        {
                            OnScannerStatusReceived(new LantavoScannerStatusEventArgs(replyScannerStatus.ScannerStatus));
                            OnExecutingCommandFinished(new LantavoExecutingCommandEventArgs(currentCommand.CommandParameter, null));

                            UnregisterGffCommand(currentCommand);
                            ResetCoreForNextCommand();

                            break;
                        }
                    case LantavoIpcReplyPrintFinished replyPrintFinished:
                        {
                            // The log file is copied onto the parameter before the finished event,
                            // so handlers can read it.
                            currentCommand.CommandParameter.LogFile = replyPrintFinished.LogFile;
                            OnExecutingCommandFinished(new LantavoExecutingCommandEventArgs(currentCommand.CommandParameter, replyPrintFinished.PrinterReturnInfo));
                            LantavoTracer.TraceInfo(@"Finished GFF call to engine {0} of type {1} taking {2}", Id, currentCommand.CommandType, currentCommand.ExecutionTime);
                            UnregisterGffCommand(currentCommand);
                            ResetCoreForNextCommand();

                            break;
                        }
                    case LantavoIpcReplyHistogramFinished replyHistogramFinished:
                        {
                            currentCommand.CommandParameter.LogFile = replyHistogramFinished.LogFile;
                            OnExecutingCommandFinished(new LantavoExecutingCommandEventArgs(currentCommand.CommandParameter, replyHistogramFinished.Histogram()));
                            LantavoTracer.TraceInfo(@"Finished GFF call to engine {0} of type {1} taking {2}", Id, currentCommand.CommandType, currentCommand.ExecutionTime);
                            UnregisterGffCommand(currentCommand);
                            ResetCoreForNextCommand();

                            break;
                        }
                    case LantavoIpcReplyCommandFinished replyCommandFinished:
                        {
                            // This is null while the init command is in flight, because init is
                            // not a LantavoGffCommand.
                            if (currentCommand != null)
                            {
                                currentCommand.CommandParameter.LogFile = replyCommandFinished.LogFile;
                                LantavoTracer.TraceInfo(@"Finished GFF call to engine {0} of type {1} taking {2}", Id, currentCommand.CommandType, currentCommand.ExecutionTime);
                            }

                            // Lock taken so this completion cannot overlap a dispatch still under
                            // way.
                            _processhandlerlock.EnterWriteLock();

                            try
                            {
                                // Four outcomes: success before init raises CoreInitialized;
                                // success after init raises finished; failure after init raises an
                                // error; failure before init raises CoreFailed. For the init reply
                                // currentCommand is null, so UnregisterGffCommand returns at once
                                // and only the Guid is reset.
                                if (replyCommandFinished.Success)
                                {
                                    if (!Initialized)
                                    {
                                        Initialized = true;
                                        OnCoreInitialized(new EventArgs());
                                    }
                                    else
                                    {
                                        OnExecutingCommandFinished(new LantavoExecutingCommandEventArgs(currentCommand.CommandParameter, null));
                                    }
                                }
                                else
                                {
                                    if (Initialized)
                                    {
                                        OnExecutingCommandError(new LantavoExecutingCommandEventArgs(currentCommand.CommandParameter, new LantavoGffCallFailedException()));
                                    }
                                    else
                                    {
                                        OnCoreFailed(new EventArgs());
                                    }
                                }

                                UnregisterGffCommand(currentCommand);
                                ResetCoreForNextCommand();
                            }
                            finally
                            {
                                _processhandlerlock.ExitWriteLock();
                            }

                            break;
                        }
                    case LantavoIpcReplyError replyError:
                        {
                            _processhandlerlock.EnterWriteLock();
                            try
                            {
                                // The client's own error object becomes the result of the error
                                // event.
                                OnExecutingCommandError(new LantavoExecutingCommandEventArgs(currentCommand.CommandParameter, replyError.Error));

                                UnregisterGffCommand(currentCommand);
                                ResetCoreForNextCommand();
                            }
                            finally
                            {
                                _processhandlerlock.ExitWriteLock();
                            }

                            break;
                        }
                    case LantavoIpcReplyPageDetail replyPageDetail:
                        {
                            // Page details carry the command's Tag, which lets listeners tie each
                            // page to their request.
                            OnSizeDetectPageFinished(new LantavoPageDetailDetectEventArgs(replyPageDetail.PageDetail, replyPageDetail.IndexWithinPageDetails, currentCommand.CommandParameter.Tag));

                            break;
                        }
                    case LantavoIpcReplySizeDetect replySizeDetect:
                        {
                            currentCommand.CommandParameter.LogFile = replySizeDetect.LogFile;
                            LantavoFileDetailDetectEventArgs newEventArgs = new LantavoFileDetailDetectEventArgs(replySizeDetect.FileDetail, currentCommand.CommandParameter.Tag, currentCommand.CommandParameter.LogFile);

                            // An incomplete reply raises SizeDetectInit with the details known so
                            // far and keeps the command current. A complete reply raises
                            // SizeDetectFinished, then ExecutingCommandFinished, then cleans up
                            // under the lock.
                            if (replySizeDetect.Complete)
                            {
                                _processhandlerlock.EnterWriteLock();

                                try
                                {
                                    LantavoTracer.TraceInfo(@"Finished GFF call to engine {0} of type {1} taking {2}", Id, currentCommand.CommandType, currentCommand.ExecutionTime);

                                    OnSizeDetectFinished(newEventArgs);
                                    OnExecutingCommandFinished(new LantavoExecutingCommandEventArgs(currentCommand.CommandParameter, null));

                                    UnregisterGffCommand(currentCommand);
                                    ResetCoreForNextCommand();
                                }
                                finally
                                {
                                    _processhandlerlock.ExitWriteLock();
                                }
                            }
                            else
                            {
                                OnSizeDetectInit(newEventArgs);
                            }

                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and not rethrown. If one is thrown in a terminal branch
                // before ResetCoreForNextCommand, the command stays current and its handlers stay
                // attached. Any lock taken is still released by its finally block.
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Busy is left as it is, so the caller has to clear it after the finished or error event.
        /// </summary>
        private void ResetCoreForNextCommand()
        {
            _currentCommandGuid = Guid.Empty;
            CurrentCommand = null;
        }

        private void HandleClientConnect(object sender, EventArgs e)
        {
            try
            {
                // Guid for the client initialize command
                Guid guid = Guid.NewGuid();
                // CurrentCommand stays null for init; only the Guid marks the request.
                _currentCommandGuid = guid;

                // Path.GetDirectoryName returns an empty string for a bare file name such as
                // client.exe. In that case the application base directory is sent instead.
                string clientPath = Path.GetDirectoryName(LantavoGraphicsEngineFactoryFactory.ClientProcessPath());
                if (string.IsNullOrEmpty(clientPath))
                {
                    clientPath = AppDomain.CurrentDomain.BaseDirectory;
                }

                _ipcServer.SendCommand(new LantavoIpcCommandInit(Id, clientPath, _graphicsEngineDataPath, _graphicsEngineDebugPath, _verbose, _maximumTextRenderSize, _useCheckGamutEx, guid));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Traces as much detail as the args hold. It then fails any command in flight with a
        /// LantavoGffCallFailedException and always raises CoreFailed. CurrentCommand and its
        /// handlers are not cleared here.
        /// </summary>
        private void HandleClientDisconnect(object sender, LantavoIpcErrorEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    LantavoTracer.TraceWarning(@"An IPC client has disconnected, but the EventArgs object is null.");
                }
                else
                {
                    if (e.Error != null)
                    {
                        if (!string.IsNullOrEmpty(e.Error.Message))
                        {
                            LantavoTracer.TraceWarning(@"An IPC client has disconnected. The details are: '{0}'.", e.Error.MessageAndType());
                        }
                        else
                        {
                            LantavoTracer.TraceWarning(@"An IPC client has disconnected. An Error object was returned, but it has no message.");
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning(@"An IPC client has disconnected, but no error object was returned.");
                    }
                }

                if (CurrentCommand != null)
                {
                     OnExecutingCommandError(new LantavoExecutingCommandEventArgs(CurrentCommand.CommandParameter, new LantavoGffCallFailedException()));
                }

                OnCoreFailed(new EventArgs());
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Undoes exactly what DoExecuteCommand and the matching Execute method attached, so each
        /// pairing here must match the subscriptions made there. A null command, as in the init
        /// exchange, is ignored.
        /// </summary>
        private void UnregisterGffCommand(LantavoGffCommand gffCommand)
        {
            if (gffCommand == null)
            {
                return;
            }

            if (gffCommand.CommandParameter.ProgressEventHandler != null)
            {
                ExecutingCommandProgress -= gffCommand.CommandParameter.ProgressEventHandler;
            }

            switch (gffCommand.CommandType)
            {
                // These types attach no handlers of their own beyond progress, so there is nothing
                // more to remove.
                case LantavoGffCommandType.CreatePreviewTile:
                case LantavoGffCommandType.CreateHistogram:
                case LantavoGffCommandType.MultipagePsSeparation:
                case LantavoGffCommandType.ScannerCommand:
                case LantavoGffCommandType.ScanProcessing:
                case LantavoGffCommandType.SeparatorSheet:
                case LantavoGffCommandType.ScanDither:
                    break;
                case LantavoGffCommandType.GetFileDetails:
                    // A parameter of an unexpected type cannot be cleared, which leaves its
                    // handlers attached; it is reported as an error.
                    if (gffCommand.CommandParameter is LantavoGffCommandParameterSizeDetect sizeDetect)
                    {
                        ClearGetFileDetails(sizeDetect);
                    }
                    else
                    {
                        LantavoTracer.TraceError(@"Size detection events could not be unregistered!");
                    }

                    break;
                case LantavoGffCommandType.CreatePreview:
                    if (gffCommand.CommandParameter is LantavoGffCommandParameterPreview createPreview)
                    {
                        ClearCreatePreview(createPreview);
                    }
                    else
                    {
                        LantavoTracer.TraceError(@"Preview generation events could not be unregistered!");
                    }

                    break;
                case LantavoGffCommandType.Scan:
                    if (gffCommand.CommandParameter is LantavoGffCommandParameterScan gffParameterScan)
                    {
                        ClearGraphicsEngineCallScan(gffParameterScan);
                    }
                    else
                    {
                        LantavoTracer.TraceError(@"Scan data events could not be unregistered!");
                    }

                    break;
                case LantavoGffCommandType.Print:
                    if (gffCommand.CommandParameter is LantavoGffCommandParameterPrint gffParameterPrint)
                    {
                        ClearPrint(gffParameterPrint);
                    }
                    else
                    {
                        LantavoTracer.TraceError(@"Printing events could not be unregistered!");
                    }

                    break;
                default:
                    {
                        // The trace text reuses the ExecuteCommand label even though it comes from
                        // unregistering.
                        LantavoTracer.TraceWarning(@"LantavoGraphicsCoreIpc {0} - ExecuteCommand : No Valid Type {1} !", Id, gffCommand.CommandType);
                        break;
                    }
            }
        }

        private void ExecutePrint(LantavoGffCommandParameterPrint command)
        {
            _currentCommandGuid = Guid.NewGuid();
            if (command.CostTrackingEventHandler != null)
            {
                // Cost tracking replies are raised only while the print command is current;
                // ClearPrint removes the handler again.
                ExecutingCommandCostTracking += command.CostTrackingEventHandler;
            }
            
            _ipcServer.SendCommand(new LantavoIpcCommandGffCallPrint(command, _currentCommandGuid));
        }
        private void ClearPrint(LantavoGffCommandParameterPrint command)
        {
            if (command.CostTrackingEventHandler != null)
            {
                ExecutingCommandCostTracking -= command.CostTrackingEventHandler;
            }
        }

        /// <summary>
        /// Scanner, separator sheet, multipage PS, scan processing, dither, preview tile and
        /// histogram requests attach no handlers of their own. They only take a fresh Guid and
        /// send.
        /// </summary>
        private void ExecuteScannerCommand(LantavoGffCommandParameterScanner command)
        {
            _currentCommandGuid = Guid.NewGuid();

            _ipcServer.SendCommand(new LantavoIpcCommandScanner(command, _currentCommandGuid));
        }

        private void ExecuteSeparatorSheetCommand(LantavoGffCommandParameterSeparatorSheet command)
        {
            _currentCommandGuid = Guid.NewGuid();

            _ipcServer.SendCommand(new LantavoIpcCommandSeparatorSheet(command, _currentCommandGuid));
        }

        private void ExecuteGraphicsEngineCallMultipagePs(LantavoGffCommandParameterMultipagePsSeparation command)
        {
            _currentCommandGuid = Guid.NewGuid();

            _ipcServer.SendCommand(new LantavoIpcCommandGffCallMultipagePs(command, _currentCommandGuid));
        }

        private void ExecuteGraphicsEngineCallScanProcessing(LantavoGffCommandParameterScanProcessing command)
        {
            _currentCommandGuid = Guid.NewGuid();

            _ipcServer.SendCommand(new LantavoIpcCommandScanProcessing(command, _currentCommandGuid));
        }

        private void ExecuteGraphicsEngineCallScanDither(LantavoGffCommandParameterDither command)
        {
            _currentCommandGuid = Guid.NewGuid();

            _ipcServer.SendCommand(new LantavoIpcCommandDither(command, _currentCommandGuid));
        }

        private void ExecuteGraphicsEngineCallScan(LantavoGffCommandParameterScan command)
        {
            _currentCommandGuid = Guid.NewGuid();

            // A scan attaches both data handlers whenever they are set, with no size condition.
            if (command.DataInitEventHandler != null)
            {
                ExecutingCommandGraphicsDataInit += command.DataInitEventHandler;
            }

            if (command.DataReceivedEventHandler != null)
            {
                ExecutingCommandGraphicsData += command.DataReceivedEventHandler;
            }

            _ipcServer.SendCommand(new LantavoIpcCommandScan(command, _currentCommandGuid));
        }

        private void ClearGraphicsEngineCallScan(LantavoGffCommandParameterScan command)
        {
            if (command.DataInitEventHandler != null)
            {
                ExecutingCommandGraphicsDataInit -= command.DataInitEventHandler;
            }

            if (command.DataReceivedEventHandler != null)
            {
                ExecutingCommandGraphicsData -= command.DataReceivedEventHandler;
            }
        }

        private void ExecuteCreatePreview(LantavoGffCommandParameterPreview command)
        {
            _currentCommandGuid = Guid.NewGuid();

            // The data handlers are attached only when GraphicsDataWidth is above 0. With a width
            // of 0, neither is attached, and ClearCreatePreview also removes nothing. Width must
            // therefore not change while the command runs.
            if (command.GraphicsDataWidth > 0)
            {
                if (command.DataReceivedEventHandler != null)
                {
                    ExecutingCommandGraphicsData += command.DataReceivedEventHandler;
                }

                if (command.DataInitEventHandler != null)
                {
                    ExecutingCommandGraphicsDataInit += command.DataInitEventHandler;
                }
            }

            _ipcServer.SendCommand(new LantavoIpcCommandPreview(command, _currentCommandGuid));
        }
        private void ClearCreatePreview(LantavoGffCommandParameterPreview command)
        {
            // Repeats the width test of ExecuteCreatePreview, so that removal matches what was
            // attached.
            if (command.GraphicsDataWidth > 0)
            {
                if (command.DataReceivedEventHandler != null)
                {
                    ExecutingCommandGraphicsData -= command.DataReceivedEventHandler;
                }

                if (command.DataInitEventHandler != null)
                {
                    ExecutingCommandGraphicsDataInit -= command.DataInitEventHandler;
                }
            }
        }

        private void ExecuteCreatePreviewTile(LantavoGffCommandParameterPreviewTiles command)
        {
            _currentCommandGuid = Guid.NewGuid();

            _ipcServer.SendCommand(new LantavoIpcCommandPreviewTile(command, _currentCommandGuid));
        }

        private void ExecuteCreateHistogram(LantavoGffCommandParameterHistogram command)
        {
            _currentCommandGuid = Guid.NewGuid();

            _ipcServer.SendCommand(new LantavoIpcCommandHistogram(command, _currentCommandGuid));
        }

        private void ExecuteGetFileDetails(LantavoGffCommandParameterSizeDetect command)
        {
            _currentCommandGuid = Guid.NewGuid();

            // The three size detection handlers are attached individually, and ClearGetFileDetails
            // removes each set handler again.
            if (command.SizeDetectInitEventHandler != null)
            {
                SizeDetectInit += command.SizeDetectInitEventHandler;
            }

            if (command.SizeDetectFinishedEventHandler != null)
            {
                SizeDetectFinished += command.SizeDetectFinishedEventHandler;
            }
    
            if (command.SizeDetectPageFinishedEventHandler != null)
            {
                SizeDetectPageFinished += command.SizeDetectPageFinishedEventHandler;
            }

            _ipcServer.SendCommand(new LantavoIpcCommandSizeDetect(command, _currentCommandGuid));
        }

        private void ClearGetFileDetails(LantavoGffCommandParameterSizeDetect command)
        {
            if (command.SizeDetectInitEventHandler != null)
            {
                SizeDetectInit -= command.SizeDetectInitEventHandler;
            }
            if (command.SizeDetectFinishedEventHandler != null)
            {
                SizeDetectFinished -= command.SizeDetectFinishedEventHandler;
            }
            if (command.SizeDetectPageFinishedEventHandler != null)
            {
                SizeDetectPageFinished -= command.SizeDetectPageFinishedEventHandler;
            }
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // A core that fails while this thread holds the lock (a send that finds the
                    // worker gone, a failed init reply) is disposed from within it. Disposing a held
                    // lock throws and would leave the server and its pipe name taken, so the lock is
                    // then left to the collector.
                    if (!_processhandlerlock.IsWriteLockHeld)
                    {
                        _processhandlerlock.Dispose();
                    }

                    // The handlers are removed before the server is disposed, so the server is no
                    // longer wired to this instance.
                    if (_ipcServer != null)
                    {
                        _ipcServer.DataReceived -= HandleClientResponse;
                        _ipcServer.ClientConnected -= HandleClientConnect;
                        _ipcServer.ConnectionFailed -= HandleClientDisconnect;
                        _ipcServer.Dispose();
                    }
                }

                // Marked disposed in both modes; any later call does nothing.
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            // Dispose(true) has already released everything, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
