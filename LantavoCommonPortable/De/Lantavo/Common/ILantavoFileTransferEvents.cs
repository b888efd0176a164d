/*
 * Groups the transfer notifications, each with its own event-args type.
 */
using System;

namespace De.Lantavo.Common
{
    public interface ILantavoFileTransferEvents
    {
        /// <summary>
        /// One subscriber can follow a whole transfer here.
        /// </summary>
        event EventHandler<LantavoTransferFinishedEventArgs> TransferFinished;
        event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;
        event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;
        event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;
        event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;
    }
}
