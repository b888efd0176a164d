using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using Lantavo.Tests.Client;
using Lantavo.Tests.ClientAdmin;
using Ninject;
using Ninject.Syntax;

namespace Lantavo.Tests.ClientJobs
{
    /// <summary>
    /// Composes the client as the program does with the controllers of the job flows enabled,
    /// against the stand-in server on the port the client's connection setting names.
    /// </summary>
    internal static class LantavoJobsComposition
    {
        /// <summary>The controllers a job items controller is made of.</summary>
        public static readonly Type[] JobControllerTypes =
        {
            typeof(ILantavoJobItemsController), typeof(ILantavoSettingController), typeof(ILantavoTargetController),
            typeof(ILantavoUserAccountingController), typeof(ILantavoMediaInfoController), typeof(De.Lantavo.Common.Crypto.ILantavoMasterSecretEncryptionProvider),
        };

        /// <summary>Port 9888 of the connection setting is rewritten to 5000 by the SignalR channel builder.</summary>
        public static int ServerPort
        {
            get
            {
                var port = int.TryParse(ConfigurationManager.AppSettings["ServerPort"], out var configured) ? configured : 9888;
                return port == 9888 ? LantavoStandInServer.DefaultPort : port;
            }
        }

        public static Task<LantavoStandInServer> StartServerAsync() => LantavoStandInServer.StartAsync(ServerPort);

        /// <summary>A started client, logged on, with the job controllers and the given ones.</summary>
        public static IKernel Start(params Type[] controllerTypes) => Start(null, controllerTypes);

        /// <summary>A started client, logged on, with the job controllers, the given ones and the bindings of <paramref name="additionalLoad"/>.</summary>
        public static IKernel Start(Action<IBindingRoot> additionalLoad, params Type[] controllerTypes)
        {
            var types = new Type[JobControllerTypes.Length + controllerTypes.Length];
            JobControllerTypes.CopyTo(types, 0);
            controllerTypes.CopyTo(types, JobControllerTypes.Length);
            var kernel = LantavoAdminComposition.Start(types, additionalLoad);
            if (!LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn))
            {
                kernel.Dispose();
                throw new TimeoutException("The client did not log on.");
            }
            return kernel;
        }

        /// <summary>Writes a PDF file with one page per media box given in points (width, height).</summary>
        public static string WritePdf(string name, params (int Width, int Height)[] pages)
        {
            var text = new StringBuilder("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n");
            text.Append("2 0 obj << /Type /Pages /Count ").Append(pages.Length).Append(" >> endobj\n");
            for (var i = 0; i < pages.Length; i++)
            {
                text.Append(i + 3).Append(" 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 ")
                    .Append(pages[i].Width).Append(' ').Append(pages[i].Height).Append("] >> endobj\n");
            }
            text.Append("%%EOF\n");
            var path = NewPath(name);
            File.WriteAllText(path, text.ToString(), Encoding.ASCII);
            return path;
        }

        /// <summary>A path of the given file name in a new folder of its own.</summary>
        public static string NewPath(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "LantavoClientJobTests", Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }
}
