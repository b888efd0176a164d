/*
 * Builds a print job in memory and runs it through LantavoEngineJobManagerStatic the way the
 * client's job view does. Each panel's job object is expanded into one per copy and set, and each
 * is turned into a print object for a 914 mm roll printer. The print objects are grouped into
 * print tasks and then into a print set. The tests read the tasks back as short strings to check
 * how collation and job ordering split and order them, and where nesting places each object across
 * the roll. A further test checks the roll preview objects built from a chosen list of panels.
 */
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Xunit;

namespace Lantavo.Tests.Components
{
    public class LantavoEngineJobManagerStaticTests
    {
        // A 914 mm roll printer and a job with one page: panel 1 (200 x 300 mm, 2 copies) and panel 2 (400 x 300 mm, 1 copy).
        private static LantavoInstalledPrinter Printer()
        {
            // The media size with Id 5 is the one the job's area requests as its feeder media, and
            // the tests expect its 914 mm width as every print object's RollWidth; MaximumSize.Y
            // of 50000 is what PrintSet passes to CreatePrintTasks.
            var printer = new LantavoInstalledPrinter { Id = 9, PrinterStateInfo = new LantavoPrinterStateInfo(), MaximumSize = new LantavoMediaSize { X = 914, Y = 50000 } };
            printer.PrinterStateInfo.MediaSizes.MediaSizes.Add(new LantavoMediaSize { Id = 5, X = 914 });
            return printer;
        }

        private static LantavoJobItem Job(int setCount, bool collate, LantavoJobOrdering ordering)
        {
            // The job-level setting nests with a 10 mm distance; the expected positions step by
            // 210 mm, a 200 mm panel plus those 10 mm.
            var item = new LantavoJobItem { JobType = LantavoJobTypes.Print, SetCount = setCount, SetCollate = collate, JobOrdering = ordering, DoPrintSetSeparator = true };
            item.PrintSetting = new LantavoPrintSetting { NestingMode = LantavoNestMode.Nest, NestingDistance = 10 };
            var file = new LantavoJobFile { FileDetail = new LantavoFileDetail { FileType = LantavoFileType.Pdf } };
            item.JobFiles.Add(file);
            var page = new LantavoJobPage();
            file.JobPages.Add(page);
            var area = new LantavoJobArea { RequestedFeederMediaSizeId = 5, PrintQualitySetting = new LantavoPrintQualitySetting() };
            area.PrintSetting = new LantavoPrintSetting { NestingMode = LantavoNestMode.Dense };
            area.PanelSetting.HorizontalPanelMode = LantavoPanelMode.Exclusive;
            area.EffectiveScalingPlacement.ScalingFactor = 1;
            area.EffectiveScalingPlacement.OutputWhiteBorder = new LantavoMillimeterBorder();
            page.JobAreas.Add(area);
            // Each tuple is panel id, width in mm and copy count; every panel starts with a single
            // job object, which PrintSet multiplies by copies and sets.
            foreach (var (id, width, copies) in new[] { (1, 200.0, 2), (2, 400.0, 1) })
            {
                var panel = new LantavoJobPanel { Id = id, Copies = copies, ScaledAbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, width, 300) };
                area.JobPanels.Add(panel);
                panel.JobObjects.Add(new LantavoJobObject());
            }
            return item;
        }

        // The client's join (job information view model): job objects per copy and set, print objects, tasks, the set.
        private static LantavoPrintSet PrintSet(LantavoJobItem jobItem)
        {
            var printer = Printer();
            var hostPrinterSetting = new LantavoHostPrinterSetting();
            var workflowSetting = new LantavoWorkflowSetting();
            // With two sets, panel 1 (2 copies) yields four job objects and panel 2 (1 copy) two,
            // so six print objects; any null from CreatePrintObject is dropped before the count is
            // taken.
            var printObjects =
                (from jq in jobItem.AllJobPanels()
                 from jo in LantavoJobItemHelperStatic.CreateNewJobObjects(jq.JobObjects.First(), jq.Copies, jobItem.SetCount)
                 select LantavoEngineJobManagerStatic.CreatePrintObject(jo, jq, printer, hostPrinterSetting))
                .Where(x => x != null)
                .ToList();
            return LantavoEngineJobManagerStatic.CreatePrintSet(
                LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, jobItem, printer.MaximumSize.Y, workflowSetting),
                jobItem, printer.Id, printObjects.Count, workflowSetting);
        }

        /// <summary>
        /// Each task becomes one string of its objects as "panel/set.copy@left", e.g. "1/0.1@210"
        /// is panel 1, set 0, copy 1, placed 210 mm from the roll's left edge.
        /// </summary>
        private static IEnumerable<string> Tasks(LantavoPrintSet set) =>
            set.PrintTasks.Select(t => string.Join(" ", t.PrintObjects.Select(o => $"{o.JobPanelId}/{o.SetNumber}.{o.CopyNumber}@{o.PrintPosition.Left}")));

        [Fact]
        public void CollatedSetsAreSplitPerSetAndTheCopiesOfAPanelNestOnTheRoll()
        {
            var set = PrintSet(Job(2, true, LantavoJobOrdering.LifoTopUp));

            // Collated with LifoTopUp: one task per panel inside each set, with the sets in order;
            // panel 1's two copies share a row at 0 and 210, while the 400 mm panel 2 has a task
            // of its own.
            Assert.Equal(new[] { "1/0.0@0 1/0.1@210", "2/0.0@0", "1/1.0@0 1/1.1@210", "2/1.0@0" }, Tasks(set));
            Assert.True(set.IsCollatedSet);
            Assert.True(set.DoPrintSetSeparator);
            Assert.Equal(9, set.PrinterId);
            // Every object in every task carries the width of media size 5.
            Assert.All(set.PrintTasks.SelectMany(t => t.PrintObjects), o => Assert.Equal(914, o.RollWidth));
        }

        [Fact]
        public void FifoBottomUpReversesWithinEachCollatedSet()
        {
            var set = PrintSet(Job(2, true, LantavoJobOrdering.FifoBottomUp));

            // Only the panel order within each set is reversed; set 0 still comes before set 1.
            Assert.Equal(new[] { "2/0.0@0", "1/0.0@0 1/0.1@210", "2/1.0@0", "1/1.0@0 1/1.1@210" }, Tasks(set));
        }

        // The roll preview (LantavoRollPreviewViewModel of the client) shows each nested print task as a piece of the roll.
        [Fact]
        public void RollPreviewShowsEachNestedTaskOfTheGivenPanelsWithItsPanelsAtTheirNestedPlaces()
        {
            var job = Job(1, false, LantavoJobOrdering.LifoTopUp);
            var panels = job.AllJobPanels().ToList();

            // With one set there is one task of panel 1's two copies and one task of panel 2, each
            // returned as its own section.
            var sections = LantavoEngineJobManagerStatic.CreateRollPreviewObjects(panels, job, Printer(), new LantavoHostPrinterSetting(), new LantavoWorkflowSetting())
                .Select(s => s.ToList()).ToList();

            Assert.Equal(2, sections.Count);
            Assert.Equal(new[] { panels[0], panels[0] }, sections[0].Select(o => o.JobPanel));
            Assert.Equal(new[] { 0.0, 210.0 }, sections[0].Select(o => o.PrintPosition.Left));
            Assert.All(sections[0], o => Assert.Equal((200.0, 300.0), (o.PrintSize.Width, o.PrintSize.Height)));
            Assert.Same(panels[1], Assert.Single(sections[1]).JobPanel);
            Assert.Equal(400, sections[1][0].PrintSize.Width);

            // Only the panels given (those on the roll the preview shows) are placed.
            var onlySecond = LantavoEngineJobManagerStatic.CreateRollPreviewObjects(new[] { panels[1] }, job, Printer(), new LantavoHostPrinterSetting(), new LantavoWorkflowSetting());
            // The sections come back as a sequence of sequences, so two Single calls reach the one
            // placed object.
            Assert.Same(panels[1], Assert.Single(Assert.Single(onlySecond)).JobPanel);
        }

        [Fact]
        public void UncollatedSetsStayTogetherPerPanelAndGetNoSetSeparator()
        {
            // Uncollated: panel 1's four objects share one row, the last ending at 630 + 200 = 830
            // mm, within 914; panel 2's two 400 mm objects sit at 0 and 410, ending at 810 mm.
            var set = PrintSet(Job(2, false, LantavoJobOrdering.LifoTopUp));

            // Copies and sets of panel 1 fill its rows: four 200 mm objects (210 mm steps) on the 914 mm roll.
            Assert.Equal(new[] { "1/0.0@0 1/0.1@210 1/1.0@420 1/1.1@630", "2/0.0@0 2/1.0@410" }, Tasks(set));
            // The job asked for set separators, but the uncollated set has none.
            Assert.False(set.DoPrintSetSeparator);
        }
    }
}
