/*
 * Tests the lines the accounting log manager writes for scan jobs. A small subclass supplies the
 * working folder, the unit system and the mailbox grouping. A user provider resolves one known
 * user id and offers two accounting tags, whose values the jobs carry. ScanJob builds a scan job
 * with one file entry and one 210 x 297 mm page per scan result, and LogLines reads the log file
 * named after the current month and year. Each test runs DoScanAccounting once and compares either
 * the whole line or selected fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Components
{
    public sealed class LantavoAccountingLogManagerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so the log file read by LogLines holds only that
        /// test's lines; Dispose deletes the folder.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("lantavo-accounting-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        // No subclass exists in the program: this one only does the host's part (mailbox groups, folder, units).
        private sealed class HostAccountingLogManager : LantavoAccountingLogManagerBase
        {
            public HostAccountingLogManager(ILantavoUserAccountingProvider provider, string directory, LantavoUnitSystem unitSystem) : base(provider)
            {
                WorkingDirectory = directory;
                CurrentUnitSystem = unitSystem;
            }

            /// <summary>
            /// Mailbox 3, which every scan file below uses, maps to the email group, and any other
            /// id maps to local.
            /// </summary>
            protected override LantavoMailboxGroup GetMailboxGroup(int mailboxId) => mailboxId == 3 ? LantavoMailboxGroup.Email : LantavoMailboxGroup.Local;
        }

        private sealed class Users : ILantavoUserAccountingProvider
        {
            /// <summary>
            /// Only this one id resolves to a user; any other id returns null, which the second
            /// test relies on.
            /// </summary>
            public LantavoUser GetUserBySid(string userSid) => userSid == "S-1-5-21-7" ? new LantavoUser { DisplayName = "Anna Berg" } : null;

            /// <summary>
            /// Tag ids 1 and 2 match the accounting values added in ScanJob, and those values
            /// appear in the log line.
            /// </summary>
            public IEnumerable<LantavoAccountingTag> Tags { get; } = new[] { new LantavoAccountingTag { Id = 1 }, new LantavoAccountingTag { Id = 2 } };
        }

        private static LantavoJobItem ScanJob(string userSid, params (string fileName, LantavoProcessingStatuses status)[] scans)
        {
            var item = new LantavoJobItem { JobType = LantavoJobTypes.Scan, JobOwner = "scanner-user", AccountingSetting = new LantavoAccountingSetting { UserSid = userSid } };
            item.AccountingSetting.AccountingValues.Add(new LantavoAccountingValue { TagId = 1, Value = "P-7" });
            item.AccountingSetting.AccountingValues.Add(new LantavoAccountingValue { TagId = 2, Value = "Plans" });
            // Each scan tuple adds its own file with one full-page area, so two tuples with the
            // same file name give two pages of one logged file.
            foreach (var (fileName, status) in scans)
            {
                var file = new LantavoJobFile
                {
                    ScanSetting = new LantavoScanSetting
                    {
                        FileName = fileName, ScanStatus = status, FileMailboxId = 3, ResultingFileSize = 2048,
                        FinishedAt = new DateTime(2026, 3, 4, 5, 6, 7),
                        FileFormatOutputSetting = new LantavoFileFormatOutputSetting { ImageDataFormat = LantavoImageDataOutputFormat.Pdf },
                    },
                };
                item.JobFiles.Add(file);
                var page = new LantavoJobPage();
                file.JobPages.Add(page);
                page.JobAreas.Add(new LantavoJobArea { AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 210, 297) });
            }
            return item;
        }

        private string LogLines()
        {
            var now = DateTime.Now;
            // The log file name is built from the current clock, so it must match how the manager
            // names its file for the month it writes in.
            var name = "STF" + CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(now.Month) + (now.Year % 100) + ".Log";
            return File.ReadAllText(Path.Combine(_dir, name));
        }

        [Fact]
        public void AScanIsLoggedAsOneLinePerScanFile()
        {
            var manager = new HostAccountingLogManager(new Users(), _dir, LantavoUnitSystem.Metric);

            // Two pages scanned into one multipage file "plan".
            manager.DoScanAccounting(ScanJob("S-1-5-21-7", ("plan", LantavoProcessingStatuses.FileUploadFinished), ("plan", LantavoProcessingStatuses.FileUploadFinished)));

            // The second field counts the two pages merged into one line, and 2048 is the file
            // size. The value 0.1247400 is the area of two 210 x 297 mm pages: 2 x 0.06237 =
            // 0.12474 square meters. The last field, M, marks metric units.
            Assert.Equal("\"plan.pdf\",\"2\",\"1\",\"\",\"\",\"\",\"Anna Berg\",\"P-7\",\"Plans\",\"1\",\"\",\"\",\"\",\"2048\",\"0.1247400\",\"2026-03-04\",\"05:06:07\",\"\",\"\",\"\",\"M\"" + Environment.NewLine,
                LogLines());
        }

        [Fact]
        public void ACancelledScanOfAnUnknownUserIsLoggedLocalInSquareFeet()
        {
            var manager = new HostAccountingLogManager(new Users(), _dir, LantavoUnitSystem.Imperial);

            manager.DoScanAccounting(ScanJob("S-unknown", ("a", LantavoProcessingStatuses.ScanCancelled)));

            // Splitting on commas works here because no field value contains a comma.
            var fields = LogLines().TrimEnd().Split(',').Select(f => f.Trim('"')).ToArray();
            // A cancelled scan of an unknown user logs an empty file name, the job owner in the
            // user field, 0 where the first test had 1, no file size and E for imperial units. The
            // value 0.6713444 is one 210 x 297 mm page, 0.06237 square meters, expressed in square
            // feet.
            Assert.Equal(("", "scanner-user", "0", "", "0.6713444", "E"), (fields[0], fields[6], fields[9], fields[13], fields[14], fields[20]));
        }
    }
}
