/*
 * Code-behind that only loads the control's XAML layout; this file adds no handlers or logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for PresetAdministrationFilterLabSpecialControl.xaml
    /// </summary>
    public partial class LantavoPresetAdministrationFilterLabSpecialControl : UserControl
    {
        public LantavoPresetAdministrationFilterLabSpecialControl()
        {
            // Builds the element tree from the markup before anything uses it.
            InitializeComponent();
        }
    }
}
