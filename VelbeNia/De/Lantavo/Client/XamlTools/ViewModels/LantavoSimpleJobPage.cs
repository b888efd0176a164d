/*
 * Holds a job page's display name and id, builds that name as "(page/total) file" from a job page,
 * and keys comparison on the id.
 */
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public class LantavoSimpleJobPage
    {
        public static string CreateSimpleJobPageDisplayName(LantavoJobPage jobPage)
        {
            int totalNumberOfPages = jobPage?.JobFile?.FileDetail?.TotalNumberOfPages ?? -1;
            int jobPageNumber = jobPage?.DisplayNumber ??  -1;
            string fileName = jobPage?.JobFile?.OriginalFileName ?? string.Empty;
            string N0 = "N0";
            // N0 uses the current culture's group separator and no decimals, so page 1234 of 2000
            // in en-US gives "(1,234/2,000) name". A null jobPage or missing file detail still
            // yields a string, with -1 for the missing counts and an empty name.
            string displayNumber = jobPageNumber.ToString(N0, LantavoLocalization.CurrentCulture.Culture);
            string totalNumber = totalNumberOfPages.ToString(N0, LantavoLocalization.CurrentCulture.Culture);
            return "(" + displayNumber + "/" + totalNumber + ") " + fileName;
        }

        /// <summary>
        /// The comparer is given a projection to JobPageId, so comparison is keyed on the id rather
        /// than on the display name.
        /// </summary>
        public static readonly IEqualityComparer<LantavoSimpleJobPage> SimpleJobPageComparer =
                    new LantavoTransformationComparer<LantavoSimpleJobPage, long>((t) => t.JobPageId);

        public string DisplayName { get; private set; }
        public long JobPageId { get; private set; }

        public LantavoSimpleJobPage(string displayName, long jobPageId)
        {
            DisplayName = displayName;
            JobPageId = jobPageId;
        }
    }
}
