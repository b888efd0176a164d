using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Stamps of the job: 018's base (stamp preset of the selected areas).
    /// </summary>
    public sealed class LantavoStampsViewModel : LantavoStampsViewModelBase
    {
        [Inject]
        public LantavoStampsViewModel(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
