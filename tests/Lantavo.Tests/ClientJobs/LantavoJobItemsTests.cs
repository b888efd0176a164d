using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Lantavo.Tests.Client;
using Lantavo.Tests.ClientAdmin;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientJobs
{
    /// <summary>
    /// A job is constructed on the server and comes back through the job item result; a
    /// file is added through the file transfer controller and comes back with its file and page
    /// detail; the job is submitted, then opened, copied, reset and removed.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoJobItemsTests
    {
        [Fact]
        public async Task JobIsConstructedFilledSubmittedAndOpenedAgain()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start();
            var jobs = kernel.Get<ILantavoJobItemsController>();
            var key = Guid.NewGuid();

            // The new job is stored under the key at once, and the same instance is then returned
            // by key.
            var jobItem = await jobs.ConstructNewJobItemAsync(key, LantavoJobTypes.Printing);
            Assert.Same(jobItem, jobs.GetJobItemOrNullByKey(key));
            // A non-empty TemplateId shows that the job was built from a template.
            Assert.NotEqual(Guid.Empty, jobs.GetJobInfoOrNullByKey(key).TemplateId);

            // There are two pages: 612 x 792 points (215.9 x 279.4 mm) and 792 x 1224 points
            // (279.4 x 431.8 mm).
            var path = LantavoJobsComposition.WritePdf("Plan.pdf", (612, 792), (792, 1224));
            // A file that is not there is not added.
            Assert.Equal(1, await jobs.TriggerAddFilesToJobItemAsync(key, LantavoJobTypes.None, jobs.CreateFileInfosFromFilePaths(new[] { path, path + ".gone" }), null, null));
            // File and page details are read only once preparation has finished.
            Assert.True(LantavoClientComposition.WaitFor(() => jobItem.JobFiles.SingleOrDefault()?.PreparationStatus == LantavoPreparationStatuses.Finished));
            var jobFile = jobItem.JobFiles.Single();
            // The job takes its title from the name of the added file.
            Assert.Equal("Plan.pdf", jobItem.JobTitle);
            Assert.Equal(2, jobFile.FileDetail.TotalNumberOfPages);
            // 792 / 72 * 25.4 = 279.4 and 1224 / 72 * 25.4 = 431.8.
            Assert.Equal(new[] { 279.4, 431.8 }, jobFile.FileDetail.PageDetails.Select(p => p.Size.Height));
            // 612 / 72 * 25.4 = 215.9 for the first page's width.
            Assert.Equal(215.9, jobItem.JobPages.First().PageDetail.Size.Width);
            // Job pages are numbered from 0 in the order of the file's pages.
            Assert.Equal(new[] { 0, 1 }, jobItem.JobPages.Select(p => p.PageIndex));

            // A successful submit also drops the job from the client's keys.
            Assert.True(jobs.SubmitJobItem(key, LantavoSubmissionMode.Default, Guid.Empty));
            Assert.Null(jobs.GetJobItemOrNullByKey(key));
            // Single asserts that the submit left exactly one pending job on the server.
            var submitted = server.Service().ServiceGetJobsInQueue(LantavoJobQueue.Pending).Single();
            Assert.Equal("Plan.pdf", submitted.JobTitle);
            Assert.Equal(2, submitted.JobFileSubsets.Single().JobPageSubsets.Count);

            // Opened, the saved job comes back under its id; copied, it is a new job with the same file.
            var openKey = Guid.NewGuid();
            // The token is null because this job was submitted without one.
            jobs.OpenJobItem(openKey, submitted.Id, null);
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.GetJobItemOrNullByKey(openKey)?.Id == submitted.Id));
            var copyKey = Guid.NewGuid();
            jobs.ConstructNewJobItemFromExisting(copyKey, submitted.Id, false, null, false);
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.GetJobItemOrNullByKey(copyKey) != null));
            var copy = jobs.GetJobItemOrNullByKey(copyKey);
            // The copy has Id 0, where the opened job has the submitted id. It still refers to the
            // same file by fingerprint.
            Assert.Equal(0, copy.Id);
            Assert.Equal(jobFile.FileFingerprint, copy.JobFiles.Single().FileFingerprint);

            // Reset gives an empty job under the same key; removed, the key is gone.
            jobs.ResetJobItem(copyKey, LantavoJobTypes.Printing, null);
            // The pattern needs a non-null job that is a new instance with no files.
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.GetJobItemOrNullByKey(copyKey) is { } reset && reset != copy && !reset.JobFiles.Any()));
            jobs.RemoveJobItemByKey(copyKey);
            // After removal even the job info is gone, not just the item.
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.GetJobInfoOrNullByKey(copyKey) == null));
        }
        [Fact]
        public async Task FileDetailsAreReadFromTheFiles()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start();
            var jobs = kernel.Get<ILantavoJobItemsController>();
            var key = Guid.NewGuid();
            var jobItem = await jobs.ConstructNewJobItemAsync(key, LantavoJobTypes.Printing);
            var folder = Directory.CreateTempSubdirectory("lantavo-details-").FullName;
            var postScript = Path.Combine(folder, "Letter.ps");
            // This is a two-page PostScript file whose bounding box is 612 x 792 points, so its
            // second page is 279.4 mm high.
            File.WriteAllText(postScript, "%!PS-Adobe-3.0\n%%BoundingBox: 0 0 612 792\n%%Pages: 2\n%%Page: 1 1\nshowpage\n%%Page: 2 2\nshowpage\n%%EOF\n");
            var image = Path.Combine(folder, "Gray.pgm");
            // This is a binary grey image, 20 x 10 pixels with one byte each: a header, then 200
            // zero bytes. At 254 dpi the width is 20 / 254 * 25.4 = 2 mm.
            File.WriteAllBytes(image, Encoding.ASCII.GetBytes("P5\n# dpi=254\n20 10\n255\n").Concat(new byte[200]).ToArray());
            var unreadable = Path.Combine(folder, "Notes.txt");
            // This text file has no pages, but it is still added, with type Independent and 0
            // pages.
            File.WriteAllText(unreadable, "No pages here.");

            // All three files count as added, because each one exists, even the one that gives no
            // pages.
            Assert.Equal(3, await jobs.TriggerAddFilesToJobItemAsync(key, LantavoJobTypes.None, jobs.CreateFileInfosFromFilePaths(new[] { postScript, image, unreadable }), null, null));
            // The wait needs the count and the finished status of every file, because files finish
            // one by one.
            Assert.True(LantavoClientComposition.WaitFor(() => jobItem.JobFiles.Count == 3 && jobItem.JobFiles.All(f => f.PreparationStatus == LantavoPreparationStatuses.Finished)));
            var details = jobItem.JobFiles.Select(f => f.FileDetail).ToList();
            Assert.Equal(new[] { LantavoFileType.Ps, LantavoFileType.Raster, LantavoFileType.Independent }, details.Select(d => d.FileType));
            Assert.Equal(new[] { 2, 1, 0 }, details.Select(d => d.TotalNumberOfPages));
            // The height is compared to one decimal place.
            Assert.Equal(279.4, details[0].PageDetails[1].Size.Height, 1);
            // 20 x 10 pixels at 254 dpi.
            Assert.Equal(2, details[1].PageDetails[0].Size.Width, 6);
            // The job holds the pages of the files that could be read, in the order of the files.
            Assert.Equal(new[] { "Letter.ps", "Letter.ps", "Gray.pgm" }, jobItem.JobPages.Select(p => p.JobFile.DisplayName));
        }

        [Fact]
        public async Task FilesForANewJobWhileLoggedOffAddNothing()
        {
            // No server is started, and this composition does not wait for log-on, so the client
            // stays logged off.
            using var kernel = LantavoAdminComposition.Start(LantavoJobsComposition.JobControllerTypes);
            var jobs = kernel.Get<ILantavoJobItemsController>();
            // The test waits for the controller to finish setting itself up, so that
            // TriggerAddFilesToJobItemAsync meets a ready controller.
            await jobs.ConstructorFinalizationTask;
            Assert.False(kernel.Get<ILantavoConnectionController>().IsLoggedOn);
            var path = LantavoJobsComposition.WritePdf("Plan.pdf", (612, 792));

            // No job was constructed for this new key, and the call returns 0 files added.
            Assert.Equal(0, await jobs.TriggerAddFilesToJobItemAsync(Guid.NewGuid(), LantavoJobTypes.Printing, jobs.CreateFileInfosFromFilePaths(new[] { path }), null, null));
        }

        [Fact]
        public async Task JobWithoutFilesIsNotSubmittedAndASecuredJobNeedsItsToken()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start();
            var jobs = kernel.Get<ILantavoJobItemsController>();
            var key = Guid.NewGuid();
            var jobItem = await jobs.ConstructNewJobItemAsync(key, LantavoJobTypes.Printing);

            // A job without files is refused, stays under its key and never reaches the server.
            Assert.False(jobs.SubmitJobItem(key, LantavoSubmissionMode.Default, Guid.Empty));
            Assert.Same(jobItem, jobs.GetJobItemOrNullByKey(key));
            Assert.Empty(server.Service().ServiceGetJobsInQueue(LantavoJobQueue.Pending));

            var secured = new LantavoJobItem { JobTitle = "Secured", SecurePrintingToken = "1234" };
            // The secured job is submitted on the server directly, paused and with its token. The
            // test reads secured.Id afterwards, so it relies on the submission setting the id on
            // this object.
            server.Service().ServiceSubmitJobItem(secured, LantavoSubmissionMode.Paused, Guid.Empty);
            var openKey = Guid.NewGuid();
            // With the wrong token, the job info holds InvalidSecurityToken and no job item.
            jobs.OpenJobItem(openKey, secured.Id, "4321");
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.GetJobInfoOrNullByKey(openKey)?.Result == LantavoJobItemResult.InvalidSecurityToken));
            Assert.Null(jobs.GetJobItemOrNullByKey(openKey));
            // The same key is reused with the right token.
            jobs.OpenJobItem(openKey, secured.Id, "1234");
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.GetJobItemOrNullByKey(openKey)?.JobTitle == "Secured"));
        }

        [Fact]
        public async Task OpeningAJobTheServerDoesNotHaveRemovesTheKey()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start();
            var jobs = kernel.Get<ILantavoJobItemsController>();
            var key = Guid.NewGuid();
            // A concurrent queue is used because the events and the waits may run on different
            // threads.
            var actions = new ConcurrentQueue<LantavoJobItemChangedAction>();
            // Only events for this key are recorded.
            jobs.JobItemChanged += (sender, e) => { if (e.JobKey == key) actions.Enqueue(e.Action); };

            // The server answers a job id it does not know with Error and no job.
            jobs.OpenJobItem(key, 4711, null);

            Assert.True(LantavoClientComposition.WaitFor(() => actions.Contains(LantavoJobItemChangedAction.Remove)));
            // Nothing puts the key back after its removal.
            Assert.False(LantavoClientComposition.WaitFor(() => jobs.JobItems.ContainsKey(key), 1000));
            Assert.Null(jobs.GetJobInfoOrNullByKey(key));
            // Exactly two actions are allowed, Add and then Remove, with nothing after the
            // removal.
            Assert.Equal(new[] { LantavoJobItemChangedAction.Add, LantavoJobItemChangedAction.Remove }, actions);
        }

        /// <summary>The template administration's calls: each change reaches the server and comes back as the changed list.</summary>
        [Fact]
        public async Task TemplateIsRenamedMadePublicAndDeleted()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start();
            var jobs = kernel.Get<ILantavoJobItemsController>();
            var key = Guid.NewGuid();
            await jobs.ConstructNewJobItemAsync(key, LantavoJobTypes.Printing);
            // The id comes back at once. The private flag passed here shows up as IsPrivate in the
            // list.
            var id = jobs.CreateTemplateFromJob(key, "Mine", null, "S-1-5-21-7", true);
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.JobTemplateSubsets.Any(t => t.Id == id && t.IsPrivate)));
            // The subset is kept, and the later waits read this same object, so the rename and
            // privacy changes must update it in place.
            var template = jobs.JobTemplateSubsets.Single(t => t.Id == id);

            jobs.RenameTemplate(id, "Ours");
            Assert.True(LantavoClientComposition.WaitFor(() => template.DisplayName == "Ours"));
            jobs.SetTemplatePrivacy(id, false);
            Assert.True(LantavoClientComposition.WaitFor(() => !template.IsPrivate));
            jobs.DeleteTemplate(id);
            // Deletion takes the template out of the list.
            Assert.True(LantavoClientComposition.WaitFor(() => jobs.JobTemplateSubsets.All(t => t.Id != id)));
        }
    }
}
