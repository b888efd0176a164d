using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Ipc;
using Xunit;

namespace Lantavo.Tests.GraphicsEngine
{
    /// <summary>Queue order, clearing, and the replacement of a worker that dies.</summary>
    public class LantavoGraphicsEngineQueueTests
    {
        private static LantavoGffCommandParameterHistogram Histogram(string file, LantavoGffCommandPriority priority) =>
            new LantavoGffCommandParameterHistogram(priority, file, LantavoFileType.Raster, LantavoImageDataFormat.Raster, 0,
                new LantavoMillimeterRectangle(0, 0, 1, 1), null, new LantavoResolution(25.4), LantavoColorManagementColorSpace.Rgb, new LantavoIccContainer(), null);

        [Fact]
        public void QueuedCommandsRunByPriority()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = run.WritePpm("pixel.ppm", 1, 1, 25.4, (x, y) => (0, 0, 0));
            // Added within one timer period, so all are queued before the first one starts.
            var low = Histogram(file, LantavoGffCommandPriority.Low);
            var medium = Histogram(file, LantavoGffCommandPriority.Medium);
            var interactive = Histogram(file, LantavoGffCommandPriority.Interactive);
            var high = Histogram(file, LantavoGffCommandPriority.High);
            var tasks = new[] { low, medium, interactive, high }.Select(x => run.Add(x)).ToArray();

            foreach (var task in tasks)
            {
                LantavoGraphicsEngineRun.Wait(task);
            }

            Assert.Equal(new LantavoGffCommandParameter[] { interactive, high, medium, low }, run.Done.ToArray());
        }

        [Fact]
        public void CommandsOfEqualPriorityRunInTheOrderSent()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = run.WritePpm("pixel.ppm", 1, 1, 25.4, (x, y) => (0, 0, 0));
            // The worker is started first: a command it refuses while starting is put back behind its equals.
            run.Run(Histogram(file, LantavoGffCommandPriority.Medium));
            var sent = new[] { Histogram(file, LantavoGffCommandPriority.Medium), Histogram(file, LantavoGffCommandPriority.Medium) };
            // Added within one timer period, so both are queued before the first one starts.
            var tasks = sent.Select(x => run.Add(x)).ToArray();

            foreach (var task in tasks)
            {
                LantavoGraphicsEngineRun.Wait(task);
            }

            // The positions in the order sent, in the order they ended.
            Assert.Equal(new[] { 0, 1 }, run.Done.Skip(1).Select(x => Array.IndexOf(sent, x)));
        }

        [Fact]
        public void CommandsOfEqualPriorityRunByJobRankHighestFirst()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = run.WritePpm("pixel.ppm", 1, 1, 25.4, (x, y) => (0, 0, 0));
            run.Run(Histogram(file, LantavoGffCommandPriority.Medium));
            var lower = Histogram(file, LantavoGffCommandPriority.Medium);
            var higher = Histogram(file, LantavoGffCommandPriority.Medium);
            higher.JobRank = 5;
            // Added within one timer period, so both are queued before the first one starts.
            var tasks = new[] { lower, higher }.Select(x => run.Add(x)).ToArray();

            foreach (var task in tasks)
            {
                LantavoGraphicsEngineRun.Wait(task);
            }

            Assert.Equal(new LantavoGffCommandParameter[] { higher, lower }, run.Done.Skip(1).ToArray());
        }

        [Fact]
        public void ClearingRemovesQueuedCommandsOfAReference()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = run.WritePpm("pixel.ppm", 1, 1, 25.4, (x, y) => (0, 0, 0));
            var kept = run.Add(Histogram(file, LantavoGffCommandPriority.Low), 7);
            run.Add(Histogram(file, LantavoGffCommandPriority.High), 8);
            run.Add(Histogram(file, LantavoGffCommandPriority.Medium), 8);

            Assert.Equal(2, run.Manager.ClearAllCommands(8));

            LantavoGraphicsEngineRun.Wait(kept);
            Thread.Sleep(500);
            Assert.Equal(2, run.Canceled.Count);
            Assert.Single(run.Done);
            Assert.Equal(0, run.Manager.ClearAllCommands());
        }

        [Fact]
        public void AWorkerThatDiesFailsItsCommandAndIsReplaced()
        {
            using var run = new LantavoGraphicsEngineRun();
            var file = run.WritePpm("pixel.ppm", 1, 1, 25.4, (x, y) => (10, 20, 30));
            var first = run.Run(Histogram(file, LantavoGffCommandPriority.Medium));
            var worker = Assert.Single(run.WorkerProcessIds());

            // The worker is killed when its next command starts (the first progress report).
            var killed = false;
            var dying = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.Medium, file, LantavoFileType.Raster, LantavoImageDataFormat.Raster, 0,
                new LantavoMillimeterRectangle(0, 0, 1, 1), null, new LantavoResolution(25.4), LantavoColorManagementColorSpace.Rgb, new LantavoIccContainer(),
                (s, e) =>
                {
                    if (!killed)
                    {
                        killed = true;
                        using var process = Process.GetProcessById(worker);
                        process.Kill();
                        process.WaitForExit();
                    }
                });
            var failed = run.Run(dying);

            Assert.IsType<LantavoGffCallFailedException>(failed.Result);

            var next = run.Run(Histogram(file, LantavoGffCommandPriority.Medium));
            Assert.Equal(1, Assert.IsType<LantavoHistogramRgb>(next.Result).RedChannel.HistogramData[10]);
            Assert.NotEqual(worker, Assert.Single(run.WorkerProcessIds()));

            // The pool's and the scanner's idle workers, killed at once, get one replacement each, and both answer.
            run.Manager.RequestCoreForScanner();
            var status = new LantavoGffCommandParameterScanner(LantavoGffCommandPriority.High, LantavoScannerCommand.Status, new LantavoScannerInfo { ResourceDirectory = run.Folder }, null, null, null);
            run.Run(status);
            var killedAtOnce = run.WorkerProcessIds();
            foreach (var process in killedAtOnce.Select(Process.GetProcessById).ToList())
            {
                process.Kill();
                process.Dispose();
            }

            Assert.True(SpinWait.SpinUntil(() => run.WorkerProcessIds().Except(killedAtOnce).Count() >= 2, TimeSpan.FromSeconds(10)));
            run.Run(new LantavoGffCommandParameterScanner(LantavoGffCommandPriority.High, LantavoScannerCommand.Status, status.ScannerInfo, null, null, null));
            Assert.IsType<LantavoHistogramRgb>(run.Run(Histogram(file, LantavoGffCommandPriority.Medium)).Result);
            // Two workers, each on a pipe of its own (the pipe name is on the command line).
            var workers = run.WorkerProcessIds();
            Assert.Equal(2, workers.Select(x => File.ReadAllText("/proc/" + x + "/cmdline")).Distinct().Count());
            Assert.Equal(2, workers.Count);
        }
    }
}
