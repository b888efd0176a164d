using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using Lantavo.Tests.Client;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientJobs
{
    /// <summary>
    /// File transfer: a job whose file is no longer on this machine is backed up by the
    /// job transfer manager, which has the server send the file; the file transfer controller
    /// downloads it into the acceptor registered for its category.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoFileTransferTests
    {
        [Fact]
        public async Task JobFilesMissingHereAreDownloadedForTheBackup()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start(typeof(ILantavoJobTransferManager));
            var jobs = kernel.Get<ILantavoJobItemsController>();
            var key = Guid.NewGuid();
            var jobItem = await jobs.ConstructNewJobItemAsync(key, LantavoJobTypes.Printing);
            var path = LantavoJobsComposition.WritePdf("Sheet.pdf", (612, 792));
            var content = File.ReadAllBytes(path);
            await jobs.TriggerAddFilesToJobItemAsync(key, LantavoJobTypes.None, jobs.CreateFileInfosFromFilePaths(new[] { path }), null, null);
            Assert.True(LantavoClientComposition.WaitFor(() => jobItem.JobFiles.SingleOrDefault()?.PreparationStatus == LantavoPreparationStatuses.Finished));
            File.Delete(path);

            // InitializeControllers has handed the file transfer controller to the job transfer manager.
            var transfer = kernel.Get<ILantavoJobTransferManager>();
            transfer.AddJobForTransfer(key, jobItem);

            Assert.True(LantavoClientComposition.WaitFor(() => !transfer.DownloadPending && File.Exists(transfer.GetFilesForUpload(key).Single())));
            var downloaded = transfer.GetFilesForUpload(key).Single();
            Assert.NotEqual(path, downloaded);
            Assert.Equal(content, File.ReadAllBytes(downloaded));
        }

        [Fact]
        public async Task DownloadPendingEndsWithTheLastDownloadOfEitherCategory()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start(typeof(ILantavoJobTransferManager));
            var transfer = kernel.Get<ILantavoJobTransferManager>();
            var acceptor = (ILantavoDownloadAcceptor)transfer;
            Guid source = Guid.NewGuid(), forJob = Guid.NewGuid();

            // A job file's source download is still running when a job download finishes.
            acceptor.GetDownloadPath(source, null, LantavoInteractionCategory.DownloadSource, new LantavoFileInfoBasic("Source.pdf") { Fingerprint = "source" });
            var path = acceptor.GetDownloadPath(forJob, null, LantavoInteractionCategory.DownloadForJob, new LantavoFileInfoBasic("Job.pdf") { Fingerprint = "job" }).Item1;
            acceptor.InformDownloadFinished(forJob, null, LantavoInteractionCategory.DownloadForJob, false, path);
            Assert.True(transfer.DownloadPending);

            acceptor.InformDownloadFinished(source, null, LantavoInteractionCategory.DownloadSource, false, null);
            Assert.False(transfer.DownloadPending);
        }
    }
}
