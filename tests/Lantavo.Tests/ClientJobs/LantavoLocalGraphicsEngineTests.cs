using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using Lantavo.Tests.Client;
using Lantavo.Tests.ClientAdmin;
using Lantavo.Tests.GraphicsEngine;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientJobs
{
    /// <summary>
    /// The client's local graphics engine, handed in through the module's additionalLoad as the
    /// program does and started by InitializeControllers from the stand-in worker in
    /// GraphicsEngine/: file and page details of the files it takes, previews and tile previews,
    /// cancel, the colour picker's histograms.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoLocalGraphicsEngineTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        [Fact]
        public async Task FilesTheEngineTakesGetTheirDetailsFromItOthersFromTheServer()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = Start();
            var engine = kernel.Get<ILantavoGraphicsEngineController>();
            var jobs = kernel.Get<ILantavoJobItemsController>();
            var key = Guid.NewGuid();
            var jobItem = await jobs.ConstructNewJobItemAsync(key, LantavoJobTypes.Printing);

            // The engine started; it has no version record, so the log-on asked the server for it.
            Assert.True(engine.GraphicsEngineProvider.Initialized);
            Assert.True(LantavoClientComposition.WaitFor(() => server.Service().GraphicsEngineDownloadRequests.Count == 1));

            var postScript = LantavoGraphicsEngineRun.WritePostScriptFile(LantavoJobsComposition.NewPath("Poster.ps"), 3);
            var pdf = LantavoJobsComposition.WritePdf("Plan.pdf", (612, 792), (792, 1224));
            // The engine takes a .ps file by its name but cannot read this one.
            var notPostScript = LantavoJobsComposition.NewPath("Broken.ps");
            File.WriteAllText(notPostScript, "not PostScript");
            await jobs.TriggerAddFilesToJobItemAsync(key, LantavoJobTypes.None, jobs.CreateFileInfosFromFilePaths(new[] { postScript, pdf, notPostScript }), null, null);
            Assert.True(LantavoClientComposition.WaitFor(() => jobItem.JobFiles.Count == 3 && jobItem.JobFiles.All(x => x.PreparationStatus == LantavoPreparationStatuses.Finished)));

            // The engine found the three A4 pages of the PostScript file.
            var postScriptDetail = jobItem.JobFiles.Single(x => x.DisplayName == "Poster.ps").FileDetail;
            Assert.Equal(LantavoFileType.Ps, postScriptDetail.FileType);
            Assert.Equal(3, postScriptDetail.TotalNumberOfPages);
            Assert.Equal(297.0, postScriptDetail.PageDetails[2].Size.Height, 1);
            var pdfDetail = jobItem.JobFiles.Single(x => x.DisplayName == "Plan.pdf").FileDetail;
            Assert.Equal(LantavoFileType.Pdf, pdfDetail.FileType);
            Assert.Equal(new[] { 279.4, 431.8 }, pdfDetail.PageDetails.Select(x => x.Size.Height));
            // Its inspection ends with no pages, as for a file the server cannot read.
            Assert.Empty(jobItem.JobFiles.Single(x => x.DisplayName == "Broken.ps").FileDetail.PageDetails);
        }

        [Fact]
        public async Task PreviewAndTilePreviewOfAPageAreRenderedByTheEngine()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = Start(typeof(ILantavoPreviewController), typeof(ILantavoJobTransferManager));
            var jobFile = await AddFileAsync(kernel, WriteRedWhitePpm());
            var providers = kernel.Get<ILantavoProviders>();
            var previews = Assert.IsType<LantavoClientPreviewManager>(providers.PreviewProvider);

            // The server renders white pages; the engine renders the left half red. 40 x 20 mm fit 256 x 128 pixels.
            var preview = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            previews.RequestPreview(jobFile.FileDetail, 0, LantavoStandardPreviewSize.Middle, x => preview.TrySetResult(x));
            var bitmap = File.ReadAllBytes(await preview.Task.WaitAsync(Timeout));
            Assert.Equal(256, BitConverter.ToInt32(bitmap, 18));
            Assert.Equal(128, BitConverter.ToInt32(bitmap, 22));
            Assert.Equal(new byte[] { 0, 0, 255 }, bitmap.Skip(54).Take(3).ToArray());

            using var tiles = new LantavoTilePreviewRequestManager(providers);
            var customId = Guid.NewGuid();
            var filterContainer = new LantavoTilePreviewFilterContainer(null, null, null, null, null, null, 1, LantavoRotation.Rotation0, null, LantavoColorMode.Color, jobFile);
            Assert.True(tiles.InitializeManagerFor(customId, filterContainer));
            var tile = new TaskCompletionSource<(string Path, bool Ready)>(TaskCreationOptions.RunContinuationsAsynchronously);
            var leftTile = new LantavoGffPreviewTileWithCallback(new LantavoGffPreviewTile(new LantavoPixelRectangle(0, 0, 8, 8), 1, "left", "tiff"), (x, y) => tile.TrySetResult((x, y)));
            var previewSize = new LantavoPixelSizeWithScaling(new LantavoPixelSize(40, 20), 1, new LantavoRelativeRectangle(0, 0, 1, 1), false, false, null);
            Assert.True(tiles.RequestTilePreview(jobFile.FileDetail, 0, customId, leftTile, previewSize));
            var (tilePath, ready) = await tile.Task.WaitAsync(Timeout);
            Assert.True(ready);
            // An uncompressed RGB TIFF ends with its pixels.
            var tiff = File.ReadAllBytes(tilePath);
            Assert.Equal(new byte[] { 255, 0, 0 }, tiff.Skip(tiff.Length - 3).ToArray());
        }

        [Fact]
        public async Task EveryTileOfAPreviewAtHalfScaleIsRenderedAtThatScale()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = Start(typeof(ILantavoPreviewController), typeof(ILantavoJobTransferManager));
            var jobFile = await AddFileAsync(kernel, WriteRedWhitePpm());
            using var tiles = new LantavoTilePreviewRequestManager(kernel.Get<ILantavoProviders>());
            var customId = Guid.NewGuid();
            Assert.True(tiles.InitializeManagerFor(customId, new LantavoTilePreviewFilterContainer(null, null, null, null, null, null, 1, LantavoRotation.Rotation0, null, LantavoColorMode.Color, jobFile)));
            var previewSize = new LantavoPixelSizeWithScaling(new LantavoPixelSize(40, 20), 1, new LantavoRelativeRectangle(0, 0, 1, 1), false, false, null);

            // At half scale the 40 x 20 preview is 20 x 10 pixels; its two tiles of 10 x 10 are requested together.
            Task<(string Path, bool Ready)> RequestTile(string name, int left)
            {
                var tile = new TaskCompletionSource<(string Path, bool Ready)>(TaskCreationOptions.RunContinuationsAsynchronously);
                var tileWithCallback = new LantavoGffPreviewTileWithCallback(new LantavoGffPreviewTile(new LantavoPixelRectangle(left, 0, 10, 10), 0.5, name, "tiff"), (x, y) => tile.TrySetResult((x, y)));
                Assert.True(tiles.RequestTilePreview(jobFile.FileDetail, 0, customId, tileWithCallback, previewSize));
                return tile.Task;
            }

            var leftTile = RequestTile("left", 0);
            var rightTile = RequestTile("right", 10);

            // An uncompressed RGB TIFF ends with its pixels: the left tile is red, the right one white.
            foreach (var (tile, lastPixel) in new[] { (leftTile, new byte[] { 255, 0, 0 }), (rightTile, new byte[] { 255, 255, 255 }) })
            {
                var (path, ready) = await tile.WaitAsync(Timeout);
                Assert.True(ready);
                var tiff = File.ReadAllBytes(path);
                Assert.Equal(lastPixel, tiff.Skip(tiff.Length - 3).ToArray());
            }
        }

        [Fact]
        public async Task CanceledPreviewReportsFailureAndIsNotRendered()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = Start();
            var jobFile = await AddFileAsync(kernel, WriteRedWhitePpm());
            var engine = kernel.Get<ILantavoGraphicsEngineController>().GraphicsEngineProvider;
            var folder = Path.GetDirectoryName(jobFile.FileDetail.OriginalFileName);
            bool? canceled = null, kept = null;

            // Queued commands wait for the command manager's timer, so the cancel finds the first one still queued.
            engine.CreatePreview(Guid.NewGuid(), jobFile.FileDetail, 0, Path.Combine(folder, "kept.bmp"), LantavoStandardPreviewSize.Small, x => kept = x);
            var canceledId = Guid.NewGuid();
            engine.CreatePreview(canceledId, jobFile.FileDetail, 0, Path.Combine(folder, "canceled.bmp"), LantavoStandardPreviewSize.Small, x => canceled = x);
            engine.CancelPreviewCreation(new[] { canceledId });

            Assert.True(LantavoClientComposition.WaitFor(() => canceled != null && kept != null));
            Assert.False(canceled);
            Assert.True(kept);
            Assert.False(File.Exists(Path.Combine(folder, "canceled.bmp")));
            Assert.True(File.Exists(Path.Combine(folder, "kept.bmp")));
        }

        [Fact]
        public async Task APickedBlackPointFollowsThePixelsOfTheLocalPage()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = Start(typeof(ILantavoListEntryController<LantavoColorProfile>));
            var jobFile = await AddFileAsync(kernel, WriteRedWhitePpm());
            var manager = kernel.Get<ILantavoFilterChainManager>();
            var histogram = new TaskCompletionSource<LantavoHistogram>(TaskCreationOptions.RunContinuationsAsynchronously);

            // A point in the red half, as the print quality editor's preview picks it.
            manager.EnqueueColorPickerCalculation(jobFile.JobPages[0].JobAreas[0], new LantavoRelativeRectangle(0.25, 0.5, 0, 0), (h, a) => histogram.TrySetResult(h));
            var setting = new LantavoPrintQualitySetting();
            setting.CreateFilters();
            LantavoFilterChainManager.ApplyColorPickerRgbBlackPoint(await histogram.Task.WaitAsync(Timeout), setting);

            var black = setting.FilterChainRgb.BlackWhitePoint.BlackPoint.Value;
            Assert.Equal((255, 0, 0), ((int)black.Value0, (int)black.Value1, (int)black.Value2));
        }

        /// <summary>
        /// A client composed as the program composes it, with the job controllers and the given
        /// ones, its graphics engine started from the stand-in worker beside the tests; logged on.
        /// </summary>
        private static IKernel Start(params Type[] controllerTypes)
        {
            LantavoGraphicsEngineFactoryFactory.GraphicsEngineFolder = Path.Combine(AppContext.BaseDirectory, "GraphicsEngine");
            return LantavoJobsComposition.Start(root => root.Rebind<ILantavoGraphicsEngineController>().To<LantavoGraphicsEngineController<LantavoWpfClientSettingBase>>().InSingletonScope(),
                controllerTypes);
        }

        /// <summary>Adds the file to a new job and returns its job file once its details are there.</summary>
        private static async Task<LantavoJobFile> AddFileAsync(IKernel kernel, string path)
        {
            var jobs = kernel.Get<ILantavoJobItemsController>();
            var key = Guid.NewGuid();
            var jobItem = await jobs.ConstructNewJobItemAsync(key, LantavoJobTypes.Printing);
            await jobs.TriggerAddFilesToJobItemAsync(key, LantavoJobTypes.None, jobs.CreateFileInfosFromFilePaths(new[] { path }), null, null);
            Assert.True(LantavoClientComposition.WaitFor(() => jobItem.JobFiles.SingleOrDefault()?.PreparationStatus == LantavoPreparationStatuses.Finished));
            return jobItem.JobFiles.Single();
        }

        /// <summary>40 x 20 pixels at 25.4 dpi (1 mm per pixel): the left half red, the right half white.</summary>
        private static string WriteRedWhitePpm() =>
            LantavoGraphicsEngineRun.WritePpmFile(LantavoJobsComposition.NewPath("RedWhite.ppm"), 40, 20, 25.4, (x, y) => x < 20 ? ((byte)255, (byte)0, (byte)0) : ((byte)255, (byte)255, (byte)255));
    }
}
