using System.Windows.Controls;


namespace De.Lantavo.Client.XamlTools.Views {

    /// <summary>
    /// Interaction logic for LantavoPresetAdministrationFilterGrayMiscControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterGrayMiscControl : UserControl {
        /// <summary>
        /// Creates an instance of LantavoPresetAdministrationFilterGrayMiscControl
        /// </summary>
        public LantavoPresetAdministrationFilterGrayMiscControl() {
            // Builds the auto-threshold controls. Setting values or attaching handlers on them
            // must come after this call, not before.
            InitializeComponent();
        }
    }
}
