using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views {

    /// <summary>
    /// Interaction logic for LantavoPresetAdministrationFilterBlackKipControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterBlackKipControl : UserControl {
        /// <summary>
        /// Creates an instance of LantavoPresetAdministrationFilterBlackKipControl
        /// </summary>
        public LantavoPresetAdministrationFilterBlackKipControl() {
            // Builds the controls from the XAML. Fields such as numMonoKipThreshold stay null
            // until this call returns, so use them only afterwards.
            InitializeComponent();
        }

    }
}
