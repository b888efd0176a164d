using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Accounting group of the job ribbon tab: 018's accounting base (the accounting fields of the
    /// user, their values written into the active job).
    /// </summary>
    public sealed class LantavoRibbonGroupAccountingViewModel : LantavoRibbonGroupAccountingViewModelBase
    {
        [Inject]
        public LantavoRibbonGroupAccountingViewModel(
            ILantavoUserAccountingController userAccountingController,
            ILantavoConnectionController connectionController,
            ILantavoJobItemsController jobItemsController,
            ILantavoProviders providers)
            : base(userAccountingController, connectionController, jobItemsController, providers)
        {
        }
    }
}
