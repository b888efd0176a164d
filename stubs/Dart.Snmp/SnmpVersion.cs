// Stand-in for Dart.Snmp (commercial SNMP library, not served): protocol versions; only v1 is spoken.
namespace Dart.Snmp
{
    public enum SnmpVersion
    {
        Ver1 = 0
    }
}
