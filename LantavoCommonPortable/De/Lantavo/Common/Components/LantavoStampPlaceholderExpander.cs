/*
 * Extends the base placeholder expander with file name and page number values taken from one job
 * page. The shorter constructor derives the job data from the page's job item and chains to the
 * full one, which hands everything to the base and requires a page. FillPlaceholderExpansion runs
 * the base fill first and then sets three entries of ExpandedPlaceholders, chosen by whether the
 * job is a fax or e-mail job or another kind.
 */
using System;
using System.Globalization;
using System.Linq;

using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Common.Components
{
    public class LantavoStampPlaceholderExpander: LantavoBasePlaceholderExpander
    {
        /// <summary>
        /// Supplies the job file, job item and page index for the page-specific placeholders; it is
        /// never null once construction succeeds.
        /// </summary>
        private readonly LantavoJobPage _jobPage;

        /// <summary>
        /// The null-conditional chain avoids dereferencing a null page here, so the null check on
        /// the page happens in the chained constructor.
        /// </summary>
        public LantavoStampPlaceholderExpander(LantavoInstalledPrinter printer, LantavoNetworkSetting networkSetting, LantavoJobPage jobPage,
                                           LantavoScanCounter scanCounter, CultureInfo currentCulture)
            : this(printer, networkSetting, jobPage, LantavoBasicJobData.Create(jobPage?.JobFile?.JobItem), scanCounter, currentCulture)
        {
            
        }

        public LantavoStampPlaceholderExpander(LantavoInstalledPrinter printer, LantavoNetworkSetting networkSetting, LantavoJobPage jobPage,
                                           ILantavoBasicJobData jobData, LantavoScanCounter scanCounter,
                                           CultureInfo currentCulture)
            : base(printer, networkSetting, jobData, scanCounter, currentCulture)
        {
            // The base constructor has already run when a null page is rejected here.
            _jobPage = jobPage ?? throw new ArgumentNullException(nameof(jobPage));
        }

        protected override void FillPlaceholderExpansion(DateTime dateTimeNow)
        {
            // Runs first, so entries set below replace any values the base stored under the same
            // keys.
            base.FillPlaceholderExpansion(dateTimeNow);

            if(_jobPage != null)
            {
                LantavoJobFile jobFile = _jobPage.JobFile;
                LantavoJobItem jobItem = jobFile.JobItem;

                // True when the job type includes the fax flag, the e-mail flag or both.
                if(jobItem.JobType.HasAny(LantavoJobTypes.Fax | LantavoJobTypes.EMail))
                {
                    string fileName = string.Empty;

                    try
                    {
                        // Strips the folders from the original name, e.g. "C:\in\doc.pdf" gives
                        // "doc.pdf"; if GetFileName rejects the string with ArgumentException, the
                        // raw name is used instead.
                        fileName = System.IO.Path.GetFileName(jobFile.FileDetail.OriginalFileName);
                    }
                    catch(ArgumentException)
                    {
                        fileName = jobFile.FileDetail.OriginalFileName;
                    }

                    ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_FileName_Name] = fileName;

                    // One-based position in the source document: PageIndex 2 gives "3".
                    ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_SourcePageNumber_Name] = (_jobPage.PageIndex + 1).ToString(CurrentCulture);
                    // One-based position among processable pages only: with pages A, B, C where B
                    // is not processable, page C gives "2". A page that is not processable itself
                    // is not found, so IndexOf gives -1 and the value is "0".
                    ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_PageNumber_Name] = (jobItem.JobPages
                                                                                                        .Where(x => x.CalculateUnitaryActive() == LantavoProcessState.Processable)
                                                                                                        .ToList().IndexOf(_jobPage) + 1).ToString(CurrentCulture);

                }
                else
                {
                    // A scan file name is used only when a scan setting exists and its status is
                    // not Zero; otherwise the file name is empty.
                    if(jobFile.ScanSetting != null  && jobFile.ScanSetting.ScanStatus != LantavoProcessingStatuses.Zero)
                    {
                        string fileName = jobFile.ScanSetting.FileName;

                        if(jobFile.ScanSetting.FileFormatOutputSetting != null)
                        {
                            // Appends the output format's extension, e.g. "scan" and "pdf" give
                            // "scan.pdf".
                            fileName = fileName + "." + jobFile.ScanSetting.FileFormatOutputSetting.DefaultExtension;
                        }

                        ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_FileName_Name] = fileName;
                    }
                    else
                    {
                        ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_FileName_Name] = string.Empty;
                    }
                    // For these jobs the page number counts every page in the item, not just
                    // processable ones.
                    ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_PageNumber_Name] = (jobItem.JobPages.IndexOf(_jobPage) + 1).ToString(CurrentCulture);
                    // Cleared, so a value set by the base fill cannot appear for non-fax,
                    // non-e-mail jobs.
                    ExpandedPlaceholders[LantavoCommonResource.StampPlaceholder_SourcePageNumber_Name] = string.Empty;
                }
            }
        }
    }
}
