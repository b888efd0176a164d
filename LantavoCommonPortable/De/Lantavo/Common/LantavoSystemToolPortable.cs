using System.Runtime.InteropServices;

using Microsoft.Win32;

namespace De.Lantavo.Common
{
    /// <summary>
    /// System access that only exists on some platforms.
    /// </summary>
    public static class LantavoSystemToolPortable
    {
        public static class LantavoRegistry
        {
            /// <summary>
            /// Opens a key below HKEY_LOCAL_MACHINE for reading; null if it does not exist or the
            /// platform has no registry.
            /// </summary>
            public static RegistryKey GetLocalMachineRegistryKey(string subKey)
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return null;
                }
                return Registry.LocalMachine.OpenSubKey(subKey, false);
            }
        }
    }
}
