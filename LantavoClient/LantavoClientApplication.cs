using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools;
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
    /// with LantavoClientNinjectModule, starts its controllers (InitializeControllers, whose
    /// reconnect timer connects and logs on) and then shows LantavoMainWindow.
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
            return application.Run();
        }

        protected override Task<Int32?> HandleStartupAsync()
        {
            // Client callbacks reach the view models through the UI thread.
            LantavoDispatcherHelper.Initialize(new LantavoWpfDispatcherWrapper(this.Dispatcher));

            string applicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                LantavoWpfClientSettingBase.DefaultDirectoryName);
            LantavoClientNinjectModule<LantavoWpfClientSettingBase> module = new LantavoClientNinjectModule<LantavoWpfClientSettingBase>(
                false, LantavoAccountingStorageKey.None, applicationDataPath,
                root => root.Bind<ILantavoFeatureManager>().To<LantavoFeatureManager>().InSingletonScope(),
                _controllerTypes);
            LantavoClientApplication.Kernel = new StandardKernel(module);
            LantavoClientApplication.Kernel.InitializeControllers<LantavoWpfClientSettingBase>();
            LantavoPresetAdministrationReceiver.Register(LantavoClientApplication.Kernel);

            return base.HandleStartupAsync();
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
