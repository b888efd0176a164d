namespace De.Lantavo.Client.XamlTools.Views
{
    using System.Windows;

    using Infragistics.Windows.Controls;

    using De.Lantavo.Client.Common.Views;
    using De.Lantavo.Client.Common.ViewModels;
    using De.Lantavo.Client.Common.Resources;
    using De.Lantavo.Client.Common.Tools;
    using De.Lantavo.Client.Common;

    /// <summary>
    /// Interaktionslogik für LantavoClientConnectionSettingWindow.xaml
    /// </summary>
    public sealed partial class LantavoClientConnectionSettingWindow : LantavoWindow
    {
        /// <summary>
        /// The constructor is private, so instances can only be created from inside this class.
        /// </summary>
        private LantavoClientConnectionSettingWindow()
            : base()
        {
            this.InitializeComponent();
        }
        
        
    }
}
