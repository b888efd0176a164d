/*
 * Registers the client's service plumbing, managers, controllers and preset providers in a Ninject
 * kernel, with the client's setting type as the generic parameter. Load runs fixed groups in turn:
 * services, managers, controllers, miscellaneous parts, and last the caller's own callback. Most
 * controller bindings go through ToTarget with a predicate over the controller types given to the
 * constructor. Many provider interfaces are bound by method to the controller the kernel returns
 * for a related controller interface, so a provider is served by that controller object. Several
 * services are bound to null, which the kernel setting made first in Load permits.
 */
using System;
using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common.Controllers.ListEntriesAdministration;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.Service;
using De.Lantavo.Common.Service.NamedPipes;
using De.Lantavo.GraphicsEngine;
using Ninject;
using Ninject.Modules;
using Ninject.Syntax;
using PrivoZo;

namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// TSetting must derive from LantavoClientSetting and have a parameterless constructor; it is
  /// passed on to the setting controller and connection controller bindings.
  /// </summary>
  public class LantavoClientNinjectModule<TSetting> : NinjectModule where TSetting : LantavoClientSetting, new()
  {
    /// <summary>
    /// addPagesSuccessively, accountingStorageKey and applicationDataPath are only stored here and
    /// later handed to controller constructors as named arguments. additionalLoad may be null, in
    /// which case Load skips it.
    /// </summary>
    public LantavoClientNinjectModule(bool addPagesSuccessively, LantavoAccountingStorageKey accountingStorageKey, string applicationDataPath, Action<IBindingRoot> additionalLoad, params Type[] controllerTypes)
    {
      _addPagesSuccessively = addPagesSuccessively;
      _applicationDataPath = applicationDataPath;
      _accountingStorageKey = accountingStorageKey;
      _additionalLoad = additionalLoad;
      // A null params array, as when null is passed explicitly, becomes an empty array, so the
      // selector needs no null check. With no types given, the selector returns false for every
      // type.
      _controllerTypes = controllerTypes ?? Array.Empty<Type>();
      // The predicate does a linear Contains over the stored array on each call. It reads the
      // field rather than the parameter, so it always sees the non-null array set just above.
      _selector = t => _controllerTypes.Contains(t);
    }

    public override void Load()
    {
      // Several bindings below yield null: ToConstant(null), lambdas that return null, and `as`
      // casts that fail. Ninject otherwise raises an activation error when a provider returns null
      // for an injected dependency, so this must be set before anything is resolved.
      Kernel.Settings.AllowNullInjection = true;
      LoadService();
      LoadManagers();
      LoadControllers();
      LoadMiscellaneous();
      // Invoked last, with this module as the binding root. A Rebind made there replaces any
      // default from the groups above, including the null constants.
      _additionalLoad?.Invoke(this);
    }

    private void LoadMiscellaneous()
    {
      Bind<ILantavoCache<long, LantavoMediaInfoSubset>>().To<LantavoMediaInfoSubsetCache>().InSingletonScope();
      Bind<ILantavoChangesManager>().To<LantavoChangesManager>().InSingletonScope();
      Bind<ILantavoCheckOrCreateDirectory>().To<LantavoCheckOrCreateDirectory>().InSingletonScope();
      Bind<ILantavoFileSystemFactory>().To<LantavoFileSystemFactory>().InSingletonScope();
      Bind<ILantavoScaleFactorsProvider>().To<LantavoDefaultScaleFactorsProvider>().InSingletonScope();
      // Bound to null here, so the filter chain manager below resolves to null unless a later
      // binding, such as one from the additional load callback, supplies a real controller.
      Bind<ILantavoGraphicsEngineController>().ToConstant<ILantavoGraphicsEngineController>(null);
      // The colour picker's histograms are computed on the command manager of the local graphics
      // engine that has started; without one there is no filter chain manager.
      Bind<ILantavoFilterChainManager>().ToMethod(context =>
        (context.Kernel.Get<ILantavoGraphicsEngineController>()?.GraphicsEngineProvider as LantavoGraphicsEngineProvider)?.CommandManager is ILantavoGraphicsCoreCommandManager commandManager
          ? new LantavoFilterChainManager(commandManager, context.Kernel.Get<ILantavoColorProfileProvider>()) : null);
      // Constant null; any consumer of the media ICC manager receives null unless a later binding
      // replaces it.
      Bind<ILantavoClientMediaIccManager>().ToConstant<ILantavoClientMediaIccManager>(null);
    }

    private void LoadControllers()
    {
      // Bind must come before Rebind. Rebind removes every binding that exists for its service at
      // that moment, including the ones made in LoadControllersBind.
      LoadControllersBind();
      LoadControllersRebind();
    }

    private void LoadControllersRebind()
    {
      // Each of these nine services already received a ToMethod binding in LoadControllersBind
      // that forwards to a list entry or job items controller. Rebind drops that binding, so after
      // Load these resolve through ToTarget and the provider class named here instead.
      Rebind<ILantavoStampPresetProvider>().ToTarget(_selector,null,c => c.To<LantavoStampPresetProvider>().InSingletonScope());
      Rebind<ILantavoListEntryProvider<LantavoFoldingPreset>>().ToTarget(_selector,null,c => c.To<LantavoFoldingPresetProvider>().InSingletonScope());
      Rebind<ILantavoScanQualityPresetProvider>().ToTarget(_selector,null,c => c.To<LantavoScanQualityPresetProvider>().InSingletonScope());
      Rebind<ILantavoPrintQualityPresetProvider>().ToTarget(_selector,null,c => c.To<LantavoPrintQualityPresetProvider>().InSingletonScope());
      Rebind<ILantavoPsPresetProvider>().ToTarget(_selector,null,c => c.To<LantavoPsPresetProvider>().InSingletonScope());
      Rebind<ILantavoHpglPresetProvider>().ToTarget(_selector,null,c => c.To<LantavoHpglPresetProvider>().InSingletonScope());
      Rebind<ILantavoScalingPlacementPresetProvider>().ToTarget(_selector,null,c => c.To<LantavoScalingPlacementPresetProvider>().InSingletonScope());
      Rebind<ILantavoJobTemplateSubsetProvider>().ToTarget(_selector,null,c => c.To<LantavoJobTemplateSubsetProvider>().InSingletonScope());
      Rebind<ILantavoListEntryProvider<LantavoFileFormatOutputPreset>>().ToTarget(_selector,null,c => c.To<LantavoFileFormatOutputPresetProvider>().InSingletonScope());
    }

    private void LoadControllersBind()
    {
      // Every ToTarget call in this method passes the same selector built from the constructor's
      // controller types, null as the second argument, and a callback that binds the service to a
      // concrete class in singleton scope.
      Bind<ILantavoClientSettingController<TSetting>>().ToTarget(_selector,null,c => c.To<LantavoClientSettingController<TSetting>>().InSingletonScope());
      Bind<ILantavoConnectionController>().ToTarget(_selector,null,c => c.To<LantavoConnectionController<TSetting>>().InSingletonScope());
      Bind<ILantavoFileTransferController>().ToTarget(_selector,null,c => c.To<LantavoFileTransferController>().InSingletonScope());
      Bind<ILantavoJobQueuesController>().ToTarget(_selector,null,c => c.To<LantavoJobQueuesController>().InSingletonScope());
      // The argument names must match the constructor parameter names of
      // LantavoJobItemsController exactly. Ninject matches them by name at activation, so a
      // renamed parameter fails only at runtime.
      Bind<ILantavoJobItemsController>().ToTarget(_selector,null,c => c.To<LantavoJobItemsController>()
                                                                  .InSingletonScope()
                                                                  .WithConstructorArgument("addPagesSuccessively", _addPagesSuccessively)
                                                                  .WithConstructorArgument("accountingStorageKey", _accountingStorageKey));
      Bind<ILantavoMediaInfoController>().ToTarget(_selector,null,c => c.To<LantavoMediaInfoController>().InSingletonScope());
      Bind<ILantavoMediaTagController>().ToTarget(_selector,null,c => c.To<LantavoMediaTagController>().InSingletonScope());
      // The constructor's applicationDataPath reaches the preview controller only through this
      // named argument. As with the job items controller, the name must match the constructor
      // parameter.
      Bind<ILantavoPreviewController>().ToTarget(_selector,null,c => c.To<LantavoPreviewController>().InSingletonScope()
                                                                  .WithConstructorArgument("applicationDataPath", _applicationDataPath));
      Bind<ILantavoPrinterInfoController>().ToTarget(_selector,null,c => c.To<LantavoPrinterInfoController>().InSingletonScope());
      Bind<ILantavoPrintServicePrinterController>().ToTarget(_selector,null,c => c.To<LantavoPrintServicePrinterController>().InSingletonScope());
      Bind<ILantavoPrintSetController>().ToTarget(_selector,null,c => c.To<LantavoPrintSetController>().InSingletonScope());
      Bind<ILantavoTargetController>().ToTarget(_selector,null,c => c.To<LantavoTargetController>().InSingletonScope());
      Bind<ILantavoPageSizeController>().ToTarget(_selector,null,c => c.To<LantavoPageSizeController>().InSingletonScope());
      Bind<ILantavoSettingController>().ToTarget(_selector,null,c => c.To<LantavoSettingController>().InSingletonScope());
      Bind<ILantavoScannerController>().ToTarget(_selector,null,c => c.To<LantavoScannerController>().InSingletonScope());
      Bind<ILantavoMailboxController>().ToTarget(_selector,null,c => c.To<LantavoMailboxController>().InSingletonScope());
      Bind<ILantavoSoftwareUpdateController>().ToTarget(_selector,null,c => c.To<LantavoSoftwareUpdateController>().InSingletonScope());
      Bind<ILantavoUserAccountingController>().ToTarget(_selector,null,c => c.To<LantavoUserAccountingController>().InSingletonScope());
      Bind<ILantavoPowerManagementController>().ToTarget(_selector,null,c => c.To<LantavoPowerSaveController>().InSingletonScope());
      Bind<ILantavoJobTransferManager>().ToTarget(_selector,null,c => c.To<LantavoJobTransferManager>().InSingletonScope());
      Bind<ILantavoMasterSecretEncryptionProvider>().ToTarget(_selector,null,c => c.To<LantavoMasterSecretClientController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoScalingPlacementPreset>>().ToTarget(_selector,null,c => c.To<LantavoScalingPlacementPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoStampPreset>>().ToTarget(_selector,null,c => c.To<LantavoStampPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoPrintQualityPreset>>().ToTarget(_selector,null,c => c.To<LantavoPrintQualityPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoScanQualityPreset>>().ToTarget(_selector,null,c => c.To<LantavoScanQualityPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoFoldingPreset>>().ToTarget(_selector,null,c => c.To<LantavoFoldingPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoHpglPreset>>().ToTarget(_selector,null,c => c.To<LantavoHpglPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoPsPreset>>().ToTarget(_selector,null,c => c.To<LantavoPsPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoTechnicalLabelPreset>>().ToTarget(_selector,null,c => c.To<LantavoTechnicalLabelPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoFontEntry>>().ToTarget(_selector,null,c => c.To<LantavoFontPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoImageEntry>>().ToTarget(_selector,null,c => c.To<LantavoImagePresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoHotFolderPreset>>().ToTarget(_selector,null,c => c.To<LantavoHotFolderPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoEmailPrintPreset>>().ToTarget(_selector,null,c => c.To<LantavoEmailPrintPresetController>().InSingletonScope());
      Bind<ILantavoListEntryController<LantavoColorProfile>>().ToTarget(_selector,null,c => c.To<LantavoColorProfileController>().InSingletonScope());
      Bind<ILantavoMediaPresetController>().ToTarget(_selector,null,c => c.To<LantavoMediaPresetController>().InSingletonScope());
      // Unlike its neighbours, this is bound directly rather than through ToTarget, so the
      // selector has no part in it. The same holds for ILantavoProviders below.
      Bind<ILantavoScanAccountingController>().To<LantavoScanAccountingController>().InSingletonScope();
      Bind<ILantavoFileFormatOutputPresetController>().ToTarget(_selector,null,c => c.To<LantavoFileFormatOutputPresetController>().InSingletonScope());
      Bind<ILantavoProviders>().To<LantavoProviders>().InSingletonScope();
      // The provider bindings from here on set no scope, so each resolve runs the lambda again.
      // The lambda fetches the controller from the kernel and casts it. A failed `as` cast gives
      // null rather than an exception, and that null is injected.
      Bind<ILantavoPageSizeProvider>().ToMethod(context => context.Kernel.Get<ILantavoPageSizeController>() as ILantavoPageSizeProvider);
      Bind<ILantavoScalingPlacementPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoScalingPlacementPreset>>() as ILantavoScalingPlacementPresetProvider);
      Bind<ILantavoHpglPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoHpglPreset>>() as ILantavoHpglPresetProvider);
      Bind<ILantavoPsPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoPsPreset>>() as ILantavoPsPresetProvider);
      Bind<ILantavoTechnicalLabelPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoTechnicalLabelPreset>>() as ILantavoTechnicalLabelPresetProvider);
      Bind<ILantavoStampPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoStampPreset>>() as ILantavoStampPresetProvider);
      Bind<ILantavoPrintQualityPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoPrintQualityPreset>>() as ILantavoPrintQualityPresetProvider);
      Bind<ILantavoScanQualityPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoScanQualityPreset>>() as ILantavoScanQualityPresetProvider);
      Bind<ILantavoListEntryProvider<LantavoFoldingPreset>>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoFoldingPreset>>() as ILantavoListEntryProvider<LantavoFoldingPreset>);
      Bind<ILantavoFontPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoFontEntry>>() as ILantavoFontPresetProvider);
      Bind<ILantavoJobTemplateSubsetProvider>().ToMethod(context => context.Kernel.Get<ILantavoJobItemsController>() as ILantavoJobTemplateSubsetProvider);
      Bind<ILantavoListEntryProvider<LantavoFontEntry>>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoFontEntry>>() as ILantavoListEntryProvider<LantavoFontEntry>);
      Bind<ILantavoListEntryProvider<LantavoImageEntry>>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoImageEntry>>() as ILantavoListEntryProvider<LantavoImageEntry>);
      // With no cast, ILantavoMediaInfoController must be assignable to
      // ILantavoMediaInfoSubsetProvider, or this does not compile. The same holds for lines 139
      // to 141.
      Bind<ILantavoMediaInfoSubsetProvider>().ToMethod(context => context.Kernel.Get<ILantavoMediaInfoController>());
      // Bound through ToTarget like the controllers, although it sits among the forwarding
      // bindings.
      Bind<ILantavoFileSystemManager>().ToTarget(_selector,null,c => c.To<LantavoFileSystemManager>().InSingletonScope());
      // Notification entries have no controller of their own. The setting controller is cast to
      // the list entry controller interface, so this yields null if it does not implement it.
      Bind<ILantavoListEntryController<LantavoNotificationEntry>>().ToMethod(context => context.Kernel.Get<ILantavoSettingController>() as ILantavoListEntryController<LantavoNotificationEntry>);
      Bind<ILantavoHotFolderPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoHotFolderPreset>>() as ILantavoHotFolderPresetProvider);
      Bind<ILantavoEmailPrintPresetProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoEmailPrintPreset>>() as ILantavoEmailPrintPresetProvider);
      Bind<ILantavoColorProfileProvider>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoColorProfile>>() as ILantavoColorProfileProvider);
      Bind<ILantavoStampPresetController>().ToMethod(context => context.Kernel.Get<ILantavoListEntryController<LantavoStampPreset>>() as ILantavoStampPresetController);
      Bind<ILantavoListEntryProvider<LantavoFileFormatOutputPreset>>().ToMethod(context => context.Kernel.Get<ILantavoFileFormatOutputPresetController>() as ILantavoListEntryProvider<LantavoFileFormatOutputPreset>);
      // These three return the controller without a cast, so each controller interface must itself
      // be assignable to the requested one.
      Bind<ILantavoListEntryController<LantavoMediaPreset>>().ToMethod(context => context.Kernel.Get<ILantavoMediaPresetController>());
      Bind<ILantavoAuthenticationProvider>().ToMethod(context => context.Kernel.Get<ILantavoUserAccountingController>());
      Bind<ILantavoTargetProvider>().ToMethod(context => context.Kernel.Get<ILantavoTargetController>());
      // Bound through ToTarget with a concrete class, not forwarded to a controller.
      Bind<ILantavoImportExportPresetsProvider>().ToTarget(_selector,null,c => c.To<LantavoImportExportPresetsProvider>().InSingletonScope());
      // Returns null on every resolve. Unlike ToConstant(null), the lambda runs each time, with
      // the same result.
      Bind<ILantavoModelMonitor>().ToMethod(context => null);
    }

    private void LoadManagers()
    {
      // The only binding in the manager group. It goes through the same selector and singleton
      // callback as the controllers.
      Bind<ILantavoWakeOnLANManager>().ToTarget(_selector,null,c => c.To<LantavoWakeOnLANManager>().InSingletonScope());
    }

    private void LoadService()
    {
      // Communication pieces are bound directly in singleton scope, so the selector has no part in
      // them.
      Bind<ILantavoBindingFactory>().To<LantavoBindingFactory>().InSingletonScope();
      Bind<ILantavoCommunicationContext>().To<LantavoStandardCommunicationContext>().InSingletonScope();
      // Constant null; the client has no offline server manager unless a later binding provides
      // one.
      Bind<ILantavoClientOfflineServerManager>().ToConstant<ILantavoClientOfflineServerManager>(null);
      Bind<ILantavoChannelBuilder>().To<LantavoStandardChannelBuilder>().InSingletonScope();
      Bind<ILantavoServiceCallback>().To<LantavoStandardServiceCallback>().InSingletonScope();
    }

    /// <summary>
    /// Passed to LantavoJobItemsController as the named constructor argument
    /// "addPagesSuccessively".
    /// </summary>
    private readonly bool _addPagesSuccessively;
    /// <summary>
    /// Passed to LantavoJobItemsController as the named constructor argument
    /// "accountingStorageKey".
    /// </summary>
    private readonly LantavoAccountingStorageKey _accountingStorageKey;
    /// <summary>
    /// Passed to LantavoPreviewController as the named constructor argument "applicationDataPath".
    /// </summary>
    private readonly string _applicationDataPath;
    /// <summary>
    /// Optional caller callback run at the end of Load; it may be null.
    /// </summary>
    private readonly Action<IBindingRoot> _additionalLoad;
    /// <summary>
    /// Never null after construction; it is empty when no controller types were given.
    /// </summary>
    private readonly Type[] _controllerTypes;
    /// <summary>
    /// Membership test over _controllerTypes, passed to every ToTarget call in this module.
    /// </summary>
    private readonly Func<Type,bool> _selector;
  }
}
