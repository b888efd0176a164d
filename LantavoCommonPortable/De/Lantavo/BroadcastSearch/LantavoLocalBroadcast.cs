/*
 * Runs SNMP agent discovery for one local address and its broadcast address on a background
 * thread. FindAgents checks the community manager and starts the thread. DoFindAgents binds a
 * socket to the local address, collects the agents that answer the broadcast into Agents, then
 * asks each agent for its software version. Failures are traced rather than thrown, so callers
 * learn the outcome only from what ends up in Agents.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Dart.Snmp;
using De.Lantavo.Common;

namespace De.Lantavo.BroadcastSearch
{
    internal sealed class LantavoLocalBroadcast
    {
        public IPAddress LocalIpAddress { get; }

        public string BroadcastAddress { get; }

        /// <summary>
        /// Filled only by the worker thread, and complete once FindAgentsThread has finished.
        /// </summary>
        public List<LantavoKipAgent> Agents { get; } = [];

        public Thread FindAgentsThread { get; private set; }

        public LantavoLocalBroadcast(IPAddress localIpAddress, string broadcast)
        {
            LocalIpAddress = localIpAddress;
            BroadcastAddress = broadcast;
        }

        /// <summary>
        /// Starts a background thread that discovers agents through broadcast.
        /// </summary>
        /// <param name="snmpCommunityManager">SNMP Community Manager.</param>
        public void FindAgents(LantavoCommunityManager snmpCommunityManager)
        {
            if (snmpCommunityManager == null)
            {
                throw new ArgumentNullException(nameof(snmpCommunityManager));
            }

            // The thread is a background thread, so a discovery still running does not keep the
            // process alive at exit.
            FindAgentsThread = new(DoFindAgents)
            {
                IsBackground = true,
                Name = "Find Agents Broadcast"
            };
            // The manager is passed as an object argument, so DoFindAgents must test its type
            // again.
            FindAgentsThread.Start(snmpCommunityManager);
        }

        private void DoFindAgents(object threadParameter)
        {
            if (threadParameter is LantavoCommunityManager snmpCommunityManager)
            {
                try
                {
                    using SnmpSocket snmpSocket = new(snmpCommunityManager.SnmpManager, new Dart.Snmp.IPEndPoint(LocalIpAddress, 0));
                    // Port 0 above lets the system pick a free port, and 500 ms limits each wait
                    // for a reply.
                    snmpSocket.ReceiveTimeout = 500;

                    // depends on router settings rather local isolation or not, 255.255.255.0 would lost broadcast data
                    Agents.AddRange(LantavoAddressGetter.DiscoverAgents(snmpCommunityManager, snmpSocket, BroadcastAddress));
                    // The version the connection settings take over from a found agent.
                    foreach (var agent in Agents)
                    {
                        // Each lookup opens its own socket on LocalIpAddress and yields an empty
                        // string when no version is found.
                        agent.SoftwareVersion = LantavoSnmpHelper.CheckAndGetSoftwareVersion(snmpCommunityManager, LocalIpAddress, agent.IpAddress);
                    }
                }
                catch (ArgumentNullException ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
            else
            {
                LantavoTracer.TraceError("Parameter is of unexpected type");
            }
        }

        public override string ToString()
        {
            return $"LocalIpAddress='{LocalIpAddress}', BroadcastAddress='{BroadcastAddress}'";
        }
    }
}
