/*
 * Authentication window derived from LantavoWindow whose constructor just builds the layout and
 * controls declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>Window for interactive user authentication.</summary>
    public partial class LantavoAuthenticationWindow : LantavoWindow
    {
        public LantavoAuthenticationWindow()
        {
            InitializeComponent();
        }
    }
}
