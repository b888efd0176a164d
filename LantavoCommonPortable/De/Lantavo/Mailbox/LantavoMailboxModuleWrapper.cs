using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace De.Lantavo.Mailbox
{
    /// <summary>
    /// Holds an interface for mailbox methods. Has a wrapper version for every method that adds every
    /// mailbox request to a blocking queue. This ensures a sequential processing of the mailbox methods.
    /// </summary>
    public sealed class LantavoMailboxModuleWrapper : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The number of attempts per backend call. With the 1000 ms delay below, a call that fails
        /// every time spends about 10 s in delays.
        /// </summary>
        private const int _RetryCounterInitial = 10;
        private const int _RetryCounterDelayInMilliseconds = 1000;
        private const int _WaitOnTaskToCompleteInMilliseconds = 1000;
        private readonly ILantavoServerMailboxModule _mailboxModule;
        private readonly Action<Guid, LantavoMailboxRequest, Uri> _authenticationNeededAction;
        private readonly Action<LantavoMailboxInfo, bool> _updateMailboxCallback;
        /// <summary>
        /// Holds unstarted tasks, which the consumer starts one at a time in the order they were
        /// added.
        /// </summary>
        private readonly BlockingCollection<Task> _requestQueue;
        private readonly CancellationTokenSource _consumerCancellationToken;
        private Task _consumerTask;
        /// <summary>
        /// A single event is shared by all requests. This works because the consumer runs one
        /// request at a time, so at most one sign-in wait is ever pending.
        /// </summary>
        private readonly ManualResetEventSlim _resetEvent;
        private readonly int _mailboxAuthenticationTimer;
        public const string IsBusyPropertyName = nameof(IsBusy);
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // PropertyChanged is raised only on an actual change.
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(IsBusyPropertyName);
            }
        }

        private bool _disposed;

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMailboxModuleWrapper"/> class.
        /// </summary>
        /// <param name="mailboxModule">The mailbox module. Must not be null.</param>
        /// <param name="authenticationNeededAction">The action that is executed if authentication is needed.</param>
        /// <param name="updateMailboxCallback">The callback handler that allows the mailbox module wrapper to update the mailbox information.</param>
        /// <param name="mailboxAuthenticationTimer">The waiting time in milliseconds for authentication.</param>
        /// <exception cref="ArgumentNullException"><paramref name="mailboxModule" /> must not be <c>null</c>.</exception>
        public LantavoMailboxModuleWrapper(ILantavoServerMailboxModule mailboxModule,
                                       Action<Guid, LantavoMailboxRequest, Uri> authenticationNeededAction,
                                       Action<LantavoMailboxInfo, bool> updateMailboxCallback,
                                       int mailboxAuthenticationTimer)
        {
            _mailboxModule = mailboxModule ?? throw new ArgumentNullException(nameof(mailboxModule));
            _authenticationNeededAction = authenticationNeededAction;
            _updateMailboxCallback = updateMailboxCallback;
            _requestQueue = new BlockingCollection<Task>();
            _resetEvent = new ManualResetEventSlim();
            _mailboxAuthenticationTimer = mailboxAuthenticationTimer;
            // The handlers stay subscribed for the wrapper's lifetime, and Dispose removes both.
            _mailboxModule.DownloadFinished += MailboxModule_DownloadFinished;
            _mailboxModule.UploadFinished += MailboxModule_UploadFinished;
            // This must exist before StartConsumer, which reads its Token.
            _consumerCancellationToken = new CancellationTokenSource();
            // The consumer starts at once, so requests can be queued as soon as construction
            // returns.
            StartConsumer();
        }

        #endregion ctor

        #region Public Methods

        /// <summary>
        /// Initializes this mailbox module.
        /// </summary>
        public void Initialize()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            _mailboxModule.Initialize();
        }

        /// <summary>
        /// Updates the <see cref="LantavoMailboxInfo"/> of this mailbox module using the specified value.
        /// </summary>
        /// <param name="mailbox">The new mailbox information.</param>
        /// <param name="ignoreId">if set to <c>true</c> [ignore identifier].</param>
        public void UpdateMailboxInfo(LantavoMailboxInfo mailbox, bool ignoreId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // This is applied to the MailboxInfo object the module already holds, and no new
            // instance is assigned. Like Initialize, SetUseSecureFileShredding and
            // GetServerFullPath, it runs on the caller's thread outside the queue, so it can
            // overlap a queued request.
            _mailboxModule.MailboxInfo.CopyContentFrom(mailbox, ignoreId: ignoreId);
        }

        /// <summary>
        /// Sets a value indicating whether the <see cref="ILantavoServerMailboxModule.UseSecureFileShredding"/> property.
        /// </summary>
        /// <param name="useSecureFileShredding">True if to set property to <c>true</c>; False to set it to <c>false</c>.</param>
        public void SetUseSecureFileShredding(bool useSecureFileShredding)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            _mailboxModule.UseSecureFileShredding = useSecureFileShredding;
        }

        /// <summary>
        /// Gets the mailbox module root asynchronously.
        /// </summary>
        /// <param name="clientId">Gets the client identifier.</param>
        /// <returns>A task that represents the asynchronous operation. The <see cref="Task.Result"/> property of it contains
        /// the requested root object.</returns>
        public Task<LantavoMailboxObject> GetRootAsync(Guid clientId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var result = new Task<LantavoMailboxObject>(() =>
            {
                LantavoMailboxObject root = null;
                // This is set by any failed attempt, so the success trace below is written only
                // when the first attempt succeeds. Example: attempt 1 throws and attempt 2 returns
                // a root; the root is returned without the trace.
                var exception = false;
                var retryCounter = _RetryCounterInitial;
                while (retryCounter-- > 0)
                {
                    try
                    {
                        root = _mailboxModule.GetRoot(clientId);
                    }
                    catch (InvalidOperationException e)
                    {
                        exception = true;
                        LantavoTracer.TraceExceptionMessageAndType(e,
                            "GetRoot process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                            RetrieveMailboxInfo().Id,
                            RetrieveMailboxInfo().DisplayName);
                        // This blocks the consumer thread for 1000 ms. After 10 failed attempts,
                        // root is still null and null is returned.
                        Task.Delay(_RetryCounterDelayInMilliseconds).Wait();
                        continue;
                    }
                    break;
                }
                if (!exception)
                {
                    LantavoTracer.TraceInfo("calling GetRoot() succeeded");
                }
                return root;
            });
            _requestQueue.Add(result);
            return result;
        }

        /// <summary>
        /// Gets the parent mailbox object of the source mailbox frontend file info asynchronously.
        /// </summary>
        /// <param name="sourceFileInfoBasic">The source mailbox frontend file info. Must not be <c>null</c>.</param>
        /// <param name="clientId">ID of the Client that calls this method.</param>
        /// <param name="request">The mailbox request used to communicate with the mailbox.</param>
        /// <returns>A task that represents the asynchronous operation. The <see cref="Task.Result"/> property of it contains
        /// the requested parent object.</returns>
        public Task<LantavoGetParentResult> GetParentAsync(ILantavoFileInfoBasic sourceFileInfoBasic, Guid clientId, LantavoMailboxRequest request)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var result = new Task<LantavoGetParentResult>(() =>
            {
                var task = DoGetParentAsync(sourceFileInfoBasic, clientId, request);
                // The inner task is waited on synchronously. This keeps the queued task, and with
                // it the consumer, busy until the whole operation has finished, including any
                // sign-in wait.
                task.Wait();
                return task.Result;
            });
            _requestQueue.Add(result);
            return result;
        }

        /// <summary>
        /// Gets the children of the source mailbox frontend file info asynchronously.
        /// </summary>
        /// <param name="sourceFileInfoBasic">The source mailbox frontend file info. Must not be <c>null</c>.</param>
        /// <param name="clientId">Gets the client identifier.</param>
        /// <param name="request">The mailbox request used to communicate with the mailbox.</param>
        /// <returns>A task that represents the asynchronous operation. The <see cref="Task.Result"/> property of it contains
        /// the requested children objects.</returns>
        public Task<LantavoGetChildrenResult> GetChildrenAsync(ILantavoFileInfoBasic sourceFileInfoBasic, Guid clientId, LantavoMailboxRequest request)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var result = new Task<LantavoGetChildrenResult>(() =>
            {
                var task = DoGetChildrenAsync(sourceFileInfoBasic, clientId, request);
                task.Wait();
                return task.Result;
            });
            _requestQueue.Add(result);
            return result;
        }

        /// <summary>
        /// Finishes the authentication and stores the received secret and token.
        /// </summary>
        /// <param name="requestId">The identifier of the request.</param>
        /// <param name="authorizationCode">The authorization code.</param>
        /// <param name="canceled">if set to <c>true</c> the authentication was canceled.</param>
        public void FinishAuthentication(Guid requestId, string authorizationCode, bool canceled)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // This is not queued because the consumer thread is blocked on _resetEvent inside a
            // queued request. It must run on the caller's thread to release that wait.
            Tuple<bool, string, string> login = null;
            try
            {
                login = _mailboxModule.FinishAuthentication(requestId, authorizationCode, canceled);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e,
                    "FinishAuthentication process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                    RetrieveMailboxInfo().Id,
                    RetrieveMailboxInfo().DisplayName);
            }
            // On success the returned secret and token are stored. On failure, cancellation or an
            // exception, empty strings are stored instead. Both branches set the event, so a
            // waiting request always wakes before its timer runs out.
            if (login != null && login.Item1)
            {
                SaveSecretAndToken(login.Item2, login.Item3);
                _resetEvent.Set();
            }
            else
            {
                SaveSecretAndToken(string.Empty, string.Empty);
                _resetEvent.Set();
            }
        }

        /// <summary>
        /// This queues the download of a specified file to a specified destination.
        /// </summary>
        /// <param name="mailboxRequest">The kind of operation provided in this object is always only a metadata operation.</param>
        /// <param name="interactionId">
        /// The interaction id. Set to <code>null</code> if this request is not a part of an interaction.
        /// </param>
        /// <param name="callbackProcessTransferNeeded">
        /// The action that will be executed as soon as the data transfer has been canceled or completed.
        /// </param>
        public void DownloadFile(LantavoMailboxRequest mailboxRequest, Guid? interactionId, Action<bool> callbackProcessTransferNeeded)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // No task is returned, so the caller cannot await this request.
            // callbackProcessTransferNeeded is passed to the module unchanged.
            var result = new Task(() => { _mailboxModule.DownloadFile(mailboxRequest, interactionId, callbackProcessTransferNeeded); });
            _requestQueue.Add(result);
        }

        /// <summary>
        /// This uploads a specified file to a destination specified in the given mailbox request.
        /// </summary>
        /// <param name="mailboxRequest">The kind of operation provided in this object is always only a metadata operation.</param>
        public void UploadFile(LantavoMailboxRequest mailboxRequest)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var result = new Task(() => { _mailboxModule.UploadFile(mailboxRequest); });
            _requestQueue.Add(result);
        }

        /// <summary>
        /// Executes a check connection request asynchronously.
        /// </summary>
        /// <param name="clientId">ID of the Client that calls this method.</param>
        /// <param name="request">The mailbox request used to test the connection.</param>
        /// <returns>A task that represents the asynchronous operation. The <see cref="Task.Result"/> property of it contains
        /// the <see cref="LantavoTestConnectionResult"/> object that represents the result of the operation.</returns>
        public Task<LantavoTestConnectionResult> TestConnectionAsync(Guid clientId, LantavoMailboxRequest request)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The check runs before queuing, so a null request fails on the caller's thread
            // instead of inside the consumer. GetParentAsync and GetChildrenAsync have no such
            // check. There, reading request.RequestId throws inside the retry loop and is retried
            // like any other exception, ending in NonSpecificError.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            var result = new Task<LantavoTestConnectionResult>(() =>
            {
                var task = DoTestTestConnectionAsync(clientId, request);
                task.Wait();
                return task.Result;
            });
            _requestQueue.Add(result);
            return result;
        }

        /// <summary>
        /// Gets the upload configuration asynchronously.
        /// </summary>
        /// <param name="fileDestinationFolder">The folder where to upload the file to.</param>
        /// <param name="fileName">The file name to save on server without the file type extension.</param>
        /// <param name="outputFileTypeExtension">The output file type extension.</param>
        /// <param name="doIncrementFileName">
        /// If set to <c>true</c>, the transfer module will increment the provided file name if the server computer
        /// already has a file with the same name. Does nothing while in offline mode.
        /// </param>
        /// <returns>
        /// A task that represents the asynchronous operation. The <see cref="Task.Result"/> property of it contains the result of
        /// this operation. This is later used to call <see cref="UploadFile"/> or <see cref="DownloadFile"/>.
        /// </returns>
        public Task<LantavoMailboxUploadHelper> PrepareFileUploadAsync(string fileDestinationFolder, string fileName,
                                                                   string outputFileTypeExtension, bool doIncrementFileName)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var result = new Task<LantavoMailboxUploadHelper>(() =>
            {
                try
                {
                    return _mailboxModule.PrepareFileUpload(fileDestinationFolder, fileName, outputFileTypeExtension, doIncrementFileName);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceException(e);
                }
                return null;
            });
            _requestQueue.Add(result);
            return result;
        }

        /// <summary>
        /// Gets the server's full name of the specified file.
        /// </summary>
        /// <param name="sourceFileInfoBasic">The source file information. Must not be <c>null</c>.</param>
        /// <returns>
        /// The full name of the file on the server, depending on the <see cref="LantavoMailboxInfo.Host"/> property of
        /// the given <see cref="LantavoMailboxInfo"/> object.
        /// </returns>
        public string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return _mailboxModule.GetServerFullPath(sourceFileInfoBasic);
        }

        /// <summary>
        /// Empties this mailbox asynchronously.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task EmptyMailboxAsync()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The module method is the task body, so an exception it throws faults the returned
            // task.
            var result = new Task(_mailboxModule.EmptyMailbox);
            _requestQueue.Add(result);
            return result;
        }

        /// <summary>
        /// Deletes this mailbox asynchronously.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public Task DeleteMailboxAsync()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            var result = new Task(_mailboxModule.DeleteMailbox);
            _requestQueue.Add(result);
            return result;
        }

        /// <summary>
        /// Zips the mailbox asynchronously.
        /// </summary>
        /// <param name="destinationArchiveName">The name of the to be created zip file.</param>
        /// <returns>
        /// A task that represents the asynchronous operation. The <see cref="Task.Result"/> property of it contains the
        /// result of this operation: <c>True</c> if zipping the mailbox was successful; Otherwise, <c>false</c>.
        /// </returns>
        public Task<bool> ZipMailboxAsync(string destinationArchiveName)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The Boolean from ZipMailbox becomes the task result unchanged. An exception faults
            // the task instead of yielding false.
            var result = new Task<bool>(() => _mailboxModule.ZipMailbox(destinationArchiveName));
            _requestQueue.Add(result);
            return result;
        }

        /// <summary>
        /// Gets the current mailbox info of this mailbox module.
        /// </summary>
        /// <returns>The current mailbox.</returns>
        public LantavoMailboxInfo RetrieveMailboxInfo()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The module's own object is returned, so changes made to it by the caller or by a
            // running request are visible through it.
            return _mailboxModule.MailboxInfo;
        }

        /// <summary>
        /// Gets the test path result information of path object in request asynchronously.
        /// </summary>
        /// <param name="clientId">ID of the Client that calls this method.</param>
        /// <param name="request">The mailbox request used to test the path.</param>
        /// <returns>A task that represents the asynchronous operation. The <see cref="Task.Result"/> property of it contains
        /// the result object <see cref="LantavoPathTestResult"/>.</returns>
        [SuppressMessage("Usage", "CC0004", Justification = "Result is return in all cases: Resuslt = DoTestTestPathAsync(clientId, request)")]
        public Task<LantavoPathTestResult> TestPathAsync(Guid clientId, LantavoMailboxRequest request)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            var result = new Task<LantavoPathTestResult>(() =>
            {
                var task = DoTestPathAsync(clientId, request);
                task.Wait();
                return task.Result;
            });
            _requestQueue.Add(result);
            return result;
        }

        #endregion Public Methods

        #region Events

        /// <summary>
        /// Occurs as soon as a mailbox finished a download process.
        /// </summary>
        public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

        /// <summary>
        /// Raises the <see cref="E:DownloadFinished" /> event.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="successful"></param>
        private void OnDownloadFinished(LantavoMailboxRequest request, bool successful)
        {
            DownloadFinished.Raise(this, new LantavoDownloadFinishedEventArgs(request, successful));
        }

        /// <summary>
        /// Occurs as soon as a mailbox finished an upload process.
        /// </summary>
        public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

        /// <summary>
        /// Raises the <see cref="E:UploadFinished" /> event.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="successful"></param>
        private void OnUploadFinished(LantavoMailboxRequest request, bool successful)
        {
            UploadFinished.Raise(this, new LantavoUploadFinishedEventArgs(request, successful));
        }

        private void MailboxModule_UploadFinished(object sender, LantavoUploadFinishedEventArgs e)
        {
            try
            {
                // A failed transfer clears LogonOk before subscribers are told. This handler runs
                // on whatever thread the module raises the event from, outside the queue.
                // Exceptions from the status update or from subscribers are traced and swallowed,
                // so they do not return into the module.
                if (!e.Successful)
                {
                    SaveAuthenticatedStatus(false);
                }
                OnUploadFinished(e.Request, e.Successful);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void MailboxModule_DownloadFinished(object sender, LantavoDownloadFinishedEventArgs e)
        {
            try
            {
                // This follows the same rule as the upload handler: a failed download clears
                // LogonOk first, and exceptions stay here.
                if (!e.Successful)
                {
                    SaveAuthenticatedStatus(false);
                }
                OnDownloadFinished(e.Request, e.Successful);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        #endregion Events

        #region Private helpers

        private async Task<LantavoGetParentResult> DoGetParentAsync(ILantavoFileInfoBasic sourceFileInfoBasic, Guid clientId, LantavoMailboxRequest request)
        {
            LantavoGetParentResult result = null;
            Tuple<LantavoMailboxObject, Uri, LantavoMailboxError> backendResult = null;
            Exception exception = null;
            var exceptionOccurred = false;
            var retryCounter = _RetryCounterInitial;
            // A starting value of 10 gives 10 attempts. Each failed attempt waits 1000 ms, so a
            // call that fails every time spends about 10 s in delays while the queue waits.
            while (retryCounter-- > 0)
            {
                try
                {
                    // This is cleared on every attempt, so only an exception from the final
                    // attempt makes the method return an error. A later success discards earlier
                    // exceptions.
                    exception = null;
                    backendResult = _mailboxModule.GetParent(sourceFileInfoBasic, request.RequestId);
                    // Errors of the three listed types end the loop at once and are handled below,
                    // and so does a null error. Any other error is retried after a delay. If all
                    // 10 attempts return such an error, the last tuple is kept and passed on as
                    // the result.
                    if (backendResult.Item3 != null &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.NonSpecificConnectionError &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.AuthenticateFailedOAuth &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.AuthenticateFailedCredentials)
                    {
                        exceptionOccurred = true;
                        await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                        continue;
                    }
                    break;
                }
                catch (Exception e)
                {
                    exception = e;
                    exceptionOccurred = true;
                    LantavoTracer.TraceExceptionMessageAndType(e,
                        "GetParent process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                        RetrieveMailboxInfo().Id,
                        RetrieveMailboxInfo().DisplayName);
                    await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                }
            }
            if (exception != null)
            {
                return new LantavoGetParentResult(null, new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificError, exception.Message, RetrieveMailboxInfo().Id));
            }
            if (exceptionOccurred)
            {
                LantavoTracer.TraceInfo("calling DoGetParentAsync() failed");
            }
            // Past the exception check, the last attempt returned normally and backendResult holds
            // its tuple. A non-null Item2 is the address handed to the sign-in action. After
            // sign-in, the backend is called once more without retries.
            if (backendResult.Item2 != null)
            {
                _authenticationNeededAction(clientId, request, backendResult.Item2);
                // The event is cleared after the sign-in action has been invoked. A
                // FinishAuthentication that completes inside that action has its signal cleared
                // here, so the answer must come from another thread after this point.
                _resetEvent.Reset();
                // The consumer thread blocks here, so no other queued request runs while the user
                // signs in. IsSet only means that FinishAuthentication answered within
                // _mailboxAuthenticationTimer milliseconds. It sets the event on success and on
                // failure alike, so the call below has to find out from the backend whether
                // sign-in worked. A timer of -1 waits without limit, and 0 does not wait at all.
                _resetEvent.Wait(_mailboxAuthenticationTimer);
                if (_resetEvent.IsSet)
                {
                    try
                    {
                        backendResult = _mailboxModule.GetParent(sourceFileInfoBasic, request.RequestId);
                    }
                    catch (Exception e)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(e,
                            "GetParent process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                            RetrieveMailboxInfo().Id,
                            RetrieveMailboxInfo().DisplayName);
                        return new LantavoGetParentResult(null, new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificError, e.Message, RetrieveMailboxInfo().Id));
                    }
                    // Still needing sign-in after authentication, so no object is returned, only
                    // the backend error.
                    if (backendResult.Item2 != null)
                    {
                        result = new LantavoGetParentResult(null, backendResult.Item3);
                    }
                    else
                    {
                        result = new LantavoGetParentResult(backendResult.Item1, backendResult.Item3);
                    }
                }
                else
                {
                    // There was no answer within the timer, so AuthenticationTimedOut is reported
                    // with an empty message.
                    result = new LantavoGetParentResult(null, new LantavoMailboxError(LantavoMailboxErrorType.AuthenticationTimedOut, string.Empty, RetrieveMailboxInfo().Id));
                }
            }
            else
            {
                result = new LantavoGetParentResult(backendResult.Item1, backendResult.Item3);
            }
            SaveAuthenticatedStatus(result.Error == null);
            return result;
        }

        [SuppressMessage("Usage", "CC0004", Justification = "Result is return in all cases: Resuslt = DoTestTestPathAsync(clientId, request)")]
        private async Task<LantavoPathTestResult> DoTestPathAsync(Guid clientId, LantavoMailboxRequest request)
        {
            LantavoPathTestResult result = null;
            Tuple<bool, string, Uri, LantavoMailboxError, string, string, int> backendResult = null;
            Exception exception = null;
            var exceptionOccurred = false;
            var retryCounter = _RetryCounterInitial;
            while (retryCounter-- > 0)
            {
                try
                {
                    exception = null;
                    backendResult = _mailboxModule.TestPath(request);
                    // The same rule applies as in DoGetParentAsync, but the error is in Item4 and
                    // the sign-in address is in Item3.
                    if (backendResult.Item4 != null &&
                        backendResult.Item4.ErrorType != LantavoMailboxErrorType.NonSpecificConnectionError &&
                        backendResult.Item4.ErrorType != LantavoMailboxErrorType.AuthenticateFailedOAuth &&
                        backendResult.Item4.ErrorType != LantavoMailboxErrorType.AuthenticateFailedCredentials)
                    {
                        exceptionOccurred = true;
                        await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                        continue;
                    }
                    break;
                }
                catch (InvalidOperationException e)
                {
                    exception = e;
                    exceptionOccurred = true;
                    LantavoTracer.TraceExceptionMessageAndType(e,
                        "TestPath process for the Mailbox '{1}' with the Id {0} ended with an invalid operation exception.",
                        RetrieveMailboxInfo().Id,
                        RetrieveMailboxInfo().DisplayName);
                    await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    exception = e;
                    exceptionOccurred = true;
                    LantavoTracer.TraceExceptionMessageAndType(e,
                        "TestPath process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                        RetrieveMailboxInfo().Id,
                        RetrieveMailboxInfo().DisplayName);
                    await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                }
            }
            if (exception != null)
            {
                // An InvalidOperationException from the final attempt maps to the InvalidOperation
                // error type. Every other exception maps to NonSpecificError. Both results carry
                // false, empty strings and 0.
                return exception is InvalidOperationException
                    ? new LantavoPathTestResult(false, string.Empty, new LantavoMailboxError(LantavoMailboxErrorType.InvalidOperation, exception.Message,
                        RetrieveMailboxInfo().Id), string.Empty, string.Empty, 0)
                    : new LantavoPathTestResult(false, string.Empty, new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificError, exception.Message,
                        RetrieveMailboxInfo().Id), string.Empty, string.Empty, 0);
            }
            if (exceptionOccurred)
            {
                LantavoTracer.TraceInfo("calling DoTestPathAsync() failed");
            }
            if (backendResult.Item3 != null)
            {
                _authenticationNeededAction(clientId, request, backendResult.Item3);
                _resetEvent.Reset();
                _resetEvent.Wait(_mailboxAuthenticationTimer);
                if (_resetEvent.IsSet)
                {
                    try
                    {
                        backendResult = _mailboxModule.TestPath(request);
                    }
                    catch (InvalidOperationException e)
                    {
                        return new LantavoPathTestResult(false, string.Empty, new LantavoMailboxError(LantavoMailboxErrorType.InvalidOperation, e.Message,
                            RetrieveMailboxInfo().Id), string.Empty, string.Empty, 0);
                    }
                    catch (Exception e)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(e,
                            "TestPath process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                            RetrieveMailboxInfo().Id,
                            RetrieveMailboxInfo().DisplayName);
                        return new LantavoPathTestResult(false, string.Empty, new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificError, e.Message,
                            RetrieveMailboxInfo().Id), string.Empty, string.Empty, 0);
                    }
                    if (backendResult.Item3 != null)
                    {
                        result = new LantavoPathTestResult(false, string.Empty, backendResult.Item4, string.Empty, string.Empty, 0);
                    }
                    else
                    {
                        result = new LantavoPathTestResult(backendResult.Item1, backendResult.Item2, backendResult.Item4, backendResult.Item5, backendResult.Item6, backendResult.Item7);
                    }
                }
                else
                {
                    result = new LantavoPathTestResult(false, string.Empty, new LantavoMailboxError(LantavoMailboxErrorType.AuthenticationTimedOut, string.Empty, RetrieveMailboxInfo().Id), string.Empty, string.Empty, 0);
                }
            }
            else
            {
                result = new LantavoPathTestResult(backendResult.Item1, backendResult.Item2, backendResult.Item4, backendResult.Item5, backendResult.Item6, backendResult.Item7);
            }

            // Logon status follows whether the last backend tuple held an error, not the Boolean
            // in Item1. On the timeout path this is still the tuple from before the sign-in
            // request.
            SaveAuthenticatedStatus(backendResult.Item4 == null);
            return result;
        }

        private async Task<LantavoTestConnectionResult> DoTestTestConnectionAsync(Guid clientId, LantavoMailboxRequest request)
        {
            LantavoTestConnectionResult result = null;
            Tuple<bool, Uri, LantavoMailboxError> backendResult = null;
            Exception exception = null;
            var exceptionOccurred = false;
            var retryCounter = _RetryCounterInitial;
            while (retryCounter-- > 0)
            {
                try
                {
                    exception = null;
                    backendResult = _mailboxModule.TestConnection(request);
                    if (backendResult.Item3 != null &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.NonSpecificConnectionError &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.AuthenticateFailedOAuth &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.AuthenticateFailedCredentials)
                    {
                        exceptionOccurred = true;
                        await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                        continue;
                    }
                    break;
                }
                catch (Exception e)
                {
                    exception = e;
                    exceptionOccurred = true;
                    LantavoTracer.TraceException(e);
                    LantavoTracer.TraceExceptionMessageAndType(e,
                        "TestConnection process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                        RetrieveMailboxInfo().Id,
                        RetrieveMailboxInfo().DisplayName);
                    await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                }
            }
            if (exception != null)
            {
                return new LantavoTestConnectionResult(false, new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificError, exception.Message, RetrieveMailboxInfo().Id));
            }
            if (exceptionOccurred)
            {
                LantavoTracer.TraceInfo("calling DoTestTestConnectionAsync() failed");
            }
            if (backendResult.Item2 != null)
            {
                _authenticationNeededAction(clientId, request, backendResult.Item2);
                _resetEvent.Reset();
                _resetEvent.Wait(_mailboxAuthenticationTimer);
                if (_resetEvent.IsSet)
                {
                    try
                    {
                        backendResult = _mailboxModule.TestConnection(request);
                    }
                    catch (Exception e)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(e,
                            "TestConnection process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                            RetrieveMailboxInfo().Id,
                            RetrieveMailboxInfo().DisplayName);
                        return new LantavoTestConnectionResult(false, new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificError, e.Message, RetrieveMailboxInfo().Id));
                    }
                    if (backendResult.Item2 != null)
                    {
                        result = new LantavoTestConnectionResult(false, backendResult.Item3);
                    }
                    else
                    {
                        result = new LantavoTestConnectionResult(backendResult.Item1, backendResult.Item3);
                    }
                }
                else
                {
                    result = new LantavoTestConnectionResult(false, new LantavoMailboxError(LantavoMailboxErrorType.AuthenticationTimedOut, string.Empty, RetrieveMailboxInfo().Id));
                }
            }
            else
            {
                result = new LantavoTestConnectionResult(backendResult.Item1, backendResult.Item3);
            }
            // Logon status follows ConnectionAttemptSuccessful, so a timed-out attempt, or one
            // still needing sign-in, clears LogonOk.
            SaveAuthenticatedStatus(result.ConnectionAttemptSuccessful);
            return result;
        }

        private async Task<LantavoGetChildrenResult> DoGetChildrenAsync(ILantavoFileInfoBasic sourceFileInfoBasic, Guid clientId, LantavoMailboxRequest request)
        {
            LantavoGetChildrenResult result = null;
            Tuple<System.Collections.Generic.IEnumerable<LantavoMailboxObject>, Uri, LantavoMailboxError> backendResult = null;
            Exception exception = null;
            var exceptionOccurred = false;
            var retryCounter = _RetryCounterInitial;
            while (retryCounter-- > 0)
            {
                try
                {
                    exception = null;
                    backendResult = _mailboxModule.GetChildren(sourceFileInfoBasic, request.RequestId);
                    if (backendResult.Item3 != null &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.NonSpecificConnectionError &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.AuthenticateFailedOAuth &&
                        backendResult.Item3.ErrorType != LantavoMailboxErrorType.AuthenticateFailedCredentials)
                    {
                        exceptionOccurred = true;
                        await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                        continue;
                    }
                    break;
                }
                catch (Exception e)
                {
                    exception = e;
                    exceptionOccurred = true;
                    LantavoTracer.TraceExceptionMessageAndType(e,
                        "GetChildren process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                        RetrieveMailboxInfo().Id,
                        RetrieveMailboxInfo().DisplayName);
                    await Task.Delay(_RetryCounterDelayInMilliseconds).ConfigureAwait(true);
                }
            }
            if (exception != null)
            {
                return new LantavoGetChildrenResult(null, new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificError, exception.Message, RetrieveMailboxInfo().Id));
            }

            if (exceptionOccurred)
            {
                LantavoTracer.TraceInfo("calling GetChildren() failed");
            }
            if (backendResult.Item2 != null)
            {
                _authenticationNeededAction(clientId, request, backendResult.Item2);
                _resetEvent.Reset();
                _resetEvent.Wait(_mailboxAuthenticationTimer);
                if (_resetEvent.IsSet)
                {
                    try
                    {
                        backendResult = _mailboxModule.GetChildren(sourceFileInfoBasic, request.RequestId);
                    }
                    catch (Exception e)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(e,
                            "GetChildren process for the Mailbox '{1}' with the Id {0} ended with an exception.",
                            RetrieveMailboxInfo().Id,
                            RetrieveMailboxInfo().DisplayName);
                        return new LantavoGetChildrenResult(null, new LantavoMailboxError(LantavoMailboxErrorType.NonSpecificError, e.Message, RetrieveMailboxInfo().Id));
                    }
                    if (backendResult.Item2 != null)
                    {
                        result = new LantavoGetChildrenResult(null, backendResult.Item3);
                    }
                    else
                    {
                        result = new LantavoGetChildrenResult(backendResult.Item1, backendResult.Item3);
                    }
                }
                else
                {
                    result = new LantavoGetChildrenResult(null, new LantavoMailboxError(LantavoMailboxErrorType.AuthenticationTimedOut, string.Empty, RetrieveMailboxInfo().Id));
                }
            }
            else
            {
                result = new LantavoGetChildrenResult(backendResult.Item1, backendResult.Item3);
            }
            SaveAuthenticatedStatus(result.Error == null);
            return result;
        }

        /// <summary>
        /// Starts the consumer.
        /// </summary>
        private void StartConsumer()
        {
            // LongRunning hints the scheduler to give the blocking loop its own thread rather than
            // a pool thread. The same token is passed to StartNew, so if it is canceled before the
            // task starts, the body does not run.
            _consumerTask = Task.Factory.StartNew(() =>
            {
                if (_consumerCancellationToken != null)
                {
                    // The token is taken once: Dispose disposes its source, maybe while a request runs.
                    var token = _consumerCancellationToken.Token;
                    try
                    {
                        // GetConsumingEnumerable blocks until a request is added. When the token
                        // is canceled it ends by throwing OperationCanceledException, which the
                        // catch below absorbs. The public methods create their tasks unstarted,
                        // and they are started only here, in the order they were added.
                        foreach (var task in _requestQueue.GetConsumingEnumerable(token))
                        {
                            task.Start();
                            // Waiting here before taking the next task is what serialises the
                            // requests. Cancellation only stops this wait, not the task that is
                            // already running. A faulted request reports its error through its
                            // own task; WaitAny does not rethrow it, so the queue goes on.
                            Task.WaitAny(new[] { task }, token);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Do nothing.
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Cannot start consumer because cancellation token already null.");
                }
            }, _consumerCancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void SaveSecretAndToken(string secret, string token)
        {
            // A new LantavoMailboxInfo is built from the current one, carrying the secret in
            // UserName and the token in Password. The module's own info changes only through what
            // the callback does with it.
            var mailbox = new LantavoMailboxInfo(_mailboxModule.MailboxInfo)
            {
                UserName = secret,
                Password = token
            };
            _updateMailboxCallback(mailbox, true);
        }

        private void SaveAuthenticatedStatus(bool isAuthenticated)
        {
            var mailbox = new LantavoMailboxInfo(_mailboxModule.MailboxInfo);
            // The callback fires only when LogonOk actually changes. Example: Status already has
            // LogonOk and isAuthenticated is true, so nothing is sent.
            if (isAuthenticated && !mailbox.Status.HasFlag(LantavoMailboxStatus.LogonOk))
            {
                mailbox.Status |= LantavoMailboxStatus.LogonOk;
                _updateMailboxCallback(mailbox, false);
            }
            else if (!isAuthenticated && mailbox.Status.HasFlag(LantavoMailboxStatus.LogonOk))
            {
                mailbox.Status &= ~LantavoMailboxStatus.LogonOk;
                _updateMailboxCallback(mailbox, false);
            }
        }

        #endregion Private helpers

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        #region Dispose Pattern

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_mailboxModule != null)
                    {
                        // The handlers are removed before the module is disposed, so no finished
                        // event reaches this wrapper during or after disposal.
                        _mailboxModule.DownloadFinished -= MailboxModule_DownloadFinished;
                        _mailboxModule.UploadFinished -= MailboxModule_UploadFinished;
                        _mailboxModule.DisposeIfDisposable();
                    }
                    if (_consumerCancellationToken != null)
                    {
                        // Canceling first wakes the consumer from GetConsumingEnumerable or from
                        // its task wait, so the bounded wait below can see it end. Queued tasks
                        // that were never started are not run after this.
                        _consumerCancellationToken.Cancel();
                        _consumerCancellationToken.Dispose();
                    }
                    if (_consumerTask != null)
                    {
                        // This waits at most 1000 ms for the consumer to end.
                        _consumerTask.Wait(_WaitOnTaskToCompleteInMilliseconds);
                        _consumerTask.Dispose();
                        _consumerTask = null;
                    }
                    _resetEvent?.Dispose();
                    _requestQueue?.Dispose();
                }
                // From here on, every public method throws ObjectDisposedException.
                _disposed = true;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose Pattern
    }
}
