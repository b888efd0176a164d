/*
 * Keeps deep copies of jobs and fetches the job files that are missing on this machine, so that
 * each file of a stored job can later be resolved to a local path. AddJobForTransfer stores a
 * renumbered clone of the job and asks the file transfer controller to send the missing files by
 * fingerprint. The controller then calls GetDownloadPath and InformDownloadFinished on this
 * object, which place each file in a Download folder under the client temp directory and record
 * its path per fingerprint. GetFilesForUpload later resolves each job file to that recorded path
 * or to a fallback. DownloadPending reports whether any requested file is still outstanding, and
 * RegisterFileTransferController must be called before AddJobForTransfer.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.JobDefinition;
using De.Lantavo.ServiceInterface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoJobTransferManager : ILantavoJobTransferManager, ILantavoDownloadAcceptor, INotifyPropertyChanged, ILantavoPreviewSourceProvider
    {
        /// <summary>
        /// Job files whose source download was started by DownloadSourceForJobFile, keyed by the
        /// transfer id that comes back as customId in both download callbacks;
        /// InformDownloadFinished removes the entry.
        /// </summary>
        private readonly Dictionary<Guid, LantavoJobFile> _pendingUploads = new Dictionary<Guid, LantavoJobFile>();
        /// <summary>
        /// Maps a file fingerprint to its local path. An empty string marks a file that was
        /// requested but has no path yet, and any such entry keeps DownloadPending true.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _backupNonLocalFiles = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Deep clones of jobs, keyed by the job key given to AddJobForTransfer.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoJobItem> _backupJobItemCatalog = new ConcurrentDictionary<Guid, LantavoJobItem>();
        /// <summary>
        /// Maps a transfer's interaction id to the fingerprint it carries, from GetDownloadPath
        /// until InformDownloadFinished; any entry keeps DownloadPending true.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _activeDownloads = new ConcurrentDictionary<Guid, string>();

        private readonly string _storageFolder;

        private const string LOCAL_STORAGE_FOLDER = "Download";

        /// <summary>
        /// The controller is used here only to register this object for both download categories
        /// and is not stored, so RegisterFileTransferController still has to supply it before
        /// AddJobForTransfer.
        /// </summary>
        public LantavoJobTransferManager(ILantavoFileSystemFactory fileSystemFactory, 
            ILantavoFileTransferController fileTransferController, ILantavoProviders providers)
        {
            if (fileTransferController == null)
                throw new ArgumentNullException("fileTransferController");
            if (providers == null)
                throw new ArgumentNullException("providers");

            _fileSystemFactory = fileSystemFactory ?? throw new ArgumentNullException("fileSystemFactory");
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.DownloadForJob, this);
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.DownloadSource, this);
            providers.PreviewSourceProvider = this;

            _storageFolder = Path.Combine(LantavoClientSetting.TempDirectoryPath, LOCAL_STORAGE_FOLDER);
            if (Directory.Exists(_storageFolder))
            {
                //Delete all files in the storage folder, that might remain from last program use
                try
                {
                    // Only top-level files are deleted; the first file that fails to delete stops
                    // the rest, and the folder is then reused as it is.
                    Directory.EnumerateFiles(_storageFolder).ToList().ForEach(File.Delete);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceWarning("Failed to delete all files in folder {0}, Exception {1}", _storageFolder, ex.MessageAndType());
                }
            }
            else
            {
                Directory.CreateDirectory(_storageFolder);
            }
        }

        public const string DownloadPendingPropertyName = "DownloadPending";
        private bool _downloadPending;
        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so repeated
        /// recomputation with the same result stays silent.
        /// </summary>
        public bool DownloadPending
        {
            get { return _downloadPending; }
            set
            {
                if (value != _downloadPending)
                {
                    _downloadPending = value;
                    OnPropertyChanged(DownloadPendingPropertyName);
                }
            }
        }

        /// <summary>
        /// Engine jobs skip the download request; every job is then stored as a clone, replacing
        /// any earlier backup under the same key.
        /// </summary>
        public void AddJobForTransfer(Guid jobKey, LantavoJobItem jobItem)
        {
            if (jobItem == null)
                throw new ArgumentNullException("jobItem");
            if (_fileTransferController == null)
                throw new InvalidOperationException("file transfer controller not registered yet");

            if (!jobItem.JobType.HasFlag(LantavoJobTypes.IsEngineJob))
            {
                // Lazy query: both statements below run it again, so the existence check through
                // the file system factory is repeated on each pass.
                var unSyncedFiles = jobItem.JobFiles.Where(x => !_fileSystemFactory.CreateFileInfo(x.OriginalFileName).Exists);
                var fingerprintsForTransfer = unSyncedFiles.Where(x => string.IsNullOrEmpty(x.FileDetail.DownloadFilePath))
                        .Select(x => x.FileDetail.FileFingerprint).ToList();

                foreach (var jobFileWithDownloadPath in unSyncedFiles.Where(x => !string.IsNullOrEmpty(x.FileDetail.DownloadFilePath)))
                {
                    // A download path equal to the file-pool name counts as not downloaded: the
                    // file is requested again and the path cleared, so GetFilesForUpload falls
                    // back to the recorded download or the original name.
                    if (jobFileWithDownloadPath.FileDetail.DownloadFilePath == jobFileWithDownloadPath.FileDetail.FilePoolFileName)
                    {
                        fingerprintsForTransfer.Add(jobFileWithDownloadPath.FileFingerprint);
                        jobFileWithDownloadPath.FileDetail.DownloadFilePath = null;
                    }
                    else if(!File.Exists(jobFileWithDownloadPath.FileDetail.DownloadFilePath))
                        fingerprintsForTransfer.Add(jobFileWithDownloadPath.FileFingerprint);
                }

                // Computed before the markers below are written; the first term already covers the
                // new requests.
                DownloadPending = fingerprintsForTransfer.Any() || _backupNonLocalFiles.Values.Any(string.IsNullOrEmpty) || _activeDownloads.Any();

                foreach (var fingerpint in fingerprintsForTransfer)
                {
                    // The empty marker overwrites any earlier path for this fingerprint until
                    // GetDownloadPath supplies the new one.
                    _backupNonLocalFiles[fingerpint] = string.Empty;
                }

                // No custom id here, so InformDownloadFinished matches these downloads by
                // interaction id through _activeDownloads.
                _fileTransferController.RequestFileUpload(null, LantavoInteractionCategory.DownloadForJob, fingerprintsForTransfer, true, true);
            }

            //Make sure that jobFile indexes really reflect the order of the job files
            jobItem.AdjustOrderIndexes();
            var localizedClone = jobItem.DeepClone();
            //With sites, job files can be partially unsorted
            short i = 0;
            // The clone is renumbered in its own enumeration order, so a job with three files gets
            // 0, 1 and 2 whatever values it held before; GetFilesForUpload sorts on these.
            foreach (var jobFile in localizedClone.JobFiles)
            {
                jobFile.FileIndex = i;
                i++;
            }
            localizedClone.SetProvidersRecursively(jobItem.Providers);

            _backupJobItemCatalog[jobKey] = localizedClone;
        }

        public bool TryGetJobForBackup(Guid jobKey, out LantavoJobItem jobItem)
        {
            return _backupJobItemCatalog.TryGetValue(jobKey, out jobItem);
        }

        /// <summary>
        /// Removing a job also drops the download entries of its fingerprints and deletes those of
        /// its files that lie in the storage folder.
        /// </summary>
        public bool TryRemoveJobFromBackup(Guid jobKey)
        {
            LantavoJobItem jobItem;
            var retVal = _backupJobItemCatalog.TryRemove(jobKey, out jobItem);
            if (retVal)
            {
                ClearBackupStorage(jobItem);
            }
            return retVal;
        }

        public void ClearBackupStorage(LantavoJobItem jobItem)
        {
            if (jobItem == null)
                throw new ArgumentNullException("jobItem");
            ClearBackupDownloads(jobItem.JobFiles.Select(x => x.FileFingerprint));
        }

        /// <summary>
        /// Empties only the job catalog; fingerprint entries and files in the storage folder are
        /// kept.
        /// </summary>
        public void ClearBackupStorage()
        {
            _backupJobItemCatalog.Clear();
        }

        public IEnumerable<KeyValuePair<Guid, LantavoJobItem>> GetAllBackupJobs()
        {
            // Returns a copied list, so callers can enumerate it while the catalog changes.
            return _backupJobItemCatalog.ToList();
        }

        /// <summary>
        /// Gives one path per job file that has a FileDetail, ordered by FileIndex; an unknown key
        /// gives an empty list.
        /// </summary>
        public IEnumerable<string> GetFilesForUpload(Guid jobKey)
        {
            var retVal = new List<string>();
            LantavoJobItem jobItem;
            if (_backupJobItemCatalog.TryGetValue(jobKey, out jobItem))
            {
                foreach (var jobFile in jobItem.JobFiles.OrderBy(jf => jf.FileIndex).Where(x => x.FileDetail != null))
                {
                    string sourceFilePath = string.Empty;
                    // A fingerprint entry wins even while it is still the empty marker, in which
                    // case an empty string is returned for that file.
                    if (!_backupNonLocalFiles.TryGetValue(jobFile.FileFingerprint, out sourceFilePath))
                    {
                        //Watch out! For FilePoolFileDetails (non uploaded files) it's the FilePoolFileName the Client call download for local path acquisition
                        if (!string.IsNullOrEmpty(jobFile.FileDetail.DownloadFilePath))
                        {
                            sourceFilePath = jobFile.FileDetail.DownloadFilePath;
                        }
                        else
                        {
                            sourceFilePath = jobFile.OriginalFileName;
                        }
                    }
                    retVal.Add(sourceFilePath);
                }
            }
            return retVal;
        }

        private ILantavoFileTransferController _fileTransferController;
        private ILantavoFileSystemFactory _fileSystemFactory;

        public void RegisterFileTransferController(ILantavoFileTransferController fileTransferController)
        {
            _fileTransferController = fileTransferController;
        }

        /// <summary>
        /// Chooses where the controller writes an incoming file and records the transfer as active.
        /// </summary>
        public Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            switch (interactionCategory)
            {
                case LantavoInteractionCategory.DownloadForJob:
                case LantavoInteractionCategory.DownloadSource:
                    if (fileInfoBasic == null)
                    {
                        return null;
                    }
                    // If the same interaction id arrives twice, TryAdd keeps the first
                    // fingerprint.
                    _activeDownloads.TryAdd(interactionId, fileInfoBasic.Fingerprint);

                    // Example: interaction id 1b2c… for a source path ending in part.stl gives
                    // Download\1b2c….stl, so concurrent transfers of equally named files never
                    // share a target.
                    var localFilePath = Path.Combine(_storageFolder, interactionId.ToString() + Path.GetExtension(fileInfoBasic.FullPath));
                    try
                    {
                        // Removes a leftover file with the same name; each listed failure is
                        // traced and turns into a null result.
                        File.Delete(localFilePath);
                    }
                    catch (ArgumentNullException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return null;
                    }
                    catch (ArgumentException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return null;
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return null;
                    }
                    catch (PathTooLongException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return null;
                    }
                    catch (IOException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return null;
                    }
                    catch (NotSupportedException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return null;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        LantavoTracer.TraceException(ex);
                        return null;
                    }

                    // Replaces the empty marker with the path the file will be written to.
                    _backupNonLocalFiles[fileInfoBasic.Fingerprint] = localFilePath;
                    if (interactionCategory == LantavoInteractionCategory.DownloadSource)
                    {
                        // customId is the transfer id from DownloadSourceForJobFile; the job file
                        // receives the path now, before the download has finished.
                        if (customId != null)
                        {
                            LantavoJobFile jobFile;
                            _pendingUploads.TryGetValue(customId.Value, out jobFile);
                            if (jobFile != null)
                                jobFile.FileDetail.DownloadFilePath = localFilePath;
                            else
                                LantavoTracer.TraceWarning("Can't set download file path, because the job file for the custom id {0} is null.", customId.Value);
                        }
                        else
                            LantavoTracer.TraceWarning("Can't set download file path, because the custom id is null.");
                    }
                    return new Tuple<string, bool>(localFilePath, false);
            }
            // Categories other than the two above go to the shared unhandled helper.
            return this.GetDownloadPathUnhandled(interactionCategory);
        }

        /// <summary>
        /// Records the final path of a finished transfer, ends its active entry and recomputes
        /// DownloadPending; both handled categories return true.
        /// </summary>
        public bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            switch (interactionCategory)
            {
                case LantavoInteractionCategory.DownloadForJob:
                case LantavoInteractionCategory.DownloadSource:
                    if (interactionCategory == LantavoInteractionCategory.DownloadForJob)
                    {
                        // Throws InvalidOperationException if GetDownloadPath never recorded this
                        // interaction id.
                        var fingerprint = GetFingerprint(interactionId);
                        if (finalFilePath != null)
                        {
                            _backupNonLocalFiles[fingerprint] = finalFilePath;
                        }
                        // A canceled download drops the fingerprint entry entirely, even after a
                        // final path was just set, so it no longer counts as pending and
                        // GetFilesForUpload falls back to the job file's own paths.
                        if (canceled)
                        {
                            string temp;
                            _backupNonLocalFiles.TryRemove(fingerprint, out temp);
                        }
                        RemoveFromActiveDownloads(interactionId);
                        // Example: two files were requested; after the first finishes, one marker
                        // is still empty, so DownloadPending stays true; after the second, no
                        // marker or active download is left and it turns false.
                        if (_backupNonLocalFiles.Values.Any(string.IsNullOrEmpty) || _activeDownloads.Any())
                            DownloadPending = true;
                        else
                            DownloadPending = false;
                    }
                    else
                    {
                        if (customId != null)
                        {
                            LantavoJobFile jobFile;
                            _pendingUploads.TryGetValue(customId.Value, out jobFile);
                            // The entry is removed whether or not a job file was found.
                            _pendingUploads.Remove(customId.Value);
                            if (jobFile != null)
                            {
                                // A blank final path keeps the path already set in
                                // GetDownloadPath.
                                if (!string.IsNullOrWhiteSpace(finalFilePath))
                                    jobFile.FileDetail.DownloadFilePath = finalFilePath;
                                jobFile.FileDetail.DownloadingSourceFile = false;
                            }
                            else
                                LantavoTracer.TraceWarning("Can't set final file path, because there is no job file for the custom id {0}", customId.Value);
                        }
                        else
                            LantavoTracer.TraceWarning("Can't set final file path, because the custom id is null.");
                        RemoveFromActiveDownloads(interactionId);
                        DownloadPending = _backupNonLocalFiles.Values.Any(string.IsNullOrEmpty) || _activeDownloads.Any();
                    }
                    return true;
            }
            return this.InformDownloadFinishedUnhandled(interactionCategory);
        }

        /// <summary>
        /// Requests the source file of a single job file; the callbacks find the job file again
        /// through the new transfer id passed as customId.
        /// </summary>
        public void DownloadSourceForJobFile(LantavoJobFile jobFile)
        {
            if (jobFile == null)
                throw new ArgumentNullException("jobFile");
            // A fresh id is used so that Add does not meet an existing key.
            var transferId = Guid.NewGuid();
            _pendingUploads.Add(transferId, jobFile);
            jobFile.FileDetail.DownloadingSourceFile = true;
            _fileTransferController.RequestFileUpload(transferId, LantavoInteractionCategory.DownloadSource, new List<string>() { jobFile.FileDetail.FileFingerprint }, true, true);
        }

        public bool ContainsBackupJob(Guid jobKey)
        {
            return _backupJobItemCatalog.ContainsKey(jobKey);
        }

        /// <summary>
        /// Drops the fingerprint entries and deletes the matching files that were placed in the
        /// storage folder.
        /// </summary>
        private void ClearBackupDownloads(IEnumerable<string> fingerPrints)
        {
            foreach (string uploadFile in fingerPrints)
            {
                string removedUpload;
                if (_backupNonLocalFiles.TryRemove(uploadFile, out removedUpload))
                {
                    // Only files in the storage folder are deleted, matched by exact string
                    // comparison of the directory; paths elsewhere only lose their entry.
                    if (Path.GetDirectoryName(removedUpload) == _storageFolder)
                    {
                        try
                        {
                            // Only LantavoOperationFailedException is caught here. Any other exception
                            // stops the loop and reaches the caller.
                            removedUpload.SecureOrNormalDeleteFile(false);
                        }
                        catch (LantavoOperationFailedException ex)
                        {
                            LantavoTracer.TraceWarning("Could not delete {0}, Exception: {1}", removedUpload, ex.MessageAndType());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an interaction id to the fingerprint recorded by GetDownloadPath.
        /// </summary>
        private string GetFingerprint(Guid uploadId)
        {
            if (_activeDownloads.TryGetValue(uploadId, out string fingerprint))
                return fingerprint;
            throw new InvalidOperationException("Upload Id not found in active downloads.");
        }

        /// <summary>
        /// An id that is not present is ignored.
        /// </summary>
        private void RemoveFromActiveDownloads(Guid uploadId)
        {
            _activeDownloads.TryRemove(uploadId, out string _);
        }

        #region #INotifyChanged-Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged.Raise(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
