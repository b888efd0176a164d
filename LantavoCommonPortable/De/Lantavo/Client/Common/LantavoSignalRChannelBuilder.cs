/*
 * Builds the client side of a SignalR connection to the gateway hub. It turns connection settings
 * into a hub URL, creates a communication object named after the client id, and returns that
 * object together with an ILantavoService proxy made by DelegateWrapper over its SignalR client.
 * Once the SignalR client opens, a "Callback" handler is registered on the connection. That
 * handler finds the named method on the callback handler by reflection, converts each JSON
 * argument to that method's parameter type, and invokes it. Public static helpers do the opposite
 * for outgoing calls, turning arguments into JSON text based on each declared parameter type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Channels;
using De.Lantavo.Common;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;

namespace De.Lantavo.Client.Common
{
    public sealed class LantavoSignalRChannelBuilder : ILantavoChannelBuilder, ILantavoChannelBuilder<ILantavoService, ILantavoServiceCallback>, IDisposable
    {
        /// <summary>
        /// Receives every incoming "Callback" call from the server, and is also wrapped in the
        /// listener that goes into the instance context.
        /// </summary>
        private readonly ILantavoServiceCallback _serviceCallbackHandler;
        private readonly ILantavoBindingFactory _bindingFactory;
        private bool _disposed;

        public LantavoSignalRChannelBuilder(ILantavoServiceCallback serviceCallbackHandler, ILantavoBindingFactory bindingFactory)
        {
            _serviceCallbackHandler = serviceCallbackHandler ?? throw new ArgumentNullException(nameof(serviceCallbackHandler));
            _bindingFactory = bindingFactory ?? throw new ArgumentNullException(nameof(bindingFactory));
        }

        private static Uri CreateAddressFor(ILantavoClientConnectionSettingReadOnly setting)
        {
            var port = setting.ServerPort;
            if (setting.ServerPort == 9888)
            {
                port = 5000;
                Console.WriteLine($"LantavoSignalRChannelBuilder: Should CreateAddressFor {setting.ServerHost}:{setting.ServerPort}, doing {setting.ServerHost}:{port} instead, as {setting.ServerPort} is the default port for WCF connections");
            }
            var hubAddress = $"{(setting.UseSecuredConnection ? "https" : "http")}://{setting.ServerHost}:{port}/Hubs/Gateway/Connect";
            Console.WriteLine($"LantavoSignalRChannelBuilder address is ${hubAddress}");
            return new Uri(hubAddress);
        }
        public (ILantavoCommunicationObject, ILantavoService) BuildChannelWithSetting(
            ILantavoClientConnectionSettingReadOnly setting,
            Guid clientId)
        {
            // A null setting yields a pair of nulls instead of an exception, so callers must check
            // both items.
            if (setting == null)
            {
                return (null, null);
            }

            var address = CreateAddressFor(setting);
            Console.WriteLine($"SignalR BuildChannelWithSetting (connecting to): {address}");
            var binding = _bindingFactory.CreateBindingFor(setting);

            // If the binding factory returns null for these settings, no channel is built and both
            // items come back null.
            if (address is null || binding is null)
            {
                return (null, null);
            }

            var endpoint = new System.ServiceModel.EndpointAddress(address);
            var context = new System.ServiceModel.InstanceContext(new LantavoServiceCallbackListener(_serviceCallbackHandler));
            var lantavoCommunicationObject = new LantavoCommunicationObjectSignalR(endpoint, clientId.ToString());
            // This is the only place where incoming callbacks get wired up. The handler is
            // registered only when the SignalR client reports Opened.
            lantavoCommunicationObject.SignalRClient.Opened += SignalRClient_Opened;
            var sharpProxy = DelegateWrapper.WrapAs<ILantavoService>(
                lantavoCommunicationObject.SignalRClient);

            return (lantavoCommunicationObject, sharpProxy);
        }

        /// <summary>
        /// If no public method has the given name, GetMethod throws inside the SignalR handler. An
        /// argument count that does not match the method's parameters also throws, from
        /// ConvertArgsForMethod.
        /// </summary>
        private void HandleCallback(string methodName, object[] args)
        {
            var method = GetMethod(_serviceCallbackHandler.GetType(), methodName);
            var deserializedArgs = DeserializeMethodArguments(method, args);
            if (deserializedArgs is null)
            {
                return;
            }
            method.Invoke(_serviceCallbackHandler, deserializedArgs);
        }

        public static MethodInfo GetMethod(Type type, string methodName)
        {
            // Type.GetMethod(string) finds public methods only and throws AmbiguousMatchException
            // for overloaded names.
            var methodInfo = type.GetMethod(methodName);
            if (methodInfo is null)
            {
                throw new InvalidOperationException($"SerializeMethodArguments failed: Method {methodName} does not exist on {type}");
            }
            return methodInfo;
        }

        private static object[] ConvertArgsForMethod(MethodInfo method, object[] args, Func<object, Type, object> conversionFunction)
        {
            var parameters = method.GetParameters();
            // Arguments are matched to parameters by position. For example, parameters (string,
            // int) with two args call the converter with (args[0], string) and then (args[1],
            // int).
            if (parameters.Length != args.Length)
            {
                throw new InvalidOperationException($"Method {method.Name} expects {parameters.Length} arguments, but {args.Length} were provided");
            }
            var convertedArgs = new object[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                convertedArgs[i] = conversionFunction(args[i], parameters[i].ParameterType);
            }
            return convertedArgs;
        }

        public static object[] SerializeMethodArguments(Type type, string methodName, object[] args)
        {
            return SerializeMethodArguments(GetMethod(type, methodName), args);
        }

        public static object[] SerializeMethodArguments(MethodInfo method, object[] args)
        {
            return ConvertArgsForMethod(method, args, Serialize);
        }

        public static string Serialize(object obj, Type type)
        {
            // A null argument becomes the JSON text "null", whatever the declared type.
            if (obj is null)
            {
                return JsonConvert.SerializeObject(null);
            }

            try
            {
                // A LINQ iterator over strings is turned into a List<string> before serialization.
                if (obj.GetType().FullName.Contains("Linq.Enumerable") && typeof(System.Collections.Generic.IEnumerable<string>).IsAssignableFrom(obj.GetType()))
                {
                    obj = ((System.Collections.Generic.IEnumerable<string>)obj).ToList();
                }
                // Any other query result goes out as a list of the declared element type; its own iterator type cannot be created by the receiver.
                else if (obj.GetType().FullName.Contains("Linq.Enumerable") && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>))
                {
                    var list = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type.GetGenericArguments()));
                    foreach (var item in (System.Collections.IEnumerable)obj)
                    {
                        list.Add(item);
                    }
                    obj = list;
                }
                // TypeNameHandling.Auto writes a $type entry only when the runtime type differs
                // from the declared parameter type.
                return JsonConvert.SerializeObject(obj, type, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
            }
            catch
            {
                throw;
            }
        }

        public static object[] DeserializeMethodArguments(MethodInfo methodInfo, object[] args)
        {
            return ConvertArgsForMethod(methodInfo, args, (arg, t) =>
            {
                try
                {
                    // Each argument is read as JSON text through ToString. Any $type names in it
                    // are resolved through LantavoServiceInterceptor.RestrictedBinder.
                    return JsonConvert.DeserializeObject(arg.ToString(), t, new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        SerializationBinder = new LantavoServiceInterceptor.RestrictedBinder()
                    });
                }
                catch (Exception ex)
                {
                    // The wrapped message names both the incoming argument's type and the target
                    // type, and the original error is kept as the inner exception.
                    throw new InvalidOperationException(
                        $"Error converting argument from {arg.GetType()} to type {t}: {ex.Message}", ex);
                }
            });
        }

        private void SignalRClient_Opened(object sender, EventArgs e)
        {
            // The sender must be a SignalRClient, or the cast throws. The handler expects a method
            // name and an object array from the hub.
            var connection = ((SignalRClient)sender).Connection;
            connection.On<string, object[]>("Callback", (methodName, args) =>
            {
                HandleCallback(methodName, args);
            });
        }

        /// <summary>
        /// Disposing only sets the flag here. No connection or event subscription is released by
        /// this class.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
