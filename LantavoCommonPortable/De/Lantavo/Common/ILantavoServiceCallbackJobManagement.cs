/*
 * Holds only the job-item result callback, which passes the job item together with its template id
 * and template job.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackJobManagement
    {
        void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem,
            Guid templateId, LantavoJobItem templateJob);
    }
}
