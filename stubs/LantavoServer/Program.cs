// Stand-in for the print server (replaces the real server that commands printers and scanners):
// hosts the SignalR hub at /Hubs/Gateway/Connect on 127.0.0.1 (port 5000 unless --urls says
// otherwise). "--ServerVersion=x.y.z.w" sets the version claim it answers a log-on with.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LantavoServer
{
    public static class Program
    {
        public const string HubPath = "/Hubs/Gateway/Connect";
        public const string DefaultUrl = "http://127.0.0.1:5000";

        public static void Main(string[] args)
        {
            var app = Build(args);
            app.Lifetime.ApplicationStarted.Register(() =>
                Console.WriteLine($"Lantavo stand-in server {app.Services.GetRequiredService<LantavoInMemoryService>().Version} listening on {string.Join(";", app.Urls)}{HubPath}"));
            app.Run();
        }

        /// <summary>
        /// Builds the server; tests start and stop it in their own process.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var urls = builder.Configuration["urls"];
            builder.WebHost.UseUrls(string.IsNullOrEmpty(urls) ? DefaultUrl : urls);
            foreach (var url in builder.WebHost.GetSetting("urls").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var host = new Uri(url).Host;
                if (host != "127.0.0.1" && host != "localhost" && host != "[::1]")
                {
                    throw new ArgumentException($"The stand-in server listens on this machine only, not on {url}.");
                }
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var service = new LantavoInMemoryService(builder.Configuration["ServerVersion"]);
            builder.Services.AddSingleton(service);
            builder.Services.AddSingleton(new LantavoServiceDispatcher(LantavoInMemoryService.ContractType, service));
            builder.Services.AddSignalR(options =>
            {
                options.MaximumReceiveMessageSize = 64 * 1024 * 1024;
                options.EnableDetailedErrors = true;
            });

            var app = builder.Build();
            service.PushToAll = (methodName, argsAsJson) =>
                app.Services.GetRequiredService<IHubContext<LantavoGatewayHub>>().Clients.All.SendAsync("Callback", methodName, argsAsJson);
            app.MapHub<LantavoGatewayHub>(HubPath);
            return app;
        }
    }
}
