using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Microsoft.AspNetCore.Builder;
using Ninject;
using Ninject.Syntax;
using Xunit;

namespace Lantavo.Tests.Client
{
    /// <summary>
    /// Runs the client tests one after another: they share the process-wide setting file and the
    /// stand-in server port.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class LantavoClientCollection
    {
        public const string Name = "Client";
    }

    /// <summary>
    /// Composes the client as the program does: the module with the controllers, then
    /// InitializeControllers, whose reconnect timer logs on.
    /// </summary>
    internal static class LantavoClientComposition
    {
        /// <summary>
        /// The controllers the client start needs (settings, connection, file transfer) and the
        /// folding preset list the change tests watch. Tests of other areas add theirs.
        /// </summary>
        public static readonly Type[] ControllerTypes =
        {
            typeof(ILantavoClientSettingController<LantavoWpfClientSettingBase>),
            typeof(ILantavoConnectionController),
            typeof(ILantavoFileTransferController),
            typeof(ILantavoListEntryController<LantavoFoldingPreset>),
        };

        /// <summary>
        /// The kernel of a composed and started client. With <paramref name="signalR"/> the
        /// SignalR context and channel builder replace the module's WCF ones, through the
        /// module's additionalLoad hook. Unless <paramref name="keepSetting"/>, the client starts
        /// without a setting file, so it creates one from the app config.
        /// </summary>
        public static IKernel Start(bool signalR, bool keepSetting = false)
        {
            if (!keepSetting)
            {
                DeleteSettingFile();
            }

            Action<IBindingRoot> additionalLoad = null;
            if (signalR)
            {
                additionalLoad = root =>
                {
                    root.Rebind<ILantavoCommunicationContext>().To<LantavoSignalRCommunicationContext>().InSingletonScope();
                    root.Rebind<ILantavoChannelBuilder>().To<LantavoSignalRChannelBuilder>().InSingletonScope();
                };
            }

            var module = new LantavoClientNinjectModule<LantavoWpfClientSettingBase>(false, LantavoAccountingStorageKey.None,
                Path.Combine(Path.GetTempPath(), "LantavoClientTests"), additionalLoad, ControllerTypes);
            var kernel = new StandardKernel(module);
            kernel.InitializeControllers<LantavoWpfClientSettingBase>();
            return kernel;
        }

        /// <summary>Deletes the setting file, so the next start creates it from the app config.</summary>
        public static void DeleteSettingFile()
        {
            var path = LantavoClientSetting.SettingFilePath
                       ?? LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), new LantavoWpfClientSettingBase().GetExternalInitializationData()).Item2;
            if (path != null && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMilliseconds = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMilliseconds)
            {
                if (Holds(condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return Holds(condition);
        }

        /// <summary>
        /// The client changes its lists on its own threads (the program's dispatcher is not there):
        /// a read that meets a change counts as not yet.
        /// </summary>
        private static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The stand-in print server, run in the test process on this machine.
    /// </summary>
    internal sealed class LantavoStandInServer : IAsyncDisposable
    {
        /// <summary>The port the SignalR channel builder uses for the client's default port 9888.</summary>
        public const int DefaultPort = 5000;

        private readonly WebApplication _app;

        private LantavoStandInServer(WebApplication app)
        {
            _app = app;
        }

        public static async Task<LantavoStandInServer> StartAsync(int port = DefaultPort, string version = null)
        {
            var args = version == null
                ? new[] { "--urls", $"http://127.0.0.1:{port}" }
                : new[] { "--urls", $"http://127.0.0.1:{port}", $"--ServerVersion={version}" };
            var app = LantavoServer.Program.Build(args);
            await app.StartAsync().ConfigureAwait(false);
            return new LantavoStandInServer(app);
        }

        public Task StopAsync() => _app.StopAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync().ConfigureAwait(false);
            await _app.DisposeAsync().ConfigureAwait(false);
        }
    }
}
