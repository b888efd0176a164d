/*
 * Event data carrying one LantavoPageDetail, its index within the page details, the interaction
 * Guid and an optional custom Guid; all values are set once in the constructor.
 */
using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Client.Common
{
    public class LantavoGraphicsEngineProviderPageDetailEventArgs : EventArgs
    {
        public LantavoPageDetail PageDetail { get; private set; }
        public int IndexWithinPageDetails { get; private set; }
        public Guid InteractionId { get; private set; }
        public Guid? CustomId { get; private set; }

        /// <summary>
        /// No argument is checked, so any index, including a negative one, is stored as given.
        /// </summary>
        public LantavoGraphicsEngineProviderPageDetailEventArgs(LantavoPageDetail pageDetail, int indexWithinPageDetails, Guid interactionId, Guid? customId)
        {
            PageDetail = pageDetail;
            IndexWithinPageDetails = indexWithinPageDetails;
            InteractionId = interactionId;
            CustomId = customId;
        }
    }
}
