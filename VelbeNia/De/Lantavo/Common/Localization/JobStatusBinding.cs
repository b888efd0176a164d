using System;
using System.Windows.Data;
using De.Lantavo.Client.Common.Converters;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Localization
{
    public sealed class JobStatusBinding : LantavoPathBaseBinding
    {
        public JobStatusBinding() : base(_pathCallback, CurrentCultureBindingOneWay)
        {
            Converter = _converter;
        }

        static readonly IMultiValueConverter _converter = new LantavoProcessingStatusesAndWaitingReasonsToStringConverter();

        /// <summary>
        /// The order of these paths is the order in which the converter receives its values.
        /// </summary>
        static readonly Func<string, Tuple<BindingMode, string>[]> _pathCallback = path
            => new[]
            {
                MakePathInfo(path, nameof(ILantavoUnitaryJob.UnitaryDisplayStatus)),
                MakePathInfo(path, nameof(ILantavoUnitaryJob.UnitaryWaitingReason)),
                MakePathInfo(path, nameof(ILantavoUnitaryJob.UnitaryMediaInfoSubset)),

                // In case there's no MediaInfoSubset, we want to show the NeededMediaSize when the job is waiting
                // for new media.
                MakePathInfo(path, nameof(ILantavoUnitaryJob.UnitaryNeededMediaSize)),
                // Also we want to show the UsedMediaSize when the job is completed
                MakePathInfo(path, nameof(ILantavoUnitaryJob.UnitaryUsedMediaSize)),
            };
    }
}
