// Stand-in for the print server's service (replaces the real server behind ILantavoService):
// keeps in memory what clients store and returns it when they fetch it, answers the log-on with
// the version claim the client checks and the allowed-feature claims its roles grant, and pushes
// ServiceInformChanges to every client when a stored list changes.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace LantavoServer
{
    public sealed partial class LantavoInMemoryService : ILantavoOperationFallback
    {
        public static readonly Type ContractType = typeof(ILantavoService);

        private static readonly Regex StoreOperation = new Regex(@"^Service(AddUpdate|Save|Update)(?<key>\w+?)(Async)?$", RegexOptions.Compiled);
        private static readonly Regex FetchOperation = new Regex(@"^ServiceGet(?<key>\w+?)(Async)?$", RegexOptions.Compiled);

        private readonly AsyncLocal<LantavoCaller> _caller = new AsyncLocal<LantavoCaller>();
        private readonly ConcurrentDictionary<string, (Guid ClientId, LantavoClientTypes ClientType)> _loggedOn = new ConcurrentDictionary<string, (Guid, LantavoClientTypes)>();
        private readonly Dictionary<string, object> _store = new Dictionary<string, object>();
        private int _lastId;

        public LantavoInMemoryService(string version)
        {
            Version = string.IsNullOrEmpty(version) ? ContractType.Assembly.GetName().Version : new Version(version);
        }

        /// <summary>The version the server claims at log-on.</summary>
        public Version Version { get; }

        /// <summary>Sends Callback(methodName, argsAsJson) to every connected client.</summary>
        public Func<string, object[], Task> PushToAll { get; set; }

        public Task<string> RunAsCallerAsync(LantavoCaller caller, Func<Task<string>> call)
        {
            _caller.Value = caller;
            return call();
        }

        public void Disconnected(string connectionId)
        {
            _loggedOn.TryRemove(connectionId, out _);
        }

        #region General

        public IEnumerable<LantavoClaim> ServiceLogOn(Guid clientId, LantavoClientTypes clientType)
        {
            _loggedOn[_caller.Value?.ConnectionId ?? string.Empty] = (clientId, clientType);
            Console.WriteLine($"Client {clientId} ({clientType}) logged on.");
            var claims = new List<LantavoClaim> { CreateVersionClaim(Version) };
            claims.AddRange(CreateAllowedFeatureClaims());
            return claims;
        }

        public void ServiceLogOff()
        {
            if (_loggedOn.TryRemove(_caller.Value?.ConnectionId ?? string.Empty, out var client))
            {
                Console.WriteLine($"Client {client.ClientId} logged off.");
            }
        }

        public IEnumerable<string> ServiceGetStatus()
        {
            return new List<string> { $"Lantavo stand-in server {Version}:", $"{_loggedOn.Count} client(s) logged on." };
        }

        private static LantavoClaim CreateVersionClaim(Version version)
        {
            return new LantavoClaim(LantavoClaim.VersionClaimType, version.ToString());
        }

        #endregion

        #region Store and fetch

        public object Invoke(MethodInfo operation, object[] args)
        {
            var returnType = LantavoServiceDispatcher.UnwrapTask(operation.ReturnType);
            var store = StoreOperation.Match(operation.Name);
            if (store.Success && args.Length >= 1 && args[0] != null && !(args[0] is string) && !args[0].GetType().IsValueType)
            {
                return Store(Key(store.Groups["key"].Value), args[0], returnType);
            }

            var fetch = FetchOperation.Match(operation.Name);
            if (fetch.Success && args.Length == 0)
            {
                return Fetch(Key(fetch.Groups["key"].Value), returnType);
            }

            throw new NotSupportedException($"The stand-in server does not serve {operation.Name}.");
        }

        private object Store(string key, object value, Type returnType)
        {
            var results = new List<(object Entry, int Id)>();
            lock (_store)
            {
                if (value is IEnumerable entries && !(value is string))
                {
                    var list = _store.TryGetValue(key, out var stored) && stored is List<object> storedList ? storedList : new List<object>();
                    foreach (var entry in entries.Cast<object>().Where(e => e != null))
                    {
                        var id = GetId(entry);
                        if (id <= 0)
                        {
                            id = Interlocked.Increment(ref _lastId);
                            SetId(entry, id);
                        }
                        list.RemoveAll(e => GetId(e) == id);
                        list.Add(entry);
                        results.Add((entry, id));
                    }
                    _store[key] = list;
                }
                else
                {
                    _store[key] = value;
                }
            }

            InformChanges(key);
            return StoreResult(results, returnType);
        }

        private object Fetch(string key, Type returnType)
        {
            object stored;
            lock (_store)
            {
                _store.TryGetValue(key, out stored);
            }

            var elementType = ElementType(returnType);
            if (elementType == null)
            {
                var value = stored is List<object> list ? list.LastOrDefault() : stored;
                // Nothing stored yet: a value type answers its default (no tasks, first state).
                return value ?? (returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null);
            }

            var typedList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var entry in stored as IEnumerable<object> ?? Enumerable.Empty<object>())
            {
                typedList.Add(entry);
            }
            return typedList;
        }

        /// <summary>
        /// Answers each stored entry with the contract's result tuple: (user sid, id, false) for
        /// list entries, (id, true) for saved items.
        /// </summary>
        private static object StoreResult(List<(object Entry, int Id)> results, Type returnType)
        {
            var elementType = ElementType(returnType);
            if (elementType == null || !elementType.IsGenericType || !elementType.FullName.StartsWith("System.ValueTuple", StringComparison.Ordinal))
            {
                return returnType == typeof(bool) ? (object)true : null;
            }

            var typedList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var (entry, id) in results)
            {
                typedList.Add(elementType.GetGenericArguments().Length == 3
                    ? Activator.CreateInstance(elementType, entry.GetType().GetProperty("UserSid")?.GetValue(entry) as string, id, false)
                    : Activator.CreateInstance(elementType, id, true));
            }
            return typedList;
        }

        private void InformChanges(string key)
        {
            var change = Enum.GetValues(typeof(LantavoChanges)).Cast<LantavoChanges>()
                .FirstOrDefault(c => c != LantavoChanges.None && Key(c.ToString()) == key);
            if (change != LantavoChanges.None && PushToAll != null)
            {
                PushToAll(nameof(ILantavoServiceCallback.ServiceInformChanges), new object[] { LantavoServiceDispatcher.Serialize(change, typeof(LantavoChanges)) });
            }
        }

        private static string Key(string name)
        {
            var key = name.ToLowerInvariant();
            return key.EndsWith("s", StringComparison.Ordinal) ? key.Substring(0, key.Length - 1) : key;
        }

        private static Type ElementType(Type type)
        {
            if (type == typeof(string) || type == typeof(byte[]))
            {
                return null;
            }
            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0];
        }

        private static int GetId(object entry)
        {
            var value = entry.GetType().GetProperty("Id")?.GetValue(entry);
            return value == null ? 0 : Convert.ToInt32(value);
        }

        private static void SetId(object entry, int id)
        {
            var property = entry.GetType().GetProperty("Id");
            if (property != null && property.CanWrite)
            {
                property.SetValue(entry, Convert.ChangeType(id, property.PropertyType));
            }
        }

        #endregion
    }
}
