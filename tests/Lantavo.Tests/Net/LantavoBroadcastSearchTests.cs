/*
 * Tests printer discovery over SNMP against a local agent that SnmpAgentFixture starts once for
 * the whole test class. The loopback tests cover broadcast search, lookup of one host, reading the
 * host version and the session salt, and the wake-on-LAN packet sent when a server does not
 * answer. The fixture's static byte arrays are handed to the agent and then compared with what the
 * lookups report. Tests marked LoopbackOnlyFact need that agent; the plain Fact tests check device
 * id strings, IEEE 1284 parsing and community validation without any network.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using De.Lantavo.BroadcastSearch;
using LantavoSnmpAgent;
using Xunit;

namespace Lantavo.Tests.Net
{
    /// <summary>
    /// Starts the device stand-in (an SNMP agent on 0.0.0.0:161) once for the SNMP tests.
    /// </summary>
    public sealed class SnmpAgentFixture : IDisposable
    {
        /// <summary>
        /// Given to the agent as hex and expected back as the found agent's UniqueId; the offline
        /// id-string round trip uses it too.
        /// </summary>
        public static readonly byte[] EngineId = Convert.FromHexString("800054B77F" + "0102030405060708090A0B0C0D0E0F10");
        public static readonly byte[] Mac = { 0x02, 0x00, 0x5E, 0x10, 0x20, 0x30 };
        public static readonly byte[] Salt = { 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6, 0x07, 0x18 };

        /// <summary>
        /// Stays null when the tests are skipped, which is why Dispose uses the null-conditional
        /// call.
        /// </summary>
        private readonly SnmpAgent _agent;

        public SnmpAgentFixture()
        {
            // Reuses the attribute's own interface check: when its tests will be skipped, no agent
            // is started and port 161 is left unbound.
            if (new LoopbackOnlyFactAttribute().Skip != null)
            {
                return;
            }
            // The MFG and MDL fields of the device id become the Model the tests expect, and the
            // printer name becomes DisplayName. Four colorants make IsColor true, and the
            // SoftwareVersion info entry is what both the search and GetHostVersion return.
            _agent = AgentOptions.CreateAgent(new[]
            {
                "--sysdescr", "KIP print server",
                "--engine-id", Convert.ToHexString(EngineId),
                "--device-id", "MFG:KIP;MDL:7170;CMD:HPGL2,PS;",
                "--printer-name", "Plotter Hall 2",
                "--colorants", "4",
                "--mac", Convert.ToHexString(Mac),
                "--salt", Convert.ToHexString(Salt),
                "--info", "SerialNumber=K7170-0042",
                "--info", "SoftwareVersion=10.2.7"
            });
            _agent.Start();
        }

        public void Dispose()
        {
            _agent?.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one SnmpAgentFixture before the first test of this class and disposes it after
    /// the last.
    /// </summary>
    public class LantavoBroadcastSearchTests : IClassFixture<SnmpAgentFixture>
    {
        [LoopbackOnlyFact]
        public async Task BroadcastSearchFindsTheServer()
        {
            // Only the loopback interface exists when this runs, so the broadcast can reach just
            // the fixture's agent, hence exactly one result.
            var agents = (await LantavoAddressGetter.FindAgentsAsync("public")).ToList();

            var agent = Assert.Single(agents);
            Assert.Equal("127.0.0.1", agent.IpAddress);
            Assert.Equal("KIP 7170", agent.Model);
            Assert.Equal("Plotter Hall 2", agent.DisplayName);
            Assert.True(agent.IsColor);
            Assert.Equal(SnmpAgentFixture.Mac, agent.MacAddress);
            Assert.Equal(SnmpAgentFixture.EngineId, agent.UniqueId);
            Assert.Equal("localhost", agent.HostName);
            Assert.Equal("10.2.7", agent.SoftwareVersion);
        }

        [LoopbackOnlyFact]
        public void SingleHostLookupFindsTheServer()
        {
            var agent = LantavoAddressGetter.FindAgent("localhost", "public");

            Assert.Equal("KIP 7170", agent.Model);
            Assert.Equal("127.0.0.1", agent.IpAddress);
            // The agent drops requests of another community, as a host that does not answer: none is found.
            Assert.Null(LantavoAddressGetter.FindAgent("localhost", "private"));
        }

        [LoopbackOnlyFact]
        public void HostVersionIsReadFromInformationTable()
        {
            Assert.Equal("10.2.7", LantavoSnmpHelper.GetHostVersion("127.0.0.1", "public"));
        }

        [LoopbackOnlyFact]
        public void SessionSaltIsRead()
        {
            // No SnmpCommunity is set, so the read relies on the default community being one the
            // agent answers.
            var agent = new LantavoKipAgent { IpAddress = "127.0.0.1", MacAddress = SnmpAgentFixture.Mac };

            Assert.Equal(SnmpAgentFixture.Salt, LantavoAddressGetter.ReadSessionSalt(agent));
        }

        [LoopbackOnlyFact]
        public void ServerThatDoesNotAnswerIsWokenOverLan()
        {
            // The agent drops requests of another community, as a sleeping server gives no answer.
            var agent = new LantavoKipAgent { IpAddress = "127.0.0.1", MacAddress = SnmpAgentFixture.Mac, SnmpCommunity = "private" };
            // Bound before the failed read, so the wake packet sent to UDP port 7 is already being
            // listened for.
            using var listener = new UdpClient(new IPEndPoint(IPAddress.Any, 7));

            Assert.Null(LantavoAddressGetter.ReadSessionSalt(agent));

            // Receive throws after 2 s if no packet arrives, so the test fails instead of hanging.
            listener.Client.ReceiveTimeout = 2000;
            IPEndPoint from = null;
            var packet = listener.Receive(ref from);
            // A wake-on-LAN magic packet has 6 bytes of 0xFF followed by the MAC repeated 16
            // times, so 6 + 16 × 6 = 102 bytes.
            Assert.Equal(102, packet.Length);
            Assert.All(packet.Take(6), b => Assert.Equal(0xFF, b));
            Assert.Equal(Enumerable.Repeat(SnmpAgentFixture.Mac, 16).SelectMany(m => m), packet.Skip(6));
        }

        [Fact]
        public void DeviceIdStringRoundTrips()
        {
            var agent = new LantavoKipAgent { UniqueId = SnmpAgentFixture.EngineId };

            var text = agent.UniqueString();

            // The test fixes only the length of the text and that GetIdFromIdString turns it back
            // into the same bytes.
            Assert.Equal(4 * 8 + 2 + 4, text.Length);
            Assert.Equal(SnmpAgentFixture.EngineId, LantavoKipAgent.GetIdFromIdString(text));
        }

        [Fact]
        public void DeviceIdStringWithForeignLetterIsRejected()
        {
            // An id string containing a character outside the accepted set yields null instead of
            // throwing.
            Assert.Null(LantavoKipAgent.GetIdFromIdString("KJP7-B012"));
        }

        [Fact]
        public void Ieee1284LongKeysGiveModel()
        {
            var decoded = new LantavoDecodeIEEE1284();

            // The long key names are accepted in place of the short ones; Model joins manufacturer
            // and model with a space and upper-cases the result, so 7170c becomes 7170C.
            decoded.ExtractAll("MANUFACTURER:KIP;MODEL:7170c;COMMAND SET:PS;");

            Assert.Equal("KIP", decoded.Mfg);
            Assert.Equal("KIP 7170C", decoded.Model);
        }

        [Fact]
        public async Task EmptyCommunityIsRefused()
        {
            var ex = await Assert.ThrowsAsync<ArgumentException>(() => LantavoAddressGetter.FindAgentsAsync(" "));

            // StartsWith keeps the check working when ArgumentException appends the parameter name
            // to Message.
            Assert.StartsWith("SNMP community name is empty or consists of only white-space characters.", ex.Message);
        }
    }
}
