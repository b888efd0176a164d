/*
 * Holds constants for SNMP lookups: dotted OIDs for standard and vendor objects, plus identifying
 * names and a number. RootOid, KipSessionSalt and KipInformationTable all begin with 1.3.6.1.4.1
 * followed by IanaNumber.
 */
namespace De.Lantavo.BroadcastSearch
{
    /// <summary>
    /// Class contains tools to work with KIP OID.
    /// </summary>
    public static class LantavoKipOidHelper
    {
        public const string Kip = "KIP";

        public const string Katsuragawa = "Katsuragawa Electric CO., LTD.";
        
        public const int IanaNumber = 21687;

        // KIP OID
        public const string RootOid = "1.3.6.1.4.1.21687.1";

        // The SNMP EngineID of the agent
        public const string SnmpEngineId = "1.3.6.1.6.3.10.2.1.1.0";
        
        public const string PpmPrinterIeee1284DeviceId = "1.3.6.1.4.1.2699.1.2.1.2.1.1.3.1";
        
        public const string PpmPrinterName = "1.3.6.1.4.1.2699.1.2.1.2.1.1.2.1";

        public const string PrtMarkerProcessColorants = "1.3.6.1.2.1.43.10.2.1.6.1.1";
        
        public const string IfPhysAddress = "1.3.6.1.2.1.2.2.1.6.1";
        
        public const string KipSessionSalt = "1.3.6.1.4.1.21687.1.1.1.3.1";
        
        /// <summary>
        /// Read as a table by LantavoSnmpHelper.CheckAndGetSoftwareVersion, which treats column 1
        /// as a name and column 2 as its value.
        /// </summary>
        public const string KipInformationTable = "1.3.6.1.4.1.21687.1.1.1.13.1";
    }
}
