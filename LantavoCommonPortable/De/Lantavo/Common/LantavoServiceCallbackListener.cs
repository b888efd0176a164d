using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace De.Lantavo.Common
{
	/// <summary>
	/// This class implements the communication interface <see cref="ILantavoServiceCallback"/> between a service and the remote counterpart.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public sealed class LantavoServiceCallbackListener : ILantavoServiceCallback
	{
		#region fields
		/// <summary>
		/// Set once and never null, so every forwarding method can call it without a check.
		/// </summary>
		private readonly ILantavoServiceCallback _handler;
		#endregion fields

		#region constructor
		/// <summary>
		/// Creates a new instance using the specified service handler.
		/// </summary>
		/// <param name="handler">A service handler.</param>
		public LantavoServiceCallbackListener(ILantavoServiceCallback handler)
		{
			// Null is rejected here rather than at the first service callback.
			_handler = handler ?? throw new ArgumentNullException(nameof(handler));
		}
		#endregion constructor

		#region ILantavoServiceCallback-Implementierung
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
		{
			// With ConcurrencyMode.Multiple and no synchronization context, callbacks may arrive
			// at the same time on WCF threads; the handler must tolerate this and marshal UI work
			// itself.
			_handler.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption) {
			_handler.ServiceCallbackInitiateFileInteraction(interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId) {
			_handler.ServiceCallbackBeginSaveFile(interactionId, customId);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId) {
			_handler.ServiceCallbackEndSaveFile(interactionId, customId);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId) {
			_handler.ServiceCallbackCancelSaveFile(interactionId, customId);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package) {
			_handler.ServiceCallbackSaveFilePackage(interactionId, customId, package);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status) {
			_handler.ServiceCallbackNotifyUpdatePackageStatus(updateId, status);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile) {
			_handler.ServiceCallbackHandleJobFileConstructed(interactionId, customId, jobFile);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile) {
			_handler.ServiceCallbackHandleFileDetailInitialized(interactionId, customId, jobFile);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile) {
			_handler.ServiceCallbackHandleFileDetailFinished(interactionId, customId, jobFile);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails) {
			_handler.ServiceCallbackHandlePageDetailFinished(interactionId, customId, jobPage, pageDetail, indexWithinPageDetails);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor) {
			_handler.ServiceCallbackRequestFileDetailDetection(interactionId, customId, fileInfoBasic, isExtended, detectColor);
		}
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds) {
			_handler.ServiceCallbackCancelFileDetailDetection(interactionIds);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e)
		{
			_handler.OnServiceAddPrinter(e);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e)
		{
			_handler.OnServiceDeletePrinter(e);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e)
		{
			_handler.OnServiceUpdatePrinter(e);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e)
		{
			_handler.OnServiceExecuteHostPrinterFunction(e);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e)
		{
			_handler.OnServiceExecuteHostPrinterResetCounter(e);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e)
		{
			// The handler's answer, including null, goes back to the service unchanged.
			return _handler.OnServiceSubmitPrintSet(e);
		}

		/// <summary>
		/// Forwards the call to the field _handler and returns its answer to the service.
		/// </summary>
		public bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e) {
			return _handler.OnServiceTestSubmitPrintSet(e);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e)
		{
			_handler.OnServiceInterruptPrintJobProcessing(e);
		}

		#region ILantavoPrintJobService members
		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceInformChanges(LantavoChanges changes)
		{
			_handler.ServiceInformChanges(changes);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
		{
			_handler.ServiceCallbackInformAboutServerShutdown(reason);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob)
		{
			_handler.ServiceCallbackHandleJobItemResult(result, customId, jobItem, templateId, templateJob);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
		{
			_handler.ServiceCallbackReportTestEmailResult(interactionId, smtpResult);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, LantavoMailboxResponse mailboxResponse)
		{
			_handler.ServiceCallbackHandleMailboxResponseMailboxObjects(requestId, mailboxResponse);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandleMailboxResponseError(Guid requestId, LantavoMailboxError mailboxError)
		{
			_handler.ServiceCallbackHandleMailboxResponseError(requestId, mailboxError);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url)
		{
			_handler.ServiceCallbackHandleMailboxAuthenticationNeeded(request, url);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackHandleServerFileUpload(Guid requestId, bool successful) {
			_handler.ServiceCallbackHandleServerFileUpload(requestId, successful);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage)
		{
			_handler.ServiceCallbackVerifyUpdate(updateId, pathToUpdatePackage);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackTriggerUpdate(Guid updateId)
		{
			_handler.ServiceCallbackTriggerUpdate(updateId);
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackTriggerShutdown()
		{
			_handler.ServiceCallbackTriggerShutdown();
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public DateTime ServiceCallbackRequestLastActivityDateTime()
		{
			// The handler's value is returned to the service as it is.
			return _handler.ServiceCallbackRequestLastActivityDateTime();
		}

		/// <summary>
		/// Forwards the call to the field _handler.
		/// </summary>
		public void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState) {
			_handler.ServiceCallbackPrinterPowerStateChanged(printerPowerState);
		}
		#endregion ILantavoPrintJobService members
		#endregion ILantavoServiceCallback-Implementierung
	}
}
