/*
 * Window view model that only passes true to its base constructor.
 */
namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public sealed class LantavoClientConnectionSettingWindowViewModel : LantavoWindowViewModel
    {
        public LantavoClientConnectionSettingWindowViewModel()
            : base(true)
        {
        }
    }
}
