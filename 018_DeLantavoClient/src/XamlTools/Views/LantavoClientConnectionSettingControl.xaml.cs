using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Edits one client connection setting (name, server host and port, security) through the
    /// connection setting control view model it gets as data context.
    /// </summary>
    public partial class LantavoClientConnectionSettingControl : UserControl
    {
        public LantavoClientConnectionSettingControl()
        {
            InitializeComponent();
        }
    }
}
