using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using De.Lantavo.Installer;
using Lantavo.Tests.Client;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientAdmin
{
    /// <summary>
    /// Scanner counter, serial number and a scan accounted; an update package
    /// verified and the answer sent to the server; the printer power controller.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoScannerUpdatePowerTests
    {
        [Fact]
        public async Task ScannerCounterSerialNumberAndAScanAccounted()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            // The setting controller and the encryption provider are enabled along with the
            // scanner controller.
            using var kernel = LantavoAdminComposition.Start(new[] { typeof(ILantavoScannerController), typeof(ILantavoSettingController), typeof(ILantavoMasterSecretEncryptionProvider) });
            var scanner = kernel.Get<ILantavoScannerController>();
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn));
            Assert.Empty(scanner.AvailableScanners);

            var counterChanged = false;
            // The handler is attached before any change, so the notification from the counter
            // update is caught.
            scanner.ScanCounter.PropertyChanged += (sender, e) => counterChanged = true;
            scanner.SetScannerSerialNumber("SN-4711");
            // Count 10 is the sum of ColorCount 4 and MonoCount 6.
            scanner.SetScanCounter(new LantavoScanCounter { Count = 10, ColorCount = 4, MonoCount = 6 });
            Assert.True(LantavoClientComposition.WaitFor(() => scanner.ScannerSerialNumber == "SN-4711" && scanner.ScanCounter.Count == 10 && scanner.ScanCounter.ColorCount == 4 && counterChanged));

            var job = new LantavoJobItem { JobTitle = "Scan" };
            job.JobFiles.Add(new LantavoJobFile());
            job.JobFiles.Add(new LantavoJobFile());
            kernel.Get<ILantavoScanAccountingController>().DoScanAccounting(job);

            // Read right after DoScanAccounting, without waiting, so the server must already have
            // recorded the job.
            Assert.Equal("Scan", server.Service().AccountedScans.Single().JobTitle);
            // The count rises from 10 to 12, one per job file in the job.
            Assert.True(LantavoClientComposition.WaitFor(() => scanner.ScanCounter.Count == 12));
        }

        private static string WriteUpdatePackage(string folder, byte[] msi, string msiHash)
        {
            var package = new LantavoPackage { ProductName = "KipSystemKSetup", File = new LantavoPackageFile { MsiFileName = "update.msi", MsiHash = msiHash, Version = "99.0.0.0" } };
            var path = Path.Combine(folder, "update.zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var info = zip.CreateEntry("PackageInfo.xml").Open())
                {
                    new XmlSerializer(typeof(LantavoPackage)).Serialize(info, package);
                }
                using (var entry = zip.CreateEntry("update.msi").Open())
                {
                    entry.Write(msi);
                }
            }
            return path;
        }

        /// <summary>
        /// Runs once with the hash of the MSI's own bytes and once with a hash that does not match
        /// them.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task UpdatePackageIsVerifiedByItsHashAndTheAnswerSent(bool rightHash)
        {
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoAdminComposition.Start(new[] { typeof(ILantavoSoftwareUpdateController) });
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn));
            var folder = Directory.CreateTempSubdirectory("lantavo-update-").FullName;
            try
            {
                var msi = new byte[] { 1, 2, 3, 4 };
                // The hash is Base64 of SHA-256; in the false case it hashes a different array, so
                // it cannot match the four MSI bytes.
                var hash = Convert.ToBase64String(SHA256.HashData(rightHash ? msi : new byte[] { 9 }));
                var updateId = Guid.NewGuid();

                // The server's request to verify arrives at this client's callback handler, as its
                // channel delivers it (a push to all would reach clients of earlier tests too).
                kernel.Get<ILantavoServiceCallback>().ServiceCallbackVerifyUpdate(updateId, WriteUpdatePackage(folder, msi, hash));

                // The verdict arrives at the server asynchronously, keyed by the update id.
                Assert.True(LantavoClientComposition.WaitFor(() => server.Service().VerifiedUpdates.ContainsKey(updateId)));
                Assert.Equal(rightHash, server.Service().VerifiedUpdates[updateId].Verified);
                // The version is taken from the package's XML description.
                Assert.Equal("99.0.0.0", server.Service().VerifiedUpdates[updateId].VersionNumber);
            }
            finally
            {
                // Removes the package folder even if an assertion failed.
                Directory.Delete(folder, true);
            }
        }
    }
}
