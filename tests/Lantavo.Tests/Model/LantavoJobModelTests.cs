/*
 * Checks job model helpers on small job trees. Template builds a job template with one file, one
 * page, one area and two panels of two copies each, and TwoPages describes a PDF file with two
 * pages; both build new objects on every call, so tests share no mutable state. The main test
 * applies the template to a job for that file, then walks the objects through their statuses and
 * checks the unitary values. Further tests cover the template flag check, unitary values over
 * areas, mm to pixel conversion and rectangle intersection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Model
{
    /// <summary>Job model helpers (014): structure, templates, statuses, unitary values, mm/pixel.</summary>
    public class LantavoJobModelTests
    {
        // A template job: one file, one page, one area with two panels of 2 copies each.
        private static LantavoJobItem Template()
        {
            var template = LantavoJobItemHelperStatic.CreateJobItemStructure();
            // The Template flag is required: FillJobItemFromJobTemplate throws without it, as the
            // test further down shows.
            template.JobType = LantavoJobTypes.Template | LantavoJobTypes.Print;
            template.SetCount = 3;
            var file = new LantavoJobFile();
            template.JobFiles.Add(file);
            var page = new LantavoJobPage { IsInkedArea = true };
            file.JobPages.Add(page);
            var area = new LantavoJobArea { PrintQualitySetting = new LantavoPrintQualitySetting { ColorMode = LantavoColorMode.Color } };
            page.JobAreas.Add(area);
            for (var i = 0; i < 2; i++)
            {
                var panel = new LantavoJobPanel { Copies = 2 };
                area.JobPanels.Add(panel);
                // One object per panel, so the template holds two objects in all.
                panel.JobObjects.Add(LantavoJobItemHelperStatic.ConstructOneJobObject());
            }
            return template;
        }

        private static LantavoFileDetail TwoPages()
        {
            var detail = new LantavoFileDetail { OriginalFileName = "plan.pdf", FileFingerprint = "abc", FileType = LantavoFileType.Pdf };
            detail.PageDetails.Add(new LantavoPageDetail { PageIndex = 0, Size = new LantavoMillimeterSize(210, 297) });
            // Page indexes 0 and 1 appear as "Page 1" and "Page 2" after the template is applied.
            detail.PageDetails.Add(new LantavoPageDetail { PageIndex = 1, Size = new LantavoMillimeterSize(420, 297) });
            return detail;
        }

        [Fact]
        public void AJobBuiltFromATemplateFollowsTheStatusRules()
        {
            var template = Template();
            var job = LantavoJobItemHelperStatic.CreateJobItemStructure();
            var file = LantavoJobItemHelperStatic.CreateJobFileStructure(TwoPages(), "/in/plan.pdf", template.JobFiles[0]);
            job.JobFiles.Add(file);
            LantavoJobItemHelperStatic.FillJobItemFromJobTemplate(job, template);

            // The template's page, area and panels are applied to each page of the file.
            Assert.Equal("plan.pdf", file.DisplayName);
            Assert.Equal(new[] { "Page 1", "Page 2" }, file.JobPages.Select(p => p.DisplayName));
            Assert.All(file.JobPages, p => Assert.True(p.IsInkedArea));
            // Two pages with two panels each give 4 panels; the panels' Copies value of 2 does not
            // change how many panels there are.
            Assert.Equal(4, job.AllJobPanels().Count());
            Assert.Equal(3, job.SetCount);
            // The parent links lead from an object on the second page back to the job item itself.
            Assert.Same(job, file.JobPages[1].JobAreas[0].JobPanels[0].JobObjects[0].JobPanel.JobArea.JobPage.JobFile.JobItem);
            Assert.Equal(LantavoColorMode.Color, job.AllJobAreas().CalculateUnitaryColorMode());

            // Initial objects are opened, then sent to wait, then one is printed.
            Assert.Equal(LantavoProcessingStatuses.Initial, job.GetStatuses());
            // The predicate accepts every object, so all of them become Opened.
            job.SetStatuses(LantavoProcessingStatuses.Opened, s => true);
            // The count of objects moved from Opened to Waiting: 4, one per panel.
            Assert.Equal(4, job.SetStatusesWaitingFromOpened());
            Assert.Equal(LantavoProcessingStatuses.Waiting, job.GetStatuses());
            job.AllJobObjects().First().Status = LantavoProcessingStatuses.PrintComplete;
            // Mixed object statuses combine as flags, so both Waiting and PrintComplete are set.
            Assert.True(job.GetStatuses().HasAll(LantavoProcessingStatuses.Waiting | LantavoProcessingStatuses.PrintComplete));
            // One printed object and three waiting ones count as active as a whole; once the last
            // object is aborted the set is mixed, giving NonUnitary.
            Assert.Equal(LantavoProcessState.True, job.AllJobObjects().CalculateUnitaryActive());
            job.AllJobObjects().Last().Status = LantavoProcessingStatuses.ObjectAborted;
            Assert.Equal(LantavoProcessState.NonUnitary, job.CalculateUnitaryActive());
        }

        [Fact]
        public void TemplateFillingNeedsTheTemplateFlag()
        {
            var notATemplate = Template();
            notATemplate.JobType = LantavoJobTypes.Print;

            Assert.Throws<ArgumentException>(() => LantavoJobItemHelperStatic.FillJobItemFromJobTemplate(LantavoJobItemHelperStatic.CreateJobItemStructure(), notATemplate));
        }

        [Fact]
        public void ValuesDifferingAcrossTheSelectionAreNotUnitary()
        {
            var areas = new[]
            {
                new LantavoJobArea { RequestedFeederMediaSizeId = 5, TargetId = 1 },
                new LantavoJobArea { RequestedFeederMediaSizeId = 7, TargetId = 1 },
            };

            // Feeder sizes 5 and 7 differ, so the result is -1; both target ids are 1, so that
            // value is unitary; one area gives its own 5, and no areas also give -1.
            Assert.Equal(-1, areas.CalculateUnitaryFeederMediaSizeId());
            Assert.Equal(1L, LantavoJobItemHelperStatic.CalculateUnitaryTargetId(areas));
            Assert.Equal(5, areas.Take(1).CalculateUnitaryFeederMediaSizeId());
            Assert.Equal(-1, Array.Empty<LantavoJobArea>().CalculateUnitaryFeederMediaSizeId());
        }

        [Fact]
        public void MillimetersAndPixelsConvertWithTheResolution()
        {
            var resolution = new LantavoResolution(300, 150);

            // 25.4 mm is one inch: 300 px at 300 dpi across and 300 px for 50.8 mm at 150 dpi
            // down.
            var pixels = new LantavoMillimeterSize(25.4, 50.8).ToPixelSize(resolution);

            Assert.Equal(300, pixels.Width);
            Assert.Equal(300, pixels.Height);
            var back = pixels.ToMillimeterSize(resolution);
            Assert.Equal(25.4, back.Width, 6);
            Assert.Equal(50.8, back.Height, 6);
            // A zero resolution is rejected with an exception instead of being divided by.
            Assert.Throws<ArgumentOutOfRangeException>(() => pixels.ToMillimeterSize(new LantavoResolution(0, 150)));
        }

        [Fact]
        public void DisjointRectanglesIntersectToANegativeArea()
        {
            var a = new LantavoMillimeterRectangle(0, 0, 100, 100);
            var touching = new LantavoMillimeterRectangle(0, 0, 100, 100);
            touching.Intersect(new LantavoMillimeterRectangle(100, 0, 50, 100));
            a.Intersect(new LantavoMillimeterRectangle(200, 300, 50, 50));

            // A disjoint intersection gives a negative area, while rectangles that only share the
            // edge at x = 100 give exactly 0.
            Assert.True(a.Area < 0);
            Assert.Equal(0, touching.Area);
        }
    }
}
