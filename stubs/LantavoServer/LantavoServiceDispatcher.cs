// Stand-in for the print server's service host (replaces the real server's WCF/SignalR service
// dispatch): finds the contract operation by name, reads the JSON arguments as the operation's
// parameter types, runs the in-memory implementation and writes the result as JSON of the
// operation's return type, the wire format of the client's SignalR proxy.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LantavoServer
{
    /// <summary>
    /// Runs the operations an implementation does not define itself.
    /// </summary>
    public interface ILantavoOperationFallback
    {
        object Invoke(MethodInfo operation, object[] args);
    }

    public sealed class LantavoServiceDispatcher
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        private readonly Type _contractType;
        private readonly object _implementation;

        public LantavoServiceDispatcher(Type contractType, object implementation)
        {
            _contractType = contractType ?? throw new ArgumentNullException(nameof(contractType));
            _implementation = implementation ?? throw new ArgumentNullException(nameof(implementation));
        }

        public static string Serialize(object value, Type type)
        {
            return JsonConvert.SerializeObject(value, type, JsonSettings);
        }

        public static object Deserialize(string json, Type type)
        {
            return json == null ? null : JsonConvert.DeserializeObject(json, type, JsonSettings);
        }

        public async Task<string> DispatchAsync(string methodName, string[] argsAsJson)
        {
            var operation = FindOperation(methodName, argsAsJson.Length)
                ?? throw new MissingMethodException($"The contract {_contractType.Name} has no operation {methodName} with {argsAsJson.Length} parameter(s).");
            var parameters = operation.GetParameters();
            var args = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                args[i] = Deserialize(argsAsJson[i], parameters[i].ParameterType);
            }

            var implementationMethod = _implementation.GetType().GetMethod(methodName, parameters.Select(p => p.ParameterType).ToArray());
            object result;
            try
            {
                if (implementationMethod != null)
                {
                    result = implementationMethod.Invoke(_implementation, args);
                }
                else if (_implementation is ILantavoOperationFallback fallback)
                {
                    result = fallback.Invoke(operation, args);
                }
                else
                {
                    throw new NotSupportedException($"The stand-in server does not serve {methodName}.");
                }
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                throw ex.InnerException;
            }

            // Task results are awaited; the JSON carries the value inside the task.
            if (result is Task task)
            {
                await task.ConfigureAwait(false);
                var resultProperty = task.GetType().GetProperty(nameof(Task<object>.Result));
                result = resultProperty != null && task.GetType().IsGenericType && task.GetType().GetGenericArguments()[0].Name != "VoidTaskResult"
                    ? resultProperty.GetValue(task)
                    : null;
            }

            var returnType = UnwrapTask(operation.ReturnType);
            return returnType == typeof(void) ? Serialize(null, typeof(object)) : Serialize(result, returnType);
        }

        public static Type UnwrapTask(Type type)
        {
            if (type == typeof(Task))
            {
                return typeof(void);
            }
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) ? type.GetGenericArguments()[0] : type;
        }

        private MethodInfo FindOperation(string methodName, int parameterCount)
        {
            return new[] { _contractType }.Concat(_contractType.GetInterfaces())
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameterCount);
        }
    }
}
