/*
 * These tests build the client with LantavoClientComposition.Start and take the connection
 * controller from the Ninject kernel. They then poll its state with WaitFor while a
 * LantavoStandInServer is started before the client, started after it, disposed midway or never
 * started. The server is held through await using and the kernel through using, so both are
 * disposed when each test ends. Two tests build channels directly or through the WCF path to check
 * the transport and scheme chosen. The collection attribute keeps these tests from running in
 * parallel with the other tests of LantavoClientCollection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using Ninject;
using Xunit;

namespace Lantavo.Tests.Client
{
    /// <summary>
    /// The client composed with the module and started by InitializeControllers connects
    /// to the stand-in server and logs on, refuses a newer server, logs off and reconnects.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoClientStartTests
    {
        [Fact]
        public async Task StartConnectsAndLogsOn()
        {
            // The server is started before the kernel here;
            // ControllerFinalizedBeforeTheServerCameReportsTheLaterLogOn covers the opposite
            // order.
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoClientComposition.Start(signalR: true);
            var connection = kernel.Get<ILantavoConnectionController>();
            LantavoLogOnSuccessfulEventArgs logOn = null;
            // The handler keeps the event arguments so their claims can be checked once WaitFor
            // returns.
            connection.LogOnSuccessful += (sender, e) => logOn = e;

            Assert.True(LantavoClientComposition.WaitFor(() => connection.IsLoggedOn && logOn != null));
            // The version claim's resource, cast to string, must equal the client's own program
            // version in ToString form.
            Assert.Contains(logOn.Claims, c => c.ClaimType == LantavoClaim.VersionClaimType && (string)c.Resource == connection.ProgramVersion.Version.ToString());
            // With signalR: true, the channel reached through the communication context reports
            // Opened once the client is logged on.
            Assert.Equal(CommunicationState.Opened, kernel.Get<ILantavoCommunicationContext>().CommunicationChannel.State);
        }

        [Fact]
        public async Task NewerServerIsRefusedWithItsVersion()
        {
            // The server reports a version above the client's, which the client must refuse.
            await using var server = await LantavoStandInServer.StartAsync(version: "99.0.0.0");
            using var kernel = LantavoClientComposition.Start(signalR: true);
            var connection = kernel.Get<ILantavoConnectionController>();

            Tuple<string, object[]> status = null;
            // The assignment inside the lambda keeps the last polled tuple, so its arguments can
            // still be read after the wait. Item1 is a format key and Item2 holds the arguments
            // for it.
            Assert.True(LantavoClientComposition.WaitFor(() => (status = connection.ServerStatusTextTuple)?.Item1 == "ServerStatus_ServerNewer_Format"));
            Assert.False(connection.IsLoggedOn);
            // The single format argument is a Version object, not the version text.
            Assert.Equal(new Version(99, 0, 0, 0), status.Item2.Single());
            // Formatting the key with its arguments in the current culture puts the version number
            // into the message.
            Assert.Contains("99.0.0.0", LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForFormatKey(status.Item1, status.Item2));
        }

        [Fact]
        public async Task LogOffEndsTheSessionAndTheTimerLogsOnAgain()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoClientComposition.Start(signalR: true);
            var connection = kernel.Get<ILantavoConnectionController>();
            // Logging off is only meaningful once a session exists, so the test waits for it
            // first.
            Assert.True(LantavoClientComposition.WaitFor(() => connection.IsLoggedOn));
            var loggedOff = false;
            connection.LogOffSuccessful += (sender, e) => loggedOff = true;

            connection.LogOff();

            // The flag is checked without waiting, so LogOff raises LogOffSuccessful before it
            // returns.
            Assert.True(loggedOff);
            // No further call is made, so the controller's own timer logs on again by itself.
            Assert.True(LantavoClientComposition.WaitFor(() => connection.IsLoggedOn));
        }

        [Fact]
        public async Task ControllerFinalizedBeforeTheServerCameReportsTheLaterLogOn()
        {
            // No server is listening yet when the kernel starts.
            using var kernel = LantavoClientComposition.Start(signalR: true);
            var connection = kernel.Get<ILantavoConnectionController>();
            var fileTransfer = kernel.Get<ILantavoFileTransferController>();
            // Awaiting ConstructorFinalizationTask makes sure the file-transfer controller has
            // finished constructing before any server exists.
            await fileTransfer.ConstructorFinalizationTask;
            Assert.False(connection.IsLoggedOn);

            await using var server = await LantavoStandInServer.StartAsync();

            Assert.True(LantavoClientComposition.WaitFor(() => connection.IsLoggedOn));
            // ConnectionFinalizationTask must complete with true after the later logon. WaitAsync
            // bounds the wait to 20 seconds and throws TimeoutException if it runs out.
            Assert.True(await fileTransfer.ConnectionFinalizationTask.WaitAsync(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public async Task ServerGoingAwayRaisesTheReconnectCounter()
        {
            // The server is held without await using because the test disposes it itself midway.
            var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoClientComposition.Start(signalR: true);
            var connection = kernel.Get<ILantavoConnectionController>();
            Assert.True(LantavoClientComposition.WaitFor(() => connection.IsLoggedOn));

            await server.DisposeAsync();

            Tuple<string, object[]> status = null;
            // A counter of at least 2 shows the client kept retrying after it lost the server.
            Assert.True(LantavoClientComposition.WaitFor(() => !connection.IsLoggedOn && connection.ConnectionAttemptCounter >= 2
                                                               && (status = connection.ServerStatusTextTuple)?.Item1 == "ServerStatus_Disconnected_Format"));
            // The status text takes the arguments the controller passes with it (none here).
            Assert.Equal("Disconnected", CultureInfo.GetCultureInfo("en").GetLocalizedStringForFormatKey(status.Item1, status.Item2));
        }

        [Fact]
        public void SecuredSettingBuildsAnHttpsSignalRChannel()
        {
            // The builder is created directly, without a kernel or a server, because only the
            // channel's address is checked.
            var builder = new LantavoSignalRChannelBuilder(new LantavoStandardServiceCallback(), new LantavoBindingFactory());
            var setting = new LantavoClientConnectionSetting { ClientConnectionType = LantavoClientConnectionType.LantavoNetTcp, ServerHost = "127.0.0.1", ServerPort = 9888 };

            // Although the setting names LantavoNetTcp, this builder yields an http address; only
            // UseSecuredConnection switches it to https.
            Assert.Equal("http", builder.BuildChannelWithSetting(setting, Guid.NewGuid()).Item1.RemoteAddress.Uri.Scheme);
            setting.UseSecuredConnection = true;
            Assert.Equal("https", builder.BuildChannelWithSetting(setting, Guid.NewGuid()).Item1.RemoteAddress.Uri.Scheme);
        }

        [Fact]
        public void WcfChannelIsBuiltAndFailsCleanlyWithoutAListener()
        {
            // With signalR: false the WCF channel is composed, and no server is started, so
            // nothing listens.
            using var kernel = LantavoClientComposition.Start(signalR: false);
            var connection = kernel.Get<ILantavoConnectionController>();
            var context = kernel.Get<ILantavoCommunicationContext>();

            // The test waits for at least one attempt and a created channel before checking the
            // channel's type.
            Assert.True(LantavoClientComposition.WaitFor(() => connection.ConnectionAttemptCounter >= 1 && context.CommunicationChannel != null));
            Assert.IsType<LantavoCommunicationObjectWcf>(context.CommunicationChannel);
            // The WCF channel addresses the server with the net.tcp scheme.
            Assert.Equal("net.tcp", context.CommunicationChannel.RemoteAddress.Uri.Scheme);
            Assert.True(LantavoClientComposition.WaitFor(() => connection.ServerStatusTextTuple?.Item1 == "ServerStatus_Disconnected_Format"));
            Assert.False(connection.IsLoggedOn);
        }
    }
}
