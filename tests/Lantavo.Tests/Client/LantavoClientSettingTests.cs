using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using Ninject;
using Xunit;

namespace Lantavo.Tests.Client
{
    /// <summary>
    /// Client and connection settings, created from the app config, persisted as XML,
    /// and switching the active connection.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoClientSettingTests
    {
        [Fact]
        public void NewSettingTakesTheAppConfigDefaultsAndIsSavedAsXml()
        {
            // Without SignalR no server is needed, because the test only reads the setting created
            // at start.
            using var kernel = LantavoClientComposition.Start(signalR: false);
            var settingController = kernel.Get<ILantavoClientSettingController<LantavoWpfClientSettingBase>>();

            var active = settingController.ClientSetting.ActiveConnectionSetting;
            // These three values are the app config defaults that a client with no setting file
            // takes.
            Assert.Equal("127.0.0.1", active.ServerHost);
            Assert.Equal(9888u, active.ServerPort);
            Assert.Equal(LantavoClientConnectionType.LantavoNetTcp, active.ClientConnectionType);
            // The new setting is expected to be written out already during the start, before any
            // change is made.
            Assert.True(settingController.IsClientSettingBackedUp);
            // The XML on disk is matched only by the client id text, which is a fresh value for
            // each created setting.
            Assert.Contains(settingController.ClientSetting.ClientId.ToString(), File.ReadAllText(LantavoClientSetting.SettingFilePath));
        }

        [Fact]
        public void ChangedSettingIsLoadedByTheNextStart()
        {
            // Declared outside both blocks so the second start can compare against what the first
            // one created.
            string displayName;
            System.Guid clientId;
            // The first start deletes the file; the changes below must reach the file by the time
            // this kernel is disposed, because the next start reads only the file.
            using (var kernel = LantavoClientComposition.Start(signalR: false))
            {
                var setting = kernel.Get<ILantavoClientSettingController<LantavoWpfClientSettingBase>>().ClientSetting;
                var added = setting.CreateNewConnectionSetting("Second server");
                added.ServerHost = "127.0.0.1";
                added.ServerPort = 5077;
                added.ClientConnectionType = LantavoClientConnectionType.LantavoNetTcp;
                setting.UpdateConnectionSetting(added);
                setting.UnitsName = "inch";
                // The name is read back from the object rather than assumed to be the one passed
                // to CreateNewConnectionSetting.
                displayName = added.DisplayName;
                clientId = setting.ClientId;
            }

            // keepSetting skips the delete, so this start loads the file written above instead of
            // the app config defaults.
            using (var kernel = LantavoClientComposition.Start(signalR: false, keepSetting: true))
            {
                var setting = kernel.Get<ILantavoClientSettingController<LantavoWpfClientSettingBase>>().ClientSetting;
                Assert.Equal(clientId, setting.ClientId);
                Assert.Equal("inch", setting.UnitsName);
                // ServerPort is unsigned, so the expected value is written as 5077u.
                Assert.Equal(5077u, setting.GetConnectionSetting(displayName).ServerPort);
            }
        }

        [Fact]
        public void RenamedActiveSettingIsStillActiveAfterTheNextStart()
        {
            using (var kernel = LantavoClientComposition.Start(signalR: false))
            {
                var setting = kernel.Get<ILantavoClientSettingController<LantavoWpfClientSettingBase>>().ClientSetting;
                var added = setting.CreateNewConnectionSetting("Second server");
                added.ServerHost = "127.0.0.1";
                added.ServerPort = 5077;
                added.ClientConnectionType = LantavoClientConnectionType.LantavoNetTcp;
                setting.UpdateConnectionSetting(added);
                // The added setting is made active before it is renamed, so the check after
                // restart shows that the active choice follows the new name.
                setting.SetActiveConnectionSetting(added.DisplayName);
                Assert.True(setting.RenameConnectionSetting(added.DisplayName, "Renamed server"));
            }

            using (var kernel = LantavoClientComposition.Start(signalR: false, keepSetting: true))
            {
                var setting = kernel.Get<ILantavoClientSettingController<LantavoWpfClientSettingBase>>().ClientSetting;
                // The null-conditional turns a missing active setting into a failed comparison
                // with null instead of a NullReferenceException.
                Assert.Equal("Renamed server", setting.ActiveConnectionSetting?.DisplayName);
            }
        }

        [Fact]
        public async Task SwitchingTheActiveConnectionRebuildsTheChannel()
        {
            // The first server listens on the port that the SignalR channel builder uses for the
            // default setting; the second one listens on 5077 for the added setting.
            await using var first = await LantavoStandInServer.StartAsync();
            await using var second = await LantavoStandInServer.StartAsync(5077);
            using var kernel = LantavoClientComposition.Start(signalR: true);
            var connection = kernel.Get<ILantavoConnectionController>();
            var context = kernel.Get<ILantavoCommunicationContext>();
            var setting = kernel.Get<ILantavoClientSettingController<LantavoWpfClientSettingBase>>().ClientSetting;
            Assert.True(LantavoClientComposition.WaitFor(() => connection.IsLoggedOn));
            // The first channel is kept so that a rebuilt channel can be told apart by reference.
            var firstChannel = context.CommunicationChannel;

            var added = setting.CreateNewConnectionSetting("Second server");
            added.ServerHost = "127.0.0.1";
            added.ServerPort = 5077;
            added.ClientConnectionType = LantavoClientConnectionType.LantavoNetTcp;
            setting.UpdateConnectionSetting(added);
            // Making the added setting active is the only trigger here; the client is expected to
            // drop the first channel and log on again on its own.
            setting.SetActiveConnectionSetting(added.DisplayName);

            // Both conditions are needed: IsLoggedOn can still be true on the old channel before
            // it is replaced.
            Assert.True(LantavoClientComposition.WaitFor(() => connection.IsLoggedOn && context.CommunicationChannel != firstChannel));
            Assert.Equal(5077, context.CommunicationChannel.RemoteAddress.Uri.Port);
            // The channel state uses the System.ServiceModel enumeration even under the SignalR
            // composition.
            Assert.Equal(CommunicationStateOpened, context.CommunicationChannel.State);
        }

        private const System.ServiceModel.CommunicationState CommunicationStateOpened = System.ServiceModel.CommunicationState.Opened;
    }
}
