using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the job creator pane: 018's job creator base for print jobs. It is the active
    /// job creator, so it broadcasts and answers the active job key that the job-aware view models
    /// (ribbon groups, job information, roll preview) follow. Adding files needs one of the print
    /// features; the feature manager switches it (LantavoClientApplication.GetViewModel registers
    /// it). One instance serves the pane and the roll preview (bound as a singleton).
    /// </summary>
    [LantavoFeaturePart("ColorPrint", "MonoPrint")]
    public sealed class LantavoClientJobCreatorViewModel : LantavoClientJobCreatorViewModelBase
    {
        /// <summary>
        /// The enhanced preview of this creator is the preview pane of the main window (its name in
        /// LantavoContentPaneVisibilityMessageObject); LantavoEnhancedPreviewReceiver shows it.
        /// </summary>
        public const string EnhancedPreviewSpecifier = "conpPreviewPane";

        [Inject]
        public LantavoClientJobCreatorViewModel(
            ILantavoConnectionController connectionController,
            ILantavoUserAccountingController userAccountingController,
            ILantavoJobItemsController jobItemsController,
            ILantavoTargetController targetController,
            ILantavoFilePickerWindowProvider filePickerWindowProvider,
            ILantavoSettingController settingController,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoFeatureManager featureManager,
            ILantavoProviders providers,
            ILantavoMediaInfoController mediaInfoController)
            : base(connectionController, userAccountingController, jobItemsController, targetController, filePickerWindowProvider,
                   settingController, clientSettingController, featureManager, providers, mediaInfoController)
        {
            this.ShowEnhancedPreviewSpecifier = EnhancedPreviewSpecifier;
            this.UpdateIsActive();
        }

        /// <summary>
        /// The jobs of this creator are made of files: their job type carries File besides the
        /// colour mode (the submit group submits jobs of files or clipboard text only).
        /// </summary>
        protected override void UpdateIsColor()
        {
            base.UpdateIsColor();
            this.JobType |= LantavoJobTypes.File;
        }
    }
}
