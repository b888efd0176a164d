/*
 * Code-behind that only loads the control's XAML layout; this file defines no event handlers or
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for PresetAdministrationFilterRgbGammaCorrectionControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterRgbGammaCorrectionControl : UserControl
    {
        public LantavoPresetAdministrationFilterRgbGammaCorrectionControl()
        {
            // Builds the element tree from the markup before anything uses it.
            InitializeComponent();
        }
    }
}
