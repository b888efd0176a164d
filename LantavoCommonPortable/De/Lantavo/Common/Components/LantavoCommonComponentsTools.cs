/*
 * Holds one shared constant, a fixed name string beginning with the Windows Global\ prefix.
 */
using System.Xml.Serialization;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    public static class LantavoCommonComponentsTools
    {
        public const string StandaloneMutexName = "Global\\LantavoOfflineServer(Standalone)";
    }
}
