using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
	/// <summary>
	/// This class allows to create nests from print tasks and their print objects.
	/// </summary>
	public class LantavoNester
	{
		private List<LantavoPrintTask> _nestedPrintTasks;
		/// <summary> The global nesting settings. </summary>
		public LantavoPrintSetting GlobalNestingSetting { get; set; }
		/// <summary> The tolerance for equal page width on a roll - in mm. </summary>
		public double RollWidthTolerance { get; set; }

		/// <summary> The print tasks to nest, ie to summarize in nested print tasks. </summary>
		public IEnumerable<LantavoPrintTask> PrintTasksToNest { get; set; }

		/// <summary> The resulting nested print tasks.</summary>
		public IReadOnlyList<LantavoPrintTask> NestedPrintTasks { get { return _nestedPrintTasks; } }

		/// <summary>
		/// Do the nesting work. The results are found in the <see cref="NestedPrintTasks"/> property afterwards.
		/// Only call this method if the property <see cref="GlobalNestingSetting"/> and <see cref="PrintTasksToNest"/> are set.
		/// </summary>
		public void DoNest()
		{
			// Both checks run before any nesting, so a failed call leaves NestedPrintTasks
			// unchanged.
			if (GlobalNestingSetting == null)
			{
                throw new InvalidOperationException("GlobalNestingSetting is null.");
			}
			if (PrintTasksToNest == null)
			{
                throw new InvalidOperationException("PrintTasksToNest is null.");
			}
			// Each call replaces the previous results.
			_nestedPrintTasks = SimplePlacePrintObjects(GlobalNestingSetting, PrintTasksToNest, RollWidthTolerance);
		}

		/// <summary>
		/// Place print objects.
		/// </summary>
        public static IReadOnlyList<LantavoPrintTask> PlacePrintObjects(IEnumerable<LantavoPrintTask> printTasks, LantavoPrintSetting globalNestSetting, double rollWidthTolerance)
		{
			if (printTasks == null)
			{
                throw new ArgumentNullException("printTasks");
			}
			if (globalNestSetting == null)
			{
                throw new ArgumentNullException("globalNestSetting");
			}
            return SimplePlacePrintObjects(globalNestSetting, printTasks, rollWidthTolerance);
		}


		/// <summary>
		/// Nesting writes PrintPosition on the given objects, so the inputs are modified in place.
		/// </summary>
		private static List<LantavoPrintTask> SimplePlacePrintObjects(LantavoPrintSetting globalNestSetting, IEnumerable<LantavoPrintTask> printTasks, double rollWidthTolerance)
		{
			var retVal = new List<LantavoPrintTask>();
			var aktPrintTask = new LantavoPrintTask();
			double xpos = 0;
			double ypos = 0;
			double maxHeight = 0;
			foreach (var printTask in printTasks)
			{
				// Null or empty tasks are skipped and do not close the current row.
				if (printTask == null || !printTask.PrintObjects.Any())
				{
					continue;
				}

				// Size, roll width and setting come from the first object only and are applied to
				// every object of this task.
				var firstObjectInTask = printTask.PrintObjects.First();
				// The tolerance lets slightly wider pages still fit. For example, roll 914 and
				// tolerance 2 allow xpos + width up to 916.
				var effRollWidth = firstObjectInTask.RollWidth + rollWidthTolerance;
				var size = firstObjectInTask.SizeForNesting;
				// In UsePrintObjectSetting mode the first object's own setting replaces the global
				// one for the whole task.
				var setting = (globalNestSetting.NestingMode == LantavoNestMode.UsePrintObjectSetting) ? firstObjectInTask.PrintSetting : globalNestSetting;

				int maximumCount = setting.EffectiveMaximumCount;
				double maximumHeight = setting.EffectiveMaximumHeight;

				// We are in collate mode only in case we want to nest print objects/print tasks to one row, all with only with one page.
				// It's not collate mode if we want to nest e.g. a normal print task and a technical print task defined as "only constructed by system"
				// or print tasks with more pages. The print task and there print sets still contain information about collate mode, too, but on this level
				// we neglect them.
				// The single property to decide if we are in collate mode is the "global nesting setting" of the LantavoPrintProductionModel.
                if (setting.NestingMode != LantavoNestMode.NestNextToEachOther || (aktPrintTask.PrintObjects.Any() && !CanNestTogether(aktPrintTask, printTask)))
                {
                    // A nested task is added only if it holds objects, so retVal never contains
                    // empty tasks.
                    if (aktPrintTask.PrintObjects.Any())
                    {
                        retVal.Add(aktPrintTask);
                        LantavoTracer.TraceDebug("Nesting: Created row with {0} objects", aktPrintTask.PrintObjects.Count);
                    }

                    // Each task that is not nested next to others, or that cannot join the current
                    // row, starts at origin 0/0 in a fresh nested task.
                    aktPrintTask = new LantavoPrintTask();
                    xpos = 0;
                    ypos = 0;
                    maxHeight = 0;
                }

                while (printTask.PrintObjects.Any())
				{
					var printObject = printTask.PrintObjects.First();
					int noOfObjects = aktPrintTask.PrintObjects.Count + 1;
					// This is true only when the row already holds an object and the new object is
					// taller than the tallest one so far.
					var frontBackPage = maxHeight > 0 && maxHeight < (size.Height);
					// The X advance includes the nesting distance and the X scale. For example,
					// width 200, distance 10 and scale 1.5 give xpos += 315.
					var objWidth = (size.Width + setting.NestingDistance) * printObject.AdditionalScaleFactorX;

                    // check if the print object to place is already needing a new row
                    if (noOfObjects > maximumCount || xpos + size.Width > effRollWidth || ypos + maxHeight > maximumHeight && frontBackPage)
					{
						// With SavePaperCut, a new row starts inside the same nested task, below
						// the current row, as long as the count and the total height still fit.
						// Otherwise the current nested task is closed.
						if (setting.SavePaperCut && noOfObjects <= maximumCount && ypos + maxHeight + size.Height <= maximumHeight)
						{
							xpos = 0;
							// The row is advanced by its tallest object plus the distance, scaled
							// by Y. For example, maxHeight 300, distance 10 and scale 1 give ypos
							// += 310.
							ypos += (maxHeight + setting.NestingDistance) * printObject.AdditionalScaleFactorY;
							maxHeight = 0;
						}
						else
						{
							if (aktPrintTask.PrintObjects.Any())
							{
								retVal.Add(aktPrintTask);
							    LantavoTracer.TraceDebug("Nesting: Split off {0} objects, {1} objects remaining in current print task", aktPrintTask.PrintObjects.Count, printTask.PrintObjects.Count);

							}
							aktPrintTask = new LantavoPrintTask();
							xpos = 0;
							ypos = 0;
							maxHeight = 0;
						}
					}

					// now place print object
					maxHeight = Math.Max(maxHeight, size.Height);
					aktPrintTask.PrintObjects.Add(printTask.PrintObjects.First());
					printObject.PrintPosition.Left = xpos;
					printObject.PrintPosition.Top = ypos;
					LantavoTracer.TraceDebug("Nesting: Placed object at {0}/{1}", xpos, ypos);
					xpos += objWidth;
				}
			}

            // The last open nested task is never added inside the loop, so it is flushed here.
            if (aktPrintTask.PrintObjects.Any())
			{
				retVal.Add(aktPrintTask);
                LantavoTracer.TraceDebug("Nesting: Created row with {0} objects", aktPrintTask.PrintObjects.Count);
			}
            LantavoTracer.TraceInfo("Nesting: Created {0} rows.", retVal.Count);
			return retVal;
		}

        /// <summary>
        /// Determins if the nesting of both print tasks, given as parameters, can be nested/joined together to one row.
        /// </summary>
        /// <param name="currentRow">The row already created during the nesting process so far.</param>
        /// <param name="printTask">The print task currently processed for nested.</param>
        /// <returns>True in case the print task will be nested together with the current row.</returns>
        private static bool CanNestTogether(LantavoPrintTask currentRow, LantavoPrintTask printTask)
        {
            // Both tasks must hold at least one object. The caller only calls this when the
            // current row and the task are non-empty.
            var currentPrintObject = currentRow.PrintObjects.First();
            var comingPrintObject = printTask.PrintObjects.First();

            // Roll widths are compared with a fixed 0.01 tolerance, independent of
            // RollWidthTolerance. Set numbers must match only when the incoming task is a collated
            // set.
            return
                LantavoNewToolsPortable.AlmostEquals(currentPrintObject.RollWidth, comingPrintObject.RollWidth, 0.01) &&
                currentPrintObject.MediaId == comingPrintObject.MediaId &&
                currentPrintObject.MediaInfoVersionId == comingPrintObject.MediaInfoVersionId &&
                currentPrintObject.PrintModeId == comingPrintObject.PrintModeId &&
                currentPrintObject.PrintModeVersionId == comingPrintObject.PrintModeVersionId &&
                currentPrintObject.ExitTray == comingPrintObject.ExitTray &&
                currentPrintObject.UsedFeederIndex == comingPrintObject.UsedFeederIndex &&
                currentPrintObject.RequestedFeederType == comingPrintObject.RequestedFeederType &&
                currentPrintObject.FoldingProgram == comingPrintObject.FoldingProgram &&
                currentPrintObject.MonochromeColorant == comingPrintObject.MonochromeColorant &&
                currentPrintObject.MediaSizeId == comingPrintObject.MediaSizeId &&
                currentPrintObject.PrintQualitySetting.ColorMode == comingPrintObject.PrintQualitySetting.ColorMode &&
                (currentPrintObject.SetNumber == comingPrintObject.SetNumber || !printTask.PrintSet.IsCollatedSet);
        }
    }
}
