/*
 * Runs a scan job through LantavoScanJobManagerBase with a test graphics engine and a host
 * subclass that fills in the mailbox part. The converted file is written to a temporary ".part"
 * path and then moved into a folder, while the manager's status changes and uploads are recorded.
 * The tests follow one file from submission to upload, and a two-file multipage scan that is
 * uploaded once, after its last page, as one image holding both pages. The Uploaded task lets a
 * test block until the first upload has been handled.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Mailbox;
using Lantavo.Tests.GraphicsEngine;
using Xunit;

namespace Lantavo.Tests.Components
{
    public class LantavoScanJobManagerTests
    {
        // No subclass exists in the program: this one only does the host's part, a mailbox that is a
        // local folder (upload = move of the converted file), no stamp, and the call that hands in a job.
        private sealed class HostScanJobManager : LantavoScanJobManagerBase
        {
            private readonly string _folder;
            /// <summary>
            /// RunContinuationsAsynchronously keeps code waiting on Uploaded from running inline on
            /// the thread that completes it.
            /// </summary>
            private readonly TaskCompletionSource _uploaded = new(TaskCreationOptions.RunContinuationsAsynchronously);

            public HostScanJobManager(ILantavoGraphicsCoreCommandManager commandManager, string folder) : base(commandManager)
            {
                _folder = folder;
                // The graphics engine's debug output goes to a subfolder of the test folder.
                GraphicsEngineDebugPath = Path.Combine(folder, "debug");
            }

            public List<(long file, LantavoProcessingStatuses status)> Statuses { get; } = new();

            public List<string> Uploads { get; } = new();

            public Task Uploaded => _uploaded.Task;

            /// <summary>
            /// A job is added only when CanAcceptScanJob agrees; the &amp;&amp; skips
            /// AddJobItemForProcessing otherwise.
            /// </summary>
            public bool Submit(LantavoJobItem jobItem) => CanAcceptScanJob() && AddJobItemForProcessing(jobItem);

            protected override LantavoMailboxUploadHelper GetMailboxUploadHelper(string fileDestinationFolder, string fileName, LantavoFileFormatOutputSetting fileFormatSetting, int fileMailboxId, bool doIncrementFileName)
            {
                // For "plan" with TIFF output the final name is "plan.tif", placed at
                // folder/mailbox/plan.tif, while the converted file is first written to
                // folder/plan.part.
                var finalName = fileName + "." + fileFormatSetting.DefaultExtension;
                return new LantavoMailboxUploadHelper(true, Path.Combine(_folder, fileName + ".part"), finalName, Path.Combine(_folder, fileDestinationFolder, finalName), fileMailboxId);
            }

            protected override void HandleFileUpload(LantavoMailboxUploadHelper mailboxUploadHelper, LantavoJobFile jobFile)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(mailboxUploadHelper.FinalFullFilePath));
                File.Move(mailboxUploadHelper.TemporaryFullFilePath, mailboxUploadHelper.FinalFullFilePath);
                lock (Uploads) Uploads.Add(mailboxUploadHelper.FinalFullFilePath);
                // HandleUploadFinished runs before the task completes, so a test waiting on
                // Uploaded already sees FileUploadFinished.
                HandleUploadFinished(jobFile, true);
                _uploaded.TrySetResult();
            }

            /// <summary>
            /// No stamp is applied to the scans.
            /// </summary>
            protected override LantavoStampSetting GetExpandedStampSetting(LantavoJobFile jobFile) => null;

            protected override void SetScanStatus(LantavoJobFile jobFile, LantavoProcessingStatuses status)
            {
                base.SetScanStatus(jobFile, status);
                // Each status is recorded as (file id, status) after the base has set it, under a
                // lock as Uploads is.
                lock (Statuses) Statuses.Add((jobFile.Id, status));
            }
        }

        // One scanned page per file: a 4 x 2 pixel raster at 25.4 dpi, grey levels 60 and 200.
        private static LantavoJobItem ScanJob(LantavoGraphicsEngineRun run, bool multipage, params int[] fileIds)
        {
            var item = new LantavoJobItem { Id = 1, JobType = LantavoJobTypes.Scan };
            foreach (var id in fileIds)
            {
                // The left two columns are grey 60 and the right two grey 200; each file gets one
                // 4 x 2 page at 1 mm per pixel.
                var scanned = run.WritePpm("scan" + id + ".ppm", 4, 2, 25.4, (x, y) => x < 2 ? ((byte)60, (byte)60, (byte)60) : ((byte)200, (byte)200, (byte)200));
                var fileDetail = new LantavoFileDetail { FilePoolFileName = scanned, OriginalFileName = scanned, FileType = LantavoFileType.Raster, ImageDataFormat = LantavoImageDataFormat.Raster };
                fileDetail.PageDetails.Add(new LantavoRasterPageDetail { Resolution = new LantavoResolution(25.4), Size = new LantavoMillimeterSize(4, 2) });
                var file = new LantavoJobFile
                {
                    Id = id,
                    FileDetail = fileDetail,
                    ScanSetting = new LantavoScanSetting
                    {
                        FileName = "plan", FileDestinationFolder = "mailbox", FileMailboxId = 2, DoMultipage = multipage,
                        ColorMode = LantavoColorMode.Monochrome, ScanStatus = LantavoProcessingStatuses.NotYetStarted,
                        FileFormatOutputSetting = new LantavoFileFormatOutputSetting { ImageDataFormat = LantavoImageDataOutputFormat.Tiff },
                    },
                };
                item.JobFiles.Add(file);
                var page = new LantavoJobPage();
                file.JobPages.Add(page);
                // The guard keeps each page listed only once on the job item.
                if (!item.JobPages.Contains(page)) item.JobPages.Add(page);
            }
            return item;
        }

        [Fact]
        public void AScanWalksFromWaitingToUploadedThroughTheGraphicsEngine()
        {
            using var run = new LantavoGraphicsEngineRun();
            using var manager = new HostScanJobManager(run.Manager, run.Folder);
            var job = ScanJob(run, false, 11);

            Assert.True(manager.Submit(job));
            LantavoGraphicsEngineRun.Wait(manager.Uploaded);

            // A single-page scan reports exactly these five statuses, in this order.
            Assert.Equal(new[] { LantavoProcessingStatuses.WaitingForProcessing, LantavoProcessingStatuses.StartProcessing, LantavoProcessingStatuses.Processing,
                LantavoProcessingStatuses.TransferringFile, LantavoProcessingStatuses.FileUploadFinished }, manager.Statuses.Select(s => s.status));
            var uploaded = Assert.Single(manager.Uploads);
            Assert.Equal(Path.Combine(run.Folder, "mailbox", "plan.tif"), uploaded);
            // ResultingFileSize must match the moved file's length on disk.
            Assert.Equal(new FileInfo(uploaded).Length, job.JobFiles[0].ScanSetting.ResultingFileSize);
            Assert.Equal(LantavoProcessingStatuses.FileUploadFinished, job.JobFiles[0].ScanSetting.ScanStatus);
        }

        [Fact]
        public void AMultipageScanIsUploadedOnceAfterItsLastPage()
        {
            using var run = new LantavoGraphicsEngineRun();
            using var manager = new HostScanJobManager(run.Manager, run.Folder);
            var job = ScanJob(run, true, 21, 22);

            Assert.True(manager.Submit(job));
            LantavoGraphicsEngineRun.Wait(manager.Uploaded);

            // File 21, the first page, is converted without an upload; the one upload follows
            // after file 22.
            Assert.Contains((21L, LantavoProcessingStatuses.ConversionSuccessNoUpload), manager.Statuses);
            // After the upload, both files report FileUploadFinished.
            Assert.All(job.JobFiles, f => Assert.Equal(LantavoProcessingStatuses.FileUploadFinished, f.ScanSetting.ScanStatus));
            // Both pages, one below the other, in the one uploaded file.
            Assert.StartsWith("P6\n# dpi=25.4\n4 4\n", File.ReadAllText(Assert.Single(manager.Uploads)));
        }
    }
}
