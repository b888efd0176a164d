namespace De.Lantavo.Client.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;

    /// <summary>
    /// This class handles the download of files that are actually available to the client but the corresponding interaction does not provide a file path.
    /// A situation that occurs when the interaction is processed remotely and create a copy of the file in the file pool.
    /// This also handles the file transfer from one directory to another.
    /// </summary>
    public class LantavoClientDownloadManager
    {
        // reference to the connection controller as source for the properties
        private readonly ILantavoConnectionController _connectionController;

        // registered acceptors to call when the download finished or to ask for another path.
        private readonly Dictionary<LantavoInteractionCategory, ILantavoDownloadAcceptor> _downloadAcceptors;

        private readonly ILantavoFileSystemFactory _fileSystemFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientDownloadManager"/> class.
        /// </summary>
        /// <param name="connectionController">Holds the connection to the server.</param>
        /// <param name="fileSystemFactory">File system factory used to create file system objects.</param>
        public LantavoClientDownloadManager(ILantavoConnectionController connectionController, ILantavoFileSystemFactory fileSystemFactory)
        {
            // Hands files from the file pool to acceptors, registered one per interaction
            // category.
            _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            _fileSystemFactory = fileSystemFactory ?? throw new ArgumentNullException(nameof(fileSystemFactory));
            _downloadAcceptors = new Dictionary<LantavoInteractionCategory, ILantavoDownloadAcceptor>();
        }

        /// <summary>
        /// Registers the given <paramref name="acceptor"/> for all interactions of the given <paramref name="category"/>.
        /// Should an acceptor already exist, it will be overwritten.
        /// </summary>
        /// <param name="category">The type of interaction for which the acceptor is for.</param>
        /// <param name="acceptor">The acceptor.</param>
        public void RegisterDownloadAcceptor(LantavoInteractionCategory category, ILantavoDownloadAcceptor acceptor)
        {
            // A later registration for the same category replaces the earlier one. A null acceptor
            // is stored as well; lookups then find it without the warning and return null or
            // false.
            _downloadAcceptors[category] = acceptor;
        }

        /// <summary>
        /// Triggers to for a possible, new path for the initial download directory.
        /// </summary>
        /// <param name="interactionId">Informational Id of the related <see cref="LantavoInteraction"/>.</param>
        /// <param name="customId">Custom ID that was set for the interaction.</param>
        /// <param name="interactionCategory">Type of the interaction.</param>
        /// <param name="fileInfoBasic">Informational some of file information for the file the will be the destination file name and is needed to determine the possible destination directory.</param>
        public Tuple<string, bool> AcceptorGetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            ILantavoDownloadAcceptor acceptor;
            // With no acceptor registered, the warning is traced and the method returns null.
            if (!_downloadAcceptors.TryGetValue(interactionCategory, out acceptor))
            {
                LantavoTracer.TraceWarning("No acceptor for {0} '{1}'.", nameof(LantavoInteractionCategory), interactionCategory);
            }

            return acceptor?.GetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic);
        }

        /// <summary>
        /// Triggers the final cleanup and finalization after the file download succeeds or was canceled.
        /// </summary>
        /// <param name="interactionId">Informational Id of the related <see cref="LantavoInteraction"/>.</param>
        /// <param name="customId">Custom ID that was set for the interaction.</param>
        /// <param name="interactionCategory">Type of the interaction.</param>
        /// <param name="canceled">Indicator if the transfer was canceled (true) or completed successfully (false).</param>
        /// <param name="finalFilePath">The final file path, which the acceptor may use to start processing the download file.</param>
        public bool AcceptorInformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            ILantavoDownloadAcceptor acceptor;
            // With no acceptor registered, the warning is traced and the method returns false.
            if (!_downloadAcceptors.TryGetValue(interactionCategory, out acceptor))
            {
                LantavoTracer.TraceWarning("No acceptor for {0} '{1}'.", nameof(LantavoInteractionCategory), interactionCategory);
            }           

            return acceptor != null && acceptor.InformDownloadFinished(interactionId, customId, interactionCategory, canceled, finalFilePath);
        }

        /// <summary>
        /// Starts a file copy for the downloaded file if necessary.
        /// </summary>
        /// <param name="interactionId">Informational Id of the related <see cref="LantavoInteraction"/>.</param>
        /// <param name="customId">Custom ID that was set for the interaction.</param>
        /// <param name="interactionCategory">Type of the interaction.</param>
        /// <param name="fileInfoBasic">Informational some of file information for the file the will be the destination file name and is needed to determine the possible destination directory.</param>
        /// <param name="filePoolFilePath">The full file path of the file in the file pool directory.</param>
        /// <param name="forceFileUpload">By default, if a file is already local, its path is sent to the server and no file is copied around.
        /// If you set <paramref name="forceFileUpload"/> to <c>true</c>, the file IS copied to the file pool.
        /// </param>
        /// <returns><c>true</c> if the acceptor still needs a path (via GetDownloadPath), otherwise <c>false</c>.</returns>
        public bool DownloadCommitFileInfo(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, string filePoolFilePath, bool forceFileUpload)
        {
            // Checked before filePoolFilePath, so a null fileInfoBasic throws even when there is
            // nothing to commit.
            if (fileInfoBasic == null)
            {
                throw new ArgumentNullException(nameof(fileInfoBasic));
            }

            // Without a file pool path nothing happens and no acceptor is informed; the result is
            // false.
            if (filePoolFilePath != null)
            {
                bool result;
                var filePoolDirectory = Path.GetDirectoryName(filePoolFilePath);

                var isLocallyAccessible = IsLocallyAccessible(filePoolFilePath);
                var complyPathFilePool = IsComplyingWithLocalFileTransmissionMode(filePoolFilePath, filePoolDirectory);

                // first ask: Is the copied file locally accessible and comply with path restrictions?
                if (isLocallyAccessible && complyPathFilePool && !forceFileUpload)
                {
                    // done
                    AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, filePoolFilePath);
                    result = false;
                }
                else
                {
                    bool fileInfoBasicLocallyAccessible;
                    // In Prohibited mode the original path is never used directly, so only a file
                    // pool copy can reach the acceptor.
                    if (LocalFileTransmissionMode() == LantavoLocalFileTransmissionMode.Prohibited)
                    {
                        fileInfoBasicLocallyAccessible = false;
                    }
                    else
                    {
                        fileInfoBasicLocallyAccessible = IsLocallyAccessible(fileInfoBasic.FullPath);
                    }

                    // Second choice: the original file, if it exists and its location is allowed
                    // under the current mode.
                    var complyPathFileInfoBasic = IsComplyingWithLocalFileTransmissionMode(
                        fileInfoBasic.FullPath,
                        filePoolDirectory);

                    // second proof: is the final destination of the file is locally accessible or both paths are equal and comply with path restriction?
                    if (fileInfoBasicLocallyAccessible && complyPathFileInfoBasic)
                    {
                        // done
                        AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, fileInfoBasic.FullPath);
                        result = false;
                    }
                    else
                    {
                        // set the file pool path
                        // if filePoolFilePath points inside a directory (which is the case if hasDestinationFilePath is false), we have to add a file name
                        var finalFilePoolFilePath = FinalFilePoolFilePath(
                            fileInfoBasic.FullPath,
                            fileInfoBasic.Fingerprint,
                            filePoolDirectory);
                        var finalFileAccessiblePathFilePool = IsLocallyAccessible(finalFilePoolFilePath);
                        var finalComplyFilePath = IsComplyingWithLocalFileTransmissionMode(
                            finalFilePoolFilePath,
                            filePoolDirectory);

                        if (finalFileAccessiblePathFilePool && finalComplyFilePath)
                        {
                            // done
                            AcceptorInformDownloadFinished(interactionId, customId, interactionCategory, false, finalFilePoolFilePath);
                            result = false;
                        }
                        else
                        {
                            // no way getting around - we need to copy the file
                            var fileInfo = _fileSystemFactory.CreateFileInfo(finalFilePoolFilePath);

                            // Anything at the fingerprint-named path is removed before another
                            // copy is attempted.
                            fileInfo.Delete();

                            // A readable source exists, so the copy runs in the background. The
                            // result is false because InitializeFileCopy informs the acceptor
                            // itself when the copy ends.
                            if (isLocallyAccessible || fileInfoBasicLocallyAccessible)
                            {
                                // copy the already accessible file to the file pool
                                var accessibleFilePath = isLocallyAccessible ? filePoolFilePath : fileInfoBasic.FullPath;
                                result = false;
                                InitializeFileCopy(
                                    finalFilePoolFilePath,
                                    accessibleFilePath,
                                    interactionId,
                                    customId,
                                    interactionCategory);
                            }
                            else
                            {
                                // the file is not locally accessible => let other download to the file pool in thr usual way
                                result = true;
                            }
                        }
                    }
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// Returns the current local file transmission mode from the connection setting (if known).
        /// If the connection setting is null or <see cref="LantavoLocalFileTransmissionMode" /> is <see cref="LantavoLocalFileTransmissionMode.Autodetect"/>
        /// we interpret the setting as <see cref="LantavoLocalFileTransmissionMode.Intranet"/>.
        /// </summary>
        /// <returns>The current local file transmission mode.</returns>
        private LantavoLocalFileTransmissionMode LocalFileTransmissionMode()
        {
            // A missing setting and Autodetect both fall back to Intranet, so callers never see
            // Autodetect or null here.
            var result = this._connectionController.ConnectionSetting?.LocalFileTransmissionMode;
            if (result == null)
            {
                // connectionSetting is null => null is not comparable to anything => warning
                result = LantavoLocalFileTransmissionMode.Intranet;
                LantavoTracer.TraceWarning(
                    "{0} is unknown because the connection settings is null. Using {1} instead.",
                    nameof(LantavoClientConnectionSetting.LocalFileTransmissionMode),
                    result);
            }
            else if (result == LantavoLocalFileTransmissionMode.Autodetect)
            {
                // see ATP-531
                result = LantavoLocalFileTransmissionMode.Intranet;
                LantavoTracer.TraceWarning(
                    "{0} of the connection settings is {2}. Using {1} instead.",
                    nameof(LantavoClientConnectionSetting.LocalFileTransmissionMode),
                    result,
                    LantavoLocalFileTransmissionMode.Autodetect);
            }

            return result.Value;
        }

        private bool IsLocallyAccessible(string filePath)
        {
            try
            {
                // Only the three caught exception types count as not accessible; any other
                // exception reaches the caller.
                return _fileSystemFactory.CreateFileInfo(filePath).Exists;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (LantavoAccessException)
            {
                return false;
            }
            catch (LantavoPathException)
            {
                return false;
            }
        }

        private bool IsComplyingWithLocalFileTransmissionMode(string filePath, string filePoolPath)
        {
            if (filePath == null)
            {
                return false;
            }

            // Paths inside the file pool directory pass in every mode, even Prohibited.
            if (IsInFilePoolDirectory(filePath, filePoolPath))
            {
                // ATP 877. This path is a standard temporary directory, it should not be taken care of.
                return true;
            }

            bool result;
            // Intranet allows any path not on a removable device. Intranet2 and Prohibited allow
            // only file pool paths. Other values throw; Autodetect never gets here, because
            // LocalFileTransmissionMode maps it to Intranet.
            switch (LocalFileTransmissionMode())
            {
                case LantavoLocalFileTransmissionMode.Intranet:
                    // path must not point to a removable device
                    result = !_fileSystemFactory.IsOnRemovableDevice(filePath);
                    break;
                case LantavoLocalFileTransmissionMode.Intranet2:
                case LantavoLocalFileTransmissionMode.Prohibited:
                    result = false;
                    break;
                default:
                    throw new InvalidOperationException(
                        LantavoNewToolsPortable.ExceptionFormat(
                            "{0} of the connection settings is unknown.",
                            nameof(LantavoClientConnectionSetting.LocalFileTransmissionMode)));
            }

            return result;
        }

        private static bool IsInFilePoolDirectory(string filePath, string filePoolPath)
        {
            if (filePath == null)
            {
                return false;
            }

            // Plain ordinal prefix test, so case differences in the directory part count as
            // outside the pool.
            return filePath.StartsWith(filePoolPath, StringComparison.Ordinal);
        }

        private static string FinalFilePoolFilePath(string originalFilePath, string fileFingerprint, string filePoolPath)
        {
            // Example: "scan.pdf" with fingerprint F in directory D gives D/F.PDF. A file without
            // an extension gives D/F.NONE, because ".none" is uppercased too.
            var fileExtension = Path.GetExtension(originalFilePath);
            if (string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = ".none";
            }

            var fileName = fileFingerprint + fileExtension.ToUpperInvariant();
            return Path.Combine(filePoolPath, fileName);
        }

        private void StartCopy(string accessibleFilePath, string filePoolFilePath)
        {
            try
            {
                var copyFileInfo = _fileSystemFactory.CreateFileInfo(accessibleFilePath);
                // Copy failures of the caught types are swallowed, and the acceptor is still
                // informed afterwards with the file pool path.
                copyFileInfo.CopyTo(filePoolFilePath, false);
            }
            catch (ArgumentNullException)
            {
            }
            catch (LantavoAccessException)
            {
            }
            catch (LantavoPathException)
            {
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Starts the actual file copy in a new task and informs the acceptor about the action.
        /// </summary>
        /// <param name="filePoolFilePath">File pool path to place the file into.</param>
        /// <param name="accessibleFilePath">An available file path to the file to copy.</param>
        /// <param name="transferId">The identifier of the related interaction.</param>
        /// <param name="customId">Custom Id to relate the transfer to an interaction.</param>
        /// <param name="uploadCategory">Type of the interaction.</param>
        private void InitializeFileCopy(string filePoolFilePath, string accessibleFilePath, Guid transferId, Guid? customId, LantavoInteractionCategory uploadCategory)
        {
            // The copy runs on the thread pool so the caller is not blocked by a large file.
            Task.Run(
                () =>
                    {
                        try
                        {
                            StartCopy(accessibleFilePath, filePoolFilePath);
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    })
                .ContinueWith(
                    x =>
                        {
                            try
                            {
                                AcceptorInformDownloadFinished(transferId, customId, uploadCategory, false, filePoolFilePath);
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceException(ex);
                            }
                        },
                    TaskScheduler.Current);
        }
    }
}
