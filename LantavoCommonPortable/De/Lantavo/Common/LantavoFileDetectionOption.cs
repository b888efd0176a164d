/*
 * Data contract pairing a template Guid with a color-detection flag; the private setters leave
 * assignment to the constructor and to the DataContract serializer.
 */
using System.Runtime.Serialization;

namespace De.Lantavo.Common
{
    [DataContract]
    public class LantavoFileDetectionOption
    {
        [DataMember]
        public System.Guid TemplateId
        {
            get;
            private set;
        }

        [DataMember]
        public bool DetectColor
        {
            get;
            private set;
        }

        public LantavoFileDetectionOption(System.Guid templateId, bool detectColor)
        {
            this.TemplateId = templateId;
            this.DetectColor = detectColor;
        }
    }
}
