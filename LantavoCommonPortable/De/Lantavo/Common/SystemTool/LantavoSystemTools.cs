using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace De.Lantavo.Common.SystemTool
{
    /// <summary>
    /// Shutting down this computer, as the server asks for it.
    /// </summary>
    public static class Win32Functions
    {
        /// <summary>
        /// Stops the Windows service (waiting up to <paramref name="timeoutMilliseconds"/>), then shuts
        /// the computer down.
        /// </summary>
        public static void ShutDown(string serviceName, int timeoutMilliseconds)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException("Shutting down the computer is supported on Windows only.");
            }

            using (var service = new ServiceController(serviceName))
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    LantavoTracer.TraceInfo("Stopping service {0} before the shutdown.", serviceName);
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                }
            }
            LantavoTracer.TraceWarning("Shutting down the computer.");
            Process.Start(new ProcessStartInfo("shutdown", "/s /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }
    }

    /// <summary>
    /// Restarting this computer, as an update that could not complete needs it.
    /// </summary>
    public static class LantavoNetworkInfo
    {
        public static void Reboot()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException("Restarting the computer is supported on Windows only.");
            }
            LantavoTracer.TraceWarning("Restarting the computer.");
            Process.Start(new ProcessStartInfo("shutdown", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }
    }
}
