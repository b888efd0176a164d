using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using De.Lantavo.Common.Model;
using System.Globalization;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// Manages the accounting log for a printer queue.
    /// </summary>
    public abstract class LantavoAccountingLogManagerBase
    {
        /// <summary>
        /// Destination string for Local.
        /// </summary>
        private const string DESTINATION_LOCAL_STRING = "0";

        /// <summary>
        /// Destination string for Copy.
        /// </summary>
        private const string DESTINATION_COPY_STRING = "5";

        /// <summary>
        /// The provider for user accountings.
        /// </summary>
        private readonly ILantavoUserAccountingProvider _userAccountingProvider;

        /// <summary>
        /// Gets the names of the month.
        /// </summary>
        /// <value>
        /// The names of the month.
        /// </value>
        protected Dictionary<int, string> MonthNames
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the working directory.
        /// </summary>
        /// <value>
        /// The working directory.
        /// </value>
        public string WorkingDirectory
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the unit system of log output.
        /// </summary>
        /// <value>
        /// The unit system.
        /// </value>
        protected LantavoUnitSystem CurrentUnitSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoAccountingLogManagerBase"/> class.
        /// </summary>
        /// <param name="userAccountingProvider">The provider for user accountings.</param>
        /// <exception cref="ArgumentNullException">If the parameters are null.</exception>
        protected LantavoAccountingLogManagerBase(ILantavoUserAccountingProvider userAccountingProvider)
        {
            // The provider is required because every accounting entry looks up the user and the
            // tag list through it.
            _userAccountingProvider = userAccountingProvider ?? throw new ArgumentNullException(nameof(userAccountingProvider));

            // Keys run from 1 to 12 to match DateTime.Month, and the three-letter names form part
            // of the log file name.
            MonthNames = new Dictionary<int, string>
            {
                { 1, "Jan" },
                { 2, "Feb" },
                { 3, "Mar" },
                { 4, "Apr" },
                { 5, "May" },
                { 6, "Jun" },
                { 7, "Jul" },
                { 8, "Aug" },
                { 9, "Sep" },
                { 10, "Oct" },
                { 11, "Nov" },
                { 12, "Dec" }
            };
        }

        /// <summary>
        /// Gets the mailbox group by the specified mailbox identifier.
        /// </summary>
        /// <param name="mailboxId">The mailbox identifier.</param>
        protected abstract LantavoMailboxGroup GetMailboxGroup(int mailboxId);

        /// <summary>
        /// Fills the base accounting data entry.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="jobItem">The job item.</param>
        protected void FillBaseAccountingDataEntry(LantavoBaseAccountingDataEntry data, LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The setting's user sid selects the display name; if the provider returns no user,
            // the job owner is used instead.
            var user = _userAccountingProvider.GetUserBySid(jobItem.AccountingSetting.UserSid);
            data.UserName = user?.DisplayName ?? jobItem.JobOwner;
            // A provider user shown as "Guest" is replaced by the job owner whenever one is known,
            // so guest jobs still name who sent them.
            if (user?.DisplayName == "Guest" && !string.IsNullOrEmpty(jobItem.JobOwner))
            {
                data.UserName = jobItem.JobOwner;
            }

            foreach (var accountingItem in jobItem.AccountingSetting.AccountingValues)
            {
                // Only tags the provider knows are used, so a value whose tag id is absent from
                // the provider's list leaves the number and description unset.
                var tag = _userAccountingProvider.Tags.FirstOrDefault(x => x.Id == accountingItem.TagId);

                if (tag != null)
                {
                    switch (tag.Id)
                    {
                        case (int)LantavoAccountingTagId.AccountingTagOne:
                            data.JobNumber = accountingItem.Value;
                            break;
                        case (int)LantavoAccountingTagId.AccountingTagTwo:
                            data.Description = accountingItem.Value;
                            break;
                        default:
                            break;
                    }
                }
            }

            data.StartedAt = jobItem.LastSubmittedAt;
            data.JobType = jobItem.JobType;
            // Copy and scan jobs always count as color; every other type counts as monochrome.
            data.IsColor = jobItem.JobType.HasAny(LantavoJobTypes.Copy | LantavoJobTypes.Scan);
            data.UnitSystem = CurrentUnitSystem;
        }

        /// <summary>
        /// Areas to unit system.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <param name="unitSystem">The unit system.</param>
        /// <returns>The area in square feet or square metre.</returns>
        protected static double AreaToUnitSystem(double area, LantavoUnitSystem unitSystem)
        {
            if (unitSystem == LantavoUnitSystem.Imperial)
            {
                // Converts square metres to square feet, for example 2.0 becomes 21.5278.
                return area * 10.7639;
            }

            return area;
        }

        /// <summary>
        /// STF wants it this way...
        /// </summary>
        /// <param name="data">The data.</param>
        private static string ScanToFileAccountingLine(LantavoScanAccountingDataEntry data)
        {
            // The field order and the empty columns are fixed positions in the line; adding or
            // removing an entry shifts every later column.
            var searchLine = new List<string>
            {
                data.FileName,
                data.PageCount.ToString(CultureInfo.InvariantCulture),
                data.IsColor ? "1" : "0",
                string.Empty,
                string.Empty,
                string.Empty,
                data.UserName,
                data.JobNumber,
                data.Description,
            };

            // Copy and pull jobs always log destination five, whatever mailbox group is set.
            if (data.JobType.HasAny(LantavoJobTypes.Copy | LantavoJobTypes.Pull))
            {
                // STF hard code for copy and pull
                searchLine.Add(DESTINATION_COPY_STRING);
            }
            else if (data.Destination != 0)
            {
                // Mailbox group values are shifted down by one, so group 3 is written as "2"; zero
                // means no group and falls to the local string.
                searchLine.Add(((int)data.Destination - 1).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                searchLine.Add(DESTINATION_LOCAL_STRING);
            }

            searchLine.Add(string.Empty);
            searchLine.Add(string.Empty);
            searchLine.Add(string.Empty);
            // A size of zero or less is written as an empty field rather than "0".
            searchLine.Add(data.FileSize > 0 ? data.FileSize.ToString(CultureInfo.InvariantCulture) : string.Empty);
            // Area is written with seven decimals in the invariant culture, for example 0.0623700
            // for an A4 sheet in metric.
            searchLine.Add(AreaToUnitSystem(data.Area, data.UnitSystem).ToString("F7", CultureInfo.InvariantCulture));
            searchLine.Add(data.FinishedAt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            searchLine.Add(data.FinishedAt.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            searchLine.Add(string.Empty);
            searchLine.Add(string.Empty);
            searchLine.Add(string.Empty);
            // The last column flags the unit system; an unknown system is traced and left empty so
            // the line keeps its column count.
            switch (data.UnitSystem)
            {
                case LantavoUnitSystem.Metric:
                    searchLine.Add("M");
                    break;
                case LantavoUnitSystem.Imperial:
                    searchLine.Add("E");
                    break;
                default:
                    LantavoTracer.TraceError("Accounting of job with unit system {0}", data.UnitSystem);
                    searchLine.Add(string.Empty);
                    break;
            }

            // Each field is wrapped in double quotes, but quotes inside a value are not escaped.
            var quotedSearchLine = searchLine.Select(x => string.Format(CultureInfo.InvariantCulture, "\"{0}\"", x));

            return string.Join(",", quotedSearchLine);
        }

        /// <summary>
        /// Writes to scan accounting file.
        /// </summary>
        /// <param name="data">The data.</param>
        private void WriteToScanAccountingFile(LantavoScanAccountingDataEntry data)
        {
            var now = DateTime.Now;
            // The file name uses the current month and a two-digit year, so a log written in March
            // 2024 goes to "STFMar24.Log"; append mode adds to an existing file.
            using (StreamWriter writer = new StreamWriter(Path.Combine(WorkingDirectory, string.Format(CultureInfo.InvariantCulture, "STF{0}{1}.Log", MonthNames[now.Month], now.Year % 100)), true))
            {
                // A null entry still opens and creates the file but writes no line.
                if (data != null)
                {
                    writer.WriteLine(ScanToFileAccountingLine(data));
                }

                writer.Flush();
            }
        }

        /// <summary>
        /// Lantavo job to scan accounting data.
        /// </summary>
        /// <param name="jobFiles">The job file enumeration.</param>
        private LantavoScanAccountingDataEntry JobFileToScanAccountingData(IEnumerable<LantavoJobFile> jobFiles)
        {
            // The job item, scan setting and finish time come from the last file in the group, so
            // all files in the group are taken to share one scan setting file name.
            var file = jobFiles.Last();
            var jobItem = file.JobItem;

            var scanSetting = file.ScanSetting;

            var data = new LantavoScanAccountingDataEntry();

            this.FillBaseAccountingDataEntry(data, jobItem);

            // A scan without a finish time is stamped with the time of accounting.
            if (scanSetting.FinishedAt.HasValue)
            {
                data.FinishedAt = scanSetting.FinishedAt.Value;
            }
            else
            {
                data.FinishedAt = DateTime.Now;
            }

            // Cancelled scans keep file name, size and destination at their defaults, so they log
            // the local destination and an empty size.
            if (!scanSetting.ScanStatus.HasFlag(LantavoProcessingStatuses.ScanCancelled))
            {
                data.FileName = Path.ChangeExtension(
                    Path.GetFileName(scanSetting.FileName),
                    scanSetting.FileFormatOutputSetting.DefaultExtension);
                data.FileSize = scanSetting.ResultingFileSize;
                data.Destination = this.GetMailboxGroup(scanSetting.FileMailboxId);
            }

            // Each job file in the group counts as one page.
            data.PageCount = jobFiles.Count();

            foreach (var jobArea in jobFiles.SelectMany(x => x.AllJobAreas()))
            {
                // Rectangle areas are divided by one million, so sizes in square millimetres
                // become square metres, for example 210 by 297 gives 0.06237.
                data.Area += jobArea.AbsoluteRectangle.Size.Area / 1000.0 / 1000.0;
            }

            return data;
        }

        /// <summary>
        /// Do the scan accounting.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        public void DoScanAccounting(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            // Files without a scan setting are skipped, and files sharing a scan file name form
            // one log line.
            foreach (var fileList in jobItem.JobFiles.Where(x => x.ScanSetting != null).GroupBy(x => x.ScanSetting.FileName))
            {
                var data = this.JobFileToScanAccountingData(fileList);

                this.WriteToScanAccountingFile(data);
            }
        }
    }
}
