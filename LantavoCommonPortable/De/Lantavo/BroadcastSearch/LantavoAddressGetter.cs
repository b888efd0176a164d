/*
 * Discovers SNMP agents on the local networks and resolves host names and addresses for them.
 * FindAgentsAsync runs DoFindAgents on a task. DoFindAgents gets one broadcast or multicast target
 * per up adapter address from FindBroadcasts and gives each target a LantavoCommunityManager that
 * wraps one shared Dart.Snmp.Manager. It then joins the targets' search threads and gathers their
 * agents. DiscoverAgents sends the mandatory-nodes query to one address and turns each matching
 * response into a LantavoKipAgent through CreateAgent; FindAgent does the same for a single host
 * with the shorter query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.BroadcastSearch
{
	public static class LantavoAddressGetter
	{
		#region Private Fields

		/// <summary>
		/// Makes concurrent DiscoverAgents calls send and read their queries one at a time.
		/// </summary>
		private static readonly object _lockObject;

		#endregion Private Fields

		#region Static Constructor

		/// <summary>
		/// The runtime runs this once, before the class is first used, so the library license is
		/// set before any Dart.Snmp.Manager here is created.
		/// </summary>
		static LantavoAddressGetter()
		{
			_lockObject = new object();
			Dart.Snmp.License.Set("ExtendedRuntime:LICENSE_KEY_PLACEHOLDER");
		}

		#endregion Static Constructor

		#region Public Methods

		/// <summary>
		/// Returns the first IPv4 entry from DNS as text. A host with only IPv6 entries, or any
		/// failure, yields null once the exception is traced.
		/// </summary>
		public static string GetFirstIpAddress(string hostNameOrAddress)
		{
			try
			{
				var hostEntry = Dns.GetHostEntry(hostNameOrAddress);
				foreach (var address in hostEntry.AddressList)
				{
					if (address.AddressFamily == AddressFamily.InterNetwork)
					{
						return address.ToString();
					}
				}
			}
			catch (ArgumentNullException ane)
			{
				// ArgumentNullException and ArgumentOutOfRangeException derive from
				// ArgumentException, so their handlers must come before it for the code to
				// compile.
				LantavoTracer.TraceExceptionMessageAndType(ane);
			}
			catch (ArgumentOutOfRangeException ve)
			{
				LantavoTracer.TraceExceptionMessageAndType(ve);
			}
			catch (ArgumentException ae)
			{
				LantavoTracer.TraceExceptionMessageAndType(ae);
			}
			catch (SocketException se)
			{
				LantavoTracer.TraceExceptionMessageAndType(se);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}

			return null;
		}

		/// <summary>
		/// Reads one value over SNMP version 1 with the agent's community and returns its bytes, or
		/// null when the request fails.
		/// </summary>
		public static byte[] ReadSessionSalt(LantavoKipAgent agent)
		{
			if (agent == null)
				throw new ArgumentNullException("agent");

			if (agent.IpAddress == null)
				throw new ArgumentException("IpAddress is null!", "agent");

			byte[] data = null;
			using (var manager = new Dart.Snmp.Manager())
			{
				Mib.Import(manager.Mib);

				var query = new Dart.Snmp.GetMessage
				{
					Version = Dart.Snmp.SnmpVersion.Ver1,
					Community = agent.SnmpCommunity
				};
				// These are the local addresses on the agent's subnet. The socket binds to the
				// first one with port 0, so the system picks a free port.
				var localAddresses = FindAddresses(agent.IpAddress);
				// This OID lies under enterprise number 21687, the same number the engine ID
				// header in CreateAgent carries.
				query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.4.1.21687.1.1.1.3.1"));

				try
				{
					// If no local address matched, the index throws; the final handler traces that
					// and data stays null.
					using (var use = new Dart.Snmp.SnmpSocket(manager, new Dart.Snmp.IPEndPoint(localAddresses[0], 0)) { ReceiveTimeout = 500 })
					{
						var response = use.GetResponse(query, agent.IpAddress);
						data = response.Variables[0].Value.ToArray();
					}
				}
				catch (SocketException se)
				{
					LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Error, se);
					// A wake-up packet is broadcast for the agent's MAC address and data stays
					// null. A null or short MacAddress makes SendWakeupPacket throw out of this
					// method, because an exception raised inside a catch block is not handled by
					// the sibling catch blocks.
					LantavoKipAgent.SendWakeupPacket(agent.MacAddress);
				}
				catch (Dart.Snmp.DecodingException de)
				{
					LantavoTracer.TraceExceptionMessageAndType(de);
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			}

			return data;
		}

		/// <summary>
		/// Find all agents that are supporting the LANTAVO-SNMP interface.
		/// </summary>
		public static async Task<IEnumerable<LantavoKipAgent>> FindAgentsAsync(string snmpCommunity)
		{
			// Because the method is async, these argument exceptions are stored in the returned
			// task and surface when it is awaited.
			if (snmpCommunity == null)
			{
				throw new ArgumentNullException("snmpCommunity");
			}

			if (string.IsNullOrWhiteSpace(snmpCommunity))
			{
				throw new ArgumentException("SNMP community name is empty or consists of only white-space characters.", "snmpCommunity");
			}

			// The community string is the task's state object, and the task is started on the
			// default scheduler, so the blocking search runs off the caller's thread.
			// ConfigureAwait(false) resumes without the captured context.
			var task = new Task<IEnumerable<LantavoKipAgent>>(DoFindAgents, snmpCommunity);
			task.Start();

			return await task.ConfigureAwait(false);
		}

		/// <summary>
		/// Find an agent with a given IP or hostname.
		/// </summary>
		public static LantavoKipAgent FindAgent(string ipOrHostName, string snmpCommunity)
		{
			// Stays null for an empty name, for no reply, for a reply that fails CreateAgent's
			// checks, or after a traced exception.
			LantavoKipAgent agent = null;

			if (!string.IsNullOrEmpty(ipOrHostName))
			{
				using (var manager = new Dart.Snmp.Manager())
				{
					Mib.Import(manager.Mib);

					try
					{
						using (var socket = new Dart.Snmp.SnmpSocket(manager, new Dart.Snmp.IPEndPoint(AddressFamily.InterNetworkV6), true) { ReceiveTimeout = 500 })
						{
							var response = socket.GetResponse(CreateGetMessageOfKipNodes(snmpCommunity), new Dart.Snmp.IPEndPoint(ipOrHostName, 161));
							// Position 0 is used because CreateGetMessageOfKipNodes puts the
							// engine ID first, with no system description before it.
							agent = CreateAgent(response, 0);
						}
					}
					catch (ArgumentNullException ane)
					{
						LantavoTracer.TraceExceptionMessageAndType(ane);
					}
					catch (FormatException fe)
					{
						LantavoTracer.TraceExceptionMessageAndType(fe);
					}
					catch (SocketException se)
					{
						LantavoTracer.TraceExceptionMessageAndType(se);
					}
					catch (Dart.Snmp.DecodingException de)
					{
						LantavoTracer.TraceExceptionMessageAndType(de);
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceException(ex);
					}
				}
			}

			return agent;
		}

		/// <summary>
		/// Tries to resolve the IP address from a server name that is given either as IP address or FQDN.
		/// </summary>
		/// <param name="serverName">Server name or IP address</param>
		/// <returns>Returns true on success otherwise false</returns>
		public static bool TryResolveIPAddress(string serverName, out IPAddress resolvedIPAddress)
		{
			// A literal address is taken as it is. Otherwise DNS is asked, an IPv4 entry is
			// preferred, and the first entry of any family is the fallback. Blank input returns
			// false with a null address.
			var isResolved = false;
			resolvedIPAddress = null;

			if (!string.IsNullOrWhiteSpace(serverName))
			{
				try
				{
					isResolved = IPAddress.TryParse(serverName, out resolvedIPAddress);
					if (!isResolved)
					{
						var hostEntry = Dns.GetHostEntry(serverName);
						if (hostEntry != null && (hostEntry.AddressList != null && hostEntry.AddressList.Length != 0))
						{
							// prefer IPv4 addresses
							foreach (var address in hostEntry.AddressList)
							{
								if (address.AddressFamily == AddressFamily.InterNetwork)
								{
									resolvedIPAddress = address;
									isResolved = true;
									break;
								}
							}
							
							if (!isResolved)
							{
								resolvedIPAddress = hostEntry.AddressList[0];
								isResolved = true;
							}
						}
					}
				}
				catch (ArgumentOutOfRangeException ex)
				{
					LantavoTracer.TraceExceptionMessageAndType(ex);
				}
				catch (SocketException ex)
				{
					LantavoTracer.TraceExceptionMessageAndType(ex);
				}
				catch (ArgumentException ex)
				{
					LantavoTracer.TraceExceptionMessageAndType(ex);
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			}

			return isResolved;
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// For an IPv4 target, collects local unicast addresses of up adapters that share its
		/// subnet under the adapter mask; for an IPv6 target, collects every local IPv6 address
		/// without any prefix check. Duplicates are dropped. A parse or interface error returns
		/// whatever was collected so far, possibly an empty list.
		/// </summary>
		private static List<IPAddress> FindAddresses(string ipAddressString)
		{
			var listOfMatches = new List<IPAddress>();

			try
			{
				var searchedAddress = IPAddress.Parse(ipAddressString);

				var adapters = NetworkInterface.GetAllNetworkInterfaces();

				foreach (var adapter in adapters)
				{
					if (adapter.OperationalStatus == OperationalStatus.Up)
					{
						if (adapter.Supports(NetworkInterfaceComponent.IPv4) || adapter.Supports(NetworkInterfaceComponent.IPv6))
						{
							var unicastAddresses = adapter.GetIPProperties().UnicastAddresses;

							foreach (var unicastIPInformation in unicastAddresses)
							{
								try
								{
									// An IPv4 address with no mask can't be compared, so it falls
									// through both branches and is skipped.
									if (unicastIPInformation.Address.AddressFamily == AddressFamily.InterNetwork &&
										searchedAddress.AddressFamily == AddressFamily.InterNetwork && unicastIPInformation.IPv4Mask != null)
									{
										if (GoodAddress(searchedAddress, unicastIPInformation.Address, unicastIPInformation.IPv4Mask))
										{
											if (!listOfMatches.Contains(unicastIPInformation.Address))
											{
												listOfMatches.Add(unicastIPInformation.Address);
											}
										}
									}
									else if (searchedAddress.AddressFamily == AddressFamily.InterNetworkV6 &&
										unicastIPInformation.Address.AddressFamily == AddressFamily.InterNetworkV6)
									{
										if (!listOfMatches.Contains(unicastIPInformation.Address))
										{
											listOfMatches.Add(unicastIPInformation.Address);
										}
									}
								}
								catch (ArgumentException ae)
								{
									LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Error, ae);
								}
								catch (Exception ex)
								{
									LantavoTracer.TraceException(ex);
								}
							}
						}
					}
				}
			}
			catch (ArgumentNullException ane)
			{
				LantavoTracer.TraceExceptionMessageAndType(ane);
			}
			catch (FormatException fe)
			{
				LantavoTracer.TraceExceptionMessageAndType(fe);
			}
			catch (NetworkInformationException nie)
			{
				LantavoTracer.TraceExceptionMessageAndType(nie);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}

			return listOfMatches;
		}

		/// <summary>
		/// Gives the directed broadcast address for every IPv4 address that has a mask, and the
		/// all-nodes multicast address ff02::1 for every IPv6 link-local address. Other addresses
		/// are skipped, and an item equal to one already listed is not added again.
		/// </summary>
		private static List<LantavoLocalBroadcast> FindBroadcasts()
		{
			var listOfInterfaces = new List<LantavoLocalBroadcast>();

			try
			{
				var adapters = NetworkInterface.GetAllNetworkInterfaces();

				foreach (var adapter in adapters)
				{
					if (adapter.OperationalStatus == OperationalStatus.Up)
					{
						if (adapter.Supports(NetworkInterfaceComponent.IPv4) || adapter.Supports(NetworkInterfaceComponent.IPv6))
						{
							var unicastAddresses = adapter.GetIPProperties().UnicastAddresses;

							foreach (var unicastIPInformation in unicastAddresses)
							{
								try
								{
									if (unicastIPInformation.Address.AddressFamily == AddressFamily.InterNetwork &&
										unicastIPInformation.IPv4Mask != null)
									{
										var broadcastAddress = GetBroadcastAddress(unicastIPInformation.Address, unicastIPInformation.IPv4Mask);
										var item = new LantavoLocalBroadcast(unicastIPInformation.Address, broadcastAddress.ToString());
										if (!listOfInterfaces.Contains(item))
										{
											listOfInterfaces.Add(item);
										}
									}
									else if (unicastIPInformation.Address.AddressFamily == AddressFamily.InterNetworkV6 &&
										unicastIPInformation.Address.IsIPv6LinkLocal)
									{
										// The IPv6 multicast address must be one of the predefined values
										// defined in RFC 2375 (http://ietf.org/rfc/rfc2375.txt)
										var item = new LantavoLocalBroadcast(unicastIPInformation.Address, "ff02::1");
										if (!listOfInterfaces.Contains(item))
										{
											listOfInterfaces.Add(item);
										}
									}
								}
								catch (SocketException se)
								{
									LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Error, se);
								}
								catch (Exception ex)
								{
									LantavoTracer.TraceException(ex);
								}
							}
						}
					}
				}
			}
			catch (NetworkInformationException nie)
			{
				LantavoTracer.TraceExceptionMessageAndType(nie);
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}

			return listOfInterfaces;
		}

		/// <summary>
		/// Sets every host bit by ORing each address byte with its inverted mask byte. A byte of 10
		/// under mask byte 0 gives 10 | 255 = 255, while mask byte 255 keeps the address byte; a
		/// /24 network therefore keeps its first three bytes and ends in 255.
		/// </summary>
		private static IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
		{
			byte[] ipAdressBytes = address.GetAddressBytes();
			byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

			if (ipAdressBytes.Length != subnetMaskBytes.Length)
			{
				throw new ArgumentException("Lengths of IP address and subnet mask do not match.", "subnetMask");
			}

			var broadcastAddress = new byte[ipAdressBytes.Length];
			for (int i = 0; i < broadcastAddress.Length; i++)
			{
				broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
			}

			return new IPAddress(broadcastAddress);
		}

		/// <summary>
		/// Tells whether both addresses fall in one subnet by comparing them byte by byte under the
		/// mask. Bytes 10 and 77 under mask byte 255 differ, so the result is false; under mask
		/// byte 0 both become 0 and match.
		/// </summary>
		private static bool GoodAddress(IPAddress addressOne, IPAddress addressTwo, IPAddress subnetMask)
		{
			byte[] ipAdressOneBytes = addressOne.GetAddressBytes();
			byte[] ipAdressTwoBytes = addressTwo.GetAddressBytes();
			byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

			if (ipAdressOneBytes.Length != subnetMaskBytes.Length)
			{
				throw new ArgumentException("Lengths of IP address and subnet mask do not match.", "addressOne");
			}

			if (ipAdressTwoBytes.Length != subnetMaskBytes.Length)
			{
				throw new ArgumentException("Lengths of IP address and subnet mask do not match.", "addressTwo");
			}

			for (int i = 0; i < subnetMaskBytes.Length; i++)
			{
				if ((ipAdressOneBytes[i] & subnetMaskBytes[i]) != (ipAdressTwoBytes[i] & subnetMaskBytes[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Every target starts its search before any thread is joined, so the searches run in
		/// parallel while sharing one manager.
		/// </summary>
		private static IEnumerable<LantavoKipAgent> DoFindAgents(object state)
		{
			// amount of local network adapter addresses - we will have that amount of helper threads
			var agents = new List<LantavoKipAgent>();
			if (state is string communityString)
			{
				var localBroadcasts = FindBroadcasts();
				using (var snmpManager = new Dart.Snmp.Manager())
				{
					var communityManager = new LantavoCommunityManager(snmpManager, communityString);

					Mib.Import(snmpManager.Mib);

					foreach (var broadcast in localBroadcasts)
					{
						broadcast.FindAgents(communityManager);
					}

				// Joining happens before the manager is disposed, as the searches use it until
				// they end.
				foreach (var broadcast in localBroadcasts)
				{
					if (broadcast.FindAgentsThread != null)
					{
						broadcast.FindAgentsThread.Join();
						agents.AddRange(broadcast.Agents);
					}
				}
				}
			}
			else
			{
				// A state of any other type gives an empty list once the error is traced.
				LantavoTracer.TraceError("Parameter is of unexpected type {0}", state.GetType());
			}

			return agents;
		}

		#endregion Private Methods

		/// <summary>
		/// Holds the same variables as CreateGetMessageOfKipNodes with the system description in
		/// front, so every index shifts by one; DiscoverAgents reads the description at 0 and
		/// passes position 1 to CreateAgent.
		/// </summary>
		internal static Dart.Snmp.GetMessage CreateGetMessageOfMandatoryNodes(string snmpCommunity)
		{
			var query = new Dart.Snmp.GetMessage
			{
				Version = Dart.Snmp.SnmpVersion.Ver1,
				Community = snmpCommunity
			};

			// Create a MibNodes object to use its CreateVariable() function.
			var mibNodes = new Dart.Snmp.MibNodes();
			query.Variables.Add(mibNodes.CreateVariable(Dart.Snmp.NodeName.SysDescription));
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.6.3.10.2.1.1.0"));
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.4.1.2699.1.2.1.2.1.1.3.1"));  // IEEE-1284 device ID
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.4.1.2699.1.2.1.2.1.1.2.1"));  // Printer DisplayName
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.2.1.43.10.2.1.6.1.1")); // Process colorants
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.2.1.2.2.1.6.1")); // MAC address
			return query;
		}

		/// <summary>
		/// Single-host query used by FindAgent. Its first variable is what CreateAgent reads as the
		/// engine ID at position 0.
		/// </summary>
		private static Dart.Snmp.GetMessage CreateGetMessageOfKipNodes(string snmpCommunity)
		{
			var query = new Dart.Snmp.GetMessage
			{
				Version = Dart.Snmp.SnmpVersion.Ver1,
				Community = snmpCommunity
			};
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.6.3.10.2.1.1.0"));
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.4.1.2699.1.2.1.2.1.1.3.1"));  // IEEE-1284 device ID
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.4.1.2699.1.2.1.2.1.1.2.1"));  // Printer DisplayName
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.2.1.43.10.2.1.6.1.1")); // Process colorants
			query.Variables.Add(new Dart.Snmp.Variable(@"1.3.6.1.2.1.2.2.1.6.1")); // MAC address
			return query;
		}

		/// <summary>
		/// Reads, from position onward, the engine ID, device ID string, display name, colorant
		/// value and MAC address. Returns null unless the engine ID is 21 bytes long, starts with
		/// referenceHeader, and the device ID names a manufacturer listed in the switch. Each later
		/// variable is read only if the response holds it.
		/// </summary>
		internal static LantavoKipAgent CreateAgent(Dart.Snmp.ResponseMessage response, int position)
		{
			LantavoKipAgent result = null;
			if (response.Variables.Count > position)
			{
				var data = response.Variables[position].Value.ToArray();  // SNMP engine ID
				byte[] referenceHeader = { 0x80, 0x00, 0x54, 0xB7, 0x7F };  // engine ID header with IANA Private Enterprise Number 21687
				var hasReferenceHeader = false;
				// Any other length leaves hasReferenceHeader false. The loop stops at the first
				// byte that differs, so the flag ends true only when all five bytes match.
				if (data.Length == 21)
				{
					for (int i = 0; i < referenceHeader.Length; i++)
					{
						hasReferenceHeader = (referenceHeader[i] == data[i]);
						if (!hasReferenceHeader) break;
					}
				}

				if (hasReferenceHeader)
				{
					// create new agent
					var agent = new LantavoKipAgent()
					{
						IpAddress = response.Origin.Address.ToString(),
						AddressFamily = response.Origin.Address.AddressFamily
					};

					if (response.Variables.Count > position + 1)
					{
						var ieee1284 = response.Variables[position + 1].Value.ToString(); // IEEE-1284
						var decoded = new LantavoDecodeIEEE1284();
						decoded.ExtractAll(ieee1284);

						switch (decoded.Mfg)
						{
							case "KIP":
							case "Katsuragawa Electric CO., LTD.":
								agent.Model = decoded.Model;
								if (response.Variables.Count > position + 2)
								{
									agent.DisplayName = response.Variables[position + 2].Value.ToString();
								}
								agent.UniqueId = data;
								if (response.Variables.Count > position + 3)
								{
									// A colorant value other than 1 sets IsColor true; a value of
									// 1 sets it false.
									agent.IsColor = ((int)((Dart.Snmp.SimpleType.Integer)response.Variables[position + 3].Value).Value != 1);
								}
								if (response.Variables.Count > position + 4)
								{
									agent.MacAddress = response.Variables[position + 4].Value.ToArray();
								}
								result = agent;
								break;
							default:
								break;
						}
					}

					try
					{
						var hostEntry = Dns.GetHostEntry(agent.IpAddress);
						var fqdn = hostEntry.HostName;

						// For the name a.b.c, HostName becomes a and FullQualifiedDomainName the
						// whole name. A name without a dot sets only HostName.
						if (fqdn.Contains("."))
						{
							agent.FullQualifiedDomainName = fqdn;
							agent.HostName = fqdn.Split('.')[0];
						}
						else
						{
							agent.HostName = fqdn;
						}
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Error, ex);
						agent.HostName = agent.IpAddress;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Sends the mandatory-nodes query to port 161 at address over the given socket. Keeps each
		/// responder that passes the checks, one agent per origin IP.
		/// </summary>
		internal static List<LantavoKipAgent> DiscoverAgents(LantavoCommunityManager communityManager, Dart.Snmp.SnmpSocket socket, string address)
		{
			var agents = new List<LantavoKipAgent>();

			lock (_lockObject)
			{
				// Create a request for properties that all kip devices must support.
				// These properties are necessary to detect KIP devices.
				var query = CreateGetMessageOfMandatoryNodes(communityManager.SnmpCommunity);

				try
				{
					var responses = socket.GetResponses(query, new Dart.Snmp.IPEndPoint(address, socket.AddressFamily, 161));
					foreach (var response in responses)
					{
						try
						{
							// check if we already have the device in the list
							var exists = false;
							// A device that answers more than once is kept once, compared by the
							// text of its origin IP.
							foreach (var agent in agents)
							{
								if (agent.IpAddress == response.Origin.Address.ToString())
								{
									exists = true;
									break;
								}
							}

							if (!exists)
							{
								var entPhysicalMfgName = (response.Variables[0].Value).ToString();
								if (!string.IsNullOrWhiteSpace(entPhysicalMfgName))
								{
									// Only the first three characters of the description are
									// compared. A shorter description makes Substring throw
									// ArgumentOutOfRangeException, which is traced before the next
									// response is read.
									var mfgString = entPhysicalMfgName.Substring(0, 3);
									if (mfgString == "KIP")
									{
										var agent = CreateAgent(response, 1);
										if (agent != null)
										{
											agents.Add(agent);
										}
									}
								}
							}
						}
						catch (ArgumentOutOfRangeException ae)
						{
							LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Error, ae);
						}
						catch (SocketException se)
						{
							LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Error, se);
						}
						catch (Exception ex)
						{
							LantavoTracer.TraceException(ex);
						}
					}
				}
				catch (SocketException se)
				{
					LantavoTracer.TraceExceptionMessageAndType(se);
				}
				catch (ObjectDisposedException ode)
				{
					// An error happened when trying to receive data
					LantavoTracer.TraceExceptionMessageAndType(ode);
				}
				catch (ArgumentOutOfRangeException ae)
				{
					LantavoTracer.TraceExceptionMessageAndType(ae);
				}
				catch (Exception ex)
				{
					LantavoTracer.TraceException(ex);
				}
			}

			return agents;
		}

	}
}
