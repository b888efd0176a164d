namespace De.Lantavo.Client.XamlTools.Views
{
    using System.Windows;

    using Infragistics.Windows.Controls;

    using De.Lantavo.Client.Common.Views;
    using De.Lantavo.Client.Common.ViewModels;
    using De.Lantavo.Client.Common.Resources;
    using De.Lantavo.Client.Common.Tools;
    using De.Lantavo.Client.Common;
    using De.Lantavo.Client.XamlTools.ViewModels;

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
        
        /// <summary>
        /// Shows the window modally: the window view model as its data context, the connection
        /// setting control view model (given its setting by the caller) as the control's. Returns
        /// when the window is closed.
        /// </summary>
        public static bool? ShowDialog(Window owner, LantavoClientConnectionSettingWindowViewModel windowViewModel, LantavoControlViewModel connectionSettingViewModel)
        {
            var window = new LantavoClientConnectionSettingWindow
            {
                Owner = owner,
                DataContext = windowViewModel
            };
            window.usrcClientConnectionSetting.DataContext = connectionSettingViewModel;
            return window.ShowDialog();
        }
        
    }
}
