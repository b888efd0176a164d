/*
 * Runs local scans through the client's scan controller, with an in-process scan service writing
 * into a temp folder and a server that logs the client on. The Start helper loads the admin kernel
 * with the scanner, setting and encryption controllers. It binds the given scan service and
 * preview recorder as constants and the scan controller as a singleton, so the instance the test
 * resolves is the one that scans and holds the page images. In the first test, a scanner listed by
 * the server is made active, its readiness and details are awaited, and one page is scanned. Its
 * preview, page file and server scan count are then checked. The second test scans with no active
 * scanner and checks that nothing is produced or counted.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using De.Lantavo.ScanService;
using Lantavo.Tests.Client;
using Lantavo.Tests.ClientAdmin;
using LantavoScanService;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientScan
{
    /// <summary>
    /// Local scanning through the scan service, with the internal scan controller bound
    /// as the program binds it (additionalLoad) and the in-process scan service stand-in.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoScanControllerTests
    {
        /// <summary>The preview side of the program (a WPF view model there): notes what it is shown.</summary>
        private sealed class PreviewRecorder : ILantavoScanPreviewUpdateManager
        {
            /// <summary>
            /// Each page passed to SetPreviewImage is queued with its page number, so the test can
            /// check both how many pages arrived and what they contain.
            /// </summary>
            public ConcurrentQueue<(LantavoScanImage Image, int PageNumber)> Pages { get; } = new ConcurrentQueue<(LantavoScanImage, int)>();
            /// <summary>
            /// Completed and Cancelled count calls to PreviewComplete and PreviewCancelled; the
            /// refused-scan test requires both to stay zero.
            /// </summary>
            public int Completed;
            public int Cancelled;

            /// <summary>
            /// Returns null, so this recorder yields no converted size for a preview stream.
            /// </summary>
            public LantavoMillimeterSizePlain ConvertStreamToImage(Stream imageStream, LantavoPreviewInfoResponse previewInfoResponse) => null;
            public void Reset() { }
            public void SetPreviewImage(LantavoScanImage image, int pageNumber) => Pages.Enqueue((image, pageNumber));
            public void PreviewComplete() => ++Completed;
            public void PreviewCancelled() => ++Cancelled;
        }

        private static IKernel Start(ILantavoScanService scanService, ILantavoScanPreviewUpdateManager preview)
        {
            return LantavoAdminComposition.Start(new[] { typeof(ILantavoScannerController), typeof(ILantavoSettingController), typeof(ILantavoMasterSecretEncryptionProvider) },
                root =>
                {
                    root.Bind<ILantavoScanService>().ToConstant(scanService);
                    root.Bind<ILantavoScanPreviewUpdateManager>().ToConstant(preview);
                    // Singleton scope makes every kernel.Get return the same controller, which the
                    // test later casts to LantavoScanControllerBase to read PageImages.
                    root.Bind<ILantavoScanController>().To<LantavoScanControllerInternal>().InSingletonScope();
                });
        }

        /// <summary>
        /// Every scan here is grayscale, which matches the one byte per pixel and the mono count
        /// checked in the first test.
        /// </summary>
        private static LantavoScanSetting ScanSetting(double width, double height) =>
            new LantavoScanSetting { ScanSize = new LantavoMillimeterSize(width, height), ColorMode = LantavoColorMode.Grayscale, FileName = "drawing" };

        [Fact]
        public async Task ScannerInformationAScannedPageAndTheScanCounted()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            // The physical resolution of 200 on both axes is the cap that the scan below runs
            // into.
            var attached = new LantavoScannerInfo { ScannerIndex = 1, Resolution = { PhysicalResolution = new LantavoSizeTuple { X = 200, Y = 200 } } };
            attached.ScannerDescription.DisplayName = "Stand-in scanner";
            // The server lists this scanner to the client, and the test waits until it appears as
            // the only available scanner.
            server.Service().AttachedScanners.Enqueue(attached);
            var folder = Directory.CreateTempSubdirectory("lantavo-scan-").FullName;
            var scanService = new LantavoInProcessScanService(folder);
            // Firmware and serial number are set on the scan service, not the server; the test
            // expects them to be read back once the scanner reports ready.
            scanService.SetScannerSetting(new LantavoScannerSetting { CurrentScannerFirmwareVersion = "2.1", CurrentScannerSerialNumber = "SN-7" });
            var preview = new PreviewRecorder();
            using var kernel = Start(scanService, preview);
            var scannerController = kernel.Get<ILantavoScannerController>();
            var scanController = kernel.Get<ILantavoScanController>();
            // The client must be logged on and the scanner listed before a scanner can be chosen.
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn && scannerController.AvailableScanners.Count == 1));

            // The chosen scanner goes to the scan service; once it reports ready, its firmware and
            // serial number are read and handed to the server.
            scannerController.SetActiveScanner(scannerController.AvailableScanners[0]);
            Assert.True(LantavoClientComposition.WaitFor(() => scanController.ScannerHardwareStatus == LantavoScannerHardwareState.Ready
                && scannerController.ScannerFirmware == "2.1" && scannerController.ScannerSerialNumber == "SN-7"));
            Assert.Equal("Stand-in scanner", scanController.ScannerInformation.DisplayName);
            Assert.Equal(LantavoScannerDocumentState.NoDocument, scanController.ScannerStateInfo.DocumentState);

            // 500 dpi times 0.6 is capped at the scanner's 200 dpi: 127 x 50.8 mm are 1000 x 400 pixels.
            var result = await scanController.StartScanAsync(ScanSetting(127, 50.8), false, LantavoDocumentFormatType.Tiff, LantavoScanSpeed.Default, 0.6);

            Assert.True(result.ScanSuccessful);
            Assert.True(File.Exists(result.OutputFileName));
            var (image, pageNumber) = Assert.Single(preview.Pages);
            // Expects one grayscale page of 1000 x 400 pixels, numbered 1.
            Assert.Equal((1, 1000, 400, 1), (pageNumber, image.WidthPixel, image.HeightPixel, image.BytesPerPixel));
            Assert.Equal(1, preview.Completed);
            var pages = ((LantavoScanControllerBase)scanController).PageImages;
            // The page queue is marked completed once the scan is over, yet it still holds the
            // page path dequeued next.
            Assert.True(pages.IsCompleted);
            Assert.True(pages.TryDequeue(out var pagePath));
            // The file written for the page holds exactly the pixel bytes shown in the preview.
            Assert.Equal(image.Pixels, File.ReadAllBytes(pagePath));
            Assert.False(scanController.ScanInProgress);

            // The scan is counted as a mono scan of its size, through the server.
            Assert.True(LantavoClientComposition.WaitFor(() => scannerController.ScanCounter.Count == 1));
            Assert.Equal(1, scannerController.ScanCounter.MonoCount);
            // Run length is the scanned height, 50.8 mm, and the mono area is width times height,
            // 127 x 50.8 = 6451.6; the precision of 6 digits allows for floating-point error.
            Assert.Equal(50.8, scannerController.ScanCounter.RunLength, 6);
            Assert.Equal(127 * 50.8, scannerController.ScanCounter.MonoArea, 6);
            Directory.Delete(folder, true);
            // Page files are written outside the scan service's folder, so their folder is removed
            // separately.
            Directory.Delete(Path.GetDirectoryName(pagePath), true);
        }

        [Fact]
        public async Task ScanRequestTheServiceRefusesGivesNoPageAndIsNotCounted()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            var folder = Directory.CreateTempSubdirectory("lantavo-scan-").FullName;
            var preview = new PreviewRecorder();
            using var kernel = Start(new LantavoInProcessScanService(folder), preview);
            var scanController = kernel.Get<ILantavoScanController>();
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn));

            // No scanner is active, so the service refuses the request.
            var result = await scanController.StartScanAsync(ScanSetting(127, 50.8), false, LantavoDocumentFormatType.Tiff, LantavoScanSpeed.Default, 0);

            // The refused request comes back as a failed result rather than an exception, and it
            // leaves ScanInProgress false.
            Assert.False(result.ScanSuccessful);
            Assert.False(scanController.ScanInProgress);
            Assert.Empty(preview.Pages);
            Assert.Equal(0, preview.Completed + preview.Cancelled);
            // No page path was queued.
            Assert.False(((LantavoScanControllerBase)scanController).PageImages.TryDequeue(out _));
            // The server's scan counter stays at zero, because a refused scan is not reported.
            Assert.Equal(0, server.Service().ServiceGetScanCounter().Count);
            Directory.Delete(folder, true);
        }
    }
}
