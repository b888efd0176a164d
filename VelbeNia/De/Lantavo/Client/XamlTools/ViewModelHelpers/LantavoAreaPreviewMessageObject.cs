/*
 * Packs a job area, all areas of its page, a select flag and a job type into a message object
 * whose properties are set only in the constructor. Callers go through the CreateFromJobArea
 * overloads, which replace the whole payload with an empty one when no page areas are found.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    using System.Collections.Generic;
    using Common = De.Lantavo.Common;
    using System.Linq;

    public class LantavoAreaPreviewMessageObject
    {
        public ICollection<LantavoJobArea> AreaCollection { get; private set; }
        public LantavoJobArea SelectedArea { get; private set; }
        public bool SelectArea { get; private set; }

        public Common.LantavoJobTypes JobType { get; private set; }

        /// <summary>
        /// Private, so the factory methods below decide when a payload is empty.
        /// </summary>
        private LantavoAreaPreviewMessageObject(ICollection<LantavoJobArea> areaCollection, LantavoJobArea selectedArea, bool selectArea, Common.LantavoJobTypes jobType)
        {
            this.AreaCollection = areaCollection;
            this.SelectedArea = selectedArea;
            this.SelectArea = selectArea;

            this.JobType = jobType;
        }

        public static LantavoAreaPreviewMessageObject CreateFromJobArea(LantavoJobArea selectedArea, bool selectArea)
        {
            // Uses Unspecified as the job type.
            return CreateFromJobArea(selectedArea, selectArea, Common.LantavoJobTypes.Unspecified);
        }

        public static LantavoAreaPreviewMessageObject CreateFromJobArea(LantavoJobArea selectedArea, bool selectArea, Common.LantavoJobTypes jobType)
        {
            var areaCollection = selectedArea?.JobPage?.JobAreas;
            // A null area, a null page or an empty area list all yield a null AreaCollection, a
            // null SelectedArea and SelectArea false, but JobType is still kept.
            if (areaCollection != null && areaCollection.Any())
                return new LantavoAreaPreviewMessageObject(areaCollection, selectedArea, selectArea, jobType);
            else
                return new LantavoAreaPreviewMessageObject(null, null, false, jobType);
        }
    }
}
