using System.Windows;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// The main window shell: the server connection control and the log-on area above, then the
    /// main ribbon, the panes (job creator, preview, job queue, job history, printer and scanner
    /// status, each in a named host) and the status line (pending-queue and server status). Its
    /// view models come from the kernel the application composed before creating it; those that
    /// are feature parts are registered with the feature manager (LantavoClientApplication.GetViewModel).
    /// </summary>
    public partial class LantavoMainWindow : LantavoWindow
    {
        private readonly LantavoLogOnViewModel _logOnViewModel;
        private readonly LantavoClientJobMonitorViewModel _jobMonitorViewModel;
        private readonly LantavoClientJobHistoryViewModel _jobHistoryViewModel;
        private readonly LantavoServerStatusViewModel _serverStatusViewModel;
        private readonly LantavoHostPrinterViewModel _hostPrinterViewModel;

        public LantavoMainWindow() : base()
        {
            InitializeComponent();

            // This window is Application.MainWindow from here on, which the server connection
            // view model needs when it is created.
            IKernel kernel = LantavoClientApplication.Kernel;
            LantavoAppMainViewModel viewModel = LantavoClientApplication.GetViewModel<LantavoAppMainViewModel>();
            this.DataContext = viewModel;
            this.ctlServerConnection.DataContext = kernel.Get<LantavoServerConnectionViewModel>();
            this.RibbonViewModel = LantavoClientApplication.GetViewModel<LantavoMainRibbonControlViewModel>();
            this.ribMain.DataContext = this.RibbonViewModel;
            this.pnlLogOn.DataContext = _logOnViewModel = LantavoClientApplication.GetViewModel<LantavoLogOnViewModel>();
            this.ctlJobMonitor.DataContext = _jobMonitorViewModel = LantavoClientApplication.GetViewModel<LantavoClientJobMonitorViewModel>();
            this.ctlJobHistory.DataContext = _jobHistoryViewModel = LantavoClientApplication.GetViewModel<LantavoClientJobHistoryViewModel>();
            this.pnlServerStatus.DataContext = _serverStatusViewModel = LantavoClientApplication.GetViewModel<LantavoServerStatusViewModel>();
            this.ctlPrinterStatus.DataContext = _hostPrinterViewModel = LantavoClientApplication.GetViewModel<LantavoHostPrinterViewModel>();
            // The scanner status pane shows the scanner controller's own properties; no view model.
            this.ctlScannerStatus.DataContext = kernel.Get<ILantavoScannerController>();
            // The job workspace (job creator and information, previews, job ribbon tab), after the main
            // ribbon's view model.
            this.ctlJobCreator.Initialize();
            this.ctlPreview.Initialize();
            this.rtiJob.Initialize();
            // The layout (size, position, state) is saved beside the client setting when the window closes
            // and loaded after its first render; a load that succeeded refreshes the panes' visibility.
            new LantavoWindowLayoutPersistor(this, null).OperationExecuted += (sender, e) =>
            {
                if (e.LoadOperation && e.Succeeded)
                    viewModel.HandleLayoutLoadedFromXml();
            };
            this.Closed += this.This_Closed;
        }

        public LantavoMainRibbonControlViewModel RibbonViewModel { get; }

        private void This_Closed(object sender, System.EventArgs e)
        {
            LantavoClientApplication.ReleaseViewModel(this.RibbonViewModel);
            LantavoClientApplication.ReleaseViewModel(_logOnViewModel);
            LantavoClientApplication.ReleaseViewModel(_jobMonitorViewModel);
            LantavoClientApplication.ReleaseViewModel(_jobHistoryViewModel);
            LantavoClientApplication.ReleaseViewModel(_serverStatusViewModel);
            LantavoClientApplication.ReleaseViewModel(_hostPrinterViewModel);
            this.rtiJob.Release();
            this.ctlPreview.Release();
            this.ctlJobCreator.Release();
        }
    }
}
