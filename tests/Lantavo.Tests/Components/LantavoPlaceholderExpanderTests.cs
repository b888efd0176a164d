/*
 * Expands stamp text with LantavoStampPlaceholderExpander for one page of a small job whose id,
 * owner and accounting values are set. The tests show which placeholders read the job, the page
 * and the file, and that an unknown placeholder stays as written. A date placeholder takes a
 * format after a colon. File names depend on the job type and, for scans, on the scan status.
 */
using System;
using System.Globalization;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Components
{
    public class LantavoPlaceholderExpanderTests
    {
        private static LantavoJobPage[] Job(LantavoJobTypes jobType, string originalFileName, LantavoScanSetting scanSetting = null)
        {
            var item = new LantavoJobItem { Id = 42, JobOwner = "anna", JobType = jobType, AccountingSetting = new LantavoAccountingSetting { UserSid = "S-1-5-21-7" } };
            item.AccountingSetting.AccountingValues.Add(new LantavoAccountingValue { TagId = (int)LantavoAccountingTagId.AccountingTagOne, Value = "P-7" });
            item.AccountingSetting.AccountingValues.Add(new LantavoAccountingValue { TagId = (int)LantavoAccountingTagId.AccountingTagTwo, Value = "Design" });
            var file = new LantavoJobFile { FileDetail = new LantavoFileDetail { OriginalFileName = originalFileName }, ScanSetting = scanSetting };
            item.JobFiles.Add(file);
            var pages = new[] { new LantavoJobPage { PageIndex = 0 }, new LantavoJobPage { PageIndex = 1 } };
            foreach (var page in pages)
            {
                file.JobPages.Add(page);
                // The guard keeps each page listed only once on the job item.
                if (!item.JobPages.Contains(page)) item.JobPages.Add(page);
            }
            return pages;
        }

        private static string Expand(LantavoJobPage page, string text)
        {
            // Only the page and the invariant culture are given; the other arguments are null.
            return new LantavoStampPlaceholderExpander(null, null, page, null, CultureInfo.InvariantCulture).ExpandText(text);
        }

        [Fact]
        public void StampTextIsExpandedFromTheJobAndItsPage()
        {
            var page = Job(LantavoJobTypes.Print, "plan.pdf")[1];

            // PageNumber counts from 1, so page index 1 prints 2; JobNumber gives the first
            // accounting tag's value here, and for a print job FileName and SourcePageNumber
            // expand to nothing.
            Assert.Equal("#42 anna P-7/Design (P-7) page 2 [] {Unknown}",
                Expand(page, "#{JobTicket} {JobUser} {AccountingTagOne}/{AccountingTagTwo} ({JobNumber}) page {PageNumber} [{FileName}{SourcePageNumber}] {Unknown}"));
        }

        [Fact]
        public void AFormattedDatePlaceholderUsesItsFormat()
        {
            Assert.Equal(DateTime.Now.Year.ToString(CultureInfo.InvariantCulture), Expand(Job(LantavoJobTypes.Print, "a.pdf")[0], "{CurrentDate:yyyy}"));
        }

        [Fact]
        public void AFaxStampNamesTheOriginalFileAndItsSourcePage()
        {
            var page = Job(LantavoJobTypes.Fax, "/in/fax.tif")[1];

            // The directory part of the original path is dropped, and page index 1 gives source
            // page number 2.
            Assert.Equal("fax.tif 2", Expand(page, "{FileName} {SourcePageNumber}"));
        }

        [Fact]
        public void AScanStampNamesTheScanFileOnceTheScanHasStarted()
        {
            var scanSetting = new LantavoScanSetting { FileName = "scan1", FileFormatOutputSetting = new LantavoFileFormatOutputSetting { ImageDataFormat = LantavoImageDataOutputFormat.Pdf } };
            var page = Job(LantavoJobTypes.Scan, "in.tif", scanSetting)[0];

            // With no scan status set, FileName expands to nothing; at Processing it becomes the
            // scan's FileName plus the PDF output extension.
            Assert.Equal("[]", Expand(page, "[{FileName}]"));
            scanSetting.ScanStatus = LantavoProcessingStatuses.Processing;
            Assert.Equal("[scan1.pdf]", Expand(page, "[{FileName}]"));
        }

    }
}
