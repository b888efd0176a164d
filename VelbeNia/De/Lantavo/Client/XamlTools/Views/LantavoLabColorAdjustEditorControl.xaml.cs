/*
 * WPF user control with no C# behaviour of its own: the constructor is its only member, so what
 * the control shows and edits is set up by its markup and bindings.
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
    /// Interaction logic for LantavoLabColorAdjustEditorControl.xaml
    /// </summary>
    public partial class LantavoLabColorAdjustEditorControl : UserControl
    {
        public LantavoLabColorAdjustEditorControl()
        {
            // Creates the declared elements and named fields, so it must run before anything
            // touches them.
            InitializeComponent();
        }
    }
}
#pragma warning restore CS1591
