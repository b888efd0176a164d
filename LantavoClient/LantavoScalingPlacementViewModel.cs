using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Scaling and placement of the job: 018's base (scaling and placement of the selected areas).
    /// </summary>
    public sealed class LantavoScalingPlacementViewModel : LantavoScalingPlacementViewModelBase
    {
        [Inject]
        public LantavoScalingPlacementViewModel(
            ILantavoPageSizeProvider pageSizeProvider,
            ILantavoScaleFactorsProvider scaleFactorsProvider,
            ILantavoProviders providers)
            : base(pageSizeProvider, scaleFactorsProvider, providers)
        {
        }
    }
}
