/*
 * Receives calls from the service and routes each one to a handler interface chosen by topic (job
 * management, file transfer, file detail, printers, print jobs, changes, connection, settings,
 * mailbox, software update, power management). InitializeServiceCallbackHandlers has to run before
 * callbacks arrive; until then every handler field is null, and each callback traces an error and
 * throws NotImplementedException. Callbacks that carry job items, job files or job pages first
 * attach the stored providers and initialize the object tree. Most void callbacks start the
 * handler on a Task.Run task that is passed to WaitNot rather than awaited, while the file-save
 * and update-status callbacks, and every value-returning callback, call the handler on the
 * caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common {
    public sealed class LantavoStandardServiceCallback : ILantavoServiceCallback {
        //-------------------------------------------------------------------------------->

        #region Attribute

        ILantavoServiceCallbackFileDetail _handlerFileDetail;
        ILantavoServiceCallbackFileTransfer _handlerFileTransfer;
        ILantavoServiceCallbackPrintServiceJob _handlerPrintServiceJob;
        ILantavoServiceCallbackPrintServicePrinter _handlerPrintServicePrinter;
        ILantavoServiceCallbackChanges _handlerChanges;
        ILantavoServiceCallbackConnection _handlerConnection;
        ILantavoServiceCallbackJobManagement _handlerJobManagement;
        ILantavoServiceCallbackSetting _handlerSetting;
        ILantavoServiceCallbackMailbox _handlerMailbox;
        ILantavoServiceCallbackSoftwareUpdate _handlerSoftwareUpdate;
        ILantavoServiceCallbackPowerManagement _handlerPowerManagement;

        /// <summary>
        /// Used to set stuff in jobs when deserializing them.
        /// </summary>
        ILantavoProviders _providers;

        #endregion Attribute

        //--------------------------------------------------------------------------------<

 
        //--------------------------------------------------------------------------------
        // Constructors & Destructor
        //--------------------------------------------------------------------------------
        #region Constructors & Destructor

        public LantavoStandardServiceCallback() {
        }

        #endregion Constructors & Destructor

        //--------------------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------------------
        #region Methods

        public void InitializeServiceCallbackHandlers(ILantavoServiceCallbackFileDetail handlerFileDetail, ILantavoServiceCallbackFileTransfer handlerFileTransfer, ILantavoServiceCallbackPrintServiceJob handlerPrintServiceJob, ILantavoServiceCallbackPrintServicePrinter handlerPrintServicePrinter, ILantavoServiceCallbackChanges handlerChanges, ILantavoServiceCallbackConnection handlerConnection, ILantavoServiceCallbackJobManagement handlerJobManagement, ILantavoServiceCallbackSetting handlerSetting, ILantavoServiceCallbackMailbox handlerMailbox, ILantavoServiceCallbackSoftwareUpdate handlerSoftwareUpdate, ILantavoServiceCallbackPowerManagement handlerPowerManagement, ILantavoProviders providers) {
            // Only stores references, so null handlers are accepted here and fail later, when a
            // callback for that handler arrives. Calling again replaces all twelve references at
            // once.
            this._handlerFileDetail = handlerFileDetail;
            this._handlerFileTransfer = handlerFileTransfer;
            this._handlerPrintServiceJob = handlerPrintServiceJob;
            this._handlerPrintServicePrinter = handlerPrintServicePrinter;
            this._handlerChanges = handlerChanges;
            this._handlerConnection = handlerConnection;
            this._handlerJobManagement = handlerJobManagement;
            this._handlerSetting = handlerSetting;
            this._handlerMailbox = handlerMailbox;
            this._handlerSoftwareUpdate = handlerSoftwareUpdate;
            this._handlerPowerManagement = handlerPowerManagement;
            this._providers = providers;
        }

        #endregion Methods

        
        //--------------------------------------------------------------------------------
        // ILantavoServiceCallback
        //--------------------------------------------------------------------------------
        #region ILantavoServiceCallback

        public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob) {
            // Providers are attached before manual initialization, in the same order as in every
            // other callback that carries job objects. A null job item or template is passed to
            // the handler unchanged.
            if (jobItem != null) {
                jobItem.SetProvidersRecursively(_providers);
                jobItem.InitializeManuallyRecursively();
            }
            if (templateJob != null) {
                templateJob.SetProvidersRecursively(_providers);
                templateJob.InitializeManuallyRecursively();
            }

            // Runs on a new task, so the handler may receive the prepared objects only after this
            // method has already returned.
            ForwardCallback(_handlerJobManagement, t => t.ServiceCallbackHandleJobItemResult(result, customId, jobItem, templateId, templateJob), true);
        }


        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded) {
            ForwardCallback(_handlerFileTransfer, t => t.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded), true);
        }

        public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, Common.FileSystem.ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption) {
            ForwardCallback(_handlerFileTransfer, t => t.ServiceCallbackInitiateFileInteraction(interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption), true);
        }

        /// <summary>
        /// The save-file callbacks pass inNewThread as false, so begin, package, end and cancel
        /// reach the handler in the order these methods are called, and each package byte array is
        /// handled before the next call returns.
        /// </summary>
        public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId) {
            ForwardCallback(_handlerFileTransfer, t => t.ServiceCallbackBeginSaveFile(interactionId, customId), false);
        }

        public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId) {
            ForwardCallback(_handlerFileTransfer, t => t.ServiceCallbackEndSaveFile(interactionId, customId), false);
        }

        public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId) {
            ForwardCallback(_handlerFileTransfer, t => t.ServiceCallbackCancelSaveFile(interactionId, customId), false);
        }

        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package) {
            ForwardCallback(_handlerFileTransfer, t => t.ServiceCallbackSaveFilePackage(interactionId, customId, package), false);
        }

        /// <summary>
        /// Routed to the file-transfer handler, not the software-update handler, and also run
        /// synchronously.
        /// </summary>
        public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status) {
            ForwardCallback(_handlerFileTransfer, t => t.ServiceCallbackNotifyUpdatePackageStatus(updateId, status), false);
        }

        /// <summary>
        /// The same provider setup is repeated in the two file-detail callbacks that follow; keep
        /// all three in step if the preparation changes.
        /// </summary>
        public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile) {
            if (jobFile != null) {
                jobFile.SetProvidersRecursively(_providers);
                jobFile.InitializeManuallyRecursively();
            }

            ForwardCallback(_handlerFileDetail, t => t.ServiceCallbackHandleJobFileConstructed(interactionId, customId, jobFile), true);
        }

        public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile) {
            if (jobFile != null) {
                jobFile.SetProvidersRecursively(_providers);
                jobFile.InitializeManuallyRecursively();
            }

            ForwardCallback(_handlerFileDetail, t => t.ServiceCallbackHandleFileDetailInitialized(interactionId, customId, jobFile), true);
        }

        public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile) {
            if (jobFile != null) {
                jobFile.SetProvidersRecursively(_providers);
                jobFile.InitializeManuallyRecursively();
            }

            ForwardCallback(_handlerFileDetail, t => t.ServiceCallbackHandleFileDetailFinished(interactionId, customId, jobFile), true);
        }

        /// <summary>
        /// Only jobPage is prepared; pageDetail and indexWithinPageDetails go to the handler
        /// untouched.
        /// </summary>
        public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails) {
            if (jobPage != null) {
                jobPage.SetProvidersRecursively(_providers);
                jobPage.InitializeManuallyRecursively();
            }

            ForwardCallback(_handlerFileDetail, t => t.ServiceCallbackHandlePageDetailFinished(interactionId, customId, jobPage, pageDetail, indexWithinPageDetails), true);
        }

        public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, Common.FileSystem.ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor) {
            ForwardCallback(_handlerFileDetail, t => t.ServiceCallbackRequestFileDetailDetection(interactionId, customId, fileInfoBasic, isExtended, detectColor), true);
        }

        /// <summary>
        /// The sequence is captured by the lambda as is, so it is enumerated on the task's thread
        /// after this method may have returned, not here.
        /// </summary>
        public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds) {
            ForwardCallback(_handlerFileDetail, t => t.ServiceCallbackCancelFileDetailDetection(interactionIds), true);
        }

        /// <summary>
        /// The five printer callbacks all go to the printer handler on a new task and take the
        /// DataContract event-args types defined for printer events.
        /// </summary>
        public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e) {
            ForwardCallback(_handlerPrintServicePrinter, t => t.OnServiceAddPrinter(e), true);
        }

        public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e) {
            ForwardCallback(_handlerPrintServicePrinter, t => t.OnServiceDeletePrinter(e), true);
        }

        public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e) {
            ForwardCallback(_handlerPrintServicePrinter, t => t.OnServiceUpdatePrinter(e), true);
        }

        public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e) {
            ForwardCallback(_handlerPrintServicePrinter, t => t.OnServiceExecuteHostPrinterFunction(e), true);
        }

        public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e) {
            ForwardCallback(_handlerPrintServicePrinter, t => t.OnServiceExecuteHostPrinterResetCounter(e), true);
        }

        /// <summary>
        /// Uses the Func overload, so the call runs on the caller's thread and the handler's bool?
        /// answer is returned directly to the caller.
        /// </summary>
        public bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e) {
            return ForwardCallback(_handlerPrintServiceJob, t => t.OnServiceSubmitPrintSet(e));
        }

        public bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e) {
            return ForwardCallback(_handlerPrintServiceJob, t => t.OnServiceTestSubmitPrintSet(e));
        }

        public void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e) {
            ForwardCallback(_handlerPrintServiceJob, t => t.OnServiceInterruptPrintJobProcessing(e), true);
        }

        public void ServiceInformChanges(LantavoChanges changes) {
            ForwardCallback(_handlerChanges, t => t.ServiceInformChanges(changes), true);
        }

        public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason) {
            ForwardCallback(_handlerConnection, t => t.ServiceCallbackInformAboutServerShutdown(reason), true);
        }

        public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult) {
            ForwardCallback(_handlerSetting, t => t.ServiceCallbackReportTestEmailResult(interactionId, smtpResult), true);
        }

        public void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, LantavoMailboxResponse mailboxResponse) {
            ForwardCallback(_handlerMailbox, t => t.ServiceCallbackHandleMailboxResponseMailboxObjects(requestId, mailboxResponse), true);
        }

        public void ServiceCallbackHandleMailboxResponseError(Guid requestId, LantavoMailboxError mailboxError) {
            ForwardCallback(_handlerMailbox, t => t.ServiceCallbackHandleMailboxResponseError(requestId, mailboxError), true);
        }

        public void ServiceCallbackHandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url) {
            ForwardCallback(_handlerMailbox, t => t.ServiceCallbackHandleMailboxAuthenticationNeeded(request, url), true);
        }

        public void ServiceCallbackHandleServerFileUpload(Guid requestId, bool successful) {
            ForwardCallback(_handlerMailbox, t => t.ServiceCallbackHandleServerFileUpload(requestId, successful), true);
        }

        public void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage) {
            ForwardCallback(_handlerSoftwareUpdate, t => t.ServiceCallbackVerifyUpdate(updateId, pathToUpdatePackage), true);
        }

        public void ServiceCallbackTriggerUpdate(Guid updateId) {
            ForwardCallback(_handlerSoftwareUpdate, t => t.ServiceCallbackTriggerUpdate(updateId), true);
        }

        public void ServiceCallbackTriggerShutdown() {
            ForwardCallback(_handlerSoftwareUpdate, t => t.ServiceCallbackTriggerShutdown(), true);
        }

        /// <summary>
        /// Synchronous because a value is needed; a missing handler throws instead of returning a
        /// default DateTime.
        /// </summary>
        public DateTime ServiceCallbackRequestLastActivityDateTime() {
            return ForwardCallback(_handlerPowerManagement, t => t.ServiceCallbackRequestLastActivityDateTime());
        }

        public void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState) {
            ForwardCallback(_handlerPowerManagement, t => t.ServiceCallbackPrinterPowerStateChanged(printerPowerState), true);
        }

        #endregion ILantavoServiceCallback
        
        #region private methods

        /// <summary>
        /// Shared router for void callbacks. CallerMemberName fills in the public method's name;
        /// for example, ServiceCallbackTriggerUpdate with no software-update handler gives "Handler
        /// for ILantavoServiceCallbackSoftwareUpdate is null when calling
        /// ServiceCallbackTriggerUpdate.".
        /// </summary>
        static void ForwardCallback<THandler>(THandler handler, Action<THandler> callMethod, bool inNewThread, [CallerMemberName] string callerMemberName = null) {
            if (callMethod == null) {
                throw new ArgumentNullException(nameof(callMethod));
            }

            // The message goes to LantavoTracer at error level before the exception is thrown, so
            // it is recorded even if a caller catches the exception.
            if (handler == null) {
                string message = ExceptionMessage<THandler>(callerMemberName);
                LantavoTracer.Trace(1, LantavoTraceLevels.ErrorMessages, message);
                throw new NotImplementedException(message);
            }

            // With inNewThread true, anything the handler throws ends up in the task, not here;
            // how that task is treated is left to WaitNot, which gets a fixed label for this call
            // site.
            if (inNewThread) {
                Task.Run(() => callMethod(handler)).WaitNot("CallbackHandler.ForwardCallback");
            } else {
                // Synchronous path: exceptions thrown by the handler propagate straight to the
                // caller.
                callMethod(handler);
            }
        }

        /// <summary>
        /// Value-returning counterpart with the same argument and null checks but no thread option,
        /// because the result has to be available before this method returns.
        /// </summary>
        static TReturn ForwardCallback<THandler, TReturn>(THandler handler, Func<THandler, TReturn> callMethod, [CallerMemberName] string callerMemberName = null) {
            if (callMethod == null) {
                throw new ArgumentNullException(nameof(callMethod));
            }

            if (handler == null) {
                string exceptionMessage = ExceptionMessage<THandler>(callerMemberName);
                LantavoTracer.Trace(1, LantavoTraceLevels.ErrorMessages, exceptionMessage);
                throw new NotImplementedException(exceptionMessage);
            }

            var returnValue = callMethod(handler);
            return returnValue;
        }

        /// <summary>
        /// Uses the handler type's short name without namespace, plus the name of the calling
        /// public method, both supplied through ExceptionFormat.
        /// </summary>
        static string ExceptionMessage<THandler>(string callerMemberName) {
            return LantavoNewToolsPortable.ExceptionFormat("Handler for {0} is null when calling {1}.", typeof(THandler).Name, callerMemberName);
        }

        #endregion private methods 
 
    }
}
