using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Static tracing facade. Lines go to the output devices of the core given to Initialize
    /// (normally a LantavoTracerCore built from the config); before that, or with Tracing off, or
    /// when the line's level shares no bit with the configured TraceLevels, nothing is written.
    /// A line reads "timestamp [Level] [thread] Source: text".
    /// </summary>
    public static class LantavoTracer
    {
        private static readonly object _sync = new object();
        private static ILantavoTracerCore _core;

        /// <summary>
        /// The core in use, or null before Initialize.
        /// </summary>
        public static ILantavoTracerCore Core
        {
            get { return _core; }
        }

        /// <summary>
        /// Builds a LantavoTracerCore from the app settings and the given JSON-style config and
        /// uses it; fileNameAppendage goes into every FILENAME (see GetAdjustedFileName).
        /// </summary>
        public static ILantavoTracerCore Initialize(string fileNameAppendage, ILantavoSimpleReadonlyConfig appsettingsJsonConfig = null)
        {
            ILantavoTracerCore core = appsettingsJsonConfig == null
                ? new LantavoTracerCore(fileNameAppendage)
                : new LantavoTracerCore(fileNameAppendage, appsettingsJsonConfig);
            Initialize(core);
            return core;
        }

        /// <summary>
        /// Uses the given core; a core used before is closed first. Devices are opened on first
        /// write.
        /// </summary>
        public static void Initialize(ILantavoTracerCore core)
        {
            lock (_sync)
            {
                CloseDevices(_core);
                _core = core;
            }
        }

        /// <summary>
        /// Flushes and closes all devices and stops tracing.
        /// </summary>
        public static void Shutdown()
        {
            lock (_sync)
            {
                CloseDevices(_core);
                _core = null;
            }
        }

        /// <summary>
        /// Flushes all writable devices.
        /// </summary>
        public static void Flush()
        {
            lock (_sync)
            {
                if (_core == null) return;
                foreach (ILantavoTracerOutputDevice device in _core.OutputDevices)
                {
                    if (device.IsWritable())
                    {
                        ExecuteDeviceAction(device.Name, device.Flush, "Flush", nameof(Flush));
                    }
                }
            }
        }

        /// <summary>
        /// True when a line of this level would be written.
        /// </summary>
        public static bool IsEnabled(LantavoTraceLevels level)
        {
            ILantavoTracerCore core = _core;
            return core != null && core.TracerSetting.Tracing && (core.TracerSetting.TraceLevels & level) != 0;
        }

        #region Formatting

        /// <summary>
        /// Invariant formatting that never throws (a bad format gives a readable text instead).
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format ?? string.Empty;
            }
            return LantavoNewToolsPortable.InvariantGuardedFormat(format, args);
        }

        /// <summary>
        /// Inserts "_appendage" before the extension: "C:\log\trace.log" + "app" gives
        /// "C:\log\trace_app.log". An empty appendage leaves the name as it is.
        /// </summary>
        public static string GetAdjustedFileName(string fileName, string appendage)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(appendage))
            {
                return fileName;
            }
            string directory = Path.GetDirectoryName(fileName);
            string name = Path.GetFileNameWithoutExtension(fileName) + "_" + appendage + Path.GetExtension(fileName);
            return string.IsNullOrEmpty(directory) ? name : Path.Combine(directory, name);
        }

        #endregion

        #region Trace methods

        public static void Trace(int skipFrames, LantavoTraceLevels level, string[] lines)
        {
            if (!IsEnabled(level)) return;
            WriteLines(skipFrames + 1, level, lines ?? new string[0]);
        }

        public static void Trace(int skipFrames, LantavoTraceLevels level, string format, params object[] args)
        {
            if (!IsEnabled(level)) return;
            WriteLines(skipFrames + 1, level, new[] { Format(format, args) });
        }

        public static void TraceInfo(string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Info, format, args);
        }

        public static void TraceWarning(string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Warning, format, args);
        }

        public static void TraceError(string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Error, format, args);
        }

        public static void TraceDebug(string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Debug, format, args);
        }

        /// <summary>
        /// For branches the code believes unreachable; traced as error with the stack trace.
        /// </summary>
        public static void TraceThisCannotHappen(string format, params object[] args)
        {
            if (!IsEnabled(LantavoTraceLevels.Error)) return;
            List<string> lines = new List<string> { "This cannot happen: " + Format(format, args) };
            lines.AddRange(SplitToLines(Environment.StackTrace));
            WriteLines(1, LantavoTraceLevels.Error, lines.ToArray());
        }

        /// <summary>
        /// Entry and exit of a method, at level EntryExit.
        /// </summary>
        public static void TraceEntry(string format = null, params object[] args)
        {
            Trace(1, LantavoTraceLevels.EntryExit, "Entry " + Format(format, args));
        }

        public static void TraceExit(string format = null, params object[] args)
        {
            Trace(1, LantavoTraceLevels.EntryExit, "Exit " + Format(format, args));
        }

        public static void TraceException(Exception exception)
        {
            TraceExceptionCore(1, LantavoTraceLevels.Error, exception, true, null, null);
        }

        /// <summary>
        /// An error told as text only (no exception object at hand).
        /// </summary>
        public static void TraceException(string format, params object[] args)
        {
            TraceExceptionCore(1, LantavoTraceLevels.Error, null, false, format, args);
        }

        public static void TraceException(Exception exception, string format, params object[] args)
        {
            TraceExceptionCore(1, LantavoTraceLevels.Error, exception, true, format, args);
        }

        public static void TraceException(LantavoTraceLevels level, Exception exception)
        {
            TraceExceptionCore(1, level, exception, true, null, null);
        }

        public static void TraceException(LantavoTraceLevels level, Exception exception, string format, params object[] args)
        {
            TraceExceptionCore(1, level, exception, true, format, args);
        }

        /// <summary>
        /// Short form: message and exception type only, no stack trace.
        /// </summary>
        public static void TraceExceptionMessageAndType(Exception exception)
        {
            TraceExceptionCore(1, LantavoTraceLevels.Error, exception, false, null, null);
        }

        public static void TraceExceptionMessageAndType(Exception exception, string format, params object[] args)
        {
            TraceExceptionCore(1, LantavoTraceLevels.Error, exception, false, format, args);
        }

        public static void TraceExceptionMessageAndType(LantavoTraceLevels level, Exception exception)
        {
            TraceExceptionCore(1, level, exception, false, null, null);
        }

        public static void TraceExceptionMessageAndType(LantavoTraceLevels level, Exception exception, string format, params object[] args)
        {
            TraceExceptionCore(1, level, exception, false, format, args);
        }

        /// <summary>
        /// An exception of the expected type TCaught (e.g. a cancellation) is only a warning
        /// (message and type); any other is traced in full as error.
        /// </summary>
        public static void TraceExceptionOrCaughtWarning<TCaught>(Exception exception) where TCaught : Exception
        {
            TraceExceptionOrWarning<TCaught>(exception, false, true, null);
        }

        /// <summary>
        /// As TraceExceptionOrCaughtWarning; warningWithDetails traces the warning with stack trace,
        /// exceptionWithDetails the error with stack trace.
        /// </summary>
        public static void TraceExceptionOrWarning<TCaught>(Exception exception, bool warningWithDetails, bool exceptionWithDetails, string format, params object[] args) where TCaught : Exception
        {
            if (exception is TCaught)
            {
                TraceExceptionCore(1, LantavoTraceLevels.Warning, exception, warningWithDetails, format, args);
            }
            else
            {
                TraceExceptionCore(1, LantavoTraceLevels.Error, exception, exceptionWithDetails, format, args);
            }
        }

        private static void TraceExceptionCore(int skipFrames, LantavoTraceLevels level, Exception exception, bool withDetails, string format, object[] args)
        {
            if (!IsEnabled(level)) return;
            List<string> lines = new List<string>();
            if (format != null)
            {
                lines.Add(Format(format, args));
            }
            if (exception == null)
            {
                if (format == null) lines.Add("<exception is null>");
            }
            else if (withDetails)
            {
                lines.AddRange(SplitToLines(exception.ToString()));
            }
            else
            {
                lines.Add(LantavoNewToolsPortable.MessageAndType(exception));
            }
            WriteLines(skipFrames + 1, level, lines.ToArray());
        }

        #endregion

        #region Devices

        /// <summary>
        /// Runs a device action; a failure is reported to the debug output only (tracing it
        /// would write to the failing device again).
        /// </summary>
        public static bool ExecuteDeviceAction(string deviceName, Action action, string description, string methodName)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(Format("LantavoTracer device '{0}' failed in {1} ({2}): {3}", deviceName, methodName, description, LantavoNewToolsPortable.MessageAndType(ex)));
                return false;
            }
        }

        private static void WriteLines(int skipFrames, LantavoTraceLevels level, string[] lines)
        {
            ILantavoTracerCore core = _core;
            if (core == null) return;

            string source = core.DetermineSourceFromStackFrame(skipFrames + 1);
            Tuple<int, string> thread = core.DetermineCurrentThreadInfo();
            string prefix = Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}{3}] {4}: ",
                DateTime.Now, level, thread?.Item1, string.IsNullOrEmpty(thread?.Item2) ? string.Empty : " " + thread.Item2, source);

            lock (_sync)
            {
                if (!ReferenceEquals(core, _core)) return;
                foreach (ILantavoTracerOutputDevice device in core.OutputDevices)
                {
                    if (!device.IsWritable())
                    {
                        ExecuteDeviceAction(device.Name, device.Open, "Open", nameof(WriteLines));
                        if (!device.IsWritable()) continue;
                    }
                    ExecuteDeviceAction(device.Name, () =>
                    {
                        foreach (string line in lines)
                        {
                            device.WriteTrace(prefix + line);
                        }
                        device.Update();
                        if (core.TracerSetting.DirectFlush && device.IsWritable())
                        {
                            device.Flush();
                        }
                    }, "Write", nameof(WriteLines));
                }
                if (core.TracerSetting.DebugOutput)
                {
                    foreach (string line in lines)
                    {
                        System.Diagnostics.Debug.WriteLine(prefix + line);
                    }
                }
            }
        }

        private static void CloseDevices(ILantavoTracerCore core)
        {
            if (core == null) return;
            foreach (ILantavoTracerOutputDevice device in core.OutputDevices)
            {
                if (device.IsWritable())
                {
                    ExecuteDeviceAction(device.Name, device.Flush, "Flush", nameof(CloseDevices));
                }
                ExecuteDeviceAction(device.Name, device.Close, "Close", nameof(CloseDevices));
            }
        }

        private static string[] SplitToLines(string text)
        {
            return (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
        }

        #endregion
    }
}
