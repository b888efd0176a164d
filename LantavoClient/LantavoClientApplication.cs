using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using CommunityToolkit.Mvvm.Messaging;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// The client program: a single-instance application (LantavoMutexApplication) that traces
    /// to the devices of its app config, installs the WPF dispatcher, composes the client core
    /// with LantavoClientNinjectModule, feeds the feature manager from the log-on, starts its
    /// controllers (InitializeControllers, whose reconnect timer connects and logs on), registers
    /// the receivers that open windows for the view models' messages and then shows
    /// LantavoMainWindow. It tells the view models when it is activated and deactivated.
    /// </summary>
    public sealed class LantavoClientApplication : LantavoMutexApplication<LantavoMainWindow>
    {
        /// <summary>
        /// Every controller and provider the module binds through its selector: the program uses
        /// them all, so none falls back to null.
        /// </summary>
        private static readonly Type[] _controllerTypes =
        {
            typeof(ILantavoClientSettingController<LantavoWpfClientSettingBase>),
            typeof(ILantavoConnectionController),
            typeof(ILantavoFileTransferController),
            typeof(ILantavoJobQueuesController),
            typeof(ILantavoJobItemsController),
            typeof(ILantavoMediaInfoController),
            typeof(ILantavoMediaTagController),
            typeof(ILantavoPreviewController),
            typeof(ILantavoPrinterInfoController),
            typeof(ILantavoPrintServicePrinterController),
            typeof(ILantavoPrintSetController),
            typeof(ILantavoTargetController),
            typeof(ILantavoPageSizeController),
            typeof(ILantavoSettingController),
            typeof(ILantavoScannerController),
            typeof(ILantavoMailboxController),
            typeof(ILantavoSoftwareUpdateController),
            typeof(ILantavoUserAccountingController),
            typeof(ILantavoPowerManagementController),
            typeof(ILantavoJobTransferManager),
            typeof(ILantavoMasterSecretEncryptionProvider),
            typeof(ILantavoListEntryController<LantavoScalingPlacementPreset>),
            typeof(ILantavoListEntryController<LantavoStampPreset>),
            typeof(ILantavoListEntryController<LantavoPrintQualityPreset>),
            typeof(ILantavoListEntryController<LantavoScanQualityPreset>),
            typeof(ILantavoListEntryController<LantavoFoldingPreset>),
            typeof(ILantavoListEntryController<LantavoHpglPreset>),
            typeof(ILantavoListEntryController<LantavoPsPreset>),
            typeof(ILantavoListEntryController<LantavoTechnicalLabelPreset>),
            typeof(ILantavoListEntryController<LantavoFontEntry>),
            typeof(ILantavoListEntryController<LantavoImageEntry>),
            typeof(ILantavoListEntryController<LantavoHotFolderPreset>),
            typeof(ILantavoListEntryController<LantavoEmailPrintPreset>),
            typeof(ILantavoListEntryController<LantavoColorProfile>),
            typeof(ILantavoMediaPresetController),
            typeof(ILantavoFileFormatOutputPresetController),
            typeof(ILantavoFileSystemManager),
            typeof(ILantavoImportExportPresetsProvider),
            typeof(ILantavoWakeOnLANManager),
            typeof(ILantavoStampPresetProvider),
            typeof(ILantavoListEntryProvider<LantavoFoldingPreset>),
            typeof(ILantavoScanQualityPresetProvider),
            typeof(ILantavoPrintQualityPresetProvider),
            typeof(ILantavoPsPresetProvider),
            typeof(ILantavoHpglPresetProvider),
            typeof(ILantavoScalingPlacementPresetProvider),
            typeof(ILantavoJobTemplateSubsetProvider),
            typeof(ILantavoListEntryProvider<LantavoFileFormatOutputPreset>),
        };

        /// <summary>The resource dictionaries of 018 (VelbeNia) whose keys the views and editors look up.</summary>
        private static readonly string[] _resourceDictionaries =
        {
            "/VelbeNia;component/views/resource/kcswpfwindowresourcedictionary.xaml",
            "/VelbeNia;component/views/resource/scpentryeditorresourcedictionary.xaml",
            "/VelbeNia;component/resources/scpcomboeditorresourcedictionary.xaml",
            "/VelbeNia;component/resources/scppagecopieseditorresourcedictionary.xaml",
            "/VelbeNia;component/resources/scppageanchoreditorresourcedictionary.xaml",
            "/VelbeNia;component/resources/scpanonymizingtexteditorresourcedictionary.xaml",
        };

        /// <summary>
        /// The receivers of the messages by which view models ask for windows. The messenger holds
        /// its recipients weakly, so they are kept here.
        /// </summary>
        private static readonly List<object> _receivers = new List<object>();

        /// <summary>The view model of the last preset selection window of the ribbon's preset import.</summary>
        private static LantavoPresetSelectionWindowViewModel _presetSelectionViewModel;

        /// <summary>The composed client; set by HandleStartupAsync before the main window is created.</summary>
        public static IKernel Kernel { get; private set; }

        [STAThread]
        public static int Main()
        {
            LantavoTracer.Initialize("Client");
            LantavoLocalizationExtensions.DefineTracing(TraceLocalization);

            // Without the mutex OnStartup shuts down with NoMutexCreated. No splash image is in the
            // repository, so none is shown.
            TryCreateMutex(typeof(LantavoClientApplication).Assembly, null);

            LantavoClientApplication application = new LantavoClientApplication();
            // The editors look their styles and templates up in the application resources.
            foreach (string dictionary in _resourceDictionaries)
                application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(dictionary, UriKind.Relative) });
            application.Exit += Application_Exit;
            application.Activated += Application_Activated;
            application.Deactivated += Application_Deactivated;
            return application.Run();
        }

        /// <summary>
        /// A view model from the composed client. A feature part (each control and window view
        /// model) is registered with the feature manager, which switches the parts marked
        /// [LantavoFeaturePart] by the features of the log-on and hands claim set receivers the
        /// claims. ReleaseViewModel undoes this when the view model's view has closed.
        /// </summary>
        public static T GetViewModel<T>() where T : class
        {
            T viewModel = LantavoClientApplication.Kernel.Get<T>();
            if (viewModel is ILantavoFeaturePart featurePart)
            {
                LantavoClientApplication.Kernel.Get<ILantavoFeatureManager>().Register(featurePart);
            }
            return viewModel;
        }

        /// <summary>Unregisters a view model of GetViewModel from the feature manager and cleans it up.</summary>
        public static void ReleaseViewModel(LantavoControlViewModelBase viewModel)
        {
            LantavoClientApplication.Kernel.Get<ILantavoFeatureManager>().Unregister(viewModel);
            viewModel.Cleanup();
        }

        protected override Task<Int32?> HandleStartupAsync()
        {
            // Client callbacks reach the view models through the UI thread.
            LantavoDispatcherHelper.Initialize(new LantavoWpfDispatcherWrapper(this.Dispatcher));

            string applicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                LantavoWpfClientSettingBase.DefaultDirectoryName);
            LantavoClientNinjectModule<LantavoWpfClientSettingBase> module = new LantavoClientNinjectModule<LantavoWpfClientSettingBase>(
                false, LantavoAccountingStorageKey.None, applicationDataPath,
                root =>
                {
                    root.Bind<ILantavoFeatureManager>().To<LantavoFeatureManager>().InSingletonScope();
                    // The module binds no graphics engine; InitializeControllers starts this one.
                    root.Rebind<ILantavoGraphicsEngineController>().To<LantavoGraphicsEngineController<LantavoWpfClientSettingBase>>().InSingletonScope();
                    // The file picker of the job creator, and the setting controller its view model asks for.
                    root.Bind<ILantavoFilePickerWindowProvider>().To<LantavoFilePickerWindowProvider>().InSingletonScope();
                    root.Bind<ILantavoClientSettingController<ILantavoFilePickerClientSetting>>().ToMethod(c => c.Kernel.Get<ILantavoClientSettingController<LantavoWpfClientSettingBase>>());
                    // One job creator for its pane and the roll preview.
                    root.Bind<LantavoClientJobCreatorViewModel>().ToSelf().InSingletonScope();
                },
                _controllerTypes);
            LantavoClientApplication.Kernel = new StandardKernel(module);
            // Before the controllers start, so that the first log-on reaches the feature manager.
            FeedFeatureManager(LantavoClientApplication.Kernel);
            LantavoClientApplication.Kernel.InitializeControllers<LantavoWpfClientSettingBase>();
            RegisterReceivers();

            return base.HandleStartupAsync();
        }

        /// <summary>
        /// The feature manager holds the features of the log-on: none before the first log-on and
        /// after a log-off or a faulted connection, the allowed-feature claims of the server while
        /// logged on. The view models ask it for features when they are created.
        /// </summary>
        private static void FeedFeatureManager(IKernel kernel)
        {
            ILantavoFeatureManager featureManager = kernel.Get<ILantavoFeatureManager>();
            ILantavoConnectionController connectionController = kernel.Get<ILantavoConnectionController>();

            featureManager.ApplyFeatures(Enumerable.Empty<LantavoFeature>());
            connectionController.LogOnSuccessful += (sender, e) => featureManager.ApplyFeatures(new LantavoClaimSet(e.Claims.ToArray()));
            EventHandler<EventArgs> noFeatures = (sender, e) => featureManager.ApplyFeatures(Enumerable.Empty<LantavoFeature>());
            connectionController.LogOffSuccessful += noFeatures;
            connectionController.LogOffFailed += noFeatures;
            connectionController.ConnectionFaulted += noFeatures;
        }

        /// <summary>
        /// Creates the receivers that open windows for the view models' messages; each registers
        /// itself with the messenger (one line for each receiver). Then sets the view model factories
        /// of the windows that 018 creates itself.
        /// </summary>
        private static void RegisterReceivers()
        {
            _receivers.Add(new LantavoLoadStoredJobReceiver());
            _receivers.Add(new LantavoEnhancedPreviewReceiver());
            _receivers.Add(LantavoDialogMessageReceiver.Register(LantavoClientApplication.Kernel));
            _receivers.Add(LantavoPresetAdministrationReceiver.Register(LantavoClientApplication.Kernel));

            // The ribbon's preset import opens a LantavoPresetSelectionWindow, which takes its view
            // model (a feature part) from this factory, and closes it before the next import; the
            // view model of the closed window is released then.
            LantavoPresetSelectionWindow.ViewModelFactory = () =>
            {
                if (_presetSelectionViewModel != null)
                {
                    ReleaseViewModel(_presetSelectionViewModel);
                }
                return _presetSelectionViewModel = GetViewModel<LantavoPresetSelectionWindowViewModel>();
            };
        }

        private static void Application_Activated(object sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new LantavoApplicationActivatedMessageObject());
        }

        private static void Application_Deactivated(object sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.Send(new LantavoApplicationDeactivatedMessageObject());
        }

        private static void Application_Exit(object sender, ExitEventArgs e)
        {
            LantavoClientApplication.Kernel?.Dispose();
            LantavoTracer.Shutdown();
        }

        private static void TraceLocalization(LantavoLocalizationTracingLevel level, Exception exception, string issue, object[] parameters)
        {
            switch (level)
            {
                case LantavoLocalizationTracingLevel.Exception:
                    LantavoTracer.TraceException(exception, issue, parameters);
                    break;
                case LantavoLocalizationTracingLevel.Error:
                    LantavoTracer.TraceError(issue, parameters);
                    break;
                case LantavoLocalizationTracingLevel.Warning:
                    LantavoTracer.TraceWarning(issue, parameters);
                    break;
                case LantavoLocalizationTracingLevel.Info:
                    LantavoTracer.TraceInfo(issue, parameters);
                    break;
                default:
                    LantavoTracer.TraceDebug(issue, parameters);
                    break;
            }
        }
    }
}
