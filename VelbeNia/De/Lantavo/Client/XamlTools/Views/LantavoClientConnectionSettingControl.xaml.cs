using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Edits one client connection setting (name, server host and port, security) through the
    /// connection setting control view model it gets as data context, which it registers with
    /// the window as the provider of its unsaved changes.
    /// </summary>
    public partial class LantavoClientConnectionSettingControl : LantavoControl
    {
        public LantavoClientConnectionSettingControl()
        {
            InitializeComponent();
        }
    }
}
