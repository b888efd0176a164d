using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views {

    /// <summary>
    /// Interaction logic for LantavoPresetAdministrationFilterLabColorTuningControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterLabColorTuningControl : UserControl {
        /// <summary>
        /// Creates an instance of LantavoPresetAdministrationFilterLabColorTuningControl
        /// </summary>
        public LantavoPresetAdministrationFilterLabColorTuningControl() {
            // Builds the tuning editors and the cbLabSaturationIsChain toggle with its
            // LinkedButton image. Use them only after this call.
            InitializeComponent();
        }
    }
}
