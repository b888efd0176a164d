using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the job store window (LantavoJobStoreWindow): 018's job store base (the
    /// stored jobs, reopened into the job creator or removed). FinishConstructor comes last, as
    /// the collection base requires.
    /// </summary>
    public sealed class LantavoClientJobStoreViewModel : LantavoClientJobStoreViewModelBase
    {
        [Inject]
        public LantavoClientJobStoreViewModel(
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
