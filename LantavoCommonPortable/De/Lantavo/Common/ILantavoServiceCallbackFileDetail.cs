/*
 * Groups the file-detail callbacks of the full callback contract without WCF attributes: job file
 * constructed, detail initialized and finished, per-page detail results, and requests to start or
 * cancel detection.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackFileDetail
    {
        void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile);
        void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile);
        void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile);
        /// <summary>
        /// indexWithinPageDetails tells where pageDetail belongs among the page's details.
        /// </summary>
        void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails);
        void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor);
        void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds);
    }
}
