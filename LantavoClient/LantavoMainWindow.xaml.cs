using System.Windows;

using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// The main window shell: the server connection control and the log-on area above, the
    /// pending-queue status below. Its view models come from the kernel the application composed
    /// before creating it. The ribbon's view model is kept for the ribbon (018 has no ribbon
    /// view); it applies the stored culture and units.
    /// </summary>
    public partial class LantavoMainWindow : LantavoWindow
    {
        public LantavoMainWindow() : base()
        {
            InitializeComponent();

            // This window is Application.MainWindow from here on, which the server connection
            // view model needs when it is created.
            IKernel kernel = LantavoClientApplication.Kernel;
            this.DataContext = kernel.Get<LantavoAppMainViewModel>();
            this.ctlServerConnection.DataContext = kernel.Get<LantavoServerConnectionViewModel>();
            this.RibbonViewModel = kernel.Get<LantavoMainRibbonControlViewModel>();
            this.pnlLogOn.DataContext = kernel.Get<LantavoLogOnViewModel>();
            this.Closed += this.This_Closed;
        }

        public LantavoMainRibbonControlViewModel RibbonViewModel { get; }

        private void This_Closed(object sender, System.EventArgs e)
        {
            this.RibbonViewModel.Cleanup();
        }
    }
}
