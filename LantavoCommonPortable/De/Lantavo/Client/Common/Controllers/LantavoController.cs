/*
 * Provides asynchronous, two-stage initialization for client controllers. A derived constructor
 * passes a setup delegate, a change dictionary and extra execution helpers to FinalizeConstructor,
 * and the base class runs them as background finalization. During that work the setup runs, each
 * change is registered with the changes manager, and non-null helpers are collected. A connection
 * controller is required once any helper exists. After that, each IsLoggedOn change reruns all
 * collected helpers and may complete ConnectionFinalizationTask: false if finalization fails, null
 * if the log-on state reads as null, and true once logged on. ServerType changes on the
 * communication context are re-raised as this object's own property change.
 */
using De.Lantavo.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    public abstract class LantavoController : LantavoControllerBase, ILantavoController
    {
        #region ChangeDictionary

        /// <summary>
        /// Keys are change kinds and values are the helpers registered for them. Null values are
        /// still registered but are not added to the helpers rerun on log-on.
        /// </summary>
        protected class ChangeDictionary : Dictionary<LantavoChanges, LantavoTaskExecutionHelper>
        {
            public ChangeDictionary() : base()
            { }
        }

        #endregion
        #region Properties

        protected ILantavoCommunicationContext CommunicationContext { get; private set; }
        protected ILantavoChangesManager ChangesManager { get; private set; }
        protected ILantavoConnectionController ConnectionController { get; private set; }

        /// <summary>
        /// Filled only inside FinalizeConstructorCoreAsync before the IsLoggedOn subscription, so
        /// later event-driven runs iterate a list that is no longer growing. Helpers run in
        /// insertion order: dictionary entries first, then the additional helpers.
        /// </summary>
        private List<LantavoTaskExecutionHelper> _executionHelpers;
        /// <summary>
        /// Completed through TrySetResult only, so the first result wins and later log-on changes
        /// cannot replace it. While the controller stays logged off, the task stays pending.
        /// </summary>
        private TaskCompletionSource<bool?> _connectionFinalizationTaskTaskCompletionSource;

        public const string ServerTypePropertyName = nameof(ServerType);
        /// <summary>
        /// Read from the context on every access. CommunicationContext_PropertyChanged re-raises it
        /// under ServerTypePropertyName.
        /// </summary>
        public LantavoServerType ServerType { get { return this.CommunicationContext.ServerType; } }

        public Task<bool?> ConnectionFinalizationTask { get { return this._connectionFinalizationTaskTaskCompletionSource.Task; } }
        #endregion
        #region Construction / Destruction

        /// <summary>
        /// Passing false leaves the base ConstructorFinalizationTask null, so initialization only
        /// starts when the derived type calls the three-argument FinalizeConstructor.
        /// </summary>
        protected LantavoController(ILantavoCommunicationContext communicationContext) : base(false)
        {
            if(communicationContext == null) throw new ArgumentNullException(nameof(communicationContext));

            #region Store Parameters

            this.LantavoControllerConstructor(communicationContext, null, null);
            #endregion
        }


        /// <summary>
        /// Without a connection controller, any execution helper later requires the derived type
        /// itself to implement ILantavoConnectionController, otherwise finalization throws.
        /// </summary>
        protected LantavoController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager) : base(false)
        {
            if(communicationContext == null) throw new ArgumentNullException(nameof(communicationContext));
            if(changesManager == null) throw new ArgumentNullException(nameof(changesManager));

            #region Store Parameters

            this.LantavoControllerConstructor(communicationContext, changesManager, null);
            #endregion
        }


        /// <summary>
        /// Without a changes manager, a non-empty change dictionary passed to FinalizeConstructor
        /// makes finalization throw.
        /// </summary>
        protected LantavoController(ILantavoCommunicationContext communicationContext, ILantavoConnectionController connectionController) : base(false)
        {
            if(communicationContext == null) throw new ArgumentNullException(nameof(communicationContext));
            if(connectionController == null) throw new ArgumentNullException(nameof(connectionController));

            #region Store Parameters

            this.LantavoControllerConstructor(communicationContext, null, connectionController);
            #endregion
        }


        protected LantavoController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController) : base(false)
        {
            if(communicationContext == null) throw new ArgumentNullException(nameof(communicationContext));
            if(changesManager == null) throw new ArgumentNullException(nameof(changesManager));
            if(connectionController == null) throw new ArgumentNullException(nameof(connectionController));

            #region Store Parameters

            this.LantavoControllerConstructor(communicationContext, changesManager, connectionController);
            #endregion
        }


        /// <summary>
        /// Shared body of all constructors. The null checks happen in the callers, so only
        /// communicationContext is guaranteed non-null here.
        /// </summary>
        private void LantavoControllerConstructor(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
        {
            #region Store Parameters

            this.CommunicationContext = communicationContext;
            this.ChangesManager = changesManager;
            this.ConnectionController = connectionController;
            #endregion
            #region Fields

            this._executionHelpers = new List<LantavoTaskExecutionHelper>();
            this._connectionFinalizationTaskTaskCompletionSource = new TaskCompletionSource<bool?>();
            #endregion

            // Subscribed at construction, so ServerType changes are forwarded even before
            // finalization. Cleanup removes this handler.
            this.CommunicationContext.PropertyChanged += this.CommunicationContext_PropertyChanged;
        }


        /// <summary>
        /// Sealed so derived types cannot start finalization without going through the overload
        /// that registers changes and helpers.
        /// </summary>
        protected sealed override bool FinalizeConstructor(Func<Task> finalizeAsync)
        {
            throw new NotImplementedException($"This method is not implemented! Use another overload instead.");
        }


        /// <summary>
        /// Returns false and does nothing when finalization was already started, because the base
        /// only accepts the first call. The core method then runs on a thread-pool task.
        /// </summary>
        protected virtual bool FinalizeConstructor(Func<Task> doSomethingAsync, ChangeDictionary changeDictionary, params LantavoTaskExecutionHelper[] additionalExecutionHelpers)
        {
            return base.FinalizeConstructor(() => this.FinalizeConstructorCoreAsync(doSomethingAsync, changeDictionary, additionalExecutionHelpers));
        }

        /// <summary>
        /// Detaches both handlers. The connection controller may have been set to this instance
        /// during finalization, and that handler is removed as well.
        /// </summary>
        protected virtual void Cleanup()
        {
            this.CommunicationContext.PropertyChanged -= this.CommunicationContext_PropertyChanged;
            if(this.ConnectionController != null)
                this.ConnectionController.PropertyChanged -= this.ConnectionController_PropertyChanged;
        }


        /// <summary>
        /// Steps run in order: setup, change registration, additional helpers, then the
        /// connection-controller check. Any exception completes ConnectionFinalizationTask with
        /// false and is rethrown, so the base task faults and IsInitialized stays false.
        /// </summary>
        private async Task FinalizeConstructorCoreAsync(Func<Task> doSomethingAsync, ChangeDictionary changeDictionary, LantavoTaskExecutionHelper[] additionalExecutionHelpers)
        {
            try
            {
                if(doSomethingAsync != null)
                    await doSomethingAsync().ConfigureAwait(false);

                // An empty or null dictionary skips the changes-manager check, so such controllers
                // may have no changes manager.
                if(changeDictionary != null && changeDictionary.Any())
                {
                    if(this.ChangesManager == null)
                        throw new InvalidOperationException($"The changes manager is null although there are changes to register.");

                    // Each key is registered even when its helper is null; only non-null helpers
                    // are kept for reruns.
                    foreach(var keyValuePair in changeDictionary)
                    {
                        ((ILantavoChangesManagerBase<LantavoChanges>)this.ChangesManager).Register(keyValuePair.Key, keyValuePair.Value);
                        if(keyValuePair.Value != null)
                            this._executionHelpers.Add(keyValuePair.Value);
                    }
                }

                if(additionalExecutionHelpers != null && additionalExecutionHelpers.Any())
                {
                    foreach(var additionalExecutionHelper in additionalExecutionHelpers)
                    {
                        if(additionalExecutionHelper != null)
                            this._executionHelpers.Add(additionalExecutionHelper);
                    }
                }

                if(this._executionHelpers.Any())
                {
                    // Falls back to this instance when the derived type implements
                    // ILantavoConnectionController itself.
                    if(this.ConnectionController == null) this.ConnectionController = this as ILantavoConnectionController;
                    // The check is reached only when at least one helper was collected;
                    // controllers without helpers may have no connection controller.
                    if(this.ConnectionController == null)
                    {
                        LantavoTracer.TraceWarning("The connection controller is null although there are execution helpers. Throwing Exception!");
                        throw new InvalidOperationException($"The connection controller is null although there are execution helpers.");
                    }
                }
            }
            catch
            {
                // TrySetResult avoids an exception if the task was somehow already completed; the
                // rethrow keeps the failure visible through ConstructorFinalizationTask.
                this._connectionFinalizationTaskTaskCompletionSource.TrySetResult(false);
                throw;
            }

            // Login changes are watched whenever there is a connection controller, so helpers are
            // rerun and a later log-on is reported.
            if(this.ConnectionController != null)
            {
                this.ConnectionController.PropertyChanged += this.ConnectionController_PropertyChanged;
            }

            // The initial run covers a controller that is already logged on or logged off before
            // any IsLoggedOn change is raised.
            await this.HandleIsLoggedOnOrNot().ConfigureAwait(false);
        }


        /// <summary>
        /// The state is read before the helpers run, so the result reflects the state at the start
        /// of the call. Helpers run on every call, logged on or not. For example, when logged off,
        /// the helpers run and the task stays pending; a later change to true runs them again and
        /// completes the task with true. Exceptions are traced, not rethrown.
        /// </summary>
        private async Task HandleIsLoggedOnOrNot()
        {
            try
            {
                var isLoggedOn = ConnectionController?.IsLoggedOn;

                await this.ExecutionHelpersRunAsync().ConfigureAwait(false);

                if(isLoggedOn == null)
                {
                    this._connectionFinalizationTaskTaskCompletionSource.TrySetResult(null);
                    return;
                }

                if(isLoggedOn.Value)
                    this._connectionFinalizationTaskTaskCompletionSource.TrySetResult(true);
            }
            catch(Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Each helper is isolated: a failing or canceled helper is traced with the controller and
        /// helper names, and the loop continues with the next one.
        /// </summary>
        private async Task ExecutionHelpersRunAsync()
        {
            foreach(var executor in this._executionHelpers)
            {
                try
                {
                    await executor.RunAsync(nameof(this.ExecutionHelpersRunAsync)).ConfigureAwait(false);
                }
                catch(Exception ex)
                {
                    LantavoTracer.TraceExceptionOrWarning<TaskCanceledException>(ex, false, true, "Thrown by TaskExecutionHelper '{1}' of {0}.", this.GetType().Name, executor.Name);
                }
            }
        }


        /// <summary>
        /// Only ServerType changes are forwarded, scheduled through the dispatcher helper without
        /// awaiting, so the handler returns immediately.
        /// </summary>
        private void CommunicationContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if(e.PropertyName == ServerTypePropertyName)
                {
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => this.OnPropertyChanged(ServerTypePropertyName));
                }
            }
            catch(Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }


        /// <summary>
        /// Async void event handler; every exception is caught and traced so none escapes to the
        /// code raising the event. Only IsLoggedOn changes trigger a rerun.
        /// </summary>
        private async void ConnectionController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if(e.PropertyName == nameof(ILantavoConnectionController.IsLoggedOn))
                {
                    await HandleIsLoggedOnOrNot().ConfigureAwait(false);
                }
            }
            catch(Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion
    }
}
