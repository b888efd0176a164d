/*
 * Verifies and applies update packages that the server announces through callbacks. A verify
 * callback opens the zip and reads its PackageInfo.xml. It extracts the MSI named there, checks
 * its SHA-256 hash and that its version is higher than the running one, extracts the other entries
 * next to the zip, and records the result in _availableUpdates before reporting back to the
 * server. A later trigger callback for the same id looks that record up, so verify must come
 * first. It then stops the server service, runs the package's delete and execute steps and the
 * listed folder deletes, installs the MSI and reboots. _resetEvent and _processExitCode pass exit
 * codes from the Exited handler to FileExecute, and RestartRequired links the install to the
 * shutdown done on the next successful log-on.
 */
#region Using

using De.Lantavo.Common;
using De.Lantavo.Common.SystemTool;
using De.Lantavo.Installer;
using Ninject;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

#endregion

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Controller to handle the software update for the component.
    /// </summary>
    public sealed class LantavoSoftwareUpdateController : LantavoController, ILantavoSoftwareUpdateController, ILantavoServiceCallbackSoftwareUpdate
    {
        #region Construction and Destruction

        /// <summary>
        /// Constructor for the controller.
        /// </summary>
        /// <param name="communicationContext">The context to use for communication with the server.</param>
        /// <param name="changesManager">Optional. The manager to keep track of the changes.</param>
        /// <param name="connectionController">The connection controller to use.</param>
        [Inject]
        public LantavoSoftwareUpdateController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController) : base(communicationContext, changesManager, connectionController)
        {
            // The connection controller is needed right away for the log-on subscription and later
            // for the running program version that update versions are compared against.
            if (connectionController == null)
            {
                throw new ArgumentNullException(nameof(connectionController));
            }
            // This subscription stays active until StopController removes it; Dispose does not
            // remove it.
            ConnectionController.LogOnSuccessful += ConnectionController_LogOnSuccessful;
            FinalizeConstructor(null, null);
        }

        /// <summary>
        /// Runs on each successful log-on: if an earlier install left RestartRequired set, the flag
        /// is cleared and a shutdown is started; exceptions are only traced so log-on handling is
        /// not disturbed.
        /// </summary>
        private void ConnectionController_LogOnSuccessful(object sender, LantavoLogOnSuccessfulEventArgs e)
        {
            try
            {
                if (RestartRequired)
                {
                    LantavoTracer.TraceWarning("The monitor detected a pending restart. System will restart now.");
                    // The flag is cleared before the shutdown is queued, so a second log-on before
                    // the shutdown happens does not queue another one.
                    RestartRequired = false;
                    ServiceCallbackTriggerShutdown();
                }
                else
                {
                    LantavoTracer.TraceInfo("No pending restart detected.");
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Raised by a process started in FileExecute; it stores the exit code and wakes the thread
        /// blocked on _resetEvent.
        /// </summary>
        private void FileProcess_Exited(object sender, EventArgs e)
        {
            Process p = sender as Process;
            if (p != null)
            {
                // Unsubscribing keeps a later Exited event from reaching this handler twice.
                p.Exited -= FileProcess_Exited;
                _processExitCode = p.ExitCode;
                // The exit code is stored before Set, so the waiting thread reads the new value
                // once WaitOne returns.
                _resetEvent.Set();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Property to set/get the restart required flag.
        /// </summary>
        /// <remarks>If the property value changes the PropertyChanged event will raise.</remarks>
        public bool RestartRequired
        {
            get => _restartRequired;
            set
            {
                // PropertyChanged is raised only when the value actually changes, so setting true
                // twice notifies once.
                if (_restartRequired != value)
                {
                    _restartRequired = value;
                    OnPropertyChanged(RestartRequiredPropertyName);
                }
            }
        }

        /// <summary>
        /// Property to set and get the LocalFileStorageDirectory.
        /// </summary>
        /// /// <remarks>If the property value changes the PropertyChanged event will raise.</remarks>
        public string LocalFileStorageDirectory
        {
            get => _localFileStorageDirectory;
            set
            {
                if (_localFileStorageDirectory != value)
                {
                    _localFileStorageDirectory = value;
                    OnPropertyChanged(LocalFileStorageDirectoryPropertyName);
                }
            }
        }

        /// <summary>
        /// Stop the controller.
        /// </summary>
        public void StopController()
        {
            // Only detaches the log-on handler; pending tasks started by the callbacks keep
            // running.
            ConnectionController.LogOnSuccessful -= ConnectionController_LogOnSuccessful;
        }

        /// <summary>
        /// Callback to get informed if there is an update package available for verification.
        /// </summary>
        /// <param name="updateId">The identification of the update.</param>
        /// <param name="pathToUpdatePackage">The path to the zip archive containing the update packages.</param>
        public void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage)
        {
            // Verification runs on a thread-pool task so the callback returns at once; the result
            // reaches the server later through InformServerUpdateVerified.
            Task.Run(() =>
            {
                VerifyUpdateInternal(updateId, pathToUpdatePackage);
            });
        }

        /// <summary>
        /// Ensures the server always gets an answer: the finally block reports either the real
        /// status or a failure status built from the exception.
        /// </summary>
        private void VerifyUpdateInternal(Guid updateId, string pathToUpdatePackage)
        {
            LantavoUpdatePackageStatus verifyStatus = null;
            try
            {
                verifyStatus = VerifyUpdate(updateId, pathToUpdatePackage);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, pathToUpdatePackage);
                verifyStatus = new LantavoUpdatePackageStatus(false, "0.0.0.0", new List<string> { e.Message, pathToUpdatePackage }, new List<string> { e.Message, pathToUpdatePackage });
            }
            finally
            {
                // Runs even after an exception, so verifyStatus is never null here.
                InformServerUpdateVerified(updateId, verifyStatus);
                LantavoTracer.TraceInfo("Informed the server that update to {0} is {1}", verifyStatus.VersionNumber, verifyStatus.Verified ? "valid" : "not valid");
            }
        }

        /// <summary>
        /// Callback to get the notification if an update for the identificator should be triggered.
        /// </summary>
        /// <param name="updateId">The identification of the update.</param>
        public void ServiceCallbackTriggerUpdate(Guid updateId)
        {
            // Work runs on a thread-pool task; the callback returns before the service is stopped
            // or anything is deleted.
            Task.Run(() =>
            {
                TriggerUpdateInternal(updateId);
            });
        }

        /// <summary>
        /// Order matters: stop the server service, apply maintenance deletes and executables,
        /// process the _del.txt list, then install the MSI; a reboot follows if the service was
        /// stopped or a restart is pending.
        /// </summary>
        private void TriggerUpdateInternal(Guid updateId)
        {
            bool _serviceStopped = false;
            try
            {
                // An id that was never verified makes the indexer throw KeyNotFoundException,
                // which the catch below traces; _serviceStopped stays false then, so a reboot
                // follows only if RestartRequired was already set.
                Tuple<string, LantavoPackage> updatePackage = _availableUpdates[updateId];
                if (updatePackage != null)
                {
                    // The returned flag is true only if the stop and the wait for the Stopped
                    // state both succeed.
                    _serviceStopped = ShutDownServer(_serviceStopped);
                    // These are reset by DeleteDirectory and DeleteFile for every existing path,
                    // so after the loops they only describe the last existing entry.
                    int exceptionCounter = 0;
                    bool success = false;

                    LantavoMaintenance maintenanceNode = updatePackage.Item2.Maintenance;
                    if (null != maintenanceNode)
                    {
                        LantavoTracer.TraceInfo("Found {0} folders to delete.", maintenanceNode.FolderToDelete.Count);
                        foreach (LantavoPathEntry folder in maintenanceNode.FolderToDelete)
                        {
                            // Each delete retries on IO or access errors; any other exception ends
                            // up in the outer catch and skips all remaining steps, including the
                            // install.
                            DeleteDirectory(ref exceptionCounter, ref success, folder);
                        }

                        LantavoTracer.TraceInfo("Found {0} files to delete.", maintenanceNode.FileToDelete.Count);
                        foreach (LantavoPathEntry file in maintenanceNode.FileToDelete)
                        {
                            DeleteFile(ref exceptionCounter, ref success, file);
                        }

                        LantavoTracer.TraceInfo("Found {0} files to execute.", maintenanceNode.FileToExecute.Count);
                        foreach (LantavoExecutePathEntry file in maintenanceNode.FileToExecute)
                        {
                            // Relative executable paths are resolved against the folder holding
                            // the extracted MSI.
                            FileExecute(updatePackage, file);
                        }
                    }
                    // Needs LocalFileStorageDirectory to be set; a null value makes Path.Combine
                    // throw, and the outer catch then skips the install.
                    DeleteHiddenFiles();
                    // Sets RestartRequired, so the check below reboots even if stopping the
                    // service failed.
                    UpdateServerMSI(updatePackage);
                }

                else
                    LantavoTracer.TraceWarning("The update package for update with id {0} is null.", updateId);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }

            // Runs after the catch too, so a failed update with the service stopped still ends in
            // a reboot.
            if (_serviceStopped || RestartRequired)
            {
                RestartRequired = false;
                LantavoTracer.TraceWarning("System shutdown initiated to recover from incomplete update.");
                LantavoNetworkInfo.Reboot();
            }
        }

        private void FileExecute(Tuple<string, LantavoPackage> updatePackage, LantavoExecutePathEntry file)
        {
            // For example, an entry "tools\setup.exe" with the MSI at "C:\Upd\a.msi" resolves to
            // "C:\Upd\tools\setup.exe"; rooted paths are used as given.
            string path = Path.IsPathRooted(file.Path) ? file.Path : Path.Combine(Path.GetDirectoryName(updatePackage.Item1), file.Path);

            if (File.Exists(path))
            {
                try
                {
                    // The command line is appended after a space only when one is given; otherwise
                    // the bare path is started.
                    string processCommand = string.IsNullOrEmpty(file?.CommandLine) ? path : $"{path} {file.CommandLine}";
                    var processResult = LantavoApplicationLoader.StartProcessAndBypassUAC(processCommand);
                    LantavoTracer.TraceInfo("Starting the process {0} returned {1}.", processCommand, processResult.Item1);
                    // Item2 of the loader result is taken as the process id; GetProcessById throws
                    // if that process has already ended, and the catch below traces it.
                    Process process = Process.GetProcessById((int)processResult.Item2);
                    if (process != null)
                    {
                        LantavoTracer.TraceInfo("Process with Id {0} found as: {1}", processResult.Item2, process.ProcessName);
                        // Handle procces exit event
                        process.EnableRaisingEvents = true;
                        process.Exited += FileProcess_Exited;

                        // Blocks this update task for at most MaxWaitTime; if the wait times out,
                        // _processExitCode is not rewritten and still holds the value from the
                        // previous run.
                        _resetEvent.WaitOne(file.MaxWaitTime);
                        // Resetting returns the event to unsignalled so the next executable waits
                        // for its own exit.
                        _resetEvent.Reset();

                        // Zero is logged as info and any other code as a warning; execution
                        // continues either way.
                        if (_processExitCode == 0)
                        {
                            LantavoTracer.TraceInfo("Executed {0}. The process returned {1}.", path, _processExitCode);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Executed {0}. The process returned {1}.", path, _processExitCode);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceError("Cannot get the process for id {0}.", processResult.Item2);
                    }
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception, "executing {0} {1}.", path, file.CommandLine);
                }
            }
            else
            {
                LantavoTracer.TraceError("Cannot execute {0} from {1}, because the file does not exist.", file.Path, path);
            }
        }

        /// <summary>
        /// Starts the extracted MSI and waits up to ten minutes; a timeout or an exception is only
        /// traced, and the update sequence continues to the reboot check.
        /// </summary>
        private void UpdateServerMSI(Tuple<string, LantavoPackage> updatePackage)
        {
            try
            {
                // Server update msi needs reboot.
                RestartRequired = true;
                // RestartRequired is set before the start, so even a failed start leaves a pending
                // restart for the caller and for the next log-on.
                LantavoTracer.TraceInfo("Start installing update from {0}...", updatePackage.Item1);
                Process process = Process.Start(updatePackage.Item1);
                // 600_000 ms is 10 minutes.
                const int waitForExitTimeout = 600_000;
                if (process.WaitForExit(waitForExitTimeout))
                {
                    // The parameterless wait returns once the process has exited and also lets any
                    // pending asynchronous output handling finish.
                    process.WaitForExit();
                    LantavoTracer.TraceInfo("Successfully executed {0}. The process returned {1}.", updatePackage.Item1, process.ExitCode);
                }
                else
                {
                    LantavoTracer.TraceWarning("The execution of {0} did not finish within {1} milliseconds.", updatePackage.Item1, waitForExitTimeout);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void DeleteHiddenFiles()
        {
            // _del.txt in the local storage directory lists one folder per line; each is deleted
            // with all its contents.
            string localFileStoragePath = Path.Combine(LocalFileStorageDirectory, "_del.txt");
            if (File.Exists(localFileStoragePath))
            {
                LantavoTracer.TraceInfo("{0} found. Processing deletes...", localFileStoragePath);
                using (StreamReader reader = File.OpenText(localFileStoragePath))
                {
                    while (!reader.EndOfStream)
                    {
                        // Each line is handled on its own, so one folder that cannot be deleted
                        // does not stop the others.
                        string folderPath = reader.ReadLine();
                        try
                        {
                            Directory.Delete(folderPath, true);
                            LantavoTracer.TraceInfo("{0} successfully deleted.", folderPath);
                        }
                        catch (Exception deleteException)
                        {
                            LantavoTracer.TraceError("Cannot delete {0}, Error: {1}", folderPath, deleteException.Message);
                        }
                    }
                }
            }

            else
            {
                LantavoTracer.TraceInfo("LocalFileStorageDirectory: {0}.", LocalFileStorageDirectory);
            }
        }

        /// <summary>
        /// Deletes an existing file with up to 10 attempts one second apart when it is locked or
        /// access is denied; a missing file leaves both ref values unchanged.
        /// </summary>
        private static void DeleteFile(ref int exceptionCounter, ref bool success, LantavoPathEntry file)
        {
            if (File.Exists(file.Path))
            {
                // Counters start fresh for each file, so an earlier item's failures do not shorten
                // this item's retries.
                exceptionCounter = 0;
                success = false;

                do
                {
                    try
                    {
                        File.Delete(file.Path);
                        LantavoTracer.TraceInfo("Successfully deleted file {0}", file.Path);
                        success = true;
                    }
                    catch (Exception ioException) when (ioException is IOException || ioException is UnauthorizedAccessException)
                    {
                        exceptionCounter++;
                        // On the tenth failure the exception is traced and the loop ends without a
                        // further sleep, so at most nine seconds are spent waiting.
                        if (exceptionCounter >= 10)
                        {
                            LantavoTracer.TraceException(ioException);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
                while (exceptionCounter < 10 && !success);
            }
        }

        /// <summary>
        /// Same retry scheme as DeleteFile but recursive over a directory: 10 attempts, one second
        /// apart, on IO or access errors only.
        /// </summary>
        private static void DeleteDirectory(ref int exceptionCounter, ref bool success, LantavoPathEntry folder)
        {
            DirectoryInfo directory = new DirectoryInfo(folder.Path);
            if (directory.Exists)
            {
                exceptionCounter = 0;
                success = false;

                do
                {
                    try
                    {
                        directory.Delete(true);
                        // Refresh updates the cached state of the DirectoryInfo after the delete.
                        directory.Refresh();
                        LantavoTracer.TraceInfo("Successfully deleted folder {0}", folder.Path);
                        success = true;
                    }
                    catch (Exception ioException) when (ioException is IOException || ioException is UnauthorizedAccessException)
                    {
                        exceptionCounter++;
                        if (exceptionCounter >= 10)
                        {
                            LantavoTracer.TraceException(ioException);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
                while (exceptionCounter < 10 && !success);
            }
        }

        /// <summary>
        /// Stops the server service and waits up to 90 seconds for the Stopped state; a timeout or
        /// any error is traced and the input flag is returned unchanged.
        /// </summary>
        private static bool ShutDownServer(bool _serviceStopped)
        {
            using (ServiceController serverService = new ServiceController(_serverServiceName))
            {
                try
                {
                    if (serverService != null)
                    {
                        LantavoTracer.TraceInfo("Stopping service {0} due to pending update.", serverService.ServiceName);
                        serverService.Stop();
                        // WaitForStatus throws on timeout, so the flag below becomes true only
                        // after the service has really reached Stopped.
                        serverService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(_serviceControlTimeout));
                        _serviceStopped = true;
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Could not wrap instance of service {0} for update.", _serverServiceName);
                    }
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceException(exception);
                }
            }

            // Returns true after a stop, otherwise the value passed in; the caller passes false.
            return _serviceStopped;
        }

        /// <summary>
        /// Callback to get the notification if a shutdown should be triggered.
        /// </summary>
        public void ServiceCallbackTriggerShutdown()
        {
            // Runs on a thread-pool task, using the same service name and 90 second timeout as
            // ShutDownServer.
            Task.Run(() =>
            {
                Win32Functions.ShutDown(_serverServiceName, _serviceControlTimeout);
            });
        }

        /// <summary>
        /// Dispose the controller.
        /// </summary>
        public void Dispose()
        {
            // Only the reset event is released; the log-on subscription must be removed with
            // StopController.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Not public members

        private const string _serverServiceName = "LantavoServerService";
        private const string _packageInformationFile = "PackageInfo.xml";
        /// <summary>
        /// 90 * 1000 = 90,000 ms, used for both service stop and shutdown.
        /// </summary>
        private const int _serviceControlTimeout = 90 * 1000;
        /// <summary>
        /// Written by FileProcess_Exited on the process's event thread and read by FileExecute
        /// after the wait.
        /// </summary>
        private int _processExitCode;
        #region RestartRequired

        /// <summary>
        /// The name of <see cref="RestartRequired"/> property. Used for change notification.
        /// </summary>
        public const String RestartRequiredPropertyName = "RestartRequired";

        private bool _restartRequired;

        #endregion

        #region LocalFileStorageDirectory

        /// <summary>
        /// The name of <see cref="LocalFileStorageDirectory"/> property. Used for change notification.
        /// </summary>
        public const String LocalFileStorageDirectoryPropertyName = "LocalFileStorageDirectory";

        private string _localFileStorageDirectory;

        #endregion

        private bool _disposed;
        /// <summary>
        /// Maps an update id to the extracted MSI path and the parsed package info; written by
        /// verification, read by triggering.
        /// </summary>
        private readonly Dictionary<Guid, Tuple<string, LantavoPackage>> _availableUpdates = new Dictionary<Guid, Tuple<string, LantavoPackage>>();
        /// <summary>
        /// Starts unsignalled; FileExecute waits on it and resets it after each executable.
        /// </summary>
        private readonly ManualResetEvent _resetEvent = new ManualResetEvent(false);

        /// <summary>
        /// The _disposed flag makes repeated Dispose calls harmless.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _resetEvent?.Dispose();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Sends the status to the server, then traces whether the package was reported as valid.
        /// </summary>
        private void InformServerUpdateVerified(Guid updateId, LantavoUpdatePackageStatus verifyStatus)
        {
            if (verifyStatus == null)
            {
                throw new ArgumentNullException(nameof(verifyStatus));
            }
            // The string passed to Execute is the call written out as text.
            CommunicationContext.Execute((service) =>
            {
                service.ServiceUpdateVerified(updateId, verifyStatus);
            }, "service.ServiceUpdateVerified(updateId, verifyStatus)");
            if (verifyStatus.Verified)
            {
                LantavoTracer.TraceInfo("Informed the server that the update package with id {0} is valid.", updateId.ToString());
            }
            else
            {
                LantavoTracer.TraceInfo("Informed the server that the update package with id {0} is not valid.", updateId.ToString());
            }
        }

        /// <summary>
        /// Reading or validation errors are traced and leave the update unverified; the returned
        /// status carries the version only if the package info could be parsed.
        /// </summary>
        private LantavoUpdatePackageStatus VerifyUpdate(Guid updateId, string pathToUpdatePackage)
        {
            bool isValid = false;
            string newMsiPath = string.Empty;
            Version version = null;
            LantavoPackage updateServerPackage = null;
            List<string> comments = new List<string>();
            List<string> localizedComments = new List<string>();
            try
            {
                using (ZipArchive updatePackage = ZipFile.Open(pathToUpdatePackage, ZipArchiveMode.Read))
                {
                    if (updatePackage != null)
                    {
                        // PackageInfo.xml inside the zip describes the MSI file name, its expected
                        // hash, the version and the maintenance steps.
                        ZipArchiveEntry md5Entry = updatePackage.GetEntry(_packageInformationFile);
                        if (md5Entry != null)
                        {
                            using (var stream = md5Entry.Open())
                            {
                                updateServerPackage = LantavoXmlManager.XmlToEntity<LantavoPackage>(stream, new XmlSerializer(typeof(LantavoPackage)));
                            }

                            // Only a package whose ProductName equals this exact string is
                            // processed further; any other name is rejected with a warning.
                            LantavoPackage controllerNode = updateServerPackage.ProductName == "KipSystemKSetup" ? updateServerPackage : null;
                            if (controllerNode != null)
                            {
                                LantavoPackageFile fileNode = updateServerPackage.File;
                                ProcessFileNode(pathToUpdatePackage, ref isValid, ref newMsiPath, ref version, comments, localizedComments, updatePackage, md5Entry, controllerNode, fileNode);
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Could not read controller node from file {0}.", md5Entry.FullName);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Could not read information file {0} from package {1}.", _packageInformationFile, pathToUpdatePackage);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Could not read update package from {0}.", pathToUpdatePackage);
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }

            // Add throws ArgumentException if the same id is verified twice; VerifyUpdateInternal
            // then reports a failure status to the server.
            if (isValid)
            {
                // Item1 is the extracted MSI path that UpdateServerMSI runs and that FileExecute
                // uses as the base for relative paths.
                _availableUpdates.Add(updateId, new Tuple<string, LantavoPackage>(newMsiPath, updateServerPackage));
                LantavoTracer.TraceInfo("An update to from path {0} was added to the pending update dictionary.", newMsiPath);
            }

            // Version is empty when PackageInfo.xml was missing or rejected before the file node
            // was read.
            return new LantavoUpdatePackageStatus(isValid, version != null ? version.ToString() : string.Empty, comments, localizedComments);
        }

        /// <summary>
        /// Gathers the maintenance comments for the server status and hands the named MSI entry to
        /// the hash and version check, which sets isValid and newMsiPath.
        /// </summary>
        private void ProcessFileNode(string pathToUpdatePackage, ref bool isValid, ref string newMsiPath, ref Version version, List<string> comments, List<string> localizedComments, ZipArchive updatePackage, ZipArchiveEntry downloadsInfo, LantavoPackage controllerNode, LantavoPackageFile fileNode)
        {
            if (fileNode != null)
            {
                string packageFileName = fileNode.MsiFileName;
                string packageHash = fileNode.MsiHash;
                // A malformed version string throws here; VerifyUpdate catches it and the package
                // stays invalid.
                version = new Version(fileNode.Version);
                if (controllerNode.Maintenance != null)
                {
                    // Only folder and file delete entries contribute comments; execute entries are
                    // not included.
                    comments.AddRange(controllerNode.Maintenance.FolderToDelete.Where(x => !string.IsNullOrEmpty(x.Comment)).Select(x => x.Comment));
                    comments.AddRange(controllerNode.Maintenance.FileToDelete.Where(x => !string.IsNullOrEmpty(x.Comment)).Select(x => x.Comment));
                    localizedComments.AddRange(controllerNode.Maintenance.FolderToDelete.Where(x => !string.IsNullOrEmpty(x.LocalizationKey)).Select(x => x.LocalizationKey));
                    localizedComments.AddRange(controllerNode.Maintenance.FileToDelete.Where(x => !string.IsNullOrEmpty(x.LocalizationKey)).Select(x => x.LocalizationKey));
                }
                // GetEntry matches the full entry path inside the zip, so the MSI name in the
                // package info must include any folder part.
                ZipArchiveEntry controllerPackage = updatePackage.GetEntry(packageFileName);
                string downloadedMsiHash = string.Empty;
                if (controllerPackage != null)
                {
                    VeryfyUpdateControllerPackage(pathToUpdatePackage, out isValid, out newMsiPath, version, updatePackage, packageFileName, packageHash, controllerPackage, out downloadedMsiHash);
                }
                else
                {
                    LantavoTracer.TraceWarning("Could not read the package {0} from zip file {1}.", packageFileName, pathToUpdatePackage);
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Could not read file node from file {0}.", downloadsInfo.FullName);
            }
        }

        /// <summary>
        /// Extracts the MSI next to the zip, hashes it, and only if both the hash and the version
        /// check pass extracts every other entry to the same folder.
        /// </summary>
        private void VeryfyUpdateControllerPackage(string pathToUpdatePackage, out bool isValid, out string newMsiPath, Version version, ZipArchive updatePackage, string packageFileName, string packageHash, ZipArchiveEntry controllerPackage, out string downloadedMsiHash)
        {
            using (Stream stream = controllerPackage.Open())
            {
                // The file goes into the folder holding the zip, named after the entry without its
                // folder part; an existing file of that name is overwritten.
                newMsiPath = Path.Combine(Path.GetDirectoryName(pathToUpdatePackage), controllerPackage.Name);
                using (FileStream file = File.Create(newMsiPath))
                {
                    stream.CopyTo(file);
                    LantavoTracer.TraceInfo("Copied the controller update MSI to {0}", newMsiPath);
                    // The write position is at the end after CopyTo, so it must be rewound before
                    // hashing the written bytes.
                    file.Seek(0, SeekOrigin.Begin);
                    using (SHA256 mySHA256 = SHA256.Create())
                    {
                        downloadedMsiHash = Convert.ToBase64String(mySHA256.ComputeHash(file));
                    }
                }
            }
            // The expected hash is the Base64 text of the SHA-256 digest and is compared
            // case-sensitively.
            isValid = packageHash.Equals(downloadedMsiHash, StringComparison.Ordinal);
            if (isValid)
            {
                isValid = version.CompareTo(ConnectionController.ProgramVersion.Version) > 0;
                if (isValid)
                {
                    LantavoTracer.TraceInfo("Successfully validated the package {0} from zip file {1}.", packageFileName, pathToUpdatePackage);
                    string copiedFileTargetName = string.Empty;
                    // Every entry whose name differs from the MSI, PackageInfo.xml included, is
                    // copied out flat; entries from different zip folders with the same name
                    // overwrite each other.
                    foreach (ZipArchiveEntry entry in updatePackage.Entries)
                    {
                        if (!controllerPackage.Name.Equals(entry.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                using (Stream file = entry.Open())
                                {
                                    // Assigned before File.Create, so an IOException from creating
                                    // the file logs the intended target path.
                                    copiedFileTargetName = Path.Combine(Path.GetDirectoryName(pathToUpdatePackage), entry.Name);
                                    using (FileStream target = File.Create(copiedFileTargetName))
                                    {
                                        file.CopyTo(target);
                                        LantavoTracer.TraceInfo("Copied auxiliary package content to {0}", copiedFileTargetName);
                                    }
                                }
                            }
                            catch (InvalidDataException id)
                            {
                                LantavoTracer.TraceWarning("Could not extract the entry {0} from package {1}. Error: {2}", entry.Name, packageFileName, id.Message);
                            }
                            catch (IOException io)
                            {
                                LantavoTracer.TraceWarning("Could not extract the entry {0} from package {1} to {2}. Error: {3}", entry.Name, packageFileName, copiedFileTargetName, io.Message);
                            }
                            catch (ObjectDisposedException)
                            {
                                LantavoTracer.TraceError("The zip archive {0} was disposed while extracting items.", packageFileName);
                            }
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Validation of the package {0} from zip file {1} failed. The MSI version {2} cannot be used to update from {3}.", packageFileName, pathToUpdatePackage, version.ToString(), ConnectionController.ProgramVersion.Version.ToString());
                    // At this point isValid is already false and newMsiPath already points to the
                    // extracted MSI, so no auxiliary entries are extracted.
                    return;
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Validation of the package {0} from zip file {1} failed. The MSI hash {2} does not match the expected hash {3}.", packageFileName, pathToUpdatePackage, downloadedMsiHash, packageHash);
            }
        }

        #endregion
    }
}
