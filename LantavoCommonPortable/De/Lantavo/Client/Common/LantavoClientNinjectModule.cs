#region Usings

using System;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using Ninject;

#endregion

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Module containing the client specific code for the ninject dependency injection.
    /// </summary>
    public static class LantavoClientNinjectModule
    {
        /// <summary>
        /// Resolve all injections which instantiate a controller and inject the dependencies.
        /// </summary>
        /// <typeparam name="TSetting">The type of the client settings.</typeparam>
        /// <param name="root">The ninject class you want to resolve your dependencies.</param>
        public static void InitializeControllers<TSetting>(this Ninject.Syntax.IResolutionRoot root)
            where TSetting : LantavoClientSetting, new()
        {
            // A null root is ignored without error, and nothing is resolved.
            if (root == null)
            {
                return;
            }

            try
            {
                // order of resolution is important since the controllers require this.dependencies

                var settingsController = root.Get<ILantavoClientSettingController<TSetting>>();

                // These resolutions only force the controllers to be created in a fixed order; the
                // order matters because later controllers depend on earlier ones.
                var transferController = root.Get<ILantavoFileTransferController>();
                // Jobs go to the transfer manager only once it knows the controller that uploads them.
                root.Get<ILantavoJobTransferManager>()?.RegisterFileTransferController(transferController);
                var jobItemsController = root.Get<ILantavoJobItemsController>();
                var mediaInfoController = root.Get<ILantavoMediaInfoController>();
                var mediaTagController = root.Get<ILantavoMediaTagController>();
                var previewController = root.Get<ILantavoPreviewController>();
                var printerInfoController = root.Get<ILantavoPrinterInfoController>();
                var printserviceController = root.Get<ILantavoPrintServicePrinterController>();
                var printSetController = root.Get<ILantavoPrintSetController>();
                var lantavoServerController = root.Get<ILantavoTargetController>();
                var softwareUpdateController = root.Get<ILantavoSoftwareUpdateController>();
                var scannerController = root.Get<ILantavoScannerController>();
                var keyProvider = root.Get<ILantavoMasterSecretEncryptionProvider>();
                var userAccounting = root.Get<ILantavoUserAccountingController>();
                var powerManagement = root.Get<ILantavoPowerManagementController>();
                var fileFormatOutputPreset = root.Get<ILantavoFileFormatOutputPresetController>();

                // pull the items, the other dependencies are instantiated as well
                var serviceCallback = root.Get<ILantavoServiceCallback>();

                // set callbacks after all controllers existing
                ((LantavoStandardServiceCallback)serviceCallback).InitializeServiceCallbackHandlers(
                    (ILantavoServiceCallbackFileDetail)root.Get<ILantavoJobItemsController>(),
                    (ILantavoServiceCallbackFileTransfer)root.Get<ILantavoFileTransferController>(),
                    (ILantavoServiceCallbackPrintServiceJob)root.Get<ILantavoPrintSetController>(),
                    (ILantavoServiceCallbackPrintServicePrinter)root.Get<ILantavoPrintServicePrinterController>(),
                    (ILantavoServiceCallbackChanges)root.Get<ILantavoChangesManager>(),
                    (ILantavoServiceCallbackConnection)root.Get<ILantavoConnectionController>(),
                    (ILantavoServiceCallbackJobManagement)root.Get<ILantavoJobItemsController>(),
                    (ILantavoServiceCallbackSetting)root.Get<ILantavoSettingController>(),
                    (ILantavoServiceCallbackMailbox)root.Get<ILantavoMailboxController>(),
                    (ILantavoServiceCallbackSoftwareUpdate)root.Get<ILantavoSoftwareUpdateController>(),
                    (ILantavoServiceCallbackPowerManagement)root.Get<ILantavoPowerManagementController>(),
                    root.Get<ILantavoProviders>());

                // only completely injected controllers here
                var graphicsEngineProvider = root.Get<ILantavoGraphicsEngineController>();

                // load the graphics engine (ATP 335)
                graphicsEngineProvider?.StartGraphicsEngineProvider();

                // after all other modules have been loaded, start ping timer
                var connectionController = root.Get<ILantavoConnectionController>();
                // Started last so reconnect attempts never run before callbacks and the graphics
                // engine are set up.
                connectionController.StartReconnectTimer();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                // Rethrown with its original stack after tracing, so startup still fails visibly.
                throw;
            }
        }
    }
}
