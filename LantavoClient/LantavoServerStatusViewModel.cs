using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the server status in the main window's status line: 018's server status base
    /// (the server status text, the upload progress of the active job and the pending downloads).
    /// </summary>
    public sealed class LantavoServerStatusViewModel : LantavoServerStatusViewModelBase
    {
        [Inject]
        public LantavoServerStatusViewModel(
            ILantavoConnectionController connectionController,
            ILantavoJobItemsController jobItemsController,
            ILantavoFileTransferController fileTransferController)
            : base(connectionController, jobItemsController, fileTransferController)
        {
        }
    }
}
