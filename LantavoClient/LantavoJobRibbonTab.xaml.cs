using System.Collections.Generic;
using System.Windows;

using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Infragistics.Windows.Ribbon;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// The job ribbon tab of the main ribbon: the ribbon groups (submit, job settings, accounting,
    /// templates, media size, size options, manipulate) and the job settings (print quality, printer
    /// media, scaling and placement, paneling, nesting, finishing, stamps, technical label, HP-GL,
    /// PostScript) of the active job, each group with its view model from the kernel.
    /// </summary>
    public partial class LantavoJobRibbonTab : RibbonTabItem
    {
        private readonly List<LantavoControlViewModelBase> _viewModels = new List<LantavoControlViewModelBase>();

        public LantavoJobRibbonTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates the view models of the groups; the main window calls it. Their bases refuse
        /// ILantavoProviders without the page size provider and the preset providers, which their
        /// controllers and providers fill in when the kernel builds them: these are built first.
        /// </summary>
        public void Initialize()
        {
            IKernel kernel = LantavoClientApplication.Kernel;
            kernel.Get<ILantavoPageSizeProvider>();
            kernel.Get<ILantavoScalingPlacementPresetProvider>();
            kernel.Get<ILantavoPrintQualityPresetProvider>();
            kernel.Get<ILantavoStampPresetProvider>();
            kernel.Get<ILantavoHpglPresetProvider>();
            kernel.Get<ILantavoPsPresetProvider>();
            kernel.Get<ILantavoTechnicalLabelPresetProvider>();
            kernel.Get<ILantavoListEntryProvider<LantavoFoldingPreset>>();

            this.SetViewModel<LantavoRibbonGroupSubmitViewModel>(this.rgrSubmit).Initialize();
            this.SetViewModel<LantavoRibbonGroupJobSettingsViewModel>(this.rgrJobSettings);
            this.SetViewModel<LantavoRibbonGroupAccountingViewModel>(this.rgrAccounting);
            this.SetViewModel<LantavoRibbonGroupTemplateViewModel>(this.rgrTemplate);
            this.SetViewModel<LantavoRibbonGroupMediaSizeViewModel>(this.rgrMediaSize);
            this.SetViewModel<LantavoRibbonGroupSizeOptions>(this.rgrSizeOptions);
            this.SetViewModel<LantavoRibbonGroupManipulateViewModel>(this.rgrManipulate);
            this.SetViewModel<LantavoPrintQualitySettingViewModel>(this.rgrPrintQuality);
            this.SetViewModel<LantavoPrinterMediaViewModel>(this.rgrPrinterMedia);
            this.SetViewModel<LantavoScalingPlacementViewModel>(this.rgrScalingPlacement);
            this.SetViewModel<LantavoPanelSettingViewModel>(this.rgrPanelSetting);
            this.SetViewModel<LantavoPrintSettingViewModel>(this.rgrPrintSetting);
            this.SetViewModel<LantavoFinishingViewModel>(this.rgrFinishing);
            this.SetViewModel<LantavoStampsViewModel>(this.rgrStamps);
            this.SetViewModel<LantavoTechnicalLabelSettingViewModel>(this.rgrTechnicalLabel);
            this.SetViewModel<LantavoHpglViewModel>(this.rgrHpgl);
            this.SetViewModel<LantavoPsViewModel>(this.rgrPs);
        }

        /// <summary>Releases the view models when the main window has closed.</summary>
        public void Release()
        {
            foreach (LantavoControlViewModelBase viewModel in _viewModels)
            {
                LantavoClientApplication.ReleaseViewModel(viewModel);
            }
            _viewModels.Clear();
        }

        private T SetViewModel<T>(FrameworkElement group) where T : LantavoControlViewModelBase
        {
            T viewModel = LantavoClientApplication.GetViewModel<T>();
            group.DataContext = viewModel;
            _viewModels.Add(viewModel);
            return viewModel;
        }
    }
}
