using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the main window's job queue pane: 018's job monitor base (the pending jobs,
    /// moved, reversed, paused, held, released, reopened and removed). FinishConstructor comes
    /// last, as the collection base requires.
    /// </summary>
    public sealed class LantavoClientJobMonitorViewModel : LantavoClientJobMonitorViewModelBase
    {
        [Inject]
        public LantavoClientJobMonitorViewModel(
            ILantavoConnectionController connectionController,
            ILantavoJobQueuesController jobQueuesController,
            ILantavoSettingController settingController,
            ILantavoJobItemsController jobItemsController,
            ILantavoTargetController targetController,
            ILantavoScannerController scannerController,
            ILantavoFeatureManager featureManager,
            ILantavoAuthenticationProvider authenticationProvider)
            : base(connectionController, jobQueuesController, settingController, jobItemsController, targetController, scannerController, featureManager, authenticationProvider)
        {
            FinishConstructor();
        }
    }
}
