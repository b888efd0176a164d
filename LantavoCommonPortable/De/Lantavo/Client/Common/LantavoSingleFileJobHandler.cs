using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Uploads one file as a job without user interaction: a multi-file job handler for exactly
    /// one file. Derived classes apply their settings to the file and the job.
    /// </summary>
    public abstract class LantavoSingleFileJobHandler : LantavoMultiFileJobHandler
    {
        protected LantavoSingleFileJobHandler(ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider)
            : base(jobItemsController, authenticationProvider)
        {
        }

        /// <summary>
        /// The file to upload; setting it replaces any file set before.
        /// </summary>
        public string FileName
        {
            get => FileNames.FirstOrDefault();
            set
            {
                FileNames.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    FileNames.Add(value);
                }
            }
        }

        /// <summary>
        /// A single file needs no adjustment across files.
        /// </summary>
        protected override void AdjustSettings(LantavoJobItem jobItem)
        {
        }
    }
}
