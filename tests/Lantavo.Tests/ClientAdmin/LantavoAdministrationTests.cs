using System;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using Lantavo.Tests.Client;
using Ninject;
using PrivoZo.Controllers;
using Xunit;

namespace Lantavo.Tests.ClientAdmin
{
    /// <summary>
    /// Server settings, time and network, the test e-mail with its result, the key code;
    /// users, roles and features (granted at the next log-on), a user authenticated with a password encrypted for the server's
    /// master key, accounting items and tiers.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoAdministrationTests
    {
        /// <summary>
        /// These interfaces are enabled on top of the client's default controller types; Start
        /// concatenates both lists and drops duplicates.
        /// </summary>
        private static readonly Type[] AdministrationControllerTypes =
        {
            typeof(ILantavoSettingController), typeof(ILantavoMasterSecretEncryptionProvider), typeof(ILantavoUserAccountingController)
        };

        [Fact]
        public async Task ServerSettingsAreStoredAndAnswered()
        {
            // The server is declared before the kernel, so C# disposes the kernel first and the
            // server last.
            await using var server = await LantavoStandInServer.StartAsync();
            // PrivoZo's setting controller replaces the module's, as its program binds it.
            using var kernel = LantavoAdminComposition.Start(AdministrationControllerTypes,
                root => root.Rebind<ILantavoSettingController>().To<LantavoKacSettingController>().InSingletonScope());
            var settings = kernel.Get<ILantavoSettingController>();
            // Confirms the rebind in additionalLoad won over the module's own binding of the
            // setting controller.
            Assert.IsType<LantavoKacSettingController>(settings);
            // Both conditions must hold before settings are touched, so the reads below see the
            // server's state rather than defaults.
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn && settings.KeyCodeDataValid));

            var changed = new LantavoSystemSetting { ServerName = "Plot room", Language = "de" };
            settings.UpdateSetting(changed);
            // UpdateSetting returns nothing, so the test waits until the Setting property shows
            // the new name and language.
            Assert.True(LantavoClientComposition.WaitFor(() => settings.Setting.ServerName == "Plot room" && settings.Setting.Language == "de"));

            var time = settings.RetrieveCurrentTimeSetting();
            // Moves the server clock two hours ahead of the time just read, and picks the first
            // time zone the server offers.
            settings.SetServerTime(time.ServerTime.AddHours(2), time.AvailableTimeZoneIds.First());
            var moved = settings.RetrieveCurrentTimeSetting();
            // The window of 1.9 to 2.1 hours allows six minutes either way for time that passes
            // between the calls.
            Assert.InRange(moved.ServerTime - DateTime.Now, TimeSpan.FromHours(1.9), TimeSpan.FromHours(2.1));
            Assert.Equal(time.AvailableTimeZoneIds.First(), moved.TimeZoneId);

            var network = settings.RetrieveCurrentNetworkSetting();
            network.UseDhcp = false;
            network.IpAddress = "127.0.0.2";
            settings.ServiceSetNetworkSetting(network);
            // RebootPending is asserted straight after the call, so setting the network must raise
            // it synchronously.
            Assert.True(settings.RebootPending);
            // The new address is already read back while the reboot is still pending.
            Assert.Equal("127.0.0.2", settings.RetrieveCurrentNetworkSetting().IpAddress);

            // The result of the test e-mail comes by callback; no SMTP server listens on this port.
            var sent = new TaskCompletionSource<LantavoEmailResultEventArgs>();
            // TrySetResult keeps only the first result if the event fires more than once.
            settings.TestEmailSent += (sender, e) => sent.TrySetResult(e);
            var interactionId = Guid.NewGuid();
            settings.SendTestEmail(new LantavoSmtpSetting { ServerName = "127.0.0.1", Port = 1, SenderAddress = "plot@localhost" }, interactionId, "admin@localhost", "Test", "Body");
            // Wait returns false after 20000 ms, so a missing callback fails the assertion instead
            // of hanging the test.
            Assert.True(sent.Task.Wait(20000));
            // The event's Id must equal the interaction id passed in, which ties the result to
            // this request.
            Assert.Equal(interactionId, sent.Task.Result.Id);
            // SmtpResult carries the SmtpStatusCode as an int; a refused connection is expected to
            // yield GeneralFailure.
            Assert.Equal((int)SmtpStatusCode.GeneralFailure, sent.Task.Result.SmtpResult);
        }

        /// <summary>
        /// The key code is stored and echoed back, but the server cannot check it, so IsValid stays
        /// false.
        /// </summary>
        [Fact]
        public async Task AKeyCodeTheServerCannotCheckLeavesTheLicenceInvalid()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoAdminComposition.Start(AdministrationControllerTypes);
            var settings = kernel.Get<ILantavoSettingController>();
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn && settings.KeyCodeDataValid));

            settings.SetKeyCode("AAAA-BBBB-CCCC");

            // SetKeyCode answers later, so the wait is for KeyCodeData to carry the new code
            // before its validity is read.
            Assert.True(LantavoClientComposition.WaitFor(() => settings.KeyCodeData.KeyCode == "AAAA-BBBB-CCCC"));
            Assert.False(settings.KeyCodeData.IsValid);
        }

        [Fact]
        public async Task UserLogsOnWithAnEncryptedPasswordAndAccountingItemsAreChecked()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoAdminComposition.Start(AdministrationControllerTypes);
            var users = kernel.Get<ILantavoUserAccountingController>();
            // The master public key must be present before the password is sent, and features must
            // have loaded so that the PresetAdmin lookup finds one.
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn
                                                               && kernel.Get<ILantavoMasterSecretEncryptionProvider>().PublicServerMasterKey != null
                                                               && users.AvailableFeatures.Any()));

            // Single throws unless exactly one offered feature has this resource.
            var feature = users.AvailableFeatures.Single(f => f.Resource == LantavoFeature.PresetAdmin);
            await users.SaveOrDeleteRolesAsync(new[] { new LantavoRole { DisplayName = "Admins", Features = { feature } } }, null);
            Assert.True(LantavoClientComposition.WaitFor(() => users.AvailableRoles.Any(r => r.DisplayName == "Admins")));
            // The user gets the role instance read back from AvailableRoles, not the one built for
            // saving.
            var user = new LantavoUser { DisplayName = "anna", Password = "s3cret", Roles = { users.AvailableRoles.Single(r => r.DisplayName == "Admins") } };
            await users.SaveOrDeleteUsersAsync(new[] { user }, null);
            Assert.True(LantavoClientComposition.WaitFor(() => users.AllUsers.Any(u => u.DisplayName == "anna")));
            // Stored users come back without their password.
            Assert.Null(users.AllUsers.Single(u => u.DisplayName == "anna").Password);

            // A wrong password yields null rather than an exception.
            Assert.Null(await users.AuthenticateUserAsync(new LantavoCredential { Identifier = "anna", Password = "wrong" }));
            var credential = new LantavoCredential { Identifier = "anna", Password = "s3cret" };
            var authentication = await users.AuthenticateUserAsync(credential);
            // AuthenticateUserAsync clears the password on the credential passed to it.
            Assert.Null(credential.Password);
            Assert.NotEqual(Guid.Empty, authentication.AuthenticationToken);
            Assert.Equal(new[] { LantavoFeature.PresetAdmin }, authentication.User.FeatureResources);
            // The controller keeps the returned authentication as its current one.
            Assert.Same(authentication, users.Authentication);

            // The last argument, 4, is what AuthenticateAccountingItemAsync reports back as TagId
            // on the next line.
            await users.SaveOrDeleteAccountingItemsAsync(new[] { new LantavoAccountingItem { DisplayName = "P-100", Password = "1234" } }, null, 4);
            Assert.Equal(4, (await users.AuthenticateAccountingItemAsync(new LantavoCredential { Identifier = "P-100", Password = "1234" })).TagId);
            Assert.Null(await users.AuthenticateAccountingItemAsync(new LantavoCredential { Identifier = "P-100", Password = "4321" }));

            // Tiers price the scanned area of the month by the tier it reaches.
            Assert.True(users.ApplyAccountingTierChanges(new LantavoAccountingTiersChanges { Tiers = { new LantavoAccountingTierEntry { DisplayName = "Base", FromSquareMeters = 0, PricePerSquareMeter = 2, IsDefault = true } } }));
            Assert.Equal("Base", users.GetAccountingTierEntries(true).Single().DisplayName);
            // No scan has been counted yet, so the default tier costs 0.
            Assert.Equal(0, users.GetAccountingTiers(DateTime.Today).Single().Costs);
            // The scan counter is fed straight into the server's service, bypassing the client.
            server.Service().ServiceUpdateScanCounter(new LantavoScanCounter { ColorArea = 146450 });
            // Traced: 146450 × 2 / 1,000,000 = 0.2929. This is compared to six decimal places.
            Assert.Equal(0.2929, users.GetAccountingTiers(DateTime.Today).Single().Costs, 6);

            // The next log-on is granted the features of the stored roles, which the client feeds its feature manager.
            var connection = kernel.Get<ILantavoConnectionController>();
            LantavoLogOnSuccessfulEventArgs logOn = null;
            // The handler is attached before LogOff, so the log-on that follows cannot be missed.
            connection.LogOnSuccessful += (sender, e) => logOn = e;
            connection.LogOff();
            Assert.True(LantavoClientComposition.WaitFor(() => logOn != null));
            // Only the allowed-feature claims are compared, and they must be exactly the role's
            // single feature.
            Assert.Equal(new object[] { LantavoFeature.PresetAdmin }, logOn.Claims.Where(c => c.ClaimType == LantavoClaim.AllowedFeatureClaimType).Select(c => c.Resource));
        }
    }
}
