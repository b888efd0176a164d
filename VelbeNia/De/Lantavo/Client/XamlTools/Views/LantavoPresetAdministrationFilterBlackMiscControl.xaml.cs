using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views {

    /// <summary>
    /// Interaction logic for LantavoPresetAdministrationFilterBlackMiscControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterBlackMiscControl : UserControl {
        /// <summary>
        /// Creates an instance of LantavoPresetAdministrationFilterBlackMiscControl
        /// </summary>
        public LantavoPresetAdministrationFilterBlackMiscControl() {
            // Loads the despeckle and hole-filling editors from the XAML. Any code using their
            // named fields must run after this line.
            InitializeComponent();
        }
    }
}
