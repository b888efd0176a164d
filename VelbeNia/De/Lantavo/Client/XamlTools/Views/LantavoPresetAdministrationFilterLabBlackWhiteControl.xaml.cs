using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views {

    /// <summary>
    /// Interaction logic for LantavoPresetAdministrationFilterLabBlackWhiteControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterLabBlackWhiteControl : UserControl {
        /// <summary>
        /// Creates an instance of LantavoPresetAdministrationFilterLabBlackWhiteControl
        /// </summary>
        public LantavoPresetAdministrationFilterLabBlackWhiteControl() {
            // Creates the Lab black and white editors and cbLabKeepSaturation from the XAML. Their
            // fields are null before this call.
            InitializeComponent();
        }
    }
}
