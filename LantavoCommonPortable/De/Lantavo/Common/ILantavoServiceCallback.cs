/*
 * Declares the WCF service contract for callback operations, grouped by area: job results, file
 * transfer, file and page detail detection, printer and print-job events, change notices,
 * shutdown, test mail results, mailbox replies, software updates, power state and server file
 * uploads. Each operation's IsOneWay flag decides whether the caller blocks until the handler
 * returns (false) or continues at once with no reply or fault (true), and every operation that
 * returns a value is two-way. The ServiceKnownType attribute lets parameters typed as
 * ILantavoFileInfoBasic travel as LantavoFileInfoBasic. The same signatures recur, without WCF
 * attributes, in the smaller ILantavoServiceCallback* interfaces, so one class can implement this
 * contract and those subsets together.
 */
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.ServiceModel;
namespace De.Lantavo.Common
{
    #region documentation
    /// <summary>
    /// The LANTAVO callback service interface
    /// </summary>
    #endregion documentation
    [ServiceContract,
    ServiceKnownType(typeof(LantavoFileInfoBasic))]
    public interface ILantavoServiceCallback
    {
        #region job-management
        /// <summary>
        /// Two-way: the calling side waits until this handler returns, so long work here delays it,
        /// and an exception thrown here comes back to the caller as a fault. customId and
        /// templateId are plain Guid here, while the file-transfer calls below take Guid?.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob);
        #endregion job-management
        #region file-transfer
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded);
        /// <summary>
        /// fileInfoBasic is declared as an interface, so the serializer can only send it as a type
        /// made known through ServiceKnownType, here LantavoFileInfoBasic; any other implementation
        /// would fail to serialize.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);
        /// <summary>
        /// Begin is two-way while the End and Cancel calls below are one-way, so of these three
        /// only the start of a save waits for the receiver.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId);
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId);
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId);
        /// <summary>
        /// Carries one chunk of file content as a byte array; being two-way, each call returns only
        /// after the receiver has handled that chunk.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package);
        #endregion file-transfer
        #region file-detail
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile);
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile);
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile);
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails);
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor);
        /// <summary>
        /// Takes a set of interaction ids, so one one-way call can cancel several detections at
        /// once.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds);
        #endregion file-detail
        #region print-service
        #region PrintService
        #region printer
        /// <summary>
        /// DataContractFormat makes this operation use the DataContractSerializer for its
        /// event-args parameter.
        /// </summary>
        [OperationContract(IsOneWay = true), DataContractFormat()]
        void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e);
        [OperationContract(IsOneWay = true), DataContractFormat()]
        void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e);
        [OperationContract(IsOneWay = true), DataContractFormat()]
        void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e);
        /// <summary>
        /// Returns a value, so it has to be two-way; the nullable bool lets the handler answer
        /// true, false or null.
        /// </summary>
        [OperationContract(IsOneWay = false), DataContractFormat()]
        bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e);
        [OperationContract(IsOneWay = false), DataContractFormat()]
        bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e);
        [OperationContract(IsOneWay = true), DataContractFormat()]
        void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e);
        #endregion
        #endregion
        #region PrinterFunction
        #region jobprinter
        [OperationContract(IsOneWay = true), DataContractFormat()]
        void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e);
        [OperationContract(IsOneWay = true), DataContractFormat()]
        void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e);
        #endregion
        #endregion
        #endregion print-service
        #region changes
        [OperationContract(IsOneWay = true)]
        void ServiceInformChanges(LantavoChanges changes);
        #endregion changes
        #region connection
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason);
        #endregion connection
        #region setting
        /// <summary>
        /// smtpResult is passed as a raw integer code, not as an enum.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServiceCallbackReportTestEmailResult(Guid interactionId, Int32 smtpResult);
        #endregion setting
        #region mailbox
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, LantavoMailboxResponse mailboxResponse);
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackHandleMailboxResponseError(Guid requestId, LantavoMailboxError mailboxError);
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackHandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url);
        #endregion mailbox
        #region software-update
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage);
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackTriggerUpdate(Guid updateId);
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackTriggerShutdown();
        [OperationContract(IsOneWay = false)]
        void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status);
        #endregion software-update
        #region power-management
        /// <summary>
        /// Two-way because the caller needs the returned DateTime.
        /// </summary>
        [OperationContract(IsOneWay = false), DataContractFormat()]
        DateTime ServiceCallbackRequestLastActivityDateTime();
        [OperationContract(IsOneWay = true), DataContractFormat]
        void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState);
        #endregion power-management
        #region filetransfer-service
        [OperationContract(IsOneWay = true), DataContractFormat]
        void ServiceCallbackHandleServerFileUpload(Guid requestId, Boolean successful);
        #endregion filetransfer-service
    }
}
