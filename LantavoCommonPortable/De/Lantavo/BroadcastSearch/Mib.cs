namespace De.Lantavo.BroadcastSearch
{
	/// <summary>
	/// The MIB nodes that discovery reads, imported into a manager's MIB so that received values
	/// are named and formatted by their syntax.
	/// </summary>
	internal static class Mib
	{
		public static void Import(Dart.Snmp.MibNodes mib)
		{
			mib.Add(LantavoKipOidHelper.SnmpEngineId.Substring(0, LantavoKipOidHelper.SnmpEngineId.Length - 2), "snmpEngineID", "OCTET STRING");
			mib.Add("1.3.6.1.4.1.2699.1.2.1.2.1.1.3", "ppmPrinterIEEE1284DeviceId", "DisplayString");
			mib.Add("1.3.6.1.4.1.2699.1.2.1.2.1.1.2", "ppmPrinterName", "DisplayString");
			mib.Add("1.3.6.1.2.1.43.10.2.1.6", "prtMarkerProcessColorants", "INTEGER");
			mib.Add("1.3.6.1.2.1.2.2.1.6", "ifPhysAddress", "PhysAddress");
			mib.Add("1.3.6.1.4.1.21687.1.1.1.3", "kipSessionSalt", "OCTET STRING");
			mib.Add(LantavoKipOidHelper.KipInformationTable + ".1", "kipInformationIndex", "INTEGER");
			mib.Add(LantavoKipOidHelper.KipInformationTable + ".2", "kipInformationName", "DisplayString");
			mib.Add(LantavoKipOidHelper.KipInformationTable + ".3", "kipInformationValue", "DisplayString");
		}
	}
}
