/*
 * Reads a device's software version over SNMP. GetHostVersion creates a manager with the given
 * community. It then walks every local unicast IPv4 or IPv6 address on interfaces that are up,
 * calling CheckAndGetSoftwareVersion from each until one returns a non-blank version.
 * CheckAndGetSoftwareVersion binds a socket to the given local address, fetches
 * KipInformationTable from the host and picks the value from the row named SoftwareVersion. Both
 * methods trace errors and return an empty string instead of throwing.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Dart.Snmp;
using De.Lantavo.Common;

namespace De.Lantavo.BroadcastSearch
{
    /// <summary>
    /// Class is a helper class to get data from device via SNMP
    /// </summary>
    public static class LantavoSnmpHelper
    {
        /// <summary>
        /// Runs once before any member of this class is used, so the license is set before a
        /// Manager or SnmpSocket is created here.
        /// </summary>
        static LantavoSnmpHelper()
        {
            License.Set("YOUR_DART_SNMP_LICENSE_KEY");
        }

        internal static string CheckAndGetSoftwareVersion(LantavoCommunityManager snmpCommunityManager, IPAddress snmpSocketIpAddress, string serverHost)
        {
            try
            {
                using SnmpSocket snmpSocket = new(snmpCommunityManager.SnmpManager, new Dart.Snmp.IPEndPoint(snmpSocketIpAddress, 0));
                snmpSocket.ReceiveTimeout = 500;

                // KIP Information Table OID.
                Variable[,] table = snmpSocket.GetTable(LantavoKipOidHelper.KipInformationTable, serverHost);
                // A row whose column 1 formats as SoftwareVersion returns its column 2 text, and
                // only the first such row counts.
                for (int row = 0; row < table.GetLength(0); row++)
                {
                    if (table[row, 1].FormatValue() == "SoftwareVersion")
                    {
                        return table[row, 2].FormatValue();
                    }
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Search, ex);
            }
            catch (SocketException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Search, ex);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Search, ex);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            // Reached when no row matches, when the table is empty, or when an exception was
            // traced.
            return string.Empty;
        }

        /// <summary>
        /// Determine version of the particular host via SNMP
        /// </summary>
        /// <param name="hostIPAddressOrName">IP Address or name of the host</param>
        /// <param name="snmpCommunity">SNMP credential: community string</param>
        /// <returns>Host version</returns>
        public static string GetHostVersion(string hostIPAddressOrName, string snmpCommunity)
        {
            string version = string.Empty;

            // Create SNMP Manager
            try
            {
                using Manager manager = new();
                // The manager is disposed when the try block ends, so every socket built from
                // communityManager must be finished by then; CheckAndGetSoftwareVersion disposes
                // its own socket before returning.
                LantavoCommunityManager communityManager = new(manager, snmpCommunity);

                Mib.Import(manager.Mib);

                // The foreach has no braces, so its whole body is the following if statement.
                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())

                    // we want to find up and running interface, so that e.g. no isolated (via firewall) connection to KIP for CUPS will confuse us
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        // if interface is not running or not supported - omit it
                        if (networkInterface.Supports(NetworkInterfaceComponent.IPv4) ||
                            networkInterface.Supports(NetworkInterfaceComponent.IPv6))
                        {
                            foreach (var uniCastIPAddress in networkInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (uniCastIPAddress.Address.AddressFamily == AddressFamily.InterNetwork || uniCastIPAddress.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    version = CheckAndGetSoftwareVersion(communityManager, uniCastIPAddress.Address, hostIPAddressOrName);
                                }

                                // A blank result moves on to the next address and a non-blank one
                                // ends the search. With two usable addresses, the second is tried
                                // only if the first gave nothing.
                                if (!string.IsNullOrWhiteSpace(version))
                                {
                                    return version;
                                }
                            }
                        }
                    }
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            catch (NetworkInformationException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            // Empty when no address produced a version or an exception was traced, since any
            // non-blank version has already been returned.
            return version;
        }
    }
}
