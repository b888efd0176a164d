/*
 * Code-behind that only loads the control's XAML layout; this file adds no handlers or logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for PresetAdministrationFilterRgbBlackWhiteControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterRgbBlackWhiteControl : UserControl
    {
        public LantavoPresetAdministrationFilterRgbBlackWhiteControl()
        {
            // Builds the element tree from the markup before anything uses it.
            InitializeComponent();
        }
    }
}
