using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Attribute for trace output device.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class LantavoTracerOutputDeviceAttribute : Attribute
    {
        /// <summary>
        /// Gets trace type.
        /// </summary>
        public String DeviceType { get; private set; }

        /// <summary>
        /// Instance creation.
        /// </summary>
        /// <param name="deviceType">Device type.</param>
        public LantavoTracerOutputDeviceAttribute(String deviceType)
        {
            // The value becomes part of the setting key: "File" is read from "TraceDevice_File".
            DeviceType= deviceType;
        }
    }
}
