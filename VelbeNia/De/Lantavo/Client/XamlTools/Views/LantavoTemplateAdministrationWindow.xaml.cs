using System.Windows;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// The template administration the main ribbon offers (LantavoTemplateAdministrationViewModel),
    /// opened by the program's preset administration receiver.
    /// </summary>
    public partial class LantavoTemplateAdministrationWindow : Window
    {
        public LantavoTemplateAdministrationWindow()
        {
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
