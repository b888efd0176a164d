using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace De.Lantavo.Common.Localization
{
  /// <summary>
  /// Provides some helper functionality along with some common aspects of our coding style.
  /// </summary>
  internal static class LantavoCommonToolsForLocalization
  {
    /// <summary>
    /// Malformed or null format strings never throw here; they come back as a readable "Invalid
    /// Format(...)" text instead.
    /// </summary>
    public static string GuardedFormat(IFormatProvider provider, string format, params object[] args)
    {
      try
      {
        return string.Format(provider, format, args);
      }
      catch (ArgumentNullException ex)
      {
        return InvalidFormat(ex, provider, format, args);
      }
      catch (FormatException ex)
      {
        return InvalidFormat(ex, provider, format, args);
      }
    }

    /// <summary>
    /// The result keeps the caller's format and arguments visible so a broken resource string can
    /// be diagnosed from the display.
    /// </summary>
    private static string InvalidFormat(Exception ex, IFormatProvider provider, string format, object[] args)
    {
      if (ex != null)
      {
        Trace(LantavoLocalizationTracingLevel.Error, "InvalidFormatException: {0} [{1}]", ex.Message, ex.GetType());
      }

      // Copy the args and add the format up front.
      var actArgs = args ?? new object[1];
      var fixArgs = new object[1 + actArgs.Length];
      // Braces are doubled so the original format text is printed literally instead of being
      // parsed again.
      fixArgs[0] = (format ?? string.Empty).Replace("{", "{{").Replace("}", "}}");
      Array.Copy(actArgs, 0, fixArgs, 1, actArgs.Length);

      // Construct a format string like: "Invalid Format(\"Value: {1}; {0}.\": 12, DateTime(...))".
      string invFormat = string.Empty;
      invFormat += "Invalid Format(";
      for (int i = 0; i < fixArgs.Length; ++i)
      {
        // Add the separator ahead of all but the first one.
        invFormat += i > 0 ? ", " : "";
        // Surround each arg by brackets and - if it is a string - by quotes.
        invFormat += fixArgs[i] is string ? "\"{" + i + "}\"" : "{" + i + "}";
      }
      invFormat += ")";
      // Combine the indices built before with the newly copied args.
      var invFixArgs = string.Format(provider, invFormat, fixArgs);

      return invFixArgs;
    }

    public static string InvariantGuardedFormat(string format, params object[] args)
    {
      return GuardedFormat(CultureInfo.InvariantCulture, format, args);
    }

    public static string InvariantFormat(string format, params object[] args)
    {
      return string.Format(CultureInfo.InvariantCulture, format, args);
    }

    public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs e) where TEventArgs : EventArgs
    {
      Raise(handler, h => h(sender, e));
    }

    public static void Raise(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
    {
      Raise(handler, h => h(sender, e));
    }

    /// <summary>
    /// Any handler exception is traced and swallowed, so raising an event never throws at the
    /// sender.
    /// </summary>
    private static void Raise<TEvent>(TEvent handler, Action<TEvent> raiseAction)
    {
      var localEvent = handler;
      if (localEvent != null)
      {
        // Here we support only one listener per event for now. Usually it is a certain property in one specific class.
        // NOTE: Multiple handlers will only work if they all in turn have try-catch blocks so no garbage is forwarded.
        try
        {
          raiseAction(localEvent);
        }
        catch (Exception ex)
        {
          Trace(LantavoLocalizationTracingLevel.Exception, ex, "An event handler threw an exception (Potential subsequent event handlers were not executed!)");
        }
      }
    }

    /// <summary> 
    /// Checks the specified flags enumeration value whether it has exactly one flag enabled.
    /// </summary>
    /// <param name="value">
    /// The flags enumeration value to check.
    /// </param>
    /// <returns>
    /// True, if exactly one flag is enabled.
    /// </returns>
    public static bool IsSingleFlag(this Enum value)
    {
      if (value == null) throw new ArgumentNullException("value");

      // Zero and values with several bits are not in the table, so they return false.
      return _SingleBitInt64s.Contains(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
    }

    private static readonly Action<LantavoLocalizationTracingLevel, Exception, string, object[]> TraceActionNoop =
      (LantavoLocalizationTracingLevel level, Exception exception, string issue, object[] parameters) => { };
    /// <summary> Defines the tracing action to be used for this library (optional). </summary>
    /// <param name="traceAction"> The tracing action which can be null (then nothing is traced). </param>
    public static void DefineTracing(Action<LantavoLocalizationTracingLevel, Exception, string, object[]> traceAction)
    {
      // Passing null restores the no-op, so _traceAction is never null.
      _traceAction = traceAction ?? TraceActionNoop;
    }

    private static Action<LantavoLocalizationTracingLevel, Exception, string, object[]> _traceAction = TraceActionNoop;

    /// <summary> Traces the specified message with the specified tracing level and optional parameters. </summary>
    /// <param name="tracingLevel"> The tracing level to be used. </param>
    /// <param name="issue"> The message to be traced (with an optional [C#] format facility). </param>
    /// <param name="parameters"> The optional parameters to be provided. </param>
    public static void Trace(LantavoLocalizationTracingLevel tracingLevel, string issue, params object[] parameters)
    {
      _traceAction(tracingLevel, null, issue, parameters);
    }

    /// <summary> Traces the specified message with the specified tracing level and optional parameters. </summary>
    /// <param name="tracingLevel"> The tracing level to be used. </param>
    /// <param name="exception"> The exception that caused the issue which is to be traced. </param>
    /// <param name="issue"> The message to be traced (with an optional [C#] format facility). </param>
    /// <param name="parameters"> The optional parameters to be provided. </param>
    public static void Trace(LantavoLocalizationTracingLevel tracingLevel, Exception exception, string issue, params object[] parameters)
    {
      _traceAction(tracingLevel, exception, issue, parameters);
    }

    /// <summary>
    /// Retrieves all the flags of the specified enum value that have only one enabled bit each.
    /// </summary>
    /// <param name="value">
    /// The flags enumeration value to retrieve the flags from.
    /// </param>
    /// <returns>
    /// An array of flags with one bit enabled per flag.
    /// </returns>
    public static Enum[] GetSingleFlags(this Enum value)
    {
      if (value == null) throw new ArgumentNullException("value");

      return Enum.GetValues(value.GetType())
              .Cast<Enum>()
              .Where(value.HasFlag)
              .Where(IsSingleFlag)
              .ToArray();
    }

    /// <summary>
    /// Covers bits 0 to 62; the sign bit is excluded, so a flag of long.MinValue is not counted as
    /// single.
    /// </summary>
    private static readonly Int64[] _SingleBitInt64s = Enumerable.Range(0, 63).Select(x => 1L << x).ToArray();

    public static TSource SingleOrFirstOrDefault<TSource>(
      this IEnumerable<TSource> source,
      Action<TSource> action
    )
    {
      return source.SingleOrFirstOrDefault((x => true), action);
    }

    /// <summary>
    /// Returns default on no match, the only match on one, and the first match on several, calling
    /// action for that case only.
    /// </summary>
    public static TSource SingleOrFirstOrDefault<TSource>(
      this IEnumerable<TSource> source,
      Func<TSource, bool> predicate,
      Action<TSource> action
    )
    {
      if (source == null) throw new ArgumentNullException("source");
      if (predicate == null) throw new ArgumentNullException("predicate");
      if (action == null) throw new ArgumentNullException("action");

      TSource result;
      try
      {
        result = source.SingleOrDefault(predicate);
      }
      catch (InvalidOperationException)
      {
        // SingleOrDefault throws only when more than one element matches, so First here always
        // finds an element.
        result = source.First(predicate);
        action(result);
      }

      return result;
    }
  }
}
