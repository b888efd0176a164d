/*
 * Event data for a job-info change. One info object is placed into the old and new slots according
 * to the action, and the action itself is not validated.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Client.Common
{
    public class LantavoJobInfoChangedEventArgs : EventArgs
    {
        #region Properties

        public LantavoJobInfoChangedAction Action { get; private set; }
        public Guid JobKey { get; private set; }
        public ILantavoClientJobInfoReadOnly OldJobInfo { get; private set; }
        public ILantavoClientJobInfoReadOnly NewJobInfo { get; private set; }
        #endregion
        #region Construction / Destruction

        public LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction action, Guid jobKey, ILantavoClientJobInfoReadOnly jobInfo)
        {
            this.Action = action;
            this.JobKey = jobKey;
            // Add yields OldJobInfo null and NewJobInfo set. Remove yields the reverse. Any other
            // action puts the same object in both slots.
            this.OldJobInfo = (action == LantavoJobInfoChangedAction.Add) ? null : jobInfo;
            this.NewJobInfo = (action == LantavoJobInfoChangedAction.Remove) ? null : jobInfo;
        }
        #endregion
    }
}
