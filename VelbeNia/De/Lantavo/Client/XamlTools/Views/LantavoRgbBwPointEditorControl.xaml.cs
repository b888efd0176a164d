/*
 * WPF user control whose only C# member is its constructor. It adds no behaviour in code, so what
 * it displays and edits comes from its markup and bindings.
 */
#pragma warning disable CS1591 // Don't tell about missing xml help

using De.Lantavo.Client.Common.Misc;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Client.XamlToolsPortable.ViewModels.EditorViewModels;
using De.Lantavo.Communication.LantavoJobDefinitionPortable.Common;
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaction logic for LantavoRgbBwPointEditorControl.xaml
    /// </summary>
    public partial class LantavoRgbBwPointEditorControl : UserControl
    {
        public LantavoRgbBwPointEditorControl()
        {
            // Creates the declared elements and named fields, so it must come before any use of
            // them.
            InitializeComponent();
        }
    }
}
#pragma warning restore CS1591
