// Stand-in for Dart.Snmp (commercial SNMP library, not served): the runtime licence call the
// callers make before creating a manager. The stand-in is not the licensed product: it keeps the
// text it is given and checks nothing.
namespace Dart.Snmp
{
    public static class License
    {
        internal static string Text { get; private set; }

        public static void Set(string license)
        {
            Text = license;
        }
    }
}
