/*
 * Event data pairing a LantavoFileDetail with the Guid of its interaction and an optional custom
 * Guid; the constructor sets all three, and the private setters keep code outside the class from
 * changing them.
 */
using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Client.Common
{
    public class LantavoGraphicsEngineProviderFileDetailEventArgs : EventArgs
    {
        public LantavoFileDetail FileDetail { get; private set; }
        public Guid InteractionId { get; private set; }
        public Guid? CustomId { get; private set; }

        public LantavoGraphicsEngineProviderFileDetailEventArgs(LantavoFileDetail fileDetail, Guid interactionId, Guid? customId)
        {
            FileDetail = fileDetail;
            InteractionId = interactionId;
            CustomId = customId;
        }
    }
}
