/*
 * Declares a mailbox the client browses on its own, with an Initialize method and an Initialized
 * flag that reports its state. Its content is a tree of mailbox objects: it starts at GetRoot and
 * is walked with GetParent and GetChildren. The contract also has an existence check by identifier
 * and a path test.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// A mailbox the client browses itself, such as the local file system.
    /// </summary>
    public interface ILantavoMailboxModule
    {
        LantavoMailboxInfo MailboxInfo { get; }

        bool Initialized { get; }

        LantavoDeviceType DeviceType { get; }

        void Initialize();

        bool FileExists(string mailboxIdentifier);

        LantavoMailboxObject GetRoot();

        LantavoMailboxObject GetParent(LantavoMailboxObject mailboxObject);

        IEnumerable<LantavoMailboxObject> GetChildren(LantavoMailboxObject mailboxObject);

        Tuple<bool, string, string, string, int> TestPath(LantavoMailboxTestPathObject testPathObject);
    }
}
