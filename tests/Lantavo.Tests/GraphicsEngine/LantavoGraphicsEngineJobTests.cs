/*
 * Each test writes tiny input files (PPM images or PostScript pages) into a run object that is
 * disposed at the end of the test. It then builds the command parameter for one job type, runs it,
 * and checks the returned result, the callbacks it raised and the files it wrote. The images are
 * so small that every expected value can be counted by hand. PrintObject and PrintTask build print
 * objects and tasks that refer to each other, as the print, dither and page-split jobs need.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Ipc;
using Xunit;

namespace Lantavo.Tests.GraphicsEngine
{
    /// <summary>The graphics engine jobs, each through the command manager and a stand-in worker.</summary>
    public class LantavoGraphicsEngineJobTests
    {
        /// <summary>4 x 2 pixels at 25.4 dpi (1 mm per pixel): the left half red, the right half white.</summary>
        private static string WriteRedWhite(LantavoGraphicsEngineRun run, string name = "redwhite.ppm") =>
            run.WritePpm(name, 4, 2, 25.4, (x, y) => x < 2 ? ((byte)255, (byte)0, (byte)0) : ((byte)255, (byte)255, (byte)255));

        [Fact]
        public void HistogramOfAFileCountsTheColorsOfTheArea()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = WriteRedWhite(run);
            // The area is the three left columns: 4 red and 2 white pixels.
            var parameter = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.Interactive, file, LantavoFileType.Raster, LantavoImageDataFormat.Raster, 0,
                new LantavoMillimeterRectangle(0, 0, 3, 2), null, new LantavoResolution(25.4), LantavoColorManagementColorSpace.Rgb, new LantavoIccContainer(), null);

            // At 1 mm per pixel, the 3 × 2 mm area covers columns 0 to 2 in both rows: two red
            // columns and one white column.
            var result = run.Run(parameter);

            Assert.Equal(LantavoGffCommandType.CreateHistogram, result.CommandParameter.CommandType);
            var histogram = Assert.IsType<LantavoHistogramRgb>(result.Result);
            // Red is 255 in both red and white, so all 6 pixels count. Green is 0 only in the 4
            // red pixels, and blue is 255 only in the 2 white ones.
            Assert.Equal(6, histogram.RedChannel.HistogramData[255]);
            Assert.Equal(4, histogram.GreenChannel.HistogramData[0]);
            Assert.Equal(2, histogram.BlueChannel.HistogramData[255]);
            Assert.True(File.Exists(result.LogFile));
        }

        [Fact]
        public void SizeDetectionReportsEveryPageOfAPostScriptFile()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = run.WritePostScript("three.ps", 3);
            LantavoFileDetail initial = null, final = null;
            var pages = new List<int>();
            // The handlers receive the detail before detection, the detail after it, and one call
            // per page, each carrying the tag given here.
            var parameter = new LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority.Medium, file, false, false, "tag",
                (s, e) => initial = e.FileDetail, (s, e) => final = e.FileDetail, (s, e) => { Assert.Equal("tag", e.Tag); pages.Add(e.IndexWithinPageDetails); });

            var result = run.Run(parameter);

            // Size detection returns no result value; the page details arrive only through the
            // handlers.
            Assert.Null(result.Result);
            Assert.NotNull(initial);
            Assert.Equal(new[] { 0, 1, 2 }, pages);
            Assert.Equal(LantavoFileType.Ps, final.FileType);
            Assert.Equal(3, final.TotalNumberOfPages);
            // The third page's size is checked to whole millimetres.
            Assert.Equal(210.0, final.PageDetails[2].Size.Width, 0);
            Assert.Equal(297.0, final.PageDetails[2].Size.Height, 0);
        }

        [Fact]
        public void PreviewIsWrittenAndStreamedAsGraphicsData()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = WriteRedWhite(run);
            var output = run.File("preview.bmp");
            LantavoGraphicsDataFormat format = null;
            var data = new List<byte>();
            var ended = false;
            // The 4 × 2 mm page is written as an 8 × 4 preview file. The data stream is scaled to
            // a width of 2, which keeps the 2 : 1 shape and gives a height of 1: one red and one
            // white pixel.
            var parameter = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.High, file, LantavoFileType.Raster, LantavoImageDataFormat.Raster, 0,
                new LantavoMillimeterRectangle(0, 0, 4, 2), null, 8, 4, output, new LantavoResolution(25.4), null)
            {
                GraphicsDataWidth = 2,
                DataInitEventHandler = (s, e) => format = e.DataFormat,
                DataReceivedEventHandler = (s, e) => { data.AddRange(e.Data); ended |= e.EndOfData; }
            };

            run.Run(parameter);

            // The bitmap has the preview size; the data is the page at 2 pixels width: red, white.
            var bitmap = File.ReadAllBytes(output);
            // The 32-bit values at offsets 18 and 22 of the written file are expected to be the
            // preview's 8 × 4 size.
            Assert.Equal(8, BitConverter.ToInt32(bitmap, 18));
            Assert.Equal(4, BitConverter.ToInt32(bitmap, 22));
            Assert.Equal(2, format.Size.Width);
            Assert.Equal(1, format.Size.Height);
            Assert.True(ended);
            // Two RGB pixels make 6 bytes. The end flag is ORed over all chunks, so a single chunk
            // that marks the end is enough.
            Assert.Equal(new byte[] { 255, 0, 0, 255, 255, 255 }, data);
        }

        [Fact]
        public void PreviewTilesAreWrittenOneFilePerTile()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = WriteRedWhite(run);
            // Two 4 × 4 pixel tiles side by side cover the 8 × 4 preview. Each tile is given a
            // path without an extension, and the test reads the files back with ".tiff" appended.
            var tiles = new[]
            {
                new LantavoGffPreviewTile(new LantavoPixelRectangle(0, 0, 4, 4), 1, run.File("left"), "tiff"),
                new LantavoGffPreviewTile(new LantavoPixelRectangle(4, 0, 4, 4), 1, run.File("right"), "tiff")
            };
            var parameter = new LantavoGffCommandParameterPreviewTiles(LantavoGffCommandPriority.High, file, LantavoFileType.Raster, LantavoColorManagementColorSpace.Rgb, LantavoImageDataFormat.Raster, 0,
                new LantavoMillimeterRectangle(0, 0, 4, 2), null, 8, 4, tiles, new LantavoResolution(25.4), null, new LantavoResolution(50.8), null, null, null, null, null,
                LantavoColorMode.Color, null, null, null, null, 1, 1);

            var result = run.Run(parameter);

            // The check is on the type of the result value, because that is where this run reports
            // a failed call.
            Assert.IsNotType<LantavoGffCallFailedException>(result.Result);
            // Uncompressed RGB TIFF: the pixels are the last 48 bytes; the left tile is red, the right one white.
            var left = File.ReadAllBytes(run.File("left.tiff"));
            var right = File.ReadAllBytes(run.File("right.tiff"));
            // The last three bytes are each tile's last pixel: red for the left half of the page,
            // white for the right half.
            Assert.Equal(new byte[] { 255, 0, 0 }, left.Skip(left.Length - 3).ToArray());
            Assert.Equal(new byte[] { 255, 255, 255 }, right.Skip(right.Length - 3).ToArray());
        }

        [Fact]
        public void DitheringWritesOneBitPerPixel()
        {
            using var run = new LantavoGraphicsEngineRun();
            // 16 x 1 pixels: black on the left half, white on the right.
            var file = run.WritePpm("half.ppm", 16, 1, 25.4, (x, y) => x < 8 ? ((byte)0, (byte)0, (byte)0) : ((byte)255, (byte)255, (byte)255));
            var output = run.File("half.pbm");
            var parameter = new LantavoGffCommandParameterDither(LantavoGffCommandPriority.Medium, PrintObject(file, 16, 1), output, new LantavoIccContainer(), null, new LantavoFileFormatSetting(), null);

            run.Run(parameter);

            var pbm = File.ReadAllBytes(output);
            Assert.Equal(new byte[] { 0xFF, 0x00 }, pbm.Skip(pbm.Length - 2).ToArray());
        }

        [Fact]
        public void PrintReportsTheCostOfEveryPrintObject()
        {
            using var run = new LantavoGraphicsEngineRun();
            var black = run.WritePpm("black.ppm", 10, 10, 25.4, (x, y) => (0, 0, 0));
            var white = run.WritePpm("white.ppm", 10, 20, 25.4, (x, y) => (255, 255, 255));
            // Black is 10 × 10 mm with id 1, and white is 10 × 20 mm with id 2. The cost handler
            // stores each object's cost data under its id.
            var task = PrintTask(PrintObject(black, 10, 10, 1), PrintObject(white, 10, 20, 2));
            var costs = new Dictionary<long, LantavoCostTrackingData>();
            var parameter = new LantavoGffCommandParameterPrint(LantavoGffCommandPriority.Medium, new LantavoPrinterInfo(), task, false, "mode", null,
                (s, e) => costs[e.PrintObjectId] = e.CostTrackingData, null);

            var result = run.Run(parameter);

            var returnInfo = Assert.IsType<LantavoPrinterReturnInfo>(result.Result);
            // Two objects give two pages and 10 + 20 = 30 of media length. Black is expected to
            // use 100 of ink, while white uses none but still counts 10 × 20 = 200 of printed
            // area.
            Assert.Equal(2, returnInfo.PagesPrinted);
            Assert.Equal(30.0, returnInfo.MediaLengthUsed, 6);
            Assert.Equal(100.0, costs[1].InkConsumption, 6);
            Assert.Equal(0.0, costs[2].InkConsumption, 6);
            Assert.Equal(200.0, costs[2].PrintedArea, 6);
        }

        [Fact]
        public void SeparatorSheetIsPrintedWithItsHeight()
        {
            using var run = new LantavoGraphicsEngineRun();
            // A separator sheet 150 long with no print objects of its own.
            var parameter = new LantavoGffCommandParameterSeparatorSheet(LantavoGffCommandPriority.Medium, new LantavoPrinterInfo(), PrintTask(), "Job 42", 150, "mode", null, null);

            var result = run.Run(parameter);

            var returnInfo = Assert.IsType<LantavoPrinterReturnInfo>(result.Result);
            Assert.Equal(150.0, returnInfo.MediaLengthUsed);
            // The job title is expected in the run's log file.
            Assert.Contains("Job 42", File.ReadAllText(result.LogFile));
        }

        [Fact]
        public void MultipagePostScriptIsSplitIntoOneFilePerPage()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = run.WritePostScript("multi.ps", 3);
            var pages = new List<LantavoExecutingCommandMultipagePsEventArgs>();
            // Each page file is reported through this event on the command manager, with its page
            // index and path.
            run.Manager.ExecutingCommandMultipagePs += (s, e) => pages.Add(e);
            var parameter = new LantavoGffCommandParameterMultipagePsSeparation(LantavoGffCommandPriority.Medium, PrintObject(file, 210, 297), new LantavoIccContainer(), null, new LantavoFileFormatSetting());

            run.Run(parameter);

            // The second page's file keeps its own page comment, drops the first page, and
            // declares a page count of 1.
            Assert.Equal(new[] { 0, 1, 2 }, pages.Select(x => x.PageIndex));
            var second = File.ReadAllText(pages[1].PageFilePath);
            Assert.Contains("%%Page: 2 2", second);
            Assert.DoesNotContain("%%Page: 1 1", second);
            Assert.Contains("%%Pages: 1", second);
            pages.ForEach(x => File.Delete(x.PageFilePath));
        }

        /// <summary>
        /// The area starts at the origin with the given size. Ids separate the objects when costs
        /// are keyed by PrintObjectId.
        /// </summary>
        internal static LantavoPrintObject PrintObject(string file, double widthMm, double heightMm, long id = 1)
        {
            var printObject = new LantavoPrintObject
            {
                Id = id,
                CoreDetail = new LantavoPrintObjectCoreDetail { LocalFileName = file },
                AreaRectangle = new LantavoMillimeterRectangle(0, 0, widthMm, heightMm)
            };
            // The task is made after the object so it can list it, and the object then points back
            // to that task.
            printObject.PrintTask = PrintTask(printObject);
            return printObject;
        }

        internal static LantavoPrintTask PrintTask(params LantavoPrintObject[] printObjects)
        {
            // The objects are copied into a new list, so later changes to the array don't reach
            // the task.
            return new LantavoPrintTask { PrintObjects = new Collection<LantavoPrintObject>(printObjects.ToList()) };
        }
    }
}
