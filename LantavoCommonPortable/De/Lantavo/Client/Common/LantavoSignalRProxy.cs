/*
 * Turns calls on a service interface into SignalR hub invocations: DelegateWrapper.WrapAs builds a
 * Castle DynamicProxy with no target, and every call on that proxy lands in
 * LantavoServiceInterceptor.Intercept. The interceptor serializes the arguments, invokes the hub
 * method "ServerCall" with the method name and arguments, blocks until the reply arrives, and
 * deserializes the JSON reply into the method's return type. Deserialization honours type names
 * embedded in the JSON, but RestrictedBinder limits them to simple value types,
 * System.Collections.Generic and De.Lantavo namespaces. Exceptions raised while invoking leave as
 * System.ServiceModel.CommunicationException.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using De.Lantavo.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace De.Lantavo.Client.Common
{
    internal sealed class LantavoServiceInterceptor : IInterceptor
    {
        private readonly SignalRClient _signalRClient;

        public LantavoServiceInterceptor(SignalRClient signalRClient)
        {
            _signalRClient = signalRClient;
        }

        static object DeserializeObject(string s, Type t)
        {
            // Void methods yield null without reading s.
            if(t.Equals(typeof(void)))
            {
                return null;
            }
            // Type names in the JSON that mention System.Private.CoreLib are rewritten to mscorlib
            // before binding.
            s = s.Replace("System.Private.CoreLib", "mscorlib");
            // TypeNameHandling.Auto lets the JSON name a concrete type where the declared type is
            // abstract or an interface; each such name must pass RestrictedBinder.
            return JsonConvert.DeserializeObject(s, t, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new RestrictedBinder()
            });
        }

        internal sealed class RestrictedBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                {
                    // A rejected type aborts the whole deserialization, which the interceptor then
                    // reports as a CommunicationException.
                    throw new JsonSerializationException($"Type {type} is not allowed.");
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, so Guid[] passes and an array of a
                // System.IO type fails.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    foreach (var arg in type.GetGenericArguments())
                    {
                        if (!IsAllowed(arg)) return false;
                    }
                    // Once all its arguments pass, a closed generic is judged by its definition,
                    // so List<Guid> passes through System.Collections.Generic and Nullable<int>
                    // through the Nullable<> entry.
                    type = type.GetGenericTypeDefinition();
                }
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                    type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) ||
                    type == typeof(Guid) || type == typeof(Nullable<>))
                {
                    return true;
                }
                var ns = type.Namespace ?? "";
                // The namespace must match exactly or by dotted prefix: De.Lantavo.Common passes,
                // De.LantavoX fails, and a type with no namespace becomes "" and fails.
                return ns == "De.Lantavo" || ns.StartsWith("De.Lantavo.") || ns == "System.Collections.Generic";
            }
        }

        public void Intercept(IInvocation invocation)
        {
            var methodName = invocation.Method.Name;
            // argsStr is only used in log lines.
            var argsStr = string.Join(", ", invocation.Arguments);
            var args = LantavoSignalRChannelBuilder.SerializeMethodArguments(invocation.Method, invocation.Arguments);
            string resultJson = null;
            try
            {
                // The hub method is always "ServerCall"; the real method name is sent as its first
                // argument. Wait blocks the calling thread even for methods that return Task.
                var task = _signalRClient.InvokeAsync<string>("ServerCall", methodName, args);
                task.Wait();
                if (task.IsFaulted)
                {
                    Console.WriteLine(
                        $"LantavoServiceInterceptor SignalRClient.InvokeAsync {methodName} {argsStr}: faulted with {task.Exception}");
                    throw new System.ServiceModel.CommunicationException("communication failed", task.Exception);
                }
                if (task.IsCanceled)
                {
                    Console.WriteLine(
                        "LantavoServiceInterceptor SignalRClient.InvokeAsync " + methodName + " " + argsStr +
                        ": got canceled");
                }
                else
                {
                    resultJson = task.Result;
                    Console.WriteLine(
                        $"\nLantavoServiceInterceptor SignalRClient.InvokeAsync {methodName} {argsStr}: {(!task.IsCompleted ? "not " : "")}completed, returned JSON ({task.Result?.Length} chars)");
                    var actualReturnType = invocation.Method.ReturnType;
                    object actualReturnValue;
                    // For Task<T> methods the JSON is read as T and wrapped in an already
                    // completed Task<T>, so the caller's await finishes immediately.
                    if (actualReturnType.IsGenericType && (actualReturnType.GetGenericTypeDefinition() == typeof(Task<>)))
                    {
                        // Additionally wrap return value in Task.FromResult:
                        var resultType = actualReturnType.GetGenericArguments()[0];
                        var result = DeserializeObject(task.Result, resultType);
                        actualReturnValue = (Task)typeof(Task).GetMethod("FromResult").MakeGenericMethod(resultType).Invoke(null, new[] { result });
                    }
                    else if (typeof(Task).IsAssignableFrom(invocation.Method.ReturnType))
                    {
                        Console.WriteLine($"Caller of {methodName} expects a Task without a return value..?");
                        // A Task without a result ignores the JSON and returns a completed task.
                        actualReturnValue = Task.CompletedTask;
                    }
                    else
                    {
                        actualReturnValue = DeserializeObject(task.Result, actualReturnType);
                    }

                    if (actualReturnValue == null)
                    {
                        if (invocation.Method.ReturnType != typeof(void))
                        {
                            Console.WriteLine(
                                $"InvokeAsync {methodName} {argsStr} returned `null`. Expected result type was {invocation.Method.ReturnType}. Returning null..");
                        }
                        else
                        {
                            Console.WriteLine($"InvokeAsync {methodName} called a void method, returning now..");
                        }
                    }
                    else if (!invocation.Method.ReturnType.IsInstanceOfType(actualReturnValue))
                    {
                        // Rejects a reply whose deserialized value is not assignable to the
                        // declared return type.
                        var msg = $"InvokeAsync {methodName} {argsStr} will return wrong type: result type {actualReturnValue.GetType()} is not assignable to method return type {invocation.Method.ReturnType}";
                        Console.WriteLine(msg);
                        throw new System.ServiceModel.CommunicationException(msg);
                    }

                    invocation.ReturnValue = actualReturnValue;
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine($"InvokeAsync {methodName} failed: {ex} {ex.Message}\nTask Result was {resultJson}");
                // Other exceptions are wrapped, so callers only ever see CommunicationException,
                // the type the communication context's DoExecute can trace and swallow.
                invocation.ReturnValue = null;
                if (ex is System.ServiceModel.CommunicationException)
                {
                    throw;
                }
                throw new System.ServiceModel.CommunicationException($"InvokeAsync {methodName} failed", ex);
            }
        }
    }

    internal sealed class DelegateWrapper
    {
        public static T WrapAs<T>(SignalRClient signalRClient) where T : class
        {
            // CreateInterfaceProxyWithoutTarget needs T to be an interface; a new ProxyGenerator
            // is created on every call.
            return (T)(object)new ProxyGenerator().CreateInterfaceProxyWithoutTarget(typeof(T), new LantavoServiceInterceptor(signalRClient));
        }
    }

}
