using System;
using System.Reflection;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The version of the running program, read from an assembly.
    /// </summary>
    public sealed class LantavoProgramVersionInfo
    {
        public LantavoProgramVersionInfo(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            Version = assembly.GetName().Version ?? new Version(0, 0, 0, 0);
        }

        public Version Version { get; }

        public override string ToString() => Version.ToString();
    }
}
