using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Printer media of the job: 018's base (media of the selected areas among the host printer's).
    /// </summary>
    public sealed class LantavoPrinterMediaViewModel : LantavoPrinterMediaViewModelBase
    {
        [Inject]
        public LantavoPrinterMediaViewModel(
            ILantavoProviders providers,
            ILantavoTargetController targetController,
            ILantavoMediaInfoController mediaInfoController)
            : base(providers, targetController, mediaInfoController)
        {
        }
    }
}
