namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A container for basic <see cref="T:De.Lantavo.Common.Model.LantavoJobItem"/> data.
    /// </summary>
    public sealed class LantavoBasicJobData : ILantavoBasicJobData
    {
        /// <summary>
        /// Gets the job identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the owner of the job.
        /// </summary>
        /// <value>
        /// The job owner.
        /// </value>
        public string JobOwner
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the user sid.
        /// </summary>
        /// <value>
        /// The user sid.
        /// </value>
        public string UserSid
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the accounting project.
        /// </summary>
        /// <value>
        /// The accounting project.
        /// </value>
        public string AccountingProject
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the accounting department.
        /// </summary>
        /// <value>
        /// The accounting department.
        /// </value>
        public string AccountingDepartment
        {
            get;
            private set;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="LantavoBasicJobData"/> class from being created.
        /// </summary>
        private LantavoBasicJobData() { }

        /// <summary>
        /// Creates the <see cref="LantavoBasicJobData"/> from the <see cref="T:De.Lantavo.Common.Model.LantavoJobItem"/>.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <returns>
        /// The <see cref="LantavoBasicJobData"/> instance of the passed <paramref name="jobItem"/> or <see langword="null"/>, if the <paramref name="jobItem"/> is <see langword="null"/>.
        /// </returns>
        public static LantavoBasicJobData Create(LantavoJobItem jobItem)
        {
            // Stays null when the item is null, so callers must check the result before use.
            LantavoBasicJobData basicData = null;

            if (jobItem != null)
            {
                basicData = new LantavoBasicJobData
                {
                    Id = jobItem.Id,
                    JobOwner = jobItem.JobOwner
                };

                // The accounting values are read from the job item's accounting setting, which
                // must not be null here or the call fails.
                basicData.SetAccountingData(jobItem.AccountingSetting);
            }

            return basicData;
        }

        /// <summary>
        /// Creates the <see cref="LantavoBasicJobData"/> from the <see cref="LantavoJobItemSubset"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset.</param>
        /// <returns>
        /// The <see cref="LantavoBasicJobData"/> instance of the passed <paramref name="jobItemSubset"/> or <see langword="null"/>, if the <paramref name="jobItemSubset"/> is <see langword="null"/>.
        /// </returns>
        public static LantavoBasicJobData Create(LantavoJobItemSubset jobItemSubset)
        {
            LantavoBasicJobData basicData = null;

            // A null subset yields null rather than an exception, matching the other factory.
            if (jobItemSubset != null)
            {
                // Unlike the job item overload, the subset already carries the accounting fields,
                // so no tag lookup is needed and null values pass through unchanged.
                basicData = new LantavoBasicJobData
                {
                    Id = jobItemSubset.Id,
                    JobOwner = jobItemSubset.JobOwner,
                    UserSid = jobItemSubset.UserSid,
                    AccountingProject = jobItemSubset.AccountingProject,
                    AccountingDepartment = jobItemSubset.AccountingDepartment
                };
            }

            return basicData;
        }

        /// <summary>
        /// Maps the <paramref name="accountingSetting"/> to <see cref="LantavoBasicJobData"/>.
        /// </summary>
        /// <param name="accountingSetting">The accounting setting.</param>
        private void SetAccountingData(LantavoAccountingSetting accountingSetting)
        {
            UserSid = accountingSetting.UserSid;

            // Both fields start empty so a setting without the matching tags gives empty strings,
            // not null.
            AccountingProject = string.Empty;
            AccountingDepartment = string.Empty;

            // If a tag appears more than once, the last value wins because each match overwrites
            // the field.
            foreach (var accountingItem in accountingSetting.AccountingValues)
            {
                switch (accountingItem.TagId)
                {
                    // Tag one feeds the project and tag two the department; all other tags are
                    // ignored.
                    case (int)LantavoAccountingTagId.AccountingTagOne:
                        AccountingProject = accountingItem.Value;
                        break;
                    case (int)LantavoAccountingTagId.AccountingTagTwo:
                        AccountingDepartment = accountingItem.Value;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
