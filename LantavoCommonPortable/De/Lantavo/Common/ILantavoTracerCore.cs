using System;
using System.Collections.Generic;
using System.Reflection;

namespace De.Lantavo.Common
{
    /// <summary>
    /// What LantavoTracer needs from its core: the configured devices and settings, and the source
    /// and thread of a trace call.
    /// </summary>
    public interface ILantavoTracerCore
    {
        IReadOnlyList<ILantavoTracerOutputDevice> OutputDevices { get; }
        IReadOnlyList<string> TraceFilePaths { get; }
        LantavoTracerSetting TracerSetting { get; }
        String DetermineSourceFromStackFrame(int skipFrames);
        String DetermineSourceFromMethodBase(MethodBase methodBase, bool withFullName);
        Tuple<int, String> DetermineCurrentThreadInfo();
        string StackTrace { get; }
        void AppendLogFile(string logFilePath, params string[] contents);
        void DeleteLogFile(string logFilePath, bool backup);
    }
}
