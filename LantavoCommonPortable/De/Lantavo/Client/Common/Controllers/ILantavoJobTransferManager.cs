using System.Collections.Generic;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Upload : Copies all file from given jobItemKey and submit them to the server 
    /// Backup : Copies all jobItems to a given folder, can be used for a variable number of times to store different keys
    /// Viewer : Copies all file from given jobItemKey into the Viewers lantavoData folder  
    /// </summary>
    public interface ILantavoJobTransferManager : ILantavoDownloadAcceptor
    {
        /// <summary>
        /// True while a transfer is still running; wait for it before clearing the backup.
        /// </summary>
        bool DownloadPending { get; }

        void AddJobForTransfer(System.Guid jobKey, LantavoJobItem jobItem);

        /// <summary>
        /// Backups are held under the client job key.
        /// </summary>
        bool TryGetJobForBackup(System.Guid jobKey, out LantavoJobItem jobItem);

        bool TryRemoveJobFromBackup(System.Guid jobKey);

        /// <summary>
        /// This overload clears only the storage of the given job; the parameterless one clears
        /// all.
        /// </summary>
        void ClearBackupStorage(LantavoJobItem jobItem);

        IEnumerable<System.Collections.Generic.KeyValuePair<System.Guid, LantavoJobItem>> GetAllBackupJobs();

        void ClearBackupStorage();

        IEnumerable<string> GetFilesForUpload(System.Guid jobKey);

        /// <summary>
        /// Register the controller before adding jobs, since uploads go through it.
        /// </summary>
        void RegisterFileTransferController(ILantavoFileTransferController fileTransferController);

        bool ContainsBackupJob(System.Guid jobKey);
    }
}
