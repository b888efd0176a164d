/*
 * Turns job panels of a job item into print objects, groups them into print tasks, nests the tasks
 * and orders them into a print set. CreatePrintObject calls SetScalingPlacementToPrintObject to
 * size and place each object and to apply printer borders, lead and trail and the maximum image
 * length rule. CreatePrintTasks splits objects into tasks by nesting compatibility and, for
 * collated multi-set jobs, by set number, then hands them to LantavoNester. CreatePrintSet wraps
 * tasks in a print set and reorders them by the job's ordering mode. CreateRollPreviewObjects
 * chains all of these for one preview pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using De.Lantavo.Common;

namespace De.Lantavo.Common.Components
{
    public static class LantavoEngineJobManagerStatic
    {
        /// <summary>
        /// Recomputes the effective scaling and placement of every job area of the item, always
        /// passing false. Print objects made afterwards read the refreshed
        /// EffectiveScalingPlacement values.
        /// </summary>
        public static void RefreshScalingPlacement(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            { 
                throw new ArgumentNullException("jobItem");
            }

            foreach (var jobArea in jobItem.AllJobAreas())
            {
                jobArea.CalculateEffectiveScalingPlacement(false);
            }
        }

        public static IReadOnlyList<LantavoPrintTask> CreatePrintTasks(IEnumerable<LantavoPrintObject> printObjects, LantavoJobItem jobItem, double printerMaximumHeight, LantavoWorkflowSetting workflowSetting)
        {
            // Null inputs give a null result rather than an exception.
            if (jobItem == null || printObjects == null || workflowSetting == null)
            {
                return null;
            }

            // split print objects whose print settings parameters influence nesting
            var printTasks = SplitCompatiblePrintObjects(printObjects);

            // split print tasks that contain objects with diferent set numbers
            if (jobItem.SetCollate && jobItem.SetCount > 1)
            {
                // Runs only when sets are collated and there are at least two sets, so each
                // resulting task holds objects of a single set number.
                printTasks = SplitPrintTasksBySetNumber(printTasks);
            }

            CreatePrintSet(printTasks, jobItem, 0, printObjects.Count(), workflowSetting);

            // The clone keeps the job item's own print setting unchanged when the height limit is
            // tightened below.
            var effectivePrintSetting = jobItem.PrintSetting.DeepClone();
            // A positive job limit is capped by the printer's limit; zero or less means no job
            // limit, so the printer's limit applies alone. Example: job 3000 and printer 2500 give
            // 2500; job 0 and printer 2500 give 2500.
            if (effectivePrintSetting.MaximumHeight > 0)
            {
                effectivePrintSetting.MaximumHeight = Math.Min(effectivePrintSetting.MaximumHeight,
                    printerMaximumHeight);
            }
            else
            {
                effectivePrintSetting.MaximumHeight = printerMaximumHeight;
            }

            // The nester's result replaces the task list, so callers get the placed tasks rather
            // than the split ones.
            printTasks = LantavoNester.PlacePrintObjects(printTasks, effectivePrintSetting, workflowSetting.RollWidthTolerance);

            return printTasks;
        }

        /// <summary>
        /// Builds a print set holding the given tasks, then reorders them by the job's ordering
        /// mode. Returns null if the job item, tasks or workflow setting is null.
        /// </summary>
        public static LantavoPrintSet CreatePrintSet(IEnumerable<LantavoPrintTask> printTasks, LantavoJobItem jobItem, long printerId, int printObjectsCount, LantavoWorkflowSetting workflowSetting)
        {
            if (jobItem == null || printTasks == null || workflowSetting == null)
            {
                return null;
            }

            // compose print set
            var printSet = new LantavoPrintSet()
            {
                Id = DateTime.Now.Ticks,
                DoPrintJobSeparator = jobItem.DoPrintJobSeparator,
                DoPrintSetSeparator = jobItem.DoPrintSetSeparator && jobItem.SetCollate, // print set separators only make sense for collated sets
                SeparatorSheetHeightMode = workflowSetting.SeparatorSheetHeightMode,
                SeparatorSheetHeight = workflowSetting.SeparatorSheetHeight,
                PrinterId = printerId,
                IsCollatedSet = jobItem.SetCollate,
                SpecialMultipagePsTreatment = jobItem.JobCreatorType.HasFlag(LantavoClientTypes.PrintService) && jobItem.JobFiles[0].FileDetail.FileType == LantavoFileType.Ps && printObjectsCount > 1, // special treatment for Windows native multipage PS files (only the first page scaling will be used)
            };

            // Tasks are added in the given order; the ordering switch below then rearranges them.
            foreach (var printTask in printTasks)
            {
                printSet.PrintTasks.Add(printTask);
            }

            // The example sequences in each case are set numbers as printed for two sets of three
            // pages, collated or uncollated. Whole-set reversal is used for collated sets, a plain
            // collection reversal for uncollated ones.
            switch (jobItem.JobOrdering)
            {
                // print in first out order:
                // Collated 1 1 1 2 2 2
                // Uncollated 1 2 1 2 1 2
                case LantavoJobOrdering.FifoBottomUp:
                    if (jobItem.SetCollate)
                    {
                        printSet.PrintTasks = LantavoPrintTask.ReversePrintTasksWithinSet(printSet.PrintTasks);
                    }
                    else
                    {
                        printSet.PrintTasks.ReverseCollection(true);
                    }
                    break;
                // print with the last page on top:
                // Collated 1 1 1 2 2 2
                // Uncollated 2 1 2 1 2 1
                case LantavoJobOrdering.LifoBottomUp:
                    // Rebuilds the task list through ReorderPrintTaskForFirstPageOnTop, using the
                    // collate flag to choose the grouping.
                    printSet.PrintTasks = LantavoPrintTask.ReorderPrintTaskForFirstPageOnTop(printSet.PrintTasks.ToList(), jobItem.SetCollate);
                    break;
                // print with the first page on top:
                // Collated 2 2 2 1 1 1
                // Uncollated 1 2 1 2 1 2
                case LantavoJobOrdering.FifoTopUp:
                    // FifoTopUp applies the same first-page-on-top reordering as LifoBottomUp,
                    // then also reverses it as FifoBottomUp does.
                    printSet.PrintTasks = LantavoPrintTask.ReorderPrintTaskForFirstPageOnTop(printSet.PrintTasks.ToList(), jobItem.SetCollate);
                    if (jobItem.SetCollate)
                    {
                        printSet.PrintTasks = LantavoPrintTask.ReversePrintTasksWithinSet(printSet.PrintTasks);
                    }
                    else
                    {
                        printSet.PrintTasks.ReverseCollection(true);
                    }
                    break;
                // standard order:
                // Collated 1 1 1 2 2 2
                // Uncollated 1 2 1 2 1 2
                case LantavoJobOrdering.LifoTopUp:
                // LifoTopUp and any other value keep the tasks in the order they were added.
                default: break;
            }
            return printSet;
        }

        /// <summary>
        /// Builds a print object for one job object. Failures are logged and give null instead of
        /// throwing, including the argument exceptions thrown by SetScalingPlacementToPrintObject.
        /// The panel comes from the job object, or from jobPanelFallback if the job object has
        /// none.
        /// </summary>
        public static LantavoPrintObject CreatePrintObject(LantavoJobObject jobObject, LantavoJobPanel jobPanelFallback,
            LantavoInstalledPrinter printer, LantavoHostPrinterSetting hostPrinterSetting)
        {
            if (jobObject == null)
            {
                LantavoTracer.TraceError("Can't create print object, because job object is null.");
                return null;
            }
            if (hostPrinterSetting == null)
            {
                LantavoTracer.TraceError("Can't create print object, because hostPrinterSetting is null.");
                return null;
            }
            if (printer == null)
            {
                LantavoTracer.TraceError("Can't create print object, because printer is null.");
                return null;
            }

            var jobPanel = jobObject.JobPanel ?? jobPanelFallback;
            if (jobPanel == null)
            {
                LantavoTracer.TraceError("Can't create print object, because job panel is null.");
                return null;
            }

            var jobArea = jobPanel.JobArea;
            if (jobArea == null)
            {
                LantavoTracer.TraceError("Can't create print object, because job area is null.");
                return null;
            }


            var printObject = new LantavoPrintObject();
            // No status callback is passed here, so the SetError limit behaviour still marks the
            // job object as shortened, but nobody is notified. Its exception then lands in the
            // ArgumentException handler and yields null.
            try
            {
                SetScalingPlacementToPrintObject(printObject, jobObject, jobPanelFallback, printer, hostPrinterSetting,
                    null);
            }
            catch (ArgumentNullException e)
            {
                LantavoTracer.TraceException(e, "Can't create print object");
                return null;
            }
            catch (ArgumentException e)
            {
                LantavoTracer.TraceException(e, "Can't create print object");
                return null;
            }

            printObject.SetNumber = jobObject.SetNumber;
            printObject.CopyNumber = jobObject.CopyNumber;
            printObject.JobPanelId = jobPanel.Id;
            printObject.PrintSetting = jobArea.PrintSetting;
            printObject.RequestedFeederType = jobArea.RequestedFeederType;
            printObject.MediaSizeId = jobArea.RequestedFeederMediaSizeId;
            // Looks up the requested feeder media size among the printer's reported sizes by id.
            // Its X extent becomes the roll width; with no match the roll width is left as it is.
            var mediaSize =
                printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(
                    x => x.Id == jobArea.RequestedFeederMediaSizeId);
            if (mediaSize != null)
            {
                printObject.RollWidth = mediaSize.X;
            }
            // Extra scale factors start neutral at 1.
            printObject.AdditionalScaleFactorX = 1;
            printObject.AdditionalScaleFactorY = 1;

            printObject.PrintQualitySetting.ColorMode = jobArea.CalculateEffectiveColorMode();
            var actualMediaInfoSubset = jobArea.CalculateUnitaryMediaInfoSubset();
            // The media type is deep cloned so the print object does not share it with the job
            // area. It stays null when no unitary media info subset is found.
            printObject.MediaPrintModeVersionPath = new LantavoMediaPrintModeVersionPath()
            {
                MediaInfoVersion =
                    new LantavoMediaInfoVersion()
                    {
                        MediaType = actualMediaInfoSubset != null ? actualMediaInfoSubset.MediaType.DeepClone() : null,
                    },
            };
            printObject.DelayForNextPage = jobArea.EffectiveScalingPlacement.OutputDelayForNextPage;
            return printObject;
        }

        /// <summary>
        /// The prints of <paramref name="jobPanels"/> as the roll preview shows them: a print object
        /// for every copy and set of each printable panel, nested and ordered into a print set on
        /// <paramref name="printer"/> as for printing; one list per nested print task (a piece of the
        /// roll between two cuts), each print at its nested position with its size for nesting.
        /// </summary>
        public static IEnumerable<IEnumerable<LantavoRollPreviewObject>> CreateRollPreviewObjects(IEnumerable<LantavoJobPanel> jobPanels, LantavoJobItem jobItem,
            LantavoInstalledPrinter printer, LantavoHostPrinterSetting hostPrinterSetting, LantavoWorkflowSetting workflowSetting)
        {
            // Any null argument yields null, so a caller cannot tell which argument was missing.
            if (jobPanels == null || jobItem == null || printer == null || hostPrinterSetting == null || workflowSetting == null)
            {
                return null;
            }

            // Print objects carry only the id of their panel, so each one is mapped to its panel here.
            var jobPanelsOfPrintObjects = new Dictionary<LantavoPrintObject, LantavoJobPanel>(ReferenceEqualityComparer.Instance);
            // Only panels printable on this host printer are used. Each one expands its first job
            // object into one object per copy and set, so a panel without job objects makes First
            // throw.
            foreach (var jobPanel in jobPanels.Where(x => x.IsPrintable(hostPrinterSetting)))
            {
                foreach (var jobObject in LantavoJobItemHelperStatic.CreateNewJobObjects(jobPanel.JobObjects.First(), jobPanel.Copies, jobItem.SetCount))
                {
                    var printObject = CreatePrintObject(jobObject, jobPanel, printer, hostPrinterSetting);
                    if (printObject != null)
                    {
                        // Objects that CreatePrintObject rejects are left out of both the map and
                        // the print set.
                        jobPanelsOfPrintObjects.Add(printObject, jobPanel);
                    }
                }
            }

            var printObjects = jobPanelsOfPrintObjects.Keys.ToList();
            // The printer's maximum Y size serves as the height limit for nesting. The printed
            // count passed to CreatePrintSet is the number of objects actually created.
            var printSet = CreatePrintSet(CreatePrintTasks(printObjects, jobItem, printer.MaximumSize.Y, workflowSetting), jobItem, printer.Id, printObjects.Count, workflowSetting);
            // Each task becomes one list of preview objects. The dictionary lookup needs the tasks
            // to still hold the same print object instances that were created above.
            return printSet.PrintTasks
                .Select(printTask => printTask.PrintObjects
                    .Select(x => new LantavoRollPreviewObject(jobPanelsOfPrintObjects[x], x.PrintPosition, x.SizeForNesting))
                    .ToList())
                .ToList();
        }

        /// <summary>
        /// Groups print objects into tasks one at a time. A Dense object joins the first existing
        /// task whose first object has the same panel id; any other object, or a Dense one with no
        /// match, opens a new task. Example: Dense objects from panels A, A, B give tasks [A, A]
        /// and [B]; the same objects in another nesting mode give three tasks.
        /// </summary>
        private static IReadOnlyList<LantavoPrintTask> SplitCompatiblePrintObjects(IEnumerable<LantavoPrintObject> printObjects)
        {
            var printTasks = new List<LantavoPrintTask>();
            LantavoPrintTask printTask;
            foreach (var printObject in printObjects)
            {
                printTask = null;
                if (printObject.PrintSetting.NestingMode == LantavoNestMode.Dense)
                {
                    // search printTasks if there is a printTask with only print objects of the same jobPanel
                    printTask =
                        printTasks.FirstOrDefault(
                            x =>
                                x.PrintObjects.First().JobPanelId == printObject.JobPanelId);
                }
                // no printTask with compatible print objects, so create a new one
                if (printTask == null)
                {
                    // Every new task gets an object straight away, so First in the search above
                    // never meets an empty task.
                    printTask = new LantavoPrintTask();
                    printTasks.Add(printTask);
                }
                printTask.PrintObjects.Add(printObject);
            }
            return printTasks;
        }

        /// <summary>
        /// Rebuilds the tasks so that each one holds a single set number. It makes passes for set
        /// numbers 0, 1, 2 and so on, and the result is ordered by set number first, then by
        /// original task. It moves objects out of the given tasks, so those end empty.
        /// </summary>
        private static IReadOnlyList<LantavoPrintTask> SplitPrintTasksBySetNumber(IEnumerable<LantavoPrintTask> printTasks)
        {
            var newPrintTasks = new List<LantavoPrintTask>();
            var printSetNumber = 0;
            LantavoPrintTask printTask;
            IEnumerable<LantavoPrintObject> printObjectSubSet;
            var anyPrintObjectLeft = false;
            do
            {
                // Reset for each pass; the loop stops after the first pass in which every original
                // task has been emptied.
                anyPrintObjectLeft = false;
                foreach (var originalPrintTask in printTasks)
                {
                    // get all print object of this print task belonging to the given set number
                    printObjectSubSet =
                        originalPrintTask.PrintObjects.Where(x => x.SetNumber == printSetNumber).ToList();
                    // if any print object with this set number is found, create a new print task with those print objects
                    if (printObjectSubSet.Any())
                    {
                        printTask = new LantavoPrintTask();
                        // refill print task with copied print objects, remove print objects from original print task
                        foreach (var printObject in printObjectSubSet)
                        {
                            printTask.PrintObjects.Add(printObject);
                            originalPrintTask.PrintObjects.Remove(printObject);
                        }
                        // Example: T1 holding sets 0 and 1 and T2 holding set 0 give, in order, T1
                        // set 0, T2 set 0, then T1 set 1.
                        newPrintTasks.Add(printTask);
                    }
                    // check if print objects left in print task
                    anyPrintObjectLeft = anyPrintObjectLeft || originalPrintTask.PrintObjects.Any();
                }
                // A set number with no objects still costs a pass; the loop goes on while any
                // object is left.
                printSetNumber++;
            } while (anyPrintObjectLeft);
            
            return newPrintTasks;
        }

        /// <summary>
        /// Fills rotation, scaling, anchor, borders and rectangles of the print object from the job
        /// area's effective scaling placement. It then adds lead and trail, turns negative top and
        /// bottom borders into a shrink of the panel rectangle, and checks the printer's maximum
        /// image length. Missing objects throw ArgumentNullException; a missing panel, area or job
        /// item throws ArgumentException.
        /// </summary>
        public static void SetScalingPlacementToPrintObject(LantavoPrintObject printObject, LantavoJobObject jobObject, LantavoJobPanel jobPanelFallback,
            LantavoInstalledPrinter printer, LantavoHostPrinterSetting hostPrinterSetting,
            Action<long, LantavoProcessingStatuses, DateTime?> updateJobObjectStatus)
        {
            if (printObject == null)
            {
                throw new ArgumentNullException("printObject");
            }

            if (jobObject == null)
            {
                throw new ArgumentNullException("jobObject");
            }

            if (hostPrinterSetting == null)
            {
                throw new ArgumentNullException("hostPrinterSetting");
            }

            if (printer == null)
            {
                throw new ArgumentNullException("printer");
            }

            var jobPanel = jobObject.JobPanel ?? jobPanelFallback;
            if (jobPanel == null)
            {
                throw new ArgumentException("JobPanel not found.");
            }
            var jobArea = jobPanel.JobArea;
            if (jobArea == null)
            {
                throw new ArgumentException("JobArea not found.");
            }
            // The job item is reached through the area's page and file; a break anywhere in that
            // chain counts as not found.
            var jobItem = jobArea.JobPage?.JobFile?.JobItem;
            if (jobItem == null)
            {
                throw new ArgumentException("JobItem not found.");
            }

            // Scan and copy jobs take the copy lead and trail values; every other job takes the
            // print values.
            var isCopyJob = jobItem.JobType.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Copy);

            printObject.PrintPosition = new LantavoMillimeterPosition();
            printObject.EffectiveRotation = jobArea.EffectiveScalingPlacement.OutputRotation;
            // ReSharper disable once PossibleNullReferenceException
            jobObject.EffectiveRotation = printObject.EffectiveRotation;

            // A quarter turn swaps axes, so the panel width, not its height, then runs along the
            // image length.
            bool doRotate; // doRotate true: print X is printer Y direction
            switch (printObject.EffectiveRotation)
            {
                case LantavoRotation.Rotate90:
                case LantavoRotation.Rotate270:
                    doRotate = true;
                    break;
                default:
                    doRotate = false;
                    break;
            }

            printObject.Scaling = jobArea.EffectiveScalingPlacement.ScalingFactor;
            printObject.AnchorRoll = jobArea.EffectiveScalingPlacement.OutputAnchorRoll;
            // The border starts as a copy of the area's output white border. It is replaced below
            // unless the horizontal panel mode is Exclusive.
            printObject.WhiteBorder.CopyContent(jobArea.EffectiveScalingPlacement.OutputWhiteBorder);
            printObject.AreaRectangle = jobArea.EffectiveAbsoluteRectangle;
            printObject.PanelRectangle = jobPanel.ScaledAbsoluteRectangle;

            if (jobArea.PanelSetting.HorizontalPanelMode != LantavoPanelMode.Exclusive)
            {
                // Outside Exclusive mode the border is reset to a new border and filled from the
                // printer's margins only when cropping on printer margins is off.
                printObject.WhiteBorder = new LantavoMillimeterBorder();
                if (!jobArea.PlacementSetting.DoCropOnPrinterMargins)
                {
                    printObject.WhiteBorder.UpdateFrom(
                        printer.PrinterMillimeterBorder(jobArea.PlacementSetting.DoCropOnPrinterMargins
                            ? LantavoMarginType.Type2
                            : LantavoMarginType.Type1));
                }
            }

            // MSCEDS-1050 Added offset for lead & trail
            SetScalingPlacementToPrintObjectAdditionalLeadTrail(printObject, hostPrinterSetting, isCopyJob);

            // MSCEDS-1050 Translate (negative) white borders to offsets
            var offsetFromPanelRect = new LantavoMillimeterBorder();
            // A negative top or bottom border becomes a positive offset and the border is set to
            // 0. Example: top -5 gives a top offset of 5 and a top border of 0.
            if (printObject.WhiteBorder.Top < 0)
            {
                offsetFromPanelRect.Top = -printObject.WhiteBorder.Top;
                printObject.WhiteBorder.Top = 0;
            }
            if (printObject.WhiteBorder.Bottom < 0)
            {
                offsetFromPanelRect.Bottom = -printObject.WhiteBorder.Bottom;
                printObject.WhiteBorder.Bottom = 0;
            }
            // The offsets refer to the print's top and bottom; turning them counterclockwise by
            // the effective rotation lines them up with the panel rectangle's own sides before
            // subtracting.
            offsetFromPanelRect.RotateCounterclockwise(printObject.EffectiveRotation);

            // MSCEDS-1050 Consider white border in panel size (image length excludes white border)
            printObject.PanelRectangle.SubtractBorder(offsetFromPanelRect);
            // diff is the spare image length: the maximum minus the extent along the feed
            // including both borders. Example: maximum 1000, height 900 and borders 50 and 80 give
            // diff -30.
            double diff;
            if (doRotate)
            {
                diff = hostPrinterSetting.MaximumImageLength -
                       (printObject.PanelRectangle.Size.Width + printObject.WhiteBorder.Left +
                        printObject.WhiteBorder.Right);
            }
            else
            {
                diff = hostPrinterSetting.MaximumImageLength -
                       (printObject.PanelRectangle.Size.Height + printObject.WhiteBorder.Top +
                        printObject.WhiteBorder.Bottom);
            }

            // A maximum of zero or less means no limit. Otherwise only an overrun, a negative
            // diff, triggers the configured behaviour.
            if (hostPrinterSetting.MaximumImageLength > 0 && diff < 0)
            {
                SetScalingPlacementToPrintObjectMaximumImageLengthBehviour(printObject, jobObject,
                    hostPrinterSetting, updateJobObjectStatus, doRotate, diff);
            }
        }

        /// <summary>
        /// Applies the host's chosen response once a print overruns the maximum image length by
        /// -diff.
        /// </summary>
        private static void SetScalingPlacementToPrintObjectMaximumImageLengthBehviour(LantavoPrintObject printObject, LantavoJobObject jobObject,
            LantavoHostPrinterSetting hostPrinterSetting, Action<long, LantavoProcessingStatuses, DateTime?> updateJobObjectStatus, bool doRotate, double diff)
        {
            // MSCEDS-1050 Respect limit
            switch (hostPrinterSetting.MaximumImageLengthBehavior)
            {
                case LantavoMaximumImageLengthBehavior.CutAtLimit:
                    // done already
                    break;
                // Adding the negative diff shrinks the panel extent along the feed by exactly the
                // overrun. Example: height 900 with diff -30 becomes 870, so height plus borders
                // equals the maximum.
                case LantavoMaximumImageLengthBehavior.Scale:
                    if (doRotate)
                    {
                        printObject.PanelRectangle.Size.Width += diff;
                        return;

                    }
                    printObject.PanelRectangle.Size.Height += diff;
                    break;
                case LantavoMaximumImageLengthBehavior.SetError:
                    // The job object is marked finished and shortened before the exception, so the
                    // status is set even when no callback is given.
                    jobObject.FinishedAt = DateTime.Now;
                    jobObject.Status = LantavoProcessingStatuses.FinishedShortened;
                    if (updateJobObjectStatus != null) // dummy for tests
                    {
                        updateJobObjectStatus(jobObject.Id, jobObject.Status, jobObject.FinishedAt);
                    }
                    // Callers such as CreatePrintObject catch this ArgumentException and drop the
                    // print object.
                    throw new ArgumentException("Print to large");
                case LantavoMaximumImageLengthBehavior.PrintError:
                    throw new ArgumentException("Print to large - should be halted already");
                case LantavoMaximumImageLengthBehavior.Disabled:
                case LantavoMaximumImageLengthBehavior.Ignore:
                default:
                    // ignore
                    break;
            }
        }

        /// <summary>
        /// Adds the master lead to the top border and the master trail to the bottom border,
        /// choosing copy or print values by job type. Example: a top border of 0 with a lead of 10
        /// becomes 10. Negative results are later turned into panel offsets by the caller.
        /// </summary>
        private static void SetScalingPlacementToPrintObjectAdditionalLeadTrail(LantavoPrintObject printObject,
            LantavoHostPrinterSetting hostPrinterSetting, bool isCopyJob)
        {
            var leadTrail = new LantavoMillimeterBorder(0);
            if (isCopyJob)
            {
                leadTrail.Top = hostPrinterSetting.MasterLeadCopy;
                leadTrail.Bottom = hostPrinterSetting.MasterTrailCopy;
            }
            else
            {
                leadTrail.Top = hostPrinterSetting.MasterLeadPrint;
                leadTrail.Bottom = hostPrinterSetting.MasterTrailPrint;
            }
            printObject.WhiteBorder.Top += leadTrail.Top;
            printObject.WhiteBorder.Bottom += leadTrail.Bottom;
        }
    }
}
