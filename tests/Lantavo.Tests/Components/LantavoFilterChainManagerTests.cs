/*
 * Drives LantavoFilterChainManager against a small raster page rendered through the test graphics
 * engine run. One test queues two adaptive black and white point requests for the same area. It
 * checks that one histogram reaches only the first callback and that only one run is recorded. The
 * other test measures a picked region and copies its colour into the RGB black point, which also
 * turns that point's adaptive mode off.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using Lantavo.Tests.GraphicsEngine;
using Xunit;

namespace Lantavo.Tests.Components
{
    public class LantavoFilterChainManagerTests
    {
        // The client's part: the colour profiles the server offers (none here).
        private sealed class NoColorProfiles : ILantavoColorProfileProvider
        {
            public object Synchronization { get; } = new object();
            public ReadOnlyObservableCollection<LantavoColorProfile> ActiveListEntries { get; } = new(new ObservableCollection<LantavoColorProfile>());
            public LantavoColorProfile FindActiveListEntryById(int id) => null;
            public LantavoColorProfile FindAllListEntryById(int id) => null;
        }

        // A 4 x 2 pixel raster page at 25.4 dpi (1 px = 1 mm): the left half dark, the right half light.
        private static LantavoJobArea PageArea(LantavoGraphicsEngineRun run)
        {
            // Pixels in columns 0 and 1 are (20, 30, 40) and those in columns 2 and 3 are (230,
            // 220, 210); of the 8 pixels, 4 have each colour.
            var path = run.WritePpm("page.ppm", 4, 2, 25.4, (x, y) => x < 2 ? ((byte)20, (byte)30, (byte)40) : ((byte)230, (byte)220, (byte)210));
            var pageDetail = new LantavoRasterPageDetail { PageIndex = 0, Resolution = new LantavoResolution(25.4), Size = new LantavoMillimeterSize(4, 2) };
            var fileDetail = new LantavoFileDetail { OriginalFileName = path, FileType = LantavoFileType.Raster, ImageDataFormat = LantavoImageDataFormat.Raster };
            fileDetail.PageDetails.Add(pageDetail);
            var item = new LantavoJobItem();
            var file = new LantavoJobFile { FileDetail = fileDetail };
            item.JobFiles.Add(file);
            var page = new LantavoJobPage { PageIndex = 0 };
            file.JobPages.Add(page);
            var area = new LantavoJobArea { Id = 7, AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 4, 2), PrintQualitySetting = new LantavoPrintQualitySetting() };
            // The filter chain is created here because the second test later reads and changes
            // FilterChainRgb.BlackWhitePoint on it.
            area.PrintQualitySetting.CreateFilters();
            page.JobAreas.Add(area);
            return area;
        }

        [Fact]
        public void TwoAdaptiveRequestsForOneAreaGiveOneHistogramForTheFirstRequester()
        {
            using var run = new LantavoGraphicsEngineRun();
            var area = PageArea(run);
            var manager = new LantavoFilterChainManager(run.Manager, new NoColorProfiles());
            var first = new TaskCompletionSource<(LantavoHistogram, LantavoJobArea)>();
            var secondCalled = false;

            // Both requests name the same area; the test expects only the first callback to be
            // called and only one entry in run.Done.
            manager.EnqueueAdaptiveBlackWhitePointCalculation(area, (h, a) => first.TrySetResult((h, a)));
            manager.EnqueueAdaptiveBlackWhitePointCalculation(area, (h, a) => secondCalled = true);

            LantavoGraphicsEngineRun.Wait(first.Task);
            var (histogram, resultArea) = first.Task.Result;
            Assert.Same(area, resultArea);
            var rgb = Assert.IsType<LantavoHistogramRgb>(histogram);
            // Red values 20 and 230 each count 4 pixels, one value per half of the page.
            Assert.Equal(4, rgb.RedChannel.HistogramData[20]);
            Assert.Equal(4, rgb.RedChannel.HistogramData[230]);
            Assert.Single(run.Done);
            Assert.False(secondCalled);
        }

        [Fact]
        public void APickedPointIsMeasuredInItsNeighbourhoodAndAppliedToTheFilter()
        {
            using var run = new LantavoGraphicsEngineRun();
            var area = PageArea(run);
            var manager = new LantavoFilterChainManager(run.Manager, new NoColorProfiles());
            var result = new TaskCompletionSource<LantavoHistogram>();

            // The left half of the page.
            manager.EnqueueColorPickerCalculation(area, new LantavoRelativeRectangle(0, 0, 0.5, 1), (h, a) => result.TrySetResult(h));
            LantavoGraphicsEngineRun.Wait(result.Task);

            var setting = area.PrintQualitySetting;
            setting.FilterChainRgb.BlackWhitePoint.BlackPoint.IsAdaptive = true;
            // IsAdaptive is set first so the assertion below shows that applying the picked value
            // switches it off.
            LantavoFilterChainManager.ApplyColorPickerRgbBlackPoint(result.Task.Result, setting);

            var black = setting.FilterChainRgb.BlackWhitePoint.BlackPoint;
            Assert.False(black.IsAdaptive);
            // The left half is one uniform colour, so the measured black point equals (20, 30,
            // 40).
            Assert.Equal((20, 30, 40), ((int)black.Value.Value0, (int)black.Value.Value1, (int)black.Value.Value2));
        }
    }
}
