using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    // Constructor the WPF client (018) calls for a new template setting of the job types.
    public partial class LantavoClientTemplateSetting
    {
        /// <summary>A template setting for <paramref name="jobTypes"/> without a chosen template type.</summary>
        public LantavoClientTemplateSetting(LantavoJobTypes jobTypes)
            : this(jobTypes, LantavoTemplateType.None)
        {
        }
    }
}
