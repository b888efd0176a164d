/*
 * Contract for creating mailboxes: MailboxTypeIds lists the type ids an implementation handles,
 * MailboxType maps one of those ids to its type, and CreateMailbox builds a wrapped module from a
 * mailbox info.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.Mailbox;

public interface ILantavoMailboxFactory
{
    IEnumerable<int> MailboxTypeIds { get; }


    LantavoMailboxModuleWrapper CreateMailbox( LantavoMailboxInfo mailboxInfo, string rootPath, Action<Guid, LantavoMailboxRequest, Uri> authenticationCallback,
                                           Action<LantavoMailboxInfo, bool> updateMailboxCallback, int mailboxAuthenticationTimer);

    LantavoMailboxType MailboxType(int mailboxTypeId);

    void AutoCompleteMailboxInfo(LantavoMailboxInfo mailboxInfo);
}
