using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Template group of the job ribbon tab: 018's base (apply one of the user's templates to the
    /// active job, save the job as a template).
    /// </summary>
    public sealed class LantavoRibbonGroupTemplateViewModel : LantavoRibbonGroupTemplateViewModelBase
    {
        [Inject]
        public LantavoRibbonGroupTemplateViewModel(
            ILantavoJobItemsController jobItemsController,
            ILantavoJobTemplateSubsetProvider jobTemplateSubsetProvider,
            ILantavoAuthenticationProvider authenticationProvider,
            ILantavoFeatureManager featureManager,
            ILantavoProviders providers)
            : base(jobItemsController, jobTemplateSubsetProvider, authenticationProvider, featureManager, providers)
        {
        }
    }
}
