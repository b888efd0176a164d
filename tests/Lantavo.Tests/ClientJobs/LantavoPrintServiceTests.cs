/*
 * Tests the print-service side of the client against a started server. A print set pushed by the
 * server reaches the print-set controller's PrintSetReceived handler. Progress, cost and status
 * updates sent by the controller are then read back from what the server recorded. A printer
 * announced by the client comes back as a PrinterAdded event, a state change as PrinterUpdated,
 * and a server-side delete as PrinterDeleted. The second test shows that status updates made
 * between StartCollect and FinishCollect are held back and sent as one report with only the latest
 * status per job object.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Lantavo.Tests.Client;
using Lantavo.Tests.ClientAdmin;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientJobs
{
    /// <summary>
    /// The print-service host side. Print sets the server hands over reach the handler
    /// and are answered; progress, status and cost data reach the server; printers are added,
    /// updated and deleted by the server.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoPrintServiceTests
    {
        /// <summary>
        /// Both tests load the client kernel with just these two controller interfaces.
        /// </summary>
        private static readonly Type[] PrintServiceControllerTypes = { typeof(ILantavoPrintSetController), typeof(ILantavoPrintServicePrinterController) };

        [Fact]
        public async Task PrintSetsAndPrintersComeFromTheServerAndStatesGoBack()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start(PrintServiceControllerTypes);
            var service = server.Service();
            var printSets = kernel.Get<ILantavoPrintSetController>();
            LantavoPrintSet received = null;
            // The handler records the set and accepts it only when the separator flag is set; the
            // set submitted below has the flag set, so the callback answer checked afterwards is
            // expected to be true.
            printSets.PrintSetReceived += (sender, e) =>
            {
                received = e.PrintSet;
                e.Accepted = e.PrintSet.DoPrintJobSeparator;
            };

            // The submit starts on the server side, so the event arrives asynchronously and the
            // test polls with WaitFor before reading received.
            service.SubmitPrintSet(new LantavoPrintSet { DoPrintJobSeparator = true, SeparatorSheetHeight = 297 });
            Assert.True(LantavoClientComposition.WaitFor(() => received != null));
            Assert.Equal(297, received.SeparatorSheetHeight);
            // The answer goes back through the client's callback routing.
            Assert.True(kernel.Get<ILantavoServiceCallback>().OnServiceSubmitPrintSet(new LantavoPrintSetReceivedEventArgs(received)));

            // All three updates use job object id 5, and the server keys progress and costs by
            // that id, so the asserts index with 5.
            printSets.UpdateJobObjectProgress(5, 0.5);
            printSets.UpdateJobObjectCostTrackingData(5, new LantavoCostTrackingData { PrintedArea = 1.5, MediaLength = 2 });
            printSets.UpdateJobObjectStatus(5, LantavoProcessingStatuses.PrintComplete, new DateTime(2026, 1, 2));
            Assert.Equal(0.5, service.JobObjectProgress[5]);
            Assert.Equal(1.5, service.JobObjectCosts[5].PrintedArea);
            // JobObjectStatusReports holds one entry per report sent; Single().Single() requires
            // exactly one report holding one status, and Item2.Item1 is that status.
            Assert.Equal(LantavoProcessingStatuses.PrintComplete, service.JobObjectStatusReports.Single().Single().Item2.Item1);

            // A detected printer is added by the server, its state updated, then the server deletes it.
            var printers = kernel.Get<ILantavoPrintServicePrinterController>();
            LantavoInstalledPrinter added = null, updated = null;
            long deleted = 0;
            printers.PrinterAdded += (sender, e) => added = e.Printer;
            printers.PrinterUpdated += (sender, e) => updated = e.Printer;
            printers.PrinterDeleted += (sender, e) => deleted = e.PrinterId;
            // Only a display name is given; the id used below comes from the PrinterAdded event,
            // so the test waits for the event before reading added.Id.
            printers.InformServerOnDetectedPrinter("Plotter 44");
            Assert.True(LantavoClientComposition.WaitFor(() => added?.DisplayName == "Plotter 44"));
            printers.PrinterStateInfoChanged(added.Id, new LantavoPrinterStateInfo { ProductInfo = new LantavoPrinterProductInfo { SerialNumber = "SN-1" } });
            Assert.True(LantavoClientComposition.WaitFor(() => updated?.PrinterStateInfo.ProductInfo?.SerialNumber == "SN-1"));
            service.DeletePrinter(added.Id);
            Assert.True(LantavoClientComposition.WaitFor(() => deleted == added.Id));
            // After the delete, the server's printer list must be empty, since this was the only
            // printer it held.
            Assert.Empty(service.Printers);
        }

        [Fact]
        public async Task StatusesCollectedInAWindowGoOutOnceWithTheLastStatusPerObject()
        {
            await using var server = await LantavoJobsComposition.StartServerAsync();
            using var kernel = LantavoJobsComposition.Start(PrintServiceControllerTypes);
            var reports = server.Service().JobObjectStatusReports;
            var printSets = kernel.Get<ILantavoPrintSetController>();

            // Opens a collection window: from here on, status updates are held by the client
            // instead of being sent at once.
            printSets.StartCollectUpdateJobObjectStatus();
            printSets.UpdateJobObjectStatus(5, LantavoProcessingStatuses.Waiting, null);
            printSets.UpdateJobObjectStatus(6, LantavoProcessingStatuses.Waiting, null);
            // Job object 5 is updated a second time; only PrintComplete, its later status, should
            // reach the server.
            printSets.UpdateJobObjectStatus(5, LantavoProcessingStatuses.PrintComplete, null);
            // Nothing is sent while the window is still open.
            Assert.Empty(reports);
            printSets.FinishCollectUpdateJobObjectStatus();

            var report = reports.Single();
            // Sorting by id makes the check independent of the order inside the report; the
            // expected pairs are 5 with its last status and 6 with Waiting.
            Assert.Equal(new[] { (5L, LantavoProcessingStatuses.PrintComplete), (6L, LantavoProcessingStatuses.Waiting) },
                report.Select(s => (s.Item1, s.Item2.Item1)).OrderBy(s => s.Item1));
            // An empty window sends nothing.
            printSets.StartCollectUpdateJobObjectStatus();
            printSets.FinishCollectUpdateJobObjectStatus();
            // There is still one report, because the empty window added none.
            Assert.Single(reports);
        }
    }
}
