// Stand-in for the print server's SignalR gateway (replaces the real server's hub): the client
// calls ServerCall(methodName, argsAsJson) for every service operation and gets the result as
// JSON; the server pushes Callback(methodName, argsAsJson) to the clients.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace LantavoServer
{
    public sealed class LantavoGatewayHub : Hub
    {
        private readonly LantavoServiceDispatcher _dispatcher;
        private readonly LantavoInMemoryService _service;

        public LantavoGatewayHub(LantavoServiceDispatcher dispatcher, LantavoInMemoryService service)
        {
            _dispatcher = dispatcher;
            _service = service;
        }

        public async Task<string> ServerCall(string methodName, object[] args)
        {
            var argsAsJson = new List<string>();
            foreach (var arg in args ?? Array.Empty<object>())
            {
                argsAsJson.Add(arg is JsonElement element
                    ? (element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText())
                    : arg?.ToString());
            }

            var caller = new LantavoCaller(Context.ConnectionId, (callbackName, callbackArgs) => Clients.Caller.SendAsync("Callback", callbackName, callbackArgs));
            try
            {
                return await _service.RunAsCallerAsync(caller, () => _dispatcher.DispatchAsync(methodName, argsAsJson.ToArray())).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ServerCall {methodName} failed: {ex.GetType().Name}: {ex.Message}");
                throw new HubException($"{methodName} failed: {ex.Message}");
            }
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _service.Disconnected(Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }
    }

    /// <summary>
    /// The client connection a service call came from, and how to call it back.
    /// </summary>
    public sealed class LantavoCaller
    {
        public LantavoCaller(string connectionId, Func<string, object[], Task> callback)
        {
            ConnectionId = connectionId;
            Callback = callback;
        }

        public string ConnectionId { get; }

        public Func<string, object[], Task> Callback { get; }
    }
}
