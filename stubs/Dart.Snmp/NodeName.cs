// Stand-in for Dart.Snmp (commercial SNMP library, not served): names of the standard MIB nodes
// the callers create variables for.
namespace Dart.Snmp
{
    public enum NodeName
    {
        SysDescription
    }
}
