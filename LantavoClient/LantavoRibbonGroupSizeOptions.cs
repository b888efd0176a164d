using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Size options group of the job ribbon tab: 018's base (copies, inked area, ignore wastage of the
    /// selected pages).
    /// </summary>
    public sealed class LantavoRibbonGroupSizeOptions : LantavoRibbonGroupSizeOptionsBase
    {
        [Inject]
        public LantavoRibbonGroupSizeOptions(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
