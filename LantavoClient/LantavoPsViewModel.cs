using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// PostScript settings of the job: 018's base (PostScript preset of the selected areas).
    /// </summary>
    public sealed class LantavoPsViewModel : LantavoPsViewModelBase
    {
        [Inject]
        public LantavoPsViewModel(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
