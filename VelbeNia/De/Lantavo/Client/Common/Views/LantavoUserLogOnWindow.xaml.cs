/*
 * Log-on window with no code-behind logic beyond loading its XAML.
 */
namespace De.Lantavo.Client.Common.Views
{
    public partial class LantavoUserLogOnWindow : LantavoWindow
    {
        public LantavoUserLogOnWindow() : base()
        {
            InitializeComponent();
        }
    }
}
