using System;
using System.Collections.Generic;
using System.Windows;

using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Receives the <see cref="LantavoPresetAdministrationMessageObject"/> the main ribbon's
    /// administration commands send: for the message's list-entry type (and, for notifications, its
    /// notification types) it creates the administration view model from the kernel, calls
    /// Initialize() and shows the matching editor window with it over the main window; closing
    /// the window cleans the view model up (job templates: the template administration window). It
    /// also gives the profiling wizard (the media preset editor) its view model.
    /// </summary>
    public sealed class LantavoPresetAdministrationReceiver
    {
        /// <summary>The view model of the last profiling wizard opened.</summary>
        private static LantavoProfilingWizardViewModel _profilingWizardViewModel;

        private readonly IKernel _kernel;

        /// <summary>Opens the administration of a list-entry type.</summary>
        private readonly Dictionary<Type, Action> _administrations;

        /// <summary>Opens the administration of the notifications of the given types.</summary>
        private readonly Dictionary<LantavoNotificationTypes, Action> _notificationAdministrations;

        private LantavoPresetAdministrationReceiver(IKernel kernel)
        {
            _kernel = kernel ?? throw new ArgumentNullException(nameof(kernel));
            _administrations = new Dictionary<Type, Action>
            {
                { typeof(LantavoHpglPreset), () => Show<LantavoHpglPresetAdministrationViewModel, LantavoHpglPresetEditorWindow>() },
                { typeof(LantavoPsPreset), () => Show<LantavoPsPresetAdministrationViewModel, LantavoPsPresetEditorWindow>() },
                { typeof(LantavoStampPreset), () => Show<LantavoStampPresetAdministrationViewModel, LantavoStampPresetEditorWindow>() },
                { typeof(LantavoScalingPlacementPreset), () => Show<LantavoScalingPlacementPresetAdministrationViewModel, LantavoScalingPlacementPresetEditorWindow>() },
                { typeof(LantavoPageSizeHelper), () => Show<LantavoPageSizeAdministrationViewModel, LantavoPageSizeEditorWindow>() },
                { typeof(LantavoFileFormatOutputPreset), () => Show<LantavoFileFormatOutputPresetAdministrationViewModel, LantavoFileFormatOutputPresetEditorWindow>() },
                { typeof(LantavoMediaPreset), ShowMediaSetup },
                { typeof(LantavoFoldingPreset), () => Show<LantavoFoldingPresetAdministrationViewModel, LantavoFoldingPresetEditorWindow>() },
                { typeof(LantavoTechnicalLabelPreset), () => Show<LantavoTechnicalLabelPresetAdministrationViewModel, LantavoTechnicalLabelPresetEditorWindow>() },
                { typeof(LantavoPrintQualityPreset), () => Show<LantavoPrintQualityPresetAdministrationViewModel, LantavoPrintQualityPresetEditorWindow>() },
                { typeof(LantavoScanQualityPreset), () => Show<LantavoScanQualityPresetAdministrationViewModel, LantavoScanQualityPresetEditorWindow>() },
                // Job templates are no list entries: their administration has a window of its own.
                { typeof(LantavoJobTemplateSubset), () => Show<LantavoTemplateAdministrationViewModel, LantavoTemplateAdministrationWindow>() },
            };
            _notificationAdministrations = new Dictionary<LantavoNotificationTypes, Action>
            {
                { LantavoNotificationTypes.MachineNotifications, () => Show<LantavoMachineNotificationAdministrationViewModel, LantavoMachineNotificationEntryEditorWindow>() },
                { LantavoNotificationTypes.JobNotifications, () => Show<LantavoJobNotificationAdministrationViewModel, LantavoJobNotificationEntryEditorWindow>() },
                { LantavoNotificationTypes.MeteredJobNotifications, () => Show<LantavoMeteredNotificationAdministrationViewModel, LantavoMeteredNotificationEntryEditorWindow>() },
            };
        }

        /// <summary>
        /// Starts receiving the administration messages and sets the view model factory of the
        /// profiling wizard; called once the kernel is composed. The caller keeps the receiver, as the
        /// messenger holds it weakly.
        /// </summary>
        public static LantavoPresetAdministrationReceiver Register(IKernel kernel)
        {
            // The wizard's view model (a feature part) is released when the next wizard opens, as
            // the wizard closes before that.
            LantavoProfilingWizard.ViewModelFactory = () =>
            {
                if (_profilingWizardViewModel != null)
                {
                    LantavoClientApplication.ReleaseViewModel(_profilingWizardViewModel);
                }
                _profilingWizardViewModel = LantavoClientApplication.GetViewModel<LantavoProfilingWizardViewModel>();
                _profilingWizardViewModel.Initialize();
                return _profilingWizardViewModel;
            };

            var receiver = new LantavoPresetAdministrationReceiver(kernel);
            WeakReferenceMessenger.Default.Register<LantavoPresetAdministrationMessageObject>(receiver, (r, m) => ((LantavoPresetAdministrationReceiver)r).Receive(m));
            return receiver;
        }

        private void Receive(LantavoPresetAdministrationMessageObject message)
        {
            if (message.PresetAdministrationAction != LantavoPresetAdministrationAction.OpenPresetAdministrationWindow)
                return;

            Action open;
            bool found = message.ListEntryType == typeof(LantavoNotificationEntry)
                ? _notificationAdministrations.TryGetValue(message.NotificationTypes, out open)
                : _administrations.TryGetValue(message.ListEntryType, out open);
            if (found)
                open();
            else
                LantavoTracer.TraceWarning("No administration window for {0} ({1}).", message.ListEntryType, message.NotificationTypes);
        }

        /// <summary>Media setup: the print mode parameters beside it have the media setup view model as parent.</summary>
        private void ShowMediaSetup()
        {
            Show<LantavoMediaSetupAdministrationViewModel, LantavoMediaPresetEditorWindow>((mediaSetupViewModel, window) =>
            {
                var printModeViewModel = LantavoClientApplication.GetViewModel<LantavoPrintModeAdministrationViewModel>();
                printModeViewModel.ParentViewModel = mediaSetupViewModel;
                printModeViewModel.Initialize();
                window.Core.PrintModeViewModel = printModeViewModel;
                window.Closed += (s, e) => LantavoClientApplication.ReleaseViewModel(printModeViewModel);
            });
        }

        private void Show<TViewModel, TWindow>(Action<TViewModel, TWindow> prepare = null)
            where TViewModel : LantavoControlViewModel
            where TWindow : Window, new()
        {
            var viewModel = LantavoClientApplication.GetViewModel<TViewModel>();
            (viewModel as LantavoEntryEditorViewModel)?.Initialize();

            var window = new TWindow { DataContext = viewModel, Owner = Application.Current.MainWindow };
            prepare?.Invoke(viewModel, window);
            window.Closed += (s, e) =>
            {
                LantavoClientApplication.ReleaseViewModel(viewModel);
                (viewModel as IDisposable)?.Dispose();
            };
            window.ShowDialog();
        }
    }
}
