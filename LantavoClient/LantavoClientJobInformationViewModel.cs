using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the job information shown with the job creator: 018's job information base
    /// (pages, printing length and area per colour and media, estimated printing time of the
    /// active job).
    /// </summary>
    public sealed class LantavoClientJobInformationViewModel : LantavoClientJobInformationViewModelBase
    {
        [Inject]
        public LantavoClientJobInformationViewModel(
            ILantavoJobItemsController jobItemsController,
            ILantavoPageSizeProvider pageSizeProvider,
            ILantavoSettingController settingController)
            : base(jobItemsController, pageSizeProvider, settingController)
        {
        }
    }
}
