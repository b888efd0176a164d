/*
 * Groups the mailbox response, error and authentication-needed callbacks with the server file
 * upload result, which the full contract places in its own region.
 */
using System;

namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackMailbox
    {
        void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId,
            LantavoMailboxResponse mailboxResponse);
        void ServiceCallbackHandleMailboxResponseError(Guid requestId, LantavoMailboxError mailboxError);
        void ServiceCallbackHandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url);
        void ServiceCallbackHandleServerFileUpload(Guid requestId, Boolean successful);
    }
}
