/*
 * Shows a job's current page as "current/total" for the current culture, built from the page index
 * and the job file's page count.
 */
using System;
using System.Linq;
using System.Windows.Data;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common.Localization
{
    public sealed class PageNumberingStringBinding : LantavoPathBaseBinding
    {
        public PageNumberingStringBinding()
        : base(_pathCallback, CurrentCultureBindingOneWay)
        {
            Converter = _converter;
        }

        public PageNumberingStringBinding(string path) : this()
        {
            Path = path;
        }

        static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<int, int, string>(ToPageNumbering, null);

        static string ToPageNumbering(int jobPageIndex, int jobPagesCount)
        {
            // The index is zero-based, so it is shifted by one for display. Index 0 of 1500 pages
            // shows as "1/1,500" under an English culture, since N0 adds group separators and no
            // decimals.
            var pageNumber = jobPageIndex + 1;

            var numberFormat = "N0";
            var pageNumberString = pageNumber.ToString(numberFormat, LantavoLocalization.CurrentCulture.Culture);
            var totalPagesString = jobPagesCount.ToString(numberFormat, LantavoLocalization.CurrentCulture.Culture);

            return pageNumberString + "/" + totalPagesString;
        }


        /// <summary>
        /// The order here fixes the converter's arguments: first the page index, then the page
        /// count.
        /// </summary>
        static readonly Func<string, Tuple<BindingMode, string>[]> _pathCallback = (path) => new[]
        {
            MakePathInfo(path, nameof(ILantavoAbstractPageProcessingJob.PageIndex)),
            MakePathInfo(path, nameof(ILantavoAbstractPageProcessingJob.JobFile), nameof(ILantavoJobFile.JobPages), nameof(ILantavoJobPages.Count)),
        };
    }
}
