using System;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// If a client has uploaded a file to the server, the file is added to the lantavoServiceFile data 
    /// structure so that further client processes may retrieve the file by use of the guid. When a 
    /// file upload is finished this event fires. 
    /// </summary>
    public class LantavoServerFileUploadFinishedEventArgs : System.EventArgs
    {
        /// <summary>
        /// The guid used to identify the file upload request.
        /// </summary>
        public Guid RequestId { get; private set; }
        /// <summary>
        /// Defines, if the upload was successful or has been aborted.
        /// </summary>
        public Boolean Success { get; private set; }

        /// <summary>
        /// Creates a new LantavoServerFileUploadFinishedEventArgs.
        /// </summary>
        /// <param name="requestId">The Guid identifying the request.</param>
        /// <param name="success">Defines whether the upload has completed successfully or has been aborted.</param>
        public LantavoServerFileUploadFinishedEventArgs(Guid requestId, Boolean success)
        {
            // RequestId is the Guid of the upload request, so listeners can match this event to
            // their own upload. Success is false for an aborted upload. Neither value can change.
            RequestId = requestId;
            Success = success;
        }
    }



}
