/*
 * Tests model classes the WPF client binds to. These are the selected-items holder, which resolves
 * a selection of pages or panels into pages, areas and panels, and the collection that filters
 * simple checks by preferences and reports the worst result. They also cover the roll preview
 * section's size and value comparison, the HPGL additional parameter string, and LantavoPath's
 * split into directory and file name. Job builds a small job tree for the holder test; Check
 * builds an enabled image-clipping check with a chosen result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using Xunit;

namespace Lantavo.Tests.Wpf
{
    /// <summary>Model classes the WPF client reads: selection holder, enabled checks, roll preview, HPGL parameters, paths.</summary>
    public class LantavoWpfModelTests
    {
        // One job: a file with two pages; the first page has one area with two panels.
        private static LantavoJobItem Job(out LantavoJobPage page1, out LantavoJobPage page2, out LantavoJobArea area, out LantavoJobPanel panel1, out LantavoJobPanel panel2)
        {
            var job = LantavoJobItemHelperStatic.CreateJobItemStructure();
            // The job gets a fresh JobKey so the holder's JobId can be checked against it.
            job.JobKey = Guid.NewGuid();
            var file = new LantavoJobFile();
            job.JobFiles.Add(file);
            page1 = new LantavoJobPage();
            page2 = new LantavoJobPage();
            // The holder later finds page1 from panel2, so adding children through these
            // collections must link them to their parents.
            file.JobPages.Add(page1);
            file.JobPages.Add(page2);
            area = new LantavoJobArea();
            page1.JobAreas.Add(area);
            panel1 = new LantavoJobPanel();
            panel2 = new LantavoJobPanel();
            area.JobPanels.Add(panel1);
            area.JobPanels.Add(panel2);
            return job;
        }

        [Fact]
        public void SelectionHolderResolvesPagesAreasAndPanelsOfTheSelection()
        {
            var job = Job(out var page1, out var page2, out var area, out var panel1, out var panel2);
            var holder = new LantavoJobSelectedItemsHolder2();
            var changes = new List<string>();
            // Records every property name the holder raises; the test counts the SelectedItems
            // changes and looks for IsEditable in it.
            holder.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Selecting a page resolves down to its single area and both panels; the category
            // reported is Area.
            holder.UpdateSelectedItems(new ILantavoJobCreationListItem[] { page1 });
            Assert.Equal(new[] { area }, holder.SelectedJobAreas);
            Assert.Equal(new[] { panel1, panel2 }, holder.SelectedJobPanels);
            Assert.Equal(LantavoSelectionCategory.Area, holder.SelectionCategory);
            Assert.Equal(job.JobKey, holder.JobId);
            Assert.True(holder.IsEditable);

            // Selecting a panel resolves up to its page while keeping only that panel.
            holder.UpdateSelectedItems(new[] { panel2 });
            Assert.Equal(new[] { page1 }, holder.SelectedJobPages);
            Assert.Equal(new[] { panel2 }, holder.SelectedJobPanels);
            Assert.Equal(LantavoSelectionCategory.Panel, holder.SelectionCategory);

            // the same selection again changes nothing; an empty one is not editable
            var count = changes.Count(x => x == LantavoObservableSelectedItems.SelectedItemsPropertyName);
            // Repeating the same selection raises no further SelectedItems change.
            holder.UpdateSelectedItems(new[] { panel2 });
            Assert.Equal(count, changes.Count(x => x == LantavoObservableSelectedItems.SelectedItemsPropertyName));
            // A null selection clears the job: it is no longer editable, JobId goes back to
            // Guid.Empty, and an IsEditable change is raised.
            holder.UpdateSelectedItems(null);
            Assert.False(holder.IsEditable);
            Assert.Equal(Guid.Empty, holder.JobId);
            Assert.Contains(nameof(holder.IsEditable), changes);
        }

        /// <summary>
        /// Builds an image-clipping check switched on, with the given result as ResultBase.
        /// </summary>
        private static LantavoSimpleCheckImageClipping Check(LantavoSimpleCheckResult result)
        {
            var check = new LantavoSimpleCheckImageClipping("Image clipping", "_key", new Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation>(), false);
            check.Enabled = true;
            check.ResultBase = result;
            return check;
        }

        [Fact]
        public void EnabledChecksFollowThePreferencesAndGiveTheWorstResult()
        {
            var preferences = new LantavoPreferenceCollection();
            // The image-clipping check follows this preference, which starts enabled.
            var clippingPreference = LantavoPreferenceFactory.CreateSimpleCheckImageClippingPreference(true, null);
            preferences.Add(clippingPreference);
            var checks = new LantavoSimpleCheckCollection(null, "Page 1");
            var clipping = Check(LantavoSimpleCheckResult.Warning);
            checks.Add(clipping);
            // no preference for page clipping: counts as enabled
            var pageClipping = new LantavoSimpleCheckPageClipping("Page clipping", "_key2", new Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation>(), false) { Enabled = true };
            checks.Add(pageClipping);

            // Nothing is assigned to SimpleChecks yet, so the result is NoCheckExecuted.
            var enabled = new LantavoEnabledSimpleCheckCollection(preferences, false);
            Assert.Equal(LantavoSimpleCheckResult.NoCheckExecuted, enabled.Result);
            var resets = 0;
            enabled.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) resets++; };
            var forwarded = new List<object>();
            enabled.ItemPropertyChanged += (s, e) => forwarded.Add(s);

            // Both checks pass the filter, and Result is the worst of their results, here the
            // Warning from image clipping.
            enabled.SimpleChecks = checks;
            Assert.Equal(2, enabled.Count());
            Assert.Equal(LantavoSimpleCheckResult.Warning, enabled.Result);

            // Changing a member's result updates Result at once, and the change is forwarded
            // through ItemPropertyChanged with the check as sender.
            pageClipping.ResultBase = LantavoSimpleCheckResult.Error;
            Assert.Equal(LantavoSimpleCheckResult.Error, enabled.Result);
            Assert.Contains(pageClipping, forwarded);

            pageClipping.ResultBase = LantavoSimpleCheckResult.Ok;
            // Turning the preference off drops image clipping from the enabled list, leaving only
            // page clipping and its Ok result.
            clippingPreference.Enabled = false;
            Assert.Equal(new LantavoSimpleCheckBase[] { pageClipping }, enabled.ToList());
            Assert.Equal(LantavoSimpleCheckResult.Ok, enabled.Result);
            Assert.Equal(2, resets);

            // Removing the source empties the collection and resets Result.
            enabled.SimpleChecks = null;
            Assert.Empty(enabled);
            Assert.Equal(LantavoSimpleCheckResult.NoCheckExecuted, enabled.Result);
        }

        [Fact]
        public void RollSectionIsAsHighAsItsLowestPrintAndMatchesByValue()
        {
            var section = new LantavoRollPreviewSection { ShowCutLine = true };
            // The bottoms are 0 + 297 = 297 and 100 + 297 = 397, so the height is 397; the width
            // is the 914 passed in, not the objects' 630 mm extent.
            section.UpdateRollObjectsFrom(new[]
            {
                new LantavoRollPreviewObject(null, new LantavoMillimeterPosition(0, 0), new LantavoMillimeterSize(210, 297)),
                new LantavoRollPreviewObject(null, new LantavoMillimeterPosition(210, 100), new LantavoMillimeterSize(420, 297)),
            }, 914);
            Assert.Equal(914, section.PrintSize.Width);
            Assert.Equal(397, section.PrintSize.Height);

            var same = new LantavoRollPreviewSection { ShowCutLine = true };
            // New objects with the same positions and sizes, so ValueEquals must compare contents,
            // not references.
            same.UpdateRollObjectsFrom(section.RollObjects.Select(x => new LantavoRollPreviewObject(null, new LantavoMillimeterPosition(x.PrintPosition.Left, x.PrintPosition.Top), new LantavoMillimeterSize(x.PrintSize.Width, x.PrintSize.Height))), 914);
            Assert.True(same.ValueEquals(section, true));
            // For the same contents the boolean argument decides the answer.
            Assert.False(same.ValueEquals(section, false));
            same.ShowCutLine = false;
            // ShowCutLine is part of the comparison.
            Assert.False(same.ValueEquals(section, true));

            // With no objects the height falls to zero.
            same.UpdateRollObjectsFrom(null, 914);
            Assert.Equal(0, same.PrintSize.Height);
        }

        [Fact]
        public void HpglAdditionalParametersSurviveTheStringAndBadEntriesKeepDefaults()
        {
            var text = LantavoHpglAdditionalParameterConverter.CreateAdditionalParameterString(12, LantavoHpglFillDitherMode.Off, 0.75);
            var parameter = LantavoHpglAdditionalParameterConverter.CreateAdditionalParameterFromString(text);
            Assert.Equal(12, parameter.VectorMinimumHalftone);
            Assert.Equal(LantavoHpglFillDitherMode.Off, parameter.FillDitherMode);
            Assert.Equal(0.75, parameter.VectorDensity);

            // Key matching ignores case and spaces around the equals sign, and 7 is not taken, so
            // FillDitherMode keeps On. The non-number x leaves VectorMinimumHalftone at 0, and the
            // unknown key and the entry without an equals sign are passed over.
            parameter = LantavoHpglAdditionalParameterConverter.CreateAdditionalParameterFromString("vectordensity = 0.5;FillDitherMode=7;VectorMinimumHalftone=x;Other=1;junk");
            Assert.Equal(0.5, parameter.VectorDensity);
            Assert.Equal(LantavoHpglFillDitherMode.On, parameter.FillDitherMode);
            Assert.Equal(0, parameter.VectorMinimumHalftone);

            // A null string gives the defaults, with FillDitherMode On.
            Assert.Equal(LantavoHpglFillDitherMode.On, LantavoHpglAdditionalParameterConverter.CreateAdditionalParameterFromString(null).FillDitherMode);
        }

        [Theory]
        [InlineData(@"C:\jobs\plan.pdf", @"C:\jobs", "plan.pdf")]
        [InlineData(@"C:\plan.pdf", @"C:\", "plan.pdf")]
        [InlineData(@"C:/jobs//plan.pdf", @"C:/jobs", "plan.pdf")]
        [InlineData(@"C:\jobs\", @"C:\jobs", "")]
        [InlineData(@"C:\", null, "")]
        [InlineData(@"C:plan.pdf", "C:", "plan.pdf")]
        [InlineData(@"\\server\share\jobs\plan.pdf", @"\\server\share\jobs", "plan.pdf")]
        [InlineData(@"\\server\share\plan.pdf", @"\\server\share", "plan.pdf")]
        [InlineData(@"\\server\share", null, "share")]
        [InlineData("plan.pdf", "", "plan.pdf")]
        [InlineData(null, null, null)]
        [InlineData("  ", null, "  ")]
        public void PathIsSplitOnBothSeparatorsWithDriveAndShareRoots(string path, string directory, string fileName)
        {
            // Both separators and doubled ones are handled, and a trailing separator gives an
            // empty file name. A drive root is kept as directory only when a file follows it. A
            // bare root or a lone share has a null directory, a drive-relative name gives the
            // drive, and a bare file name gives an empty directory. Null or blank input yields a
            // null directory, with the name passed through.
            Assert.Equal(directory, LantavoPath.GetDirectoryName(path));
            Assert.Equal(fileName, LantavoPath.GetFileName(path));
        }
    }
}
