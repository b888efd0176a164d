using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the preview pane: 018's single-page preview base for print jobs. It shows
    /// the page that the job creator (show preview) and the submit group send; the print job
    /// creator sends its job type Color or Monochrome, both of which share a flag with Print.
    /// </summary>
    public sealed class LantavoUnitaryJobPagePreviewViewModel : LantavoUnitaryJobPagePreviewViewModelBase
    {
        [Inject]
        public LantavoUnitaryJobPagePreviewViewModel(
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoTargetController targetController,
            ILantavoJobItemsController jobItemsController)
            : base(clientSettingController, targetController, jobItemsController)
        {
        }

        protected override LantavoJobTypes JobType => LantavoJobTypes.Print;
    }
}
