using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Manipulate group of the job ribbon tab: 018's base (mirrorings, rotations, whether colour is
    /// allowed on the host printer).
    /// </summary>
    public sealed class LantavoRibbonGroupManipulateViewModel : LantavoRibbonGroupManipulateViewModelBase
    {
        [Inject]
        public LantavoRibbonGroupManipulateViewModel(
            ILantavoTargetController targetController,
            ILantavoFeatureManager featureManager,
            ILantavoProviders providers)
            : base(targetController, featureManager, providers)
        {
        }
    }
}
