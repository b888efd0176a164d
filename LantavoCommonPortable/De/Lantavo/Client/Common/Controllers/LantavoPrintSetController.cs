/*
 * Handles print-job traffic for the client: job submissions, submission tests and interrupt
 * requests from the service become events whose handlers decide the outcome. Job progress, status,
 * cost tracking and printer idleness are reported back to the service. Status updates either go
 * out immediately or, between StartCollectUpdateJobObjectStatus and
 * FinishCollectUpdateJobObjectStatus, are buffered per print object and sent as one batch.
 * Downloads in the JobSubmit category are passed to a download manager registered through
 * RegisterDownloadManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.LantavoModel.Jobs.Job.Models;
using De.Lantavo.Common.LantavoTransfer;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoPrintSetController : LantavoController, ILantavoPrintSetController, ILantavoServiceCallbackPrintServiceJob
    {
        /// <summary>
        /// Set only through RegisterDownloadManager; while it is null, JobSubmit downloads are
        /// reported as unhandled.
        /// </summary>
        private ILantavoDownloadAcceptor _downloadManager;

        private readonly object _collectedUpdateJobObjectStatusesLock = new object();
        /// <summary>
        /// Null means statuses are sent immediately; non-null means a collection phase is active,
        /// holding the latest status and finish time per print object id. Guarded by
        /// _collectedUpdateJobObjectStatusesLock.
        /// </summary>
        private Dictionary<long, Tuple<LantavoProcessingStatuses, DateTime?>> _collectedUpdateJobObjectStatuses;
        
        public LantavoPrintSetController(ILantavoCommunicationContext communicationContext, ILantavoFileTransferController fileTransferController) : base(communicationContext)
        {
            if (fileTransferController == null) throw new ArgumentNullException(nameof(fileTransferController));

            // Registration happens in the constructor, before a download manager can be
            // registered, so early JobSubmit callbacks get the "No download manager." unhandled
            // result.
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.JobSubmit, this);

            FinalizeConstructor(null, null);
        }

        #region ILantavoPrintSetController interface implementation

        public event EventHandler<LantavoPrintSetReceiveRequestEventArgs> PrintSetReceived;
        public event EventHandler<LantavoPrintSetReceiveTestEventArgs> PrintSetReceiveTest;

        /// <summary>
        /// Handlers set Accepted on the args, which start out null, and the value after raising is
        /// returned. Null is also returned when e is null or raising throws, so null covers both no
        /// decision and failure.
        /// </summary>
        public bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e)
        {
            if (e != null)
            {
                try
                {
                    var printSet = e.PrintSet;
                    var result = new LantavoPrintSetReceiveRequestEventArgs(printSet, null);

                    LantavoNewToolsPortable.Raise(PrintSetReceived, this, result);
                    return result.Accepted;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return null;
                }
            }
            LantavoTracer.TraceError("{0} is null", nameof(e));
            return null;
        }

        /// <summary>
        /// Same pattern as OnServiceSubmitPrintSet, with only the printer id passed to the test
        /// handlers.
        /// </summary>
        public bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e)
        {
            if (e != null)
            {
                try
                {
                    var printerId = e.PrinterId;
                    var result = new LantavoPrintSetReceiveTestEventArgs(printerId, null);

                    LantavoNewToolsPortable.Raise(PrintSetReceiveTest, this, result);
                    return result.Accepted;
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                    return null;
                }
            }
            LantavoTracer.TraceError("{0} is null", nameof(e));
            return null;
        }

        public event EventHandler<LantavoPrintSetInterruptRequestEventArgs> PrintSetInterrupted;

        /// <summary>
        /// Nothing is returned to the service; handler exceptions and a null e are only traced.
        /// </summary>
        public void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e)
        {
            if (e != null)
            {
                try
                {
                    var r = new LantavoPrintSetInterruptRequestEventArgs(e.PrintJobId, e.CancelType);

                    LantavoNewToolsPortable.Raise(PrintSetInterrupted, this, r);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
            else
            {
                LantavoTracer.TraceError("{0} is null", nameof(e));
            }
        }

        /// <summary>
        /// Only timeouts are swallowed here; any other exception from Execute reaches the caller.
        /// </summary>
        public void UpdateJobObjectProgress(long printObjectId, double progress)
        {
            try
            {
                CommunicationContext.Execute(service => service.ServiceUpdateJobObjectProgress(printObjectId, progress), "service.ServiceUpdateJobObjectProgress(printObjectId, progress)");
            }
            catch (TimeoutException ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// While collecting, a later status for the same id overwrites the earlier one: statuses A
        /// then B for object 7 leave only B to send. Outside collection, the status is sent at once
        /// as a one-item list through the same batch service call.
        /// </summary>
        public void UpdateJobObjectStatus(long printObjectId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            lock (_collectedUpdateJobObjectStatusesLock)
            {
                if (_collectedUpdateJobObjectStatuses != null)
                {
                    _collectedUpdateJobObjectStatuses[printObjectId] = new Tuple<LantavoProcessingStatuses, DateTime?>(status, finishedAt);
                }
                else
                {
                    try
                    {
                        var jobStatusToTransmit = new List<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>>
                        {
                            new Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>(printObjectId, new Tuple<LantavoProcessingStatuses, DateTime?>(status, finishedAt))
                        };

                        CommunicationContext.Execute(service => service.ServiceUpdateJobObjectStatus(jobStatusToTransmit), "service.ServiceUpdateJobObjectStatus(printObjectId, status)");
                    }
                    catch (TimeoutException ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Calling it again while already collecting keeps the entries gathered so far.
        /// </summary>
        public void StartCollectUpdateJobObjectStatus()
        {
            lock (_collectedUpdateJobObjectStatusesLock)
            {
                if (_collectedUpdateJobObjectStatuses == null) _collectedUpdateJobObjectStatuses = new Dictionary<long, Tuple<LantavoProcessingStatuses, DateTime?>>();
            }
        }

        /// <summary>
        /// All buffered statuses go out in one service call, and an empty buffer makes no call. The
        /// buffer is cleared and collection ends only after the call returns, so after a timeout
        /// collection stays active and the entries are kept for the next Finish.
        /// </summary>
        public void FinishCollectUpdateJobObjectStatus()
        {
            lock (_collectedUpdateJobObjectStatusesLock)
            {
                if (_collectedUpdateJobObjectStatuses != null)
                {
                    try
                    {
                        if (_collectedUpdateJobObjectStatuses.Any())
                        {
                            var jobStatusToTransmit = _collectedUpdateJobObjectStatuses.Select(x => new Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>(x.Key, x.Value));
                            CommunicationContext.Execute(service => service.ServiceUpdateJobObjectStatus(jobStatusToTransmit), "service.ServiceUpdateJobObjectStatus(printObjectId, status)");
                        }

                        _collectedUpdateJobObjectStatuses = null;
                    }
                    catch (TimeoutException ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// As in UpdateJobObjectProgress, only a TimeoutException is caught.
        /// </summary>
        public void UpdateJobObjectCostTrackingData(long printObjectId, LantavoCostTrackingData costTrackingData)
        {
            try
            {
                CommunicationContext.Execute(service => service.ServiceUpdateJobObjectCostTrackingData(printObjectId, costTrackingData), "service.ServiceUpdateJobObjectCostTrackingData(printObjectId, costTrackingData)");
            }
            catch (TimeoutException ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Replaces any earlier manager; passing null brings back the unhandled results for
        /// JobSubmit downloads.
        /// </summary>
        public void RegisterDownloadManager(ILantavoDownloadAcceptor downloadManager)
        {
            _downloadManager = downloadManager;
        }

        /// <summary>
        /// Not wrapped in a try block, so every exception from Execute reaches the caller.
        /// </summary>
        public void NotifyPrinterIdle(long printerId)
            => CommunicationContext.Execute(service => service.ServiceNotifyPrinterIdle(printerId), "service.ServiceNotifyPrinterIdle(printerId)");
        #endregion

        #region Implementation of ILantavoDownloadAcceptor

        /// <summary>
        /// Two levels of routing: other categories are unhandled outright, and JobSubmit is
        /// unhandled with a message when no manager is registered.
        /// </summary>
        public override Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
            => interactionCategory != LantavoInteractionCategory.JobSubmit
                ? this.GetDownloadPathUnhandled(interactionCategory)
                : _downloadManager == null
                    ? this.GetDownloadPathUnhandled(interactionCategory, "No download manager.")
                    : _downloadManager.GetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic);

        /// <summary>
        /// Same routing as GetDownloadPath, applied to the completion notice.
        /// </summary>
        public override bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
            => interactionCategory != LantavoInteractionCategory.JobSubmit
                ? this.InformDownloadFinishedUnhandled(interactionCategory)
                : _downloadManager == null
                    ? this.InformDownloadFinishedUnhandled(interactionCategory, "No download manager.")
                    : _downloadManager.InformDownloadFinished(interactionId, customId, interactionCategory, canceled, finalFilePath);
        #endregion
    }
}
