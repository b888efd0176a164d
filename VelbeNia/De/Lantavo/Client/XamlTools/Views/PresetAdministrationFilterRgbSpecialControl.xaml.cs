/*
 * Code-behind that only loads the control's XAML layout; this file adds no handlers or logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for PresetAdministrationFilterRgbSpecialControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterRgbSpecialControl : UserControl
    {
        public LantavoPresetAdministrationFilterRgbSpecialControl()
        {
            // Builds the element tree from the markup before anything uses it.
            InitializeComponent();
        }
    }
}
