using System;
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.Mailbox
{
    /// <summary>
    /// A mailbox module needs the user to sign in at the given address; the request id is handed back
    /// with FinishAuthentication.
    /// </summary>
    public class LantavoAuthenticationNeededEventArgs : EventArgs
    {
        public LantavoAuthenticationNeededEventArgs(Guid requestId, LantavoMailboxRequest request, Uri url)
        {
            RequestId = requestId;
            Request = request;
            Url = url;
        }

        public Guid RequestId { get; private set; }
        public LantavoMailboxRequest Request { get; private set; }
        public Uri Url { get; private set; }
    }

    public class LantavoDownloadFinishedEventArgs : EventArgs
    {
        public LantavoDownloadFinishedEventArgs(LantavoMailboxRequest request, bool successful)
        {
            Request = request;
            Successful = successful;
        }

        public LantavoMailboxRequest Request { get; private set; }
        public bool Successful { get; private set; }
    }

    public class LantavoUploadFinishedEventArgs : EventArgs
    {
        public LantavoUploadFinishedEventArgs(LantavoMailboxRequest request, bool successful)
        {
            Request = request;
            Successful = successful;
        }

        public LantavoMailboxRequest Request { get; private set; }
        public bool Successful { get; private set; }
    }

    /// <summary>
    /// The parent of a mailbox object, or the error that kept it from being found.
    /// </summary>
    public class LantavoGetParentResult
    {
        public LantavoGetParentResult(LantavoMailboxObject parent, LantavoMailboxError error)
        {
            Parent = parent;
            Error = error;
        }

        public LantavoMailboxObject Parent { get; private set; }
        public LantavoMailboxError Error { get; private set; }
    }

    /// <summary>
    /// The children of a mailbox object, or the error that kept them from being listed.
    /// </summary>
    public class LantavoGetChildrenResult
    {
        public LantavoGetChildrenResult(IEnumerable<LantavoMailboxObject> children, LantavoMailboxError error)
        {
            Children = children;
            Error = error;
        }

        public IEnumerable<LantavoMailboxObject> Children { get; private set; }
        public LantavoMailboxError Error { get; private set; }
    }
}
