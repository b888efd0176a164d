/*
 * Drives the unattended print path of the client against a started server and checks what lands in
 * the server's pending queue. Tests that print first set the host printer through the target
 * controller. Each test then hands a file name or names, a job type and other settings to a
 * single-file or multi-file handler, calls StartFileUpload and waits for one of the handler's
 * events. The first test also builds a named template from a prepared job, so the handler can
 * apply that template's set count by name. The last test gives the multi-file handler only a path
 * that does not exist and checks that the job is dropped on both sides.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Lantavo.Tests.Client;
using Lantavo.Tests.ClientAdmin;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientJobs
{
    /// <summary>
    /// Unattended: a file is printed without a window for the host printer: the job is
    /// constructed, the file uploaded, the named template applied and the job submitted.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoUnattendedJobTests
    {
        [Fact]
        public async Task SingleFileIsPrintedWithTheNamedTemplate()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start();
            var targets = kernel.Get<ILantavoTargetController>();
            // The handlers print to the host printer, so the test waits until the target
            // controller reports id 7 before starting a job.
            targets.UpdateTarget(new LantavoInstalledPrinter { Id = 7, DisplayName = "Plotter" });
            Assert.True(LantavoClientComposition.WaitFor(() => targets.HostPrinter?.Id == 7));
            var jobs = kernel.Get<ILantavoJobItemsController>();

            // A template of three sets, made from a job of this client.
            var key = Guid.NewGuid();
            // The template job is keyed by a fresh Guid, and the same key is used to add its file
            // and to create the template.
            var jobItem = await jobs.ConstructNewJobItemAsync(key, LantavoJobTypes.Printing);
            // WritePdf takes one size pair per page, so this file has one page;
            // LantavoJobTypes.None is passed here, while the job itself was constructed as
            // Printing.
            await jobs.TriggerAddFilesToJobItemAsync(key, LantavoJobTypes.None, jobs.CreateFileInfosFromFilePaths(new[] { LantavoJobsComposition.WritePdf("Template.pdf", (612, 792)) }), null, null);
            // The template is created from jobItem.JobPages, so the file must finish preparation
            // before its pages can be used.
            Assert.True(LantavoClientComposition.WaitFor(() => jobItem.JobFiles.SingleOrDefault()?.PreparationStatus == LantavoPreparationStatuses.Finished));
            jobItem.SetCount = 3;
            // The set count of 3 set just before is what the submitted unattended job later
            // reports.
            jobs.CreateTemplateFromJob(key, "Three sets", jobItem.JobPages.First(), null, false);
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.JobTemplateSubsets.Any(t => t.DisplayName == "Three sets")));

            var handler = kernel.Get<LantavoSingleFileJobHandlerForHostPrinter>();
            // Two size pairs give a two-page file, which is checked later as two page subsets.
            handler.FileName = LantavoJobsComposition.WritePdf("Unattended.pdf", (792, 1224), (612, 792));
            handler.JobType = LantavoJobTypes.Printing;
            handler.JobName = "Unattended";
            // The handler looks up the template by this display name, the one created above.
            handler.TemplateName = "Three sets";
            var finished = false;
            handler.JobSubmitFinished += (sender, e) => finished = true;
            handler.StartFileUpload(false, false);

            Assert.True(LantavoClientComposition.WaitFor(() => finished));
            var submitted = server.Service().ServiceGetJobsInQueue(LantavoJobQueue.Pending).Single();
            Assert.Equal("Unattended", submitted.JobTitle);
            // The set count comes from the template, since the handler itself sets none.
            Assert.Equal(3, submitted.SetCount);
            Assert.Equal("Unattended.pdf", submitted.JobFileSubsets.Single().OriginalFileName);
            Assert.Equal(2, submitted.JobFileSubsets.Single().JobPageSubsets.Count);
            // After submitting, the client's job controller no longer holds the handler's job
            // item.
            Assert.Null(jobs.GetJobItemOrNullByKey(handler.JobKey));
        }

        [Fact]
        public async Task TheSameHandlerPrintsASecondFileAfterTheFirst()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start();
            var targets = kernel.Get<ILantavoTargetController>();
            targets.UpdateTarget(new LantavoInstalledPrinter { Id = 7, DisplayName = "Plotter" });
            Assert.True(LantavoClientComposition.WaitFor(() => targets.HostPrinter?.Id == 7));
            var handler = kernel.Get<LantavoSingleFileJobHandlerForHostPrinter>();
            handler.JobType = LantavoJobTypes.Printing;
            var finished = 0;
            // The counter lets the test tell the first submit from the second on the same handler.
            handler.JobSubmitFinished += (sender, e) => finished++;

            handler.FileName = LantavoJobsComposition.WritePdf("First.pdf", (612, 792));
            handler.StartFileUpload(false, false);
            Assert.True(LantavoClientComposition.WaitFor(() => finished == 1));
            // The second file name is set only after the first submit has finished, so the handler
            // is reused in sequence rather than run twice at once.
            handler.FileName = LantavoJobsComposition.WritePdf("Second.pdf", (792, 1224));
            handler.StartFileUpload(false, false);

            Assert.True(LantavoClientComposition.WaitFor(() => finished == 2));
            // Both jobs sit in the pending queue; sorting the file names makes the check
            // independent of queue order.
            Assert.Equal(new[] { "First.pdf", "Second.pdf" }, server.Service().ServiceGetJobsInQueue(LantavoJobQueue.Pending).Select(x => x.JobFileSubsets.Single().OriginalFileName).OrderBy(x => x));
        }

        [Fact]
        public async Task JobWhoseFilesAreAllMissingIsCancelled()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start();
            var handler = kernel.Get<LantavoMultiFileJobHandlerForHostPrinter>();
            // The random folder name ensures the path does not exist, so every file of the job is
            // missing.
            handler.FileNames.Add(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Gone.pdf"));
            handler.JobType = LantavoJobTypes.Printing;
            var cancelled = false;
            // JobNotAuthenticated is the event the test waits on to detect the cancelled job.
            handler.JobNotAuthenticated += (sender, e) => cancelled = true;
            handler.StartFileUpload(false, false);

            Assert.True(LantavoClientComposition.WaitFor(() => cancelled));
            // The cancelled job is removed from the client, and nothing reaches the server.
            Assert.Null(kernel.Get<ILantavoJobItemsController>().GetJobItemOrNullByKey(handler.JobKey));
            Assert.Empty(server.Service().ServiceGetJobsInQueue(LantavoJobQueue.Pending));
        }
    }
}
