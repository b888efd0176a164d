using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Globalization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Represents a set to print.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(LantavoPrintTask))]
    public class LantavoPrintSet
    {
        /// <summary>
        /// Refers to the corresponding property of the class.
        /// </summary>
        public const string SpecialMultipagePsTreatmentPropertyName = "SpecialMultipagePsTreatment";

        /// <summary>
        ///     Back field for the SpecialMultipagePsTreatment property.
        /// </summary>
        private bool _specialMultipagePsTreatment;

        /// <summary>
        /// Refers to the corresponding property of the class.
        /// </summary>
        public const string DoPrintSetSeparatorPropertyName = "DoPrintSetSeparator";

        /// <summary>
        ///     Back field for the DoPrintSetSeparator property.
        /// </summary>
        private bool _doPrintSetSeparator;

        /// <summary>
        /// Refers to the corresponding property of the class.
        /// </summary>
        public const string DoPrintJobSeparatorPropertyName = "DoPrintJobSeparator";
        /// <summary>
        ///     Back field for the DoPrintJobSeparator property.
        /// </summary>
        private bool _doPrintJobSeparator;

        /// <summary>
        /// Defines the height of a separator sheet.
        /// </summary>
        private double _separatorSheetHeight = 210.0;
        
        /// <summary>
        ///     Back field for the SeparatorSheetHeightMode property.
        /// </summary>
        private LantavoSeparatorSheetHeightMode _separatorSheetHeightIncrement;

        /// <summary>
        /// Backes the print tasks property.
        /// </summary>
        private Collection<LantavoPrintTask> _printTasks;

        /// <summary>
        /// Contains the unitary jobId.
        /// </summary>
        long _jobId = -1;

        /// <summary>
        /// Gets the JobId of the print tasks, if unitary.
        /// </summary>
        /// <value>The job id.</value>
        public long JobId
        {
            get
            {
                // The value is recomputed on every read, so it follows changes to the tasks. It is
                // -1 when the set has no tasks or when the tasks carry different job ids.
                GetUnitaryJobId();
                return _jobId;
            }
        }

        /// <summary>
        /// Gets the print object count.
        /// </summary>
        /// <value>The print object count.</value>
        public int PrintObjectCount => GetPrintObjectCount();

        /// <summary>
        ///     Gets or sets a value indicating if special multi page PostScript files must be pre-processed or not.
        /// </summary>
        [DataMember]
        public bool SpecialMultipagePsTreatment
        {
            get => _specialMultipagePsTreatment;
            set
            {
                if (value != _specialMultipagePsTreatment)
                {
                    _specialMultipagePsTreatment = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating if a separator sheet should be printed after every set.
        /// </summary>
        [DataMember]
        public bool DoPrintSetSeparator
        {
            get => _doPrintSetSeparator;
            set
            {
                if (value != _doPrintSetSeparator)
                {
                    _doPrintSetSeparator = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating if a separator sheet should be printed after the job.
        /// </summary>
        [DataMember]
        public bool DoPrintJobSeparator
        {
            get => _doPrintJobSeparator;
            set
            {
                if (value != _doPrintJobSeparator)
                {
                    _doPrintJobSeparator = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the height of the separator sheet.
        /// </summary>
        [DataMember(IsRequired = false)]
        public double SeparatorSheetHeight
        {
            get => _separatorSheetHeight;
            set
            {
                if (value != _separatorSheetHeight)
                {
                    _separatorSheetHeight = value;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating if the separator sheet height and the spacing to other pages should scale with the
        ///     preceding print job.
        /// </summary>
        [DataMember(IsRequired = false)]
        public LantavoSeparatorSheetHeightMode SeparatorSheetHeightMode
        {
            get => _separatorSheetHeightIncrement;
            set
            {
                if (value != _separatorSheetHeightIncrement)
                {
                    _separatorSheetHeightIncrement = value;
                }
            }
        }

        /// <summary>
        /// Gets the print object count.
        /// </summary>
        /// <returns>System.Int32.</returns>
        private int GetPrintObjectCount()
        {
            var ret = 0;
            // This sums over every task. An empty set gives 0.
            foreach (var printTask in PrintTasks)
            {
                ret += printTask.PrintObjects.Count;
            }
            return ret;
        }

        /// <summary>
        /// Gets the unitary job identifier.
        /// </summary>
        private void GetUnitaryJobId()
        {
            if (PrintTasks != null && PrintTasks.Any())
            {
                var firstJobId = PrintTasks.First().JobId;
                foreach (var printTask in PrintTasks)
                {
                    if (printTask.JobId != firstJobId)
                    {
                        firstJobId = -1;
                        break;
                    }
                }
                // The first task's id is kept only if every task has the same id. A single
                // mismatch turns the result into -1.
                _jobId = firstJobId;
            }
            else
            {
                _jobId = -1;
            }
        }

        /// <summary>
        /// Calculates the needed printing time for the print set.
        /// Throws ArgumentNullException if parameter printer is null..
        /// </summary>
        /// <returns>System.TimeSpan.</returns>
        public TimeSpan PrintingTime(LantavoPrinterInfo printer)
        {
            // The check runs before the try block, so a null printer still reaches the caller
            // instead of being swallowed by the catch below.
            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            TimeSpan result = new TimeSpan();

            // Any exception during the estimate is traced and swallowed, and whatever time had
            // been summed up to that point is returned.
            try
            {
                LantavoPrintTask lastPrintTask = null;
                LantavoOpenApiPrintSpeedEntry lastPrintSpeedEntry = null;
                LantavoOpenApiSpeedInformation speed = printer?.PrinterStateInfo?.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi?.Speed;
                // Without speed information or without tasks the estimate is TimeSpan.Zero.
                if (speed != null && PrintTasks.Any())
                {
                    double minHeight = printer.MinimumSize.Y;
                    // The separator sheet is never shorter than the printer minimum, and one page
                    // gap is added. Example: separator 210, minimum 300, gap 5 gives 305.
                    double height = Math.Max(SeparatorSheetHeight, minHeight) + speed.PageGap;

                    // Smart speed printing counts only when all three hold: the printer offers the
                    // colour-page switch function, the setting is on, and the printer supports
                    // colour.
                    bool smartSpeedPrinting = printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Status.SpecialFunctionAvailable
                                                 .HasFlag(LantavoOpenApiSpecialFunction.DURING_PRINT_SWITCH_TO_FILE_COLOR_PAGE) &&
                                              printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Setting.SmartSpeedPrinting &&
                                              printer.PrinterDescription.SupportsColor;

                    var accumulatedColorPrintTasks = new List<LantavoPrintTask>();
                    var accumulatedTimeForColorPrintTasks = new TimeSpan();
                    var accumulatedTimeForMonochromePrintTask = new TimeSpan();
                    // This seeds the colour state from the first task, so a set that opens with
                    // colour pays the extra change time on the first saving.
                    var lastColorDepthWasColor = !PrintTasks.First().IsMonochrome;

                    foreach (var printTask in PrintTasks)
                    {
                        // First() throws on a task without print objects. The catch then ends the
                        // estimate early.
                        var firstPrintObject = printTask.PrintObjects.First();
                        // -1 means no delay. Any other value is taken as milliseconds and added
                        // before the task itself.
                        if (firstPrintObject.DelayForNextPage != -1)
                        {
                            result += new TimeSpan(TimeSpan.TicksPerMillisecond * firstPrintObject.DelayForNextPage);
                        }

                        // Time is height divided by speed in seconds. Example: height 500, gap 10,
                        // speed 100 gives 5.1 s.
                        var progressHeight = Math.Max(printTask.Height, minHeight) + speed.PageGap;

                        var mediaTypeParameter = firstPrintObject.MediaPrintModeVersionPath?.MediaInfoVersion?.MediaType
                                                  ?.MediaTypeParameter;
                        // The entry is matched by the invariant text of MediaType against the
                        // media type parameter. A null parameter matches no entry. This variable
                        // is overwritten on every task, so the final job-separator and page-gap
                        // terms use the entry of the last task.
                        lastPrintSpeedEntry = speed.PrintSpeed.FirstOrDefault(x => x.MediaType.ToString(CultureInfo.InvariantCulture) == mediaTypeParameter);

                        var insertedSpan = new TimeSpan();
                        var speedForSheet = 0;
                        // When no speed entry matches, the task adds only its delay. It adds no
                        // printing, switch, feeder or separator time.
                        if (lastPrintSpeedEntry != null)
                        {
                            speedForSheet = printTask.IsMonochrome
                                                ? lastPrintSpeedEntry.MonoSpeed
                                                : lastPrintSpeedEntry.ColorSpeed;

                            // A zero speed leaves the task's span at zero. Only a warning is
                            // traced.
                            if (speedForSheet != 0)
                            {
                                insertedSpan = new TimeSpan(Convert.ToInt64(Math.Round((progressHeight / speedForSheet) * TimeSpan.TicksPerSecond)));
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Speed for media {0} in {1} is zero!", mediaTypeParameter,
                                                       printTask.IsMonochrome ? "mono" : "color");
                            }

                            if (smartSpeedPrinting)
                            {
                                // Subtraction of e.g. 2.8s is delayed until
                                // - The next color page comes up. Here we have to subtract up to 2x2.8s
                                // - The 'PrintSet' comes to an end.
                                if (printTask.IsMonochrome)
                                {
                                    // A monochrome task is collected together with two sums: its
                                    // time at colour speed and its real time at mono speed. The
                                    // possible saving is settled only when the next colour task
                                    // comes or the set ends.
                                    accumulatedColorPrintTasks.Add(printTask);
                                    var accumulate =
                                        new TimeSpan(Convert.ToInt64(Math.Round((progressHeight / lastPrintSpeedEntry.ColorSpeed) * TimeSpan.TicksPerSecond)));
                                    accumulatedTimeForMonochromePrintTask = accumulatedTimeForMonochromePrintTask.Add(accumulate);
                                    accumulatedTimeForColorPrintTasks = accumulatedTimeForColorPrintTasks.Add(insertedSpan);
                                }
                                else if (accumulatedColorPrintTasks.Any())
                                {
                                    // The saving is the mono-speed time minus the colour-speed
                                    // time, plus one depth change, plus a second change if colour
                                    // preceded the run. Example: 12 s mono, 8 s at colour, change
                                    // 3 s, preceded by colour gives 4 + 3 + 3 = 10 s.
                                    var saveColorTasks = accumulatedTimeForColorPrintTasks - accumulatedTimeForMonochromePrintTask;
                                    var timeToSave = saveColorTasks.TotalSeconds + speed.ColorDepthChangeTime;
                                    if (lastColorDepthWasColor)
                                    {
                                        timeToSave += speed.ColorDepthChangeTime;
                                    }

                                    if (timeToSave > 0)
                                    {
                                        insertedSpan -= new TimeSpan(Convert.ToInt64(Math.Round(timeToSave * TimeSpan.TicksPerSecond)));
                                        // After a saving, the set separator below is timed at
                                        // colour speed.
                                        speedForSheet = lastPrintSpeedEntry.ColorSpeed; // The speed is not relevant

                                        foreach (var monoPage in accumulatedColorPrintTasks)
                                        {
                                            // The collected mono tasks are flagged to print in
                                            // colour mode, which is what makes the saving valid.
                                            monoPage.OverrideMonochromePrinting = true;
                                        }
                                    }

                                    accumulatedColorPrintTasks.Clear();
                                    accumulatedTimeForColorPrintTasks = new TimeSpan();
                                    accumulatedTimeForMonochromePrintTask = new TimeSpan();
                                    // After a colour task the run is reset, and the next saving
                                    // counts the second change.
                                    lastColorDepthWasColor = true;
                                }
                            }

                            // Switch and feeder changes are whole seconds taken from the speed
                            // information. They apply only from the second task on.
                            if (lastPrintTask != null)
                            {
                                // The switch time is not added to the color 'drying area' time
                                if (printTask.IsMonochrome != lastPrintTask.IsMonochrome)
                                {
                                    insertedSpan = insertedSpan.Add(new TimeSpan(0, 0, speed.ColorDepthChangeTime));
                                }

                                if (lastPrintTask != null)
                                {
                                    // A feeder change is charged unless media id, media size and
                                    // feeder index all match those of the previous task's first
                                    // object. SameMediaIdAndSize throws on an empty task.
                                    if (printTask.SameMediaIdAndSize(lastPrintTask) && firstPrintObject.UsedFeederIndex == lastPrintTask.PrintObjects.First().UsedFeederIndex)
                                    {
                                        // No downtime needed
                                    }
                                    else
                                    {
                                        insertedSpan = insertedSpan.Add(new TimeSpan(0, 0, speed.FeederChangeTime));
                                    }
                                }
                            }

                            result = result.Add(insertedSpan);

                            if (DoPrintSetSeparator && lastPrintTask != null && lastPrintSpeedEntry != null)
                            {
                                if (SeparatorSheetHeightMode == LantavoSeparatorSheetHeightMode.SnapWithLine)
                                {
                                    // In SnapWithLine mode the separator height is recomputed from
                                    // the previous task. The value persists for later tasks and
                                    // for the final job separator.
                                    height = Math.Max(lastPrintTask.Height + SeparatorSheetHeight, minHeight) + speed.PageGap;
                                }

                                // The separator is counted only where the set number changes
                                // between consecutive tasks. With speedForSheet at 0 the division
                                // yields infinity, and Convert.ToInt64 then throws into the catch.
                                if (firstPrintObject.SetNumber != lastPrintTask.PrintObjects.First().SetNumber)
                                {
                                    result += new TimeSpan(Convert.ToInt64(
                                                               Math.Round((height / speedForSheet) *
                                                                          TimeSpan.TicksPerSecond)));
                                }
                            }
                        }

                        lastPrintTask = printTask;
                    }

                    // This handles trailing mono tasks at the end of the set. Only one depth
                    // change is added here, because no switch back to mono follows.
                    if (accumulatedColorPrintTasks.Any() && lastColorDepthWasColor)
                    {
                        // The last print task was mono, we do not need to consider any 'undoing'
                        // costs for color printing.
                        var saveColorTasks = accumulatedTimeForColorPrintTasks - accumulatedTimeForMonochromePrintTask;
                        var timeToSave = saveColorTasks.TotalSeconds + speed.ColorDepthChangeTime;

                        if (timeToSave > 0)
                        {
                            result -= new TimeSpan(Convert.ToInt64(Math.Round((timeToSave) * TimeSpan.TicksPerSecond)));

                            foreach (var monoPage in accumulatedColorPrintTasks)
                            {
                                monoPage.OverrideMonochromePrinting = true;
                            }
                        }
                    }

                    if (lastPrintSpeedEntry != null)
                    {
                        var finalTask = PrintTasks.Last();
                        // The final terms use the last task's colour mode with the last matched
                        // speed entry.
                        int finalSpeed = finalTask.IsMonochrome ? lastPrintSpeedEntry.MonoSpeed : lastPrintSpeedEntry.ColorSpeed;

                        if (finalSpeed != 0)
                        {
                            if (DoPrintJobSeparator)
                            {
                                if (SeparatorSheetHeightMode == LantavoSeparatorSheetHeightMode.SnapWithLine)
                                {
                                    height = Math.Max(finalTask.Height + SeparatorSheetHeight, minHeight) + speed.PageGap;
                                }

                                // The job separator uses the current height, which may have been
                                // set by SnapWithLine in the loop.
                                result += new TimeSpan(Convert.ToInt64(Math.Round((height / finalSpeed) * TimeSpan.TicksPerSecond)));

                                // A set separator is also counted after the final set when its set
                                // number is above 0.
                                if (DoPrintSetSeparator && finalTask.PrintObjects.First().SetNumber > 0)
                                {
                                    result += new TimeSpan(Convert.ToInt64(Math.Round((height / finalSpeed) * TimeSpan.TicksPerSecond)));
                                }
                            }

                            // The last PageGap shouldn't be included in the printing time
                            result -= new TimeSpan(Convert.ToInt64(Math.Round(Convert.ToDouble(speed.PageGap) / finalSpeed * TimeSpan.TicksPerSecond)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            return result;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [DataMember]
        public virtual long Id { get; set; }

        /// <summary>
        ///     Gets or sets the target printer identifier.
        /// </summary>
        [DataMember]
        public virtual long PrinterId { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this set is a collated set. This is computed by scdaemon.
        /// </summary>
        [DataMember]
        public virtual bool IsCollatedSet { get; set; }

        /// <summary>
        /// Gets or sets the print tasks.
        /// </summary>
        /// <value>The print tasks.</value>
        [DataMember]
        public virtual Collection<LantavoPrintTask> PrintTasks
        {
            get
            {
                if (_printTasks == null)
                {
                    // The collection is created lazily and wired to the fixup, so tasks added
                    // through the getter get their PrintSet back-reference.
                    var collection = new FixupCollection<LantavoPrintTask>();
                    collection.CollectionChanged += FixupPrintTasks;
                    _printTasks = collection;
                }
                return _printTasks;
            }
            set
            {
                // Assigning the same instance does nothing. The handler is moved only between
                // FixupCollection instances, so a plain Collection gets no back-reference upkeep.
                if (!ReferenceEquals(_printTasks, value))
                {
                    var previousValue = _printTasks as FixupCollection<LantavoPrintTask>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupPrintTasks;
                    }
                    _printTasks = value;
                    var newValue = value as FixupCollection<LantavoPrintTask>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupPrintTasks;
                    }
                }
            }
        }
        #endregion
        #region Fixup
        /// <summary>
        /// Fixups the print tasks.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void FixupPrintTasks(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (LantavoPrintTask newItem in e.NewItems)
                {
                    // Adding a task sets its PrintSet. The task's setter then finds itself already
                    // contained and does not add it again.
                    newItem.PrintSet = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (LantavoPrintTask oldItem in e.OldItems)
                {
                    // A removed task is detached only if it still points here, so a task already
                    // moved to another set keeps its new parent.
                    if (ReferenceEquals(oldItem.PrintSet, this))
                    {
                        oldItem.PrintSet = null;
                    }
                }
            }
        }
        #endregion

    }
}
