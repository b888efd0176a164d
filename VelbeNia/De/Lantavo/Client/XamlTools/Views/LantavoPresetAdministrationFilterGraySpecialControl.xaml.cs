using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views {

    /// <summary>
    /// Interaction logic for LantavoPresetAdministrationFilterGraySpecialControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterGraySpecialControl : UserControl {
        /// <summary>
        /// Creates an instance of LantavoPresetAdministrationFilterGraySpecialControl
        /// </summary>
        public LantavoPresetAdministrationFilterGraySpecialControl() {
            // Loads the XAML. The four mode radio buttons share one StackPanel, so WPF keeps only
            // one of them checked at a time.
            InitializeComponent();
        }
    }
}
