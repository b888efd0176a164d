/*
 * Submits a job item to the service for scan accounting and traces how many job files were
 * submitted.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.LantavoTransfer;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoScanAccountingController : LantavoController, ILantavoScanAccountingController
    {
        public LantavoScanAccountingController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController) : base(communicationContext, changesManager, connectionController)
        {
        }

        public void DoScanAccounting(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            try
            {
                // ExecuteNoCatch lets communication errors reach this method: a
                // CommunicationException is traced and swallowed, while any other exception
                // propagates to the caller.
                CommunicationContext.ExecuteNoCatch(service => service.ServiceScanAccounting(jobItem), "service.ServiceScanAccounting(jobItem)");

                // Placeholder {1} is the job id and {0} the file count, so the arguments appear in
                // reverse order in the message.
                LantavoTracer.TraceInfo("Successfully submitted job {1} with {0} jobfiles for scan accounting.", jobItem.JobFiles.Count, jobItem.Id);
            }
            catch (CommunicationException ex)
            {
                LantavoTracer.TraceException(ex, "THIS CATCH IS A TEMPORARY FIX ONLY.");
            }
        }
    }
}
