/*
 * Job queue contract. Pending, finished and stored jobs are exposed as observable collections of
 * job subsets, and the methods here address jobs by long job item id. The pending and stored
 * queues use different status types.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoJobQueuesController : ILantavoController
    {
        /// <summary>
        /// Status of pending jobs queue
        /// </summary>
        LantavoPendingJobsQueueStatus PendingJobsQueueStatus { get; }

        /// <summary>
        /// list of jobs in queue
        /// </summary>
        ObservableCollection<LantavoJobItemSubset> PendingJobs { get; }

        /// <summary>
        /// jobs printed and to remove
        /// </summary>
        ObservableCollection<LantavoJobItemSubset> FinishedJobs { get; }

        ObservableCollection<LantavoJobItemSubset> StoredJobs { get; }

        LantavoJobQueueStatus StoredJobQueueStatus { get; }

        void SetPendingJobsQueueStatusPaused(bool paused);

        void SetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly);

        /// <summary>
        /// moveRelative decides how value is read for the listed jobs.
        /// </summary>
        void MovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative);

        void ReversePendingJobsOrder();

        /// <summary>
        /// Changing several jobs needs a Guid authentication token, like SubmitJobItem in the job
        /// items controller.
        /// </summary>
        void ModifyJobs(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, System.Guid authenticationToken);

        LantavoJobItemSubset GetJobItemSubset(long id);

        /// <summary>
        /// Both release methods take lists of ids; this one pairs them with a security token
        /// string.
        /// </summary>
        void ReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds);

        void ReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds);
    }
}
