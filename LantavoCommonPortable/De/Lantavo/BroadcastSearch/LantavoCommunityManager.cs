/*
 * Pairs the shared Dart.Snmp.Manager with the community string a search uses for its queries;
 * DiscoverAgents reads the community from here. Both values are checked in the constructor and
 * never change afterwards.
 */
using System;
using System.Globalization;

namespace De.Lantavo.BroadcastSearch
{
	internal sealed class LantavoCommunityManager
	{
		#region Public Constructors

		public LantavoCommunityManager(Dart.Snmp.Manager snmpManager, string snmpCommunity)
		{
			// Checking null first gives null an ArgumentNullException instead of the blank-string
			// ArgumentException.
			if (snmpCommunity == null)
			{
				throw new ArgumentNullException("snmpCommunity");
			}

			if (string.IsNullOrWhiteSpace(snmpCommunity))
			{
				throw new ArgumentException("Unsupported community string!", "snmpCommunity");
			}

			this.SnmpManager = snmpManager ?? throw new ArgumentNullException("snmpManager");
			this.SnmpCommunity = snmpCommunity;
		}

		#endregion Public Constructors

		#region Public Properties

		public Dart.Snmp.Manager SnmpManager
		{
			get;
		}

		public string SnmpCommunity
		{
			get;
		}

		#endregion Public Properties

		#region Public Methods

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "SnmpCommunity={0}, SnmpManager={1}", this.SnmpCommunity, this.SnmpManager);
		}

		#endregion Public Methods
	}
}
