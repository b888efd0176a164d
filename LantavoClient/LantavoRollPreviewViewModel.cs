using System;
using System.Collections.Generic;
using System.Linq;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the roll preview in the preview pane: 018's roll preview base with the host
    /// printer's feeders (the view picks the roll feeder) and the job creator of the kernel (the one
    /// of the job creator pane). The roll shows the panels of the job whose areas request the
    /// selected roll (feeder type, media size and media), nested as they will be printed: one piece
    /// of the roll per nested print task.
    /// </summary>
    /// <remarks>
    /// The base constructor already reads both abstract properties, so they are kept in fields
    /// whose initializers run before it; hence the primary constructor.
    /// </remarks>
    public sealed class LantavoRollPreviewViewModel(
        ILantavoSettingController settingController,
        LantavoHostPrinterViewModel hostPrinterViewModel,
        LantavoClientJobCreatorViewModel jobCreatorViewModel)
        : LantavoRollPreviewViewModelBase(settingController)
    {
        private readonly LantavoHostPrinterViewModel _hostPrinterViewModel = hostPrinterViewModel ?? throw new ArgumentNullException(nameof(hostPrinterViewModel));
        private readonly LantavoClientJobCreatorViewModelBase _jobCreatorViewModel = jobCreatorViewModel ?? throw new ArgumentNullException(nameof(jobCreatorViewModel));

        public override LantavoHostPrinterViewModel HostPrinterViewModel => _hostPrinterViewModel;

        public override LantavoClientJobCreatorViewModelBase JobCreatorViewModel => _jobCreatorViewModel;

        /// <summary>
        /// Called for a roll feeder with a selected size. Without a job or a media on the roll
        /// nothing is on it.
        /// </summary>
        protected override IEnumerable<IEnumerable<LantavoRollPreviewObject>> DetermineRollPreviewObjects()
        {
            LantavoJobItem jobItem = this.JobCreatorViewModel.CurrentJobItem;
            LantavoFeederInfo feeder = this.SelectedFeeder;
            LantavoMediaIdentifier mediaIdentifier = feeder?.SelectedMediaInfoSubset?.Identifier;
            if (jobItem is null || mediaIdentifier is null || feeder.SelectedSize is null)
            {
                return null;
            }

            List<LantavoJobPanel> jobPanels =
                (from jobPage in jobItem.JobPages
                 where !jobPage.IsPlaceholderItem
                 from jobArea in jobPage.JobAreas
                 where IsRequested(jobArea, mediaIdentifier, feeder.SelectedSize.Id, feeder.Feeder.Type)
                 from jobPanel in jobArea.JobPanels
                 select jobPanel).ToList();
            return LantavoEngineJobManagerStatic.CreateRollPreviewObjects(jobPanels, jobItem, this.HostPrinterViewModel.HostPrinter,
                this.SettingController.Setting.HostPrinterSetting, this.SettingController.Setting.WorkflowSetting);
        }
    }
}
