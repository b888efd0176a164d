/*
 * Runs a scanner through the command manager in one ordered test. A feeder folder holding one 3 x
 * 2 PPM serves as the scanner's resource directory. A status command reports the scanner ready
 * with a document inserted, a scan command writes that document to scan.ppm while reporting its
 * format and data, and scan processing then adds a border to the scanned file. The steps depend on
 * one another: the scan consumes the feeder file, and processing reads the scan's output.
 */
using System.Collections.Generic;
using System.IO;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Scanner;
using Xunit;

namespace Lantavo.Tests.GraphicsEngine
{
    /// <summary>Scanning through the command manager: scanner commands, the scan and its processing.</summary>
    public class LantavoGraphicsEngineScanTests
    {
        [Fact]
        public void ScannerStatusScanAndScanProcessing()
        {
            using var run = new LantavoGraphicsEngineRun();
            // The stand-in scanner's feeder is its resource directory; one 3 x 2 document waits there.
            var feeder = Directory.CreateDirectory(run.File("feeder")).FullName;
            run.WritePpm(Path.Combine("feeder", "doc1.ppm"), 3, 2, 25.4, (x, y) => ((byte)(x * 100), 0, 0));
            var scanner = new LantavoScannerInfo { ResourceDirectory = feeder };
            var statuses = new List<LantavoScannerStatus>();
            run.Manager.ScannerStatusReceived += (s, e) => statuses.Add(e.Status);
            // A core is requested for the scanner before any scanner command is queued.
            run.Manager.RequestCoreForScanner();

            run.Run(new LantavoGffCommandParameterScanner(LantavoGffCommandPriority.High, LantavoScannerCommand.Status, scanner, null, null, null));

            var status = Assert.Single(statuses);
            Assert.Equal(LantavoScannerHardwareStateValue.Ready, status.HardwareState);
            Assert.True(status.DocumentInserted);

            var scanned = run.File("scan.ppm");
            LantavoGraphicsDataFormat format = null;
            var bytes = 0;
            // The handlers record the reported data format and add up the length of every data
            // chunk.
            run.Run(new LantavoGffCommandParameterScan(LantavoGffCommandPriority.High, new LantavoScanRequest(), scanner, scanned, null, null,
                (s, e) => format = e.DataFormat, (s, e) => bytes += e.Data.Length, true, false));

            Assert.Equal((3L, 2L), (format.Size.Width, format.Size.Height));
            // 3 x 2 pixels at three bytes each give 18 bytes across all chunks.
            Assert.Equal(18, bytes);
            // The scanned document is removed from the feeder.
            Assert.False(File.Exists(Path.Combine(feeder, "doc1.ppm")));

            // A 1 mm (1 pixel) border all around: 5 x 4 pixels.
            var processed = run.File("processed.ppm");
            var jobFile = new LantavoJobFile();
            run.Run(new LantavoGffCommandParameterScanProcessing(LantavoGffCommandPriority.Interactive, scanned, jobFile, processed, null, null, false, new LantavoMillimeterBorder(1), false, jobFile, null));

            // At 25.4 dpi one pixel is 1 mm, so a 1 mm border widens 3 x 2 to 5 x 4 while the dpi
            // stays the same.
            Assert.StartsWith("P6\n# dpi=25.4\n5 4\n", File.ReadAllText(processed));
        }
    }
}
