using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Common;
using System.Windows.Markup;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>Window for displaying a prompt and asking the user for a string value.</summary>
    public partial class LantavoAskUserForStringWindow : LantavoWindow
    {
        /// <summary>Initializes the window.</summary>
        public LantavoAskUserForStringWindow()
        {
            InitializeComponent();
        }

        /// <summary>Raised when Ok-Button got clicked.</summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Args.</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // With ShowDialog, setting DialogResult already closes the window; Cancel needs no
            // handler because IsCancel sets it to false.
            DialogResult = true;
            Close();
        }
    }
}
