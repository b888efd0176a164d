/*
 * Shows a localized pending-jobs label followed by the count, or nothing when no jobs are pending.
 */
using System;
using System.Windows.Data;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Common.Localization
{
    /// <summary>
    /// Returns a localised string for pending jobs.
    /// </summary>
    public sealed class PendingJobsCountBinding : LantavoPathBaseBinding
    {
        static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<int, String>(GetPendingJobsCountString, null);

        public PendingJobsCountBinding()
        : base(null, CurrentCultureBindingOneWay)
        {
            Converter = _converter;
        }

        static String GetPendingJobsCountString(Int32 value)
        {
            // Zero and negative counts give an empty string. A count of 3 gives the label text, a
            // colon and 3.
            if(value > 0)
                return LantavoLocalization.Format("{0}: {1}", LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_PendingJobs"), value);

            return String.Empty;
        }

    }

}
