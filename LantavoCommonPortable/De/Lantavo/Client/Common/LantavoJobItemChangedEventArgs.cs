/*
 * Event data for a job-item change. The action decides which constructor is valid and which item
 * slots are filled. Each constructor checks the action and throws ArgumentOutOfRangeException
 * otherwise, and the result is stored alongside.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace De.Lantavo.Client.Common
{
    public class LantavoJobItemChangedEventArgs : EventArgs
    {
        #region Properties

        public LantavoJobItemChangedAction Action { get; private set; }
        public Guid JobKey { get; private set; }
        public LantavoJobItem OldJobItem { get; private set; }
        public LantavoJobItem NewJobItem { get; private set; }
        public LantavoJobItemResult Result { get; private set; }
        #endregion
        #region Construction / Destruction

        /// <summary>
        /// Accepts only Add or Remove. Add fills only NewJobItem and Remove fills only OldJobItem;
        /// for example, Remove with item X gives OldJobItem X and NewJobItem null.
        /// </summary>
        public LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction action, Guid jobKey, LantavoJobItem jobItem, LantavoJobItemResult result)
        {
            if(action != LantavoJobItemChangedAction.Add && action != LantavoJobItemChangedAction.Remove)
            {
                throw new ArgumentOutOfRangeException(nameof(action));
            }

            this.Action = action;
            this.JobKey = jobKey;
            this.OldJobItem = (action == LantavoJobItemChangedAction.Add) ? null : jobItem;
            this.NewJobItem = (action == LantavoJobItemChangedAction.Remove) ? null : jobItem;
            this.Result = result;
        }

        /// <summary>
        /// Accepts only Replace and stores both items exactly as passed, including nulls.
        /// </summary>
        public LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction action, Guid jobKey, LantavoJobItem oldJobItem, LantavoJobItem newJobItem, LantavoJobItemResult result)
        {
            if(action != LantavoJobItemChangedAction.Replace)
            {
                throw new ArgumentOutOfRangeException(nameof(action));
            }

            this.Action = action;
            this.JobKey = jobKey;
            this.OldJobItem = oldJobItem;
            this.NewJobItem = newJobItem;
            this.Result = result;
        }


        /// <summary>
        /// Uses the invariant culture so the text does not vary with the thread culture; the job
        /// items themselves are not included.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Action={0}, JobKey={1}, Result={2}", this.Action, this.JobKey, this.Result);
        }
        #endregion
    }
}
