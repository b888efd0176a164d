/*
 * Extension-method wrappers that let a format string or an exception trigger the tracer directly.
 * Each wrapper either calls LantavoTracer.Trace with a fixed level or forwards to the matching
 * static method, so level filtering and formatting stay in LantavoTracer.
 */
using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Extension forms of the LantavoTracer calls: "format".TraceInfo(args), ex.TraceException().
    /// The source named in the line is the caller of these methods.
    /// </summary>
    public static class LantavoTracerExtensions
    {
        public static void TraceInfo(this string format, params object[] args)
        {
            // Passes 1, as LantavoTracer.TraceInfo does, so this wrapper sits at the same stack
            // depth and the caller's frame is the one named; a disabled level returns before any
            // formatting.
            LantavoTracer.Trace(1, LantavoTraceLevels.Info, format, args);
        }

        public static void TraceWarning(this string format, params object[] args)
        {
            LantavoTracer.Trace(1, LantavoTraceLevels.Warning, format, args);
        }

        public static void TraceError(this string format, params object[] args)
        {
            LantavoTracer.Trace(1, LantavoTraceLevels.Error, format, args);
        }

        public static void TraceDebug(this string format, params object[] args)
        {
            LantavoTracer.Trace(1, LantavoTraceLevels.Debug, format, args);
        }

        public static void TraceThisCannotHappen(this string format, params object[] args)
        {
            // Writes an Error line starting with "This cannot happen:" followed by the current
            // stack trace.
            LantavoTracer.TraceThisCannotHappen(format, args);
        }

        public static void TraceException(this Exception exception)
        {
            // Full exception text at Error level, split into one trace line per row.
            LantavoTracer.TraceException(exception);
        }

        public static void TraceException(this Exception exception, string format, params object[] args)
        {
            LantavoTracer.TraceException(exception, format, args);
        }

        public static void TraceExceptionMessageAndType(this Exception exception)
        {
            // Message and type only, with no stack trace.
            LantavoTracer.TraceExceptionMessageAndType(exception);
        }

        public static void TraceExceptionMessageAndType(this Exception exception, string format, params object[] args)
        {
            LantavoTracer.TraceExceptionMessageAndType(exception, format, args);
        }
    }
}
