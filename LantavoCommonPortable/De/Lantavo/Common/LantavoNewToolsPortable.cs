using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Helpers of the common coding style: guarded formatting, event raising that never throws at
    /// the sender, exception texts, member names from expressions, small collection and array
    /// helpers, and the reversible encryption of stored passwords. The formatting and raising
    /// go through the localization library's copy, so both behave the same.
    /// </summary>
    public static partial class LantavoNewToolsPortable
    {
        #region Formatting

        /// <summary>
        /// A malformed format or missing arguments give a readable "Invalid Format(...)" text
        /// instead of an exception.
        /// </summary>
        public static string GuardedFormat(IFormatProvider provider, string format, params object[] args)
        {
            return LantavoCommonToolsForLocalization.GuardedFormat(provider, format, args);
        }

        public static string InvariantGuardedFormat(string format, params object[] args)
        {
            return LantavoCommonToolsForLocalization.InvariantGuardedFormat(format, args);
        }

        /// <summary>
        /// Plain invariant formatting (throws on a malformed format).
        /// </summary>
        public static string InvariantFormat(this string format, params object[] args)
        {
            return LantavoCommonToolsForLocalization.InvariantFormat(format, args);
        }

        /// <summary>
        /// Text for an exception message: current-culture formatting, guarded.
        /// </summary>
        public static string ExceptionFormat(this string format, params object[] args)
        {
            return GuardedFormat(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// "Message [Type]"; for an exception with inner exceptions their texts follow, separated
        /// by " ---> ".
        /// </summary>
        public static string MessageAndType(this Exception exception)
        {
            if (exception == null)
            {
                return "null";
            }
            StringBuilder sb = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (sb.Length > 0) sb.Append(" ---> ");
                sb.Append(e.Message).Append(" [").Append(e.GetType().FullName).Append(']');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Makes a text one line: CR/LF become blanks.
        /// </summary>
        public static string FlatLine(this string text)
        {
            if (text == null) return null;
            return text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// Splits a text at line breaks (CRLF, CR or LF).
        /// </summary>
        public static string[] SplitLines(this string text)
        {
            if (text == null) return new string[0];
            return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        }

        /// <summary>
        /// Debug representation of a value: "null", a quoted string, or "value [Type]".
        /// </summary>
        public static string GetRepresentation(this object value)
        {
            if (value == null) return "null";
            if (value is string s) return "\"" + s + "\"";
            return Convert.ToString(value, CultureInfo.InvariantCulture) + " [" + value.GetType().Name + "]";
        }

        /// <summary>
        /// Type name of a value, or "null".
        /// </summary>
        public static string GetTypeRepresentation(this object value)
        {
            return value == null ? "null" : value.GetType().FullName;
        }

        /// <summary>
        /// Replaces the selected part of fromString (selectionStart/selectionLength) by
        /// insertString; afterwards the selection is empty and the caret sits behind the insertion.
        /// Out-of-range selections are clipped to the text.
        /// </summary>
        public static string ReplaceString(string fromString, string insertString, ref int selectionStart, ref int selectionLength)
        {
            fromString = fromString ?? string.Empty;
            insertString = insertString ?? string.Empty;
            int start = Math.Max(0, Math.Min(selectionStart, fromString.Length));
            int length = Math.Max(0, Math.Min(selectionLength, fromString.Length - start));
            string result = fromString.Substring(0, start) + insertString + fromString.Substring(start + length);
            selectionStart = start + insertString.Length;
            selectionLength = 0;
            return result;
        }

        /// <summary>
        /// Replaces every character that may not stand in a file name by replacement.
        /// </summary>
        public static string GetValidFileName(string fileName, char replacement)
        {
            if (fileName == null) return null;
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            StringBuilder sb = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                sb.Append(invalid.Contains(c) ? replacement : c);
            }
            return sb.ToString();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises the event if it has handlers; a handler exception is traced, never thrown at the
        /// sender.
        /// </summary>
        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs e) where TEventArgs : EventArgs
        {
            LantavoCommonToolsForLocalization.Raise(handler, sender, e);
        }

        public static void Raise(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
        {
            LantavoCommonToolsForLocalization.Raise(handler, sender, e);
        }

        public static void Raise(this EventHandler handler, object sender, EventArgs e)
        {
            RaiseGuarded(handler, h => h(sender, e));
        }

        public static void Raise(this NotifyCollectionChangedEventHandler handler, object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseGuarded(handler, h => h(sender, e));
        }

        private static void RaiseGuarded<THandler>(THandler handler, Action<THandler> raise) where THandler : class
        {
            if (handler == null) return;
            try
            {
                raise(handler);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "An event handler threw an exception (Potential subsequent event handlers were not executed!)");
            }
        }

        #endregion

        #region Members and reflection

        /// <summary>
        /// Name of the member in a lambda like x => x.Name (conversions are looked through).
        /// </summary>
        public static string GetMemberName<T, TProperty>(Expression<Func<T, TProperty>> expression)
        {
            return GetMemberNameOfBody(expression?.Body);
        }

        public static string GetMemberName<TProperty>(Expression<Func<TProperty>> expression)
        {
            return GetMemberNameOfBody(expression?.Body);
        }

        private static string GetMemberNameOfBody(Expression body)
        {
            if (body == null) throw new ArgumentNullException("expression");
            while (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }
            if (body is MethodCallExpression call)
            {
                return call.Method.Name;
            }
            throw new ArgumentException(InvariantGuardedFormat("The expression '{0}' names no member.", body), "expression");
        }

        /// <summary>
        /// "Name=value" of the member in the lambda, read from instance.
        /// </summary>
        public static string GetMemberNameAndValue<T, TProperty>(this T instance, Expression<Func<T, TProperty>> expression)
        {
            string name;
            try
            {
                name = GetMemberName(expression);
            }
            catch (ArgumentException)
            {
                name = expression.ToString();
            }
            object value;
            try
            {
                value = instance == null ? null : (object)expression.Compile()(instance);
            }
            catch (Exception ex)
            {
                value = "<" + MessageAndType(ex) + ">";
            }
            return InvariantGuardedFormat("{0}={1}", name, GetRepresentation(value));
        }

        /// <summary>
        /// Value of the public property or field propertyName of obj, or null if obj is null or
        /// has no such member.
        /// </summary>
        public static object ReflectionGetValueObject(object obj, string propertyName)
        {
            if (obj == null || string.IsNullOrEmpty(propertyName)) return null;
            Type type = obj.GetType();
            PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                return property.GetValue(obj, null);
            }
            FieldInfo field = type.GetField(propertyName, BindingFlags.Public | BindingFlags.Instance);
            return field?.GetValue(obj);
        }

        /// <summary>
        /// Disposes obj if it is IDisposable.
        /// </summary>
        public static void DisposeIfDisposable(this object obj)
        {
            (obj as IDisposable)?.Dispose();
        }

        #endregion

        #region Numbers, arrays and collections

        public static uint NumberOfSetBits(uint value)
        {
            uint count = 0;
            while (value != 0)
            {
                count += value & 1u;
                value >>= 1;
            }
            return count;
        }

        public static bool IsValueInRange(this int value, int minimum, int maximum)
        {
            return value >= minimum && value <= maximum;
        }

        public static bool AlmostEquals(double value1, double value2, double tolerance)
        {
            return Math.Abs(value1 - value2) <= tolerance;
        }

        /// <summary>
        /// Both null, or same length and equal elements.
        /// </summary>
        public static bool ArraysEqual<T>(T[] array1, T[] array2)
        {
            if (ReferenceEquals(array1, array2)) return true;
            if (array1 == null || array2 == null) return false;
            return array1.SequenceEqual(array2);
        }

        public static T[] ArrayCopy<T>(T[] source)
        {
            if (source == null) return null;
            T[] copy = new T[source.Length];
            Array.Copy(source, copy, source.Length);
            return copy;
        }

        /// <summary>
        /// A snapshot of the keys, safe to enumerate while the dictionary changes.
        /// </summary>
        public static List<TKey> GetKeys<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return dictionary == null ? new List<TKey>() : dictionary.Keys.ToList();
        }

        /// <summary>
        /// Snapshot of the keys whose values match the predicate.
        /// </summary>
        public static IReadOnlyList<TKey> GetKeys<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            if (dictionary == null) return new List<TKey>();
            return dictionary.ToList().Where(pair => predicate == null || predicate(pair.Value)).Select(pair => pair.Key).ToList();
        }

        /// <summary>
        /// The first key (in enumeration order) whose value matches the predicate.
        /// </summary>
        public static bool TryGetKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate, out TKey key)
        {
            foreach (KeyValuePair<TKey, TValue> pair in dictionary == null ? new List<KeyValuePair<TKey, TValue>>() : dictionary.ToList())
            {
                if (predicate == null || predicate(pair.Value))
                {
                    key = pair.Key;
                    return true;
                }
            }
            key = default(TKey);
            return false;
        }

        /// <summary>
        /// Makes target equal to source: missing keys are added, changed values (by valueEquals)
        /// replaced, keys not in source removed. True if target changed.
        /// </summary>
        public static bool MergeDictionaries<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source, Func<TValue, TValue, bool> valueEquals)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            source = source ?? new Dictionary<TKey, TValue>();
            valueEquals = valueEquals ?? ((a, b) => EqualityComparer<TValue>.Default.Equals(a, b));
            bool changed = false;
            foreach (TKey key in target.Keys.Where(k => !source.ContainsKey(k)).ToList())
            {
                target.Remove(key);
                changed = true;
            }
            foreach (KeyValuePair<TKey, TValue> pair in source)
            {
                if (!target.TryGetValue(pair.Key, out TValue current) || !valueEquals(current, pair.Value))
                {
                    target[pair.Key] = pair.Value;
                    changed = true;
                }
            }
            return changed;
        }

        public static TSource SingleOrFirstOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, Action<TSource> action)
        {
            return LantavoCommonToolsForLocalization.SingleOrFirstOrDefault(source, predicate, action);
        }

        /// <summary>
        /// Moves item to index (relative: index is an offset from its current position). An index
        /// out of range is clamped when clamp is true, else ArgumentOutOfRangeException is thrown.
        /// An ObservableCollection moves with one Move notification.
        /// </summary>
        public static void Move<T>(this IList<T> list, T item, int index, bool relative, bool clamp)
        {
            if (list == null) throw new ArgumentNullException("list");
            int oldIndex = list.IndexOf(item);
            if (oldIndex < 0) throw new ArgumentException("The item is not in the list.", "item");
            int newIndex = relative ? oldIndex + index : index;
            if (newIndex < 0 || newIndex >= list.Count)
            {
                if (!clamp) throw new ArgumentOutOfRangeException("index", newIndex, "The target index is out of range.");
                newIndex = Math.Max(0, Math.Min(list.Count - 1, newIndex));
            }
            if (newIndex == oldIndex) return;
            if (list is ObservableCollection<T> observable)
            {
                observable.Move(oldIndex, newIndex);
            }
            else
            {
                list.RemoveAt(oldIndex);
                list.Insert(newIndex, item);
            }
        }

        /// <summary>
        /// See LantavoCollectionExtensions.UpdateFrom.
        /// </summary>
        public static bool UpdateFrom<T>(IList<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Action<T, T> updater)
        {
            return LantavoCollectionExtensions.UpdateFrom(target, source, comparer, updater);
        }

        #endregion

        #region Server type

        /// <summary>
        /// True for the server types of working without a server (local, demo and scan-only
        /// standalone modes).
        /// </summary>
        public static bool IsOffline(this LantavoServerType serverType)
        {
            return serverType != LantavoServerType.None && serverType != LantavoServerType.Online;
        }

        /// <summary>
        /// True for the standalone scan-only modes, where no printer is available.
        /// </summary>
        public static bool IsOfflineWithoutPrint(this LantavoServerType serverType)
        {
            return serverType == LantavoServerType.ScanOnly || serverType == LantavoServerType.OfflineScanner;
        }

        #endregion

        #region Simple encryption of stored passwords

        private static readonly byte[] _simpleKey = SHA256.HashData(Encoding.UTF8.GetBytes("LantavoNewToolsPortable.SimpleEncrypt"));

        /// <summary>
        /// Reversible encryption for passwords kept in settings files (AES with a fixed key and
        /// a random IV; Base64 of IV + cipher text). Null or empty stays as it is.
        /// </summary>
        public static string SimpleEncrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return plainText;
            using (Aes aes = Aes.Create())
            {
                aes.Key = _simpleKey;
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// Reverses SimpleEncrypt; a text that is not such a cipher text gives an empty string.
        /// </summary>
        public static string SimpleDecrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return cipherText;
            try
            {
                byte[] data = Convert.FromBase64String(cipherText);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = _simpleKey;
                    byte[] iv = data.Take(16).ToArray();
                    byte[] plain = aes.DecryptCbc(data.Skip(16).ToArray(), iv);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Warning, ex, "Stored value could not be decrypted.");
                return string.Empty;
            }
        }

        #endregion
    }
}
