/*
 * Builds the tracer's runtime setup. The constructor creates an output device for each type in a
 * fixed list whose "TraceDevice_<type>" setting holds parameters, and records the adjusted trace
 * file paths. It then fills TracerSetting, with app-settings keys taking precedence over the
 * optional JSON-style config. Beside that, it offers helpers that name a calling method from a
 * stack frame or MethodBase, report thread info, and append to or delete log files under one
 * shared lock. Static helpers write environment and unhandled-exception reports through
 * LantavoTracer. Devices are only created and configured here; Open is never called on them in
 * this class.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace De.Lantavo.Common
{

    /// <summary>
    /// All collections and settings are filled once, inside the constructor, and are not changed
    /// afterwards by any member shown.
    /// </summary>
    public class LantavoTracerCore: ILantavoTracerCore
    {

        /// <summary>
        /// Devices appear in the order of AVAILABLE_TRACE_DEVICES, because Initialize walks that
        /// array.
        /// </summary>
        public IReadOnlyList<ILantavoTracerOutputDevice> OutputDevices => _outputDevices;
        public IReadOnlyList<string> TraceFilePaths => _traceFilePaths;

        /// <summary>
        /// Holds one instance per configured device type, with its parameters already applied.
        /// </summary>
        private readonly List<ILantavoTracerOutputDevice> _outputDevices = new List<ILantavoTracerOutputDevice>();
        /// <summary>
        /// Receives every adjusted FILENAME value in the order it is parsed, so two file parameters
        /// give two entries.
        /// </summary>
        private readonly List<string> _traceFilePaths = new List<string>();
        /// <summary>
        /// Serializes AppendLogFile and DeleteLogFile within this instance only; other instances or
        /// processes touching the same file are not covered.
        /// </summary>
        private readonly object _syncLogFile = new object();

        /// <summary>
        /// Starts with the LantavoTracerSetting defaults (None, all flags false), which Initialize
        /// uses as the last fallback for each value.
        /// </summary>
        public LantavoTracerSetting TracerSetting {  get; } = new LantavoTracerSetting();

        /// <summary>
        /// fileNameAppendage is merged into each FILENAME parameter through
        /// LantavoTracer.GetAdjustedFileName.
        /// </summary>
        public LantavoTracerCore(string fileNameAppendage)
        {
            Initialize(fileNameAppendage);
        }
        /// <summary>
        /// The JSON-style config is consulted only where the app-settings value is empty or used as
        /// the default for it.
        /// </summary>
        public LantavoTracerCore(string fileNameAppendage, ILantavoSimpleReadonlyConfig appsettingsJsonConfig)
        {
            Initialize(fileNameAppendage, appsettingsJsonConfig);
        }

        /// <summary>
        /// Device discovery runs inside a catch-all, but the boolean settings below do not. A JSON
        /// value such as "yes" for Tracing makes bool.Parse throw out of the constructor.
        /// </summary>
        private void Initialize(string fileNameAppendage, ILantavoSimpleReadonlyConfig? appsettingsJsonConfig = null)
        {
            // added 2012.08.16: Tracer initialization

            AppSettingsReader appSettingsReader = new AppSettingsReader();

            // Possibly overwrite some settings with values from the config file.

            // Old logging configuration: Trace level, Tracing, DebugOutput
            // New logging configuration: Logging:TraceDevice_..., Logging:TraceLevels

            // Try to figure out the list of trace target devices.
            try
            {
                // Only types listed in AVAILABLE_TRACE_DEVICES are looked up.
                foreach (Type type in AVAILABLE_TRACE_DEVICES)
                {
                    // The attribute's AttributeUsage does not allow multiples, so each listed type
                    // yields at most one attribute here.
                    foreach (object objectAttribute in type.GetCustomAttributes(typeof(LantavoTracerOutputDeviceAttribute), true))
                    {
                        LantavoTracerOutputDeviceAttribute? attribute = objectAttribute as LantavoTracerOutputDeviceAttribute;
                        if (attribute != null)
                        {
                            // The key joins the prefix with the attribute's DeviceType, so the
                            // file device is looked up under TraceDevice_File.
                            string deviceTypeParametersSettingName = LantavoNewToolsPortable.InvariantGuardedFormat("TraceDevice_{0}", attribute.DeviceType);
                            // Trimming ';' turns a value of just ";" into empty, so no device is
                            // created. It also drops the empty segment after a trailing separator.
                            string? parametersSettingValue = LantavoNewTools.ReadNonEnumValue<string>(appSettingsReader, deviceTypeParametersSettingName, string.Empty).Trim(';');
                            // The JSON fallback key carries a "Logging:" prefix, e.g.
                            // "Logging:TraceDevice_Udp". Its value is not trimmed of ';'.
                            if (string.IsNullOrEmpty(parametersSettingValue) && appsettingsJsonConfig != null)
                            {
                                parametersSettingValue = appsettingsJsonConfig[$"Logging:{deviceTypeParametersSettingName}"] ?? string.Empty;
                            }
                            // A device type with no parameter text in either source gets no
                            // instance at all.
                            if (!string.IsNullOrEmpty(parametersSettingValue))
                            {
                                // Needs a public parameterless constructor. Any exception here, or
                                // from SetParameter, ends the whole loop in the outer catch, so
                                // later device types are skipped too.
                                ILantavoTracerOutputDevice device = (ILantavoTracerOutputDevice)Activator.CreateInstance(type);
                                // Device parameters: sequence of name=value pairs, separated by ';'
                                foreach (string parameterAssignment in parametersSettingValue.Split(';'))
                                {
                                    // Only exact name=value pairs are applied.
                                    // "FileName=trace.log;MaxFileSize=1000000" gives two pairs,
                                    // while a segment without '=' or with a second '=' in its
                                    // value is ignored.
                                    string[] nameAndValue = parameterAssignment.Split('=');
                                    if (nameAndValue.Length == 2)
                                    {
                                        // If file stream, adjust file name
                                        if (nameAndValue[0].ToUpperInvariant().Equals("FILENAME"))
                                        {
                                            // The adjusted name replaces the raw value before
                                            // SetParameter, so the device and TraceFilePaths see
                                            // the same path. The name check ignores case.
                                            nameAndValue[1] = LantavoTracer.GetAdjustedFileName(nameAndValue[1], fileNameAppendage);
                                            _traceFilePaths.Add(nameAndValue[1]);
                                        }

                                        // Names go through as written; each device upper-cases
                                        // them itself and ignores names it does not know.
                                        device.SetParameter(nameAndValue[0], nameAndValue[1]);
                                    }
                                }
                                // Added only after all of its parameters have been applied.
                                _outputDevices.Add(device);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Parse level.
            LantavoTraceLevels levelFromConfig;
            // TraceLevels is read from JSON only. A missing key gives an empty string, which
            // Enum.Parse rejects, so the level falls back to None. Matching ignores case, and
            // comma-separated names combine. A parsed level above zero becomes the default for the
            // app-settings "TraceLevels" key; otherwise the existing TracerSetting value is the
            // default.
            try
            {
                levelFromConfig =
                    (LantavoTraceLevels)Enum.Parse(typeof(LantavoTraceLevels), appsettingsJsonConfig?["Logging:TraceLevels"] ?? string.Empty, true);
            }
            catch
            {
                levelFromConfig = LantavoTraceLevels.None;
            }
            // local settings override config
            TracerSetting.TraceLevels = LantavoNewTools.ReadEnumValue<LantavoTraceLevels>(appSettingsReader, "TraceLevels", levelFromConfig > 0 ? levelFromConfig : TracerSetting.TraceLevels);

            {
                // Only Tracing is read under the "Logging:" section. The JSON value is just the
                // default passed in, so an app-settings "Tracing" entry still wins.
                string? tracingSettingValue = appsettingsJsonConfig?["Logging:Tracing"];
                TracerSetting.Tracing = LantavoNewTools.ReadNonEnumValue<bool>(
                    appSettingsReader,
                    "Tracing",
                    tracingSettingValue != null
                        ? bool.Parse(tracingSettingValue)
                        : TracerSetting.Tracing
                );
            }

            {
                // DebugOutput, DirectFlush and CountCalls are read at the root of the JSON config,
                // without the "Logging:" prefix.
                string? debugOutputSettingValue = appsettingsJsonConfig?["DebugOutput"];
                TracerSetting.DebugOutput = LantavoNewTools.ReadNonEnumValue<bool>(
                    appSettingsReader,
                    "DebugOutput",
                        debugOutputSettingValue != null
                        ? bool.Parse(debugOutputSettingValue)
                            : TracerSetting.DebugOutput
                    );
            }

            {
                string? directFlushSettingValue = appsettingsJsonConfig?["DirectFlush"];
                TracerSetting.DirectFlush = LantavoNewTools.ReadNonEnumValue<bool>(
                    appSettingsReader,
                    "DirectFlush",
                        directFlushSettingValue != null
                            ? bool.Parse(directFlushSettingValue)
                            : TracerSetting.DirectFlush
                    );
            }

            {
                string? countCallsSettingValue = appsettingsJsonConfig?["CountCalls"];
                TracerSetting.CountCalls = LantavoNewTools.ReadNonEnumValue<bool>(
                    appSettingsReader,
                    "CountCalls", 
                    countCallsSettingValue != null
                        ? bool.Parse(countCallsSettingValue)
                        : TracerSetting.CountCalls
                    );
            }

        }

        /// <summary>
        /// Frame 0 is this method, hence the added 1: skipFrames 0 names the direct caller, and 1
        /// names the caller's caller. An index past the stack end makes GetFrame return null, which
        /// ends in the catch below.
        /// </summary>
        public String DetermineSourceFromStackFrame(int skipFrames)
        {
            try
            {
                int skip = 1 + skipFrames;
                StackTrace stackTrace = new StackTrace();
                MethodBase targetMethod = stackTrace.GetFrame(skip).GetMethod();
                return DetermineSourceFromMethodBase(targetMethod, false);
            }
            catch (Exception exc)
            {
                // Failures come back as text in the result instead of being thrown.
                return LantavoTracer.Format("<error while determining source from stack frame: {0}>", LantavoNewToolsPortable.MessageAndType(exc));
            }
        }

        /// <summary>
        /// The result has the form Type.Method(flag). A constructor of a non-serializable class Foo
        /// gives "Foo.Constructor(N)", and withFullName adds the namespace to the type.
        /// </summary>
        public String DetermineSourceFromMethodBase(MethodBase methodBase, bool withFullName)
        {
            if (methodBase == null)
            {
                return "<error: MethodBase is null.>";
            }
            else
            {
                String methodName = methodBase.IsConstructor ? "Constructor" : methodBase.Name;

                String typeName;
                char serializationFlag; // X=error, N=Not serializable, S=Serializable
                // ReflectedType can be null for a method that belongs to no type, which yields the
                // 'X' flag.
                if (methodBase.ReflectedType == null)
                {
                    typeName = "<error: ReflectedType is null.>";
                    serializationFlag = 'X';
                }
                else
                {
                    typeName = withFullName ? methodBase.ReflectedType.FullName : methodBase.ReflectedType.Name;
                    serializationFlag = methodBase.ReflectedType.IsSerializable ? 'S' : 'N';
                }

                return LantavoTracer.Format("{0}.{1}({2})", typeName, methodName, serializationFlag);
            }
        }

        /// <summary>
        /// The thread name is null for a thread that was never named.
        /// </summary>
        public Tuple<int,String>? DetermineCurrentThreadInfo()
        {
            Thread currentThread = Thread.CurrentThread;
            if (currentThread != null)
            {
                return new Tuple<int, string>(currentThread.ManagedThreadId, currentThread.Name);
            }
            return null;
        }

        /// <summary>
        /// Extract stackTrace only (not the "exception info"), using built-in object. Note: Both seem to use the same StackTrace object as data.
        /// </summary>
        public string StackTrace => Environment.StackTrace;

        /// <summary>
        /// Only these types are searched for device attributes. A new device needs both an entry
        /// here and a LantavoTracerOutputDevice attribute.
        /// </summary>
        private static readonly Type[] AVAILABLE_TRACE_DEVICES = new Type[] { typeof(LantavoTracerFileOutputDevice), typeof(LantavoTracerTcpOutputDevice), typeof(LantavoTracerUdpOutputDevice) };


        /// <summary>
        /// Simplistic methods for creaing, writing and deleteing log files. No trace devices needed..
        /// </summary>
        public void AppendLogFile(string logFilePath, params string[] contents)
        {
            lock (_syncLogFile)
            {
#pragma warning disable CA1031 // Do not catch general exception types
                try
                {
                    // Each content entry becomes one line, and the file is created if missing. Any
                    // failure is swallowed, so the log file cannot disturb the caller.
                    File.AppendAllLines(logFilePath, contents);
                }
                catch
                {
                }
#pragma warning restore CA1031 // Do not catch general exception types
            }
        }

        public void DeleteLogFile(string logFilePath, bool backup)
        {
            lock (_syncLogFile)
            {
                // With backup, the file is first moved to a name stamped with its last write time;
                // if that move fails, the delete below removes the content anyway.
                if (backup && File.Exists(logFilePath))
                {
                    // (2012.09.19, 1.2.5.0) Implement historization also for log file archive.
#pragma warning disable CA1031 // Do not catch general exception types
                    try
                    {
                        // This behaviour is copied from LantavoTracerFileOutputDevice.
                        String historyFile = LantavoTracerFileOutputDevice.GetHistoryFileName(logFilePath);
                        // The history name comes from the file's last write time, stepped forward
                        // a second at a time until unused.
                        File.Move(logFilePath, historyFile);
                    }
                    catch
                    {
                        // Ignore, forget old log file
                    }
#pragma warning restore CA1031 // Do not catch general exception types
                }

                // 2009.05.12, 1.5.3
                // Old behaviour was:
                // Delete only if file is empty, to retain a possible error report.
                // This causes much confusion for new customers ("2 files!").
                // Of course, there is still the underlying LantavoTracer call to generate the "compact error report."
                // 2012.09.21
                // Old behaviour: Leave file if it is not empty (to be used as starting point for another try).
                // As of 2012.09.21: Always remove. Perform logging/tracing before calling this method (and throwing an exception) if we want to keep that information.
#pragma warning disable CA1031 // Do not catch general exception types
                try
                {
                    // After a successful move the file no longer exists, and File.Delete does not
                    // throw for a missing file, so this is then a no-op.
                    File.Delete(logFilePath);
                }
                catch 
                {
                }
#pragma warning restore CA1031 // Do not catch general exception types

            }
        }

        /// <summary>
        /// A null exception returns before anything is traced. Otherwise a warning and then the
        /// exception go through LantavoTracer.
        /// </summary>
        public static void MainException(Exception? ex)
        {
            // Post Exception Mortem
            if (ex == null) return;
            
            LantavoTracer.TraceWarning("Unhandled exception in main method!", Array.Empty<object>());
            LantavoTracer.TraceException(ex);

            String? productName = null;
            String[]? supporting = null;

            CultureInfo culture = CultureInfo.InvariantCulture;
            String linePrefix = "   ";

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(culture, "Unhandled exception in main method!");
            sb.AppendLine();

            if (productName != null)
            {
                sb.AppendLine();
                sb.AppendFormat(culture, "Affected application:");
                sb.AppendLine();
                sb.AppendFormat(culture, "{0}{1}", linePrefix, productName);
                sb.AppendLine();
            }
            if (supporting != null && supporting.Length > 0)
            {
                sb.AppendLine();
                sb.AppendFormat(culture, "Please contact:");
                sb.AppendLine();
                foreach (String line in supporting)
                {
                    sb.AppendFormat(culture, "{0}{1}", linePrefix, line);
                    sb.AppendLine();
                }
            }
        }


        /// <summary>
        /// A null assembly passes null for the name and version fields. The tick count wraps to
        /// negative after about 24.9 days of uptime. 90061000 ms is shown as 1:1:01:01, i.e. one
        /// day, one hour, one minute and one second. GetTotalMemory(true) forces a garbage
        /// collection before measuring.
        /// </summary>
        public static void TraceEnvironment(LantavoTraceLevels level, Assembly? assembly)
        {
            AssemblyName? name = assembly?.GetName();

            int tickCount = Environment.TickCount;
            LantavoTracer.Trace(1, level, new string[]
            {
                "******************************************",
                LantavoTracer.Format(@" ENVIRONMENT           {0:F}", DateTime.Now),
                "******************************************",
                LantavoTracer.Format(@" Tick count:           {0}   (= {1:g})", tickCount, TimeSpan.FromMilliseconds((double) tickCount)),
                LantavoTracer.Format(@" Current directory:    {0}", Environment.CurrentDirectory),
                LantavoTracer.Format(@" Machine name:         {0}", Environment.MachineName),
                LantavoTracer.Format(@" OS Version:           {0}", Environment.OSVersion),
                LantavoTracer.Format(@" Processor count:      {0}", Environment.ProcessorCount),
                LantavoTracer.Format(@" User name:            {0}", Environment.UserName),
                LantavoTracer.Format(@" User domain name:     {0}", Environment.UserDomainName),
                LantavoTracer.Format(@" Interactive mode:     {0}", Environment.UserInteractive),
                LantavoTracer.Format(@" CLR version:          {0}", Environment.Version),
                LantavoTracer.Format(@" Working set:          {0}", Environment.WorkingSet),
                LantavoTracer.Format(@" TMP:                  {0}", Environment.GetEnvironmentVariable("TMP")),
                LantavoTracer.Format(@" TEMP:                 {0}", Environment.GetEnvironmentVariable("TEMP")),
                LantavoTracer.Format(@" Memory:               {0}", GC.GetTotalMemory(true)),
                LantavoTracer.Format(@" Assembly Name:        {0}", name?.Name),
                LantavoTracer.Format(@" Assembly Version:     {0}", name?.Version),
                LantavoTracer.Format(@" Process Id:           {0}", System.Diagnostics.Process.GetCurrentProcess().Id),
                "******************************************",
            });
        }

    }
}
