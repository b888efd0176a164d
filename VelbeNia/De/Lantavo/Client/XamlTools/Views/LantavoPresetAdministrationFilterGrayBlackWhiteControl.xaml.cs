using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views {

    /// <summary>
    /// Interaction logic for LantavoPresetAdministrationFilterGrayBlackWhiteControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterGrayBlackWhiteControl : UserControl {
        /// <summary>
        /// Creates an instance of LantavoPresetAdministrationFilterGrayBlackWhiteControl
        /// </summary>
        public LantavoPresetAdministrationFilterGrayBlackWhiteControl() {
            // Creates the six gray level editors declared in the XAML. Their fields are still null
            // before this call.
            InitializeComponent();
        }
    }
}
