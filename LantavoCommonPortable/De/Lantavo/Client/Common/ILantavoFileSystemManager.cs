/*
 * File system contract: an observable list of removable storage devices, an explicit Initialize
 * step with its flag, and creation of mailbox modules.
 */
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common
{

    public interface ILantavoFileSystemManager
    {
        ObservableCollection<ILantavoDirectoryInfo> RemovableStorageDevices { get; }

        bool Initialized { get; }

        void Initialize();

        ILantavoMailboxModule CreateMailboxModule(LantavoMailboxInfo mailboxInfo);
    }
}
