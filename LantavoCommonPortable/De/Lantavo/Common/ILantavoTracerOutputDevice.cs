using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// A target of trace lines (file, TCP, UDP), set up by name=value parameters from the config.
    /// </summary>
    public interface ILantavoTracerOutputDevice
    {
        string Name { get; }
        void Open();
        void Close();
        bool IsWritable();
        void WriteTrace(string trace);
        void Update();
        void Flush();
        String[] GetAvailableParameters();
        void SetParameter(string name, object value);
    }
}
