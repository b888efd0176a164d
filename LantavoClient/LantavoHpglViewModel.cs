using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// HP-GL settings of the job: 018's base (HP-GL preset of the selected areas).
    /// </summary>
    public sealed class LantavoHpglViewModel : LantavoHpglViewModelBase
    {
        [Inject]
        public LantavoHpglViewModel(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
