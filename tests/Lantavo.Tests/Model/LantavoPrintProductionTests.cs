/*
 * Tests the print production model: tasks that each hold one print object are linked into print
 * sets. The set must keep both sides of that link in step, add up a printing time from the
 * printer's speed table, and feed two helpers that reorder tasks. Task and Printer build the
 * fixtures. Every print object points to the one shared Media, whose media type parameter "7"
 * matches the only speed entry that Printer adds.
 */
using System;
using System.Linq;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Model
{
    /// <summary>Print production model (011): print objects, tasks and sets.</summary>
    public class LantavoPrintProductionTests
    {
        private static readonly LantavoMediaPrintModeVersionPath Media = new LantavoMediaPrintModeVersionPath
        {
            MediaId = 4,
            MediaInfoVersion = new LantavoMediaInfoVersion { MediaType = new LantavoMediaType { MediaTypeParameter = "7" } },
        };

        /// <summary>
        /// Builds a task with a single print object 300 mm wide; the first test's printing-time
        /// trace varies the height and colour mode, and the reordering tests group by the set
        /// number.
        /// </summary>
        private static LantavoPrintTask Task(int setNumber, double height, LantavoColorMode colorMode)
        {
            var task = new LantavoPrintTask();
            var printObject = new LantavoPrintObject { SetNumber = setNumber, MediaPrintModeVersionPath = Media, PrintPosition = new LantavoMillimeterPosition() };
            printObject.PanelRectangle = new LantavoMillimeterRectangle(0, 0, 300, height);
            // PrintQualitySetting is not assigned here, so a new print object must already carry
            // one for this line to work.
            printObject.PrintQualitySetting.ColorMode = colorMode;
            // Adding to PrintObjects also sets the object's PrintTask, as the first test checks.
            task.PrintObjects.Add(printObject);
            return task;
        }

        /// <summary>
        /// The minimum height of 100 raises the 90 mm colour page to 100 mm in the time trace, and
        /// the page gap adds 10 mm after each page; the feeder change time does not appear in the
        /// expected 23 s.
        /// </summary>
        private static De.Lantavo.Printer.LantavoInstalledPrinter Printer()
        {
            var printer = new De.Lantavo.Printer.LantavoInstalledPrinter
            {
                MinimumSize = new LantavoMediaSize { X = 300, Y = 100 },
                PrinterDescription = new LantavoPrinterDescription { SupportsColor = true },
            };
            var openApi = new LantavoPrinterStatePrinterSpecificOpenApi
            {
                Speed = new LantavoOpenApiSpeedInformation { PageGap = 10, ColorDepthChangeTime = 3, FeederChangeTime = 5 },
            };
            // The trace divides millimetres by these speeds to get seconds: 20 for grayscale and
            // 10 for colour.
            openApi.Speed.PrintSpeed.Add(new LantavoOpenApiPrintSpeedEntry { MediaType = 7, MonoSpeed = 20, ColorSpeed = 10 });
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = openApi;
            return printer;
        }

        [Fact]
        public void ObjectsTasksAndSetsStayConsistentAndGivePrintingTime()
        {
            var set = new LantavoPrintSet();
            var mono = Task(1, 190, LantavoColorMode.Grayscale);
            var color = Task(1, 90, LantavoColorMode.Color);
            // The mono task joins through the set's collection and the colour task through its
            // PrintSet property; the asserts below show that both routes update the other side of
            // the link.
            set.PrintTasks.Add(mono);
            color.PrintSet = set;

            Assert.Same(set, mono.PrintSet);
            Assert.Equal(new[] { mono, color }, set.PrintTasks);
            Assert.Same(mono, mono.PrintObjects.Single().PrintTask);
            // One object per task gives two; the printing time below adds 10 + 11 + 3 and
            // subtracts the unprinted final gap of 1, giving 23 s.
            Assert.Equal(2, set.PrintObjectCount);

            // mono: (190 + 10 gap) / 20 = 10 s; colour: (max(90, 100 minimum) + 10) / 10 = 11 s;
            // colour depth change 3 s; the last page gap 10 / 10 = 1 s is not printed.
            Assert.Equal(TimeSpan.FromSeconds(23), set.PrintingTime(Printer()));

            // Moving a task to another set takes it out of the first one.
            var other = new LantavoPrintSet();
            color.PrintSet = other;
            Assert.Equal(new[] { mono }, set.PrintTasks);
            Assert.Equal(new[] { color }, other.PrintTasks);
        }

        [Fact]
        public void ReversingWithinSetsKeepsTheSetOrder()
        {
            var a1 = Task(1, 100, LantavoColorMode.Color);
            var a2 = Task(1, 100, LantavoColorMode.Color);
            var b1 = Task(2, 100, LantavoColorMode.Color);
            var b2 = Task(2, 100, LantavoColorMode.Color);

            // With set numbers 1, 1, 2, 2, each set's tasks are reversed in place while set 1
            // still comes before set 2.
            Assert.Equal(new[] { a2, a1, b2, b1 }, LantavoPrintTask.ReversePrintTasksWithinSet(new[] { a1, a2, b1, b2 }));
        }

        [Fact]
        public void StackedPagesAreReversedSoTheFirstEndsOnTop()
        {
            var t1 = Task(1, 100, LantavoColorMode.Color);
            var t2 = Task(1, 100, LantavoColorMode.Color);
            var t3 = Task(1, 100, LantavoColorMode.Color);
            t1.PrintObjects[0].ExitPaperOrder = LantavoPaperOrder.SelectedForNextFileThanStacked;
            t2.PrintObjects[0].ExitPaperOrder = LantavoPaperOrder.SelectedForNextFileThanStacked;
            t3.PrintObjects[0].ExitPaperOrder = LantavoPaperOrder.SelectedForEachFileAlwaysOnTop;

            // The two stacked tasks are reversed to t2, t1 so t1 ends on top of the stack, while
            // t3, whose object stays on top for each file, keeps its place at the end; the second
            // argument is false here.
            Assert.Equal(new[] { t2, t1, t3 }, LantavoPrintTask.ReorderPrintTaskForFirstPageOnTop(new[] { t1, t2, t3 }, false));
        }

        [Fact]
        public void PrintingTimeIsZeroWithoutSpeedInformation()
        {
            var set = new LantavoPrintSet();
            set.PrintTasks.Add(Task(1, 100, LantavoColorMode.Color));

            // A new printer has no open API speed information, so the time falls back to zero
            // instead of throwing; only a null printer throws.
            Assert.Equal(TimeSpan.Zero, set.PrintingTime(new De.Lantavo.Printer.LantavoInstalledPrinter()));
            Assert.Throws<ArgumentNullException>(() => set.PrintingTime(null));
        }
    }
}
