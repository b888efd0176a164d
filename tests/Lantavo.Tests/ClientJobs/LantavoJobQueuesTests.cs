using System.Collections.ObjectModel;
using System.Linq;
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
    /// The pending, history and stored queues are fetched once the host printer is known,
    /// and every change the client asks for (move, reverse, hold, release, remove, reprint,
    /// delete, pause) reaches the server and comes back through the queues.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoJobQueuesTests
    {
        /// <summary>
        /// The job has one file with one page and one area, which is all the server is given.
        /// </summary>
        private static LantavoJobItem NewJob(string title)
        {
            var jobPage = new LantavoJobPage();
            jobPage.JobAreas.Add(new LantavoJobArea());
            var jobFile = new LantavoJobFile { DisplayName = title + ".pdf" };
            jobFile.JobPages.Add(jobPage);
            var jobItem = new LantavoJobItem { JobTitle = title, JobType = LantavoJobTypes.Printing };
            jobItem.JobFiles.Add(jobFile);
            return jobItem;
        }

        /// <summary>
        /// The collection is copied with ToList before the titles are joined.
        /// </summary>
        private static string Titles(ObservableCollection<LantavoJobItemSubset> jobs) => string.Join(",", jobs.ToList().Select(j => j.JobTitle));

        /// <summary>
        /// Single at each level throws unless the job has exactly one file, page, area, panel and
        /// object.
        /// </summary>
        private static LantavoProcessingStatuses Status(LantavoJobItemSubset job) =>
            job.JobFileSubsets.Single().JobPageSubsets.Single().JobAreaSubsets.Single().JobPanelSubsets.Single().JobObjectSubsets.Single().Status;

        [Fact]
        public async Task QueuesAreFetchedAndChangedOnTheServer()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start(typeof(ILantavoJobQueuesController));
            // The host printer is set before the submits, because the queues are fetched only once
            // it is known.
            kernel.Get<ILantavoTargetController>().UpdateTarget(new De.Lantavo.Printer.LantavoInstalledPrinter { Id = 7, DisplayName = "Plotter" });
            var service = server.Service();
            foreach (var title in new[] { "A", "B", "C" })
            {
                service.ServiceSubmitJobItem(NewJob(title), LantavoSubmissionMode.Default, System.Guid.Empty);
            }
            // The Store mode sends S to the stored queue instead of the pending one.
            service.ServiceSubmitJobItem(NewJob("S"), LantavoSubmissionMode.Store, System.Guid.Empty);
            var queues = kernel.Get<ILantavoJobQueuesController>();
            Assert.True(LantavoClientComposition.WaitFor(() => Titles(queues.PendingJobs) == "A,B,C" && Titles(queues.StoredJobs) == "S"));
            Assert.True(LantavoClientComposition.WaitFor(() => queues.StoredJobQueueStatus.JobCount == 1));
            // Id searches the finished queue too, because B is looked up again after it moves to
            // the history.
            long Id(string title) => queues.PendingJobs.Concat(queues.FinishedJobs).Single(j => j.JobTitle == title).Id;

            // Moving C to index 0 turns A,B,C into C,A,B.
            queues.MovePendingJobs(new[] { Id("C") }, 0, false);
            Assert.True(LantavoClientComposition.WaitFor(() => Titles(queues.PendingJobs) == "C,A,B"));
            // Reversing C,A,B gives B,A,C.
            queues.ReversePendingJobsOrder();
            Assert.True(LantavoClientComposition.WaitFor(() => Titles(queues.PendingJobs) == "B,A,C"));

            // Hold shows up as Paused on the job's single object. Releasing it brings it back to
            // Waiting.
            queues.ModifyJobs(new[] { Id("A") }, LantavoJobItemModification.Hold, System.Guid.Empty);
            Assert.True(LantavoClientComposition.WaitFor(() => Status(queues.PendingJobs.Single(j => j.JobTitle == "A")) == LantavoProcessingStatuses.Paused));
            queues.ReleaseJobHoldWithWastage(new[] { Id("A") });
            Assert.True(LantavoClientComposition.WaitFor(() => Status(queues.PendingJobs.Single(j => j.JobTitle == "A")) == LantavoProcessingStatuses.Waiting));

            // Removed, a job goes to the history; reprinted, it is pending again; deleted, it is gone.
            queues.ModifyJobs(new[] { Id("B") }, LantavoJobItemModification.Remove, System.Guid.Empty);
            // B leaves the pending queue and becomes the only job in the history.
            Assert.True(LantavoClientComposition.WaitFor(() => Titles(queues.PendingJobs) == "A,C" && Titles(queues.FinishedJobs) == "B"));
            // Reprinting adds B to the end of the pending queue and empties the history.
            queues.ModifyJobs(new[] { Id("B") }, LantavoJobItemModification.RePrint, System.Guid.Empty);
            Assert.True(LantavoClientComposition.WaitFor(() => Titles(queues.PendingJobs) == "A,C,B" && Titles(queues.FinishedJobs) == string.Empty));
            // Deleting C removes it from the pending queue without adding it to the history.
            queues.ModifyJobs(new[] { Id("C") }, LantavoJobItemModification.Delete, System.Guid.Empty);
            Assert.True(LantavoClientComposition.WaitFor(() => Titles(queues.PendingJobs) == "A,B"));

            // Pausing changes the status of the whole pending queue, not of any single job.
            queues.SetPendingJobsQueueStatusPaused(true);
            Assert.True(LantavoClientComposition.WaitFor(() => queues.PendingJobsQueueStatus == LantavoPendingJobsQueueStatus.Paused));
            // Jobs can also be looked up one at a time by id.
            Assert.Equal("A", queues.GetJobItemSubset(Id("A")).JobTitle);
        }
    }
}
