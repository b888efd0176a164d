using System;
using System.IO;
using System.Linq;
using System.Reflection;
using De.Lantavo.Client.Common;
using De.Lantavo.Common.Model;
using Lantavo.Tests.Client;
using LantavoServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Ninject;
using Ninject.Syntax;

namespace Lantavo.Tests.ClientAdmin
{
    /// <summary>
    /// Composes the client as LantavoClientComposition does (module, SignalR context and channel
    /// builder bound through additionalLoad, InitializeControllers), with the administration
    /// controllers a test needs enabled as well.
    /// </summary>
    internal static class LantavoAdminComposition
    {
        public static IKernel Start(Type[] controllerTypes, Action<IBindingRoot> additionalLoad = null)
        {
            LantavoClientComposition.DeleteSettingFile();
            var module = new LantavoClientNinjectModule<LantavoWpfClientSettingBase>(false, LantavoAccountingStorageKey.None,
                Path.Combine(Path.GetTempPath(), "LantavoClientTests"),
                root =>
                {
                    root.Rebind<ILantavoCommunicationContext>().To<LantavoSignalRCommunicationContext>().InSingletonScope();
                    root.Rebind<ILantavoChannelBuilder>().To<LantavoSignalRChannelBuilder>().InSingletonScope();
                    additionalLoad?.Invoke(root);
                },
                LantavoClientComposition.ControllerTypes.Concat(controllerTypes).Distinct().ToArray());
            var kernel = new StandardKernel(module);
            kernel.InitializeControllers<LantavoWpfClientSettingBase>();
            return kernel;
        }

        /// <summary>The stand-in server's service, to look at what the client sent.</summary>
        public static LantavoInMemoryService Service(this LantavoStandInServer server)
        {
            var app = (WebApplication)typeof(LantavoStandInServer).GetField("_app", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            return app.Services.GetRequiredService<LantavoInMemoryService>();
        }
    }
}
