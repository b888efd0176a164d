/*
 * WPF user control with no C# logic of its own. The constructor only builds the control, so what
 * it displays and edits comes from its markup.
 */
#pragma warning disable CS1591 // Don't tell about missing xml help

using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Client.Common.ViewModels;
using De.Lantavo.Client.XamlToolsPortable.ViewModels.EditorViewModels;
using De.Lantavo.Communication.LantavoJobDefinitionPortable.Common;
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaktionslogik für LantavoPlacementEditorControl.xaml
    /// </summary>
    public partial class LantavoPlacementEditorControl : UserControl
    {
        public LantavoPlacementEditorControl()
        {
            // Creates the declared elements; nothing may use them before this call returns.
            this.InitializeComponent();
        }
    }
}
#pragma warning restore CS1591
