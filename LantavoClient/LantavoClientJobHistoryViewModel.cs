using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the main window's job history pane: 018's job history base (the finished
    /// jobs, reprinted, reopened and removed). FinishConstructor comes last, as the collection
    /// base requires.
    /// </summary>
    public sealed class LantavoClientJobHistoryViewModel : LantavoClientJobHistoryViewModelBase
    {
        [Inject]
        public LantavoClientJobHistoryViewModel(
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
