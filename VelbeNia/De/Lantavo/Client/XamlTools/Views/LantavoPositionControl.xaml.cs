/*
 * WPF control deriving from LantavoControl rather than UserControl, with no C# logic of its own.
 * Its constructor only builds the control, so the markup sets what it shows.
 */
#pragma warning disable CS1591 // Don't tell about missing xml help

using De.Lantavo.Client.Common.Misc;
using De.Lantavo.Client.Common.Misc.Converters;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlToolsPortable.ViewModels.EditorViewModels;
using De.Lantavo.Communication.LantavoJobDefinitionPortable.Common;
using Ninject;
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Interaktionslogik für LantavoPositionControl.xaml
    /// </summary>
    public partial class LantavoPositionControl : LantavoControl
    {
        public LantavoPositionControl()
        {
            // Builds the declared element tree and named fields, so it must run before anything
            // uses them.
            InitializeComponent();
        }
    }
}
#pragma warning restore CS1591
