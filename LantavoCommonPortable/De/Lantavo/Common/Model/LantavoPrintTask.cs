using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Linq;
using System.Globalization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Represents a job object.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(LantavoPrintObject))]
    [KnownType(typeof(LantavoPrintSet))]
    public class LantavoPrintTask
    {
        #region Definitions

        /// <summary>
        /// Refers to the corresponding property of the class.
        /// </summary>
        public const string PrintSetPropertyName = "PrintSet";

        /// <summary>
        /// Refers to the corresponding property of the class.
        /// </summary>
        public const string PrintObjectsPropertyName = "PrintObjects";

        #endregion
        #region Fields

        /// <summary>
        ///     Current PrintTaskid.
        /// </summary>
        private static long _currentPrintTaskId = 1;

        /// <summary>
        /// The _print objects.
        /// </summary>
        private Collection<LantavoPrintObject> _printObjects;

        /// <summary>
        /// The 'parent' print set.
        /// </summary>
        private LantavoPrintSet _printSet;

        /// <summary>
        /// The printer job id.
        /// </summary>
        private long _jobId = -1;

        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrintTask" /> class.
        /// </summary>
        public LantavoPrintTask()
        {
            // Ids come from a static counter shared by all instances in the process.
            // Deserialization can overwrite the id through the Id data member.
            Id = _currentPrintTaskId++;
        }
        #endregion

        /// <summary>
        /// Gets the JobId of the print objects.
        /// </summary>
        /// <value>The job id. Or -1 when their are more the one available in theprint tasks.</value>
        public long JobId
        {
            get
            {
                // The value is recomputed on each read. It is -1 when the task is empty or its
                // objects carry different job ids.
                GetUnitaryJobId();
                return _jobId;
            }
        }

        /// <summary>
        /// Gets or sets the printer's job id.
        /// </summary>
        /// <value>The printer's job id.</value>
        public string PrinterJobId
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the used roll width reported by the printer.
        /// </summary>
        public double ReportedUsedRollWidth { get; set; }

        /// <summary>
        ///     Gets or sets the number of copies reported by the printer.
        /// </summary>
        public int ReportedCopies { get; set; }

        /// <summary>
        /// Computes the print tasks' "height"
        /// </summary>
        public double Height
        {
            get
            {
                var top = 0d;
                foreach (var printObject in PrintObjects)
                {
                    // The height is the highest top edge plus nesting height over all objects. An
                    // empty task has height 0.
                    top = Math.Max(top, printObject.PrintPosition.Top + printObject.SizeForNesting.Height);
                }

                return top;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="LantavoPrintTask"/> is monochrom.
        /// </summary>
        /// <value><c>true</c> if monochrom; otherwise, <c>false</c>.</value>
        public bool IsMonochrome
        {
            get
            {
                // Only the first object decides. Any mode other than Color counts as monochrome.
                // An empty task throws.
                return PrintObjects.First().PrintQualitySetting.ColorMode != LantavoColorMode.Color;
            }
        }

        /// <summary>
        ///     Gets or sets a value whether the printing of this task is to be monochrome despite the color content of the file
        ///     (IsMonochrome evaluates to false)
        /// </summary>
        [DataMember]
        public bool OverrideMonochromePrinting { get; set; }

        /// <summary>
        /// Sets the given status on all print objects that are not finished yet.
        /// </summary>
        /// <param name="status">The status.</param>
        public void SetStatusToUnfinishedPrintObjects(LantavoProcessingStatuses status)
        {
            foreach (var printObject in PrintObjects)
            {
                // Objects already in a finished state are left untouched.
                if (printObject.Status.HasOnly(LantavoProcessingStatuses.FinishedOk | LantavoProcessingStatuses.FinishedCancelledByUser | LantavoProcessingStatuses.FinishedWithErrors | LantavoProcessingStatuses.FinishedEncrypted)
                    || (printObject.Status.HasAny(LantavoProcessingStatuses.FinishedOk | LantavoProcessingStatuses.FinishedCancelledByUser | LantavoProcessingStatuses.FinishedWithErrors | LantavoProcessingStatuses.FinishedEncrypted)
                        && printObject.Status.HasOnly(LantavoProcessingStatuses.FinishedOk | LantavoProcessingStatuses.FinishedCancelledByUser | LantavoProcessingStatuses.FinishedWithErrors | LantavoProcessingStatuses.FinishedEncrypted | LantavoProcessingStatuses.CreateFailed)))
                {
                    // Do not touch already finished file
                }
                else if (status.HasAny(LantavoProcessingStatuses.FinishedErrorOpeningFile | LantavoProcessingStatuses.FinishedAbortedByDaemon))
                {
                    // The print object is now finished
                    printObject.FinishedAt = DateTime.Now;

                    // Set the final status
                    printObject.Status = status;

                    // Only the error-opening and aborted-by-daemon statuses stamp FinishedAt. They
                    // replace the status without keeping CreateFailed.
                    LantavoTracer.TraceInfo("Set the FinishedAt to {0} on item {2} ({1}, Status {3}).", printObject.FinishedAt, printObject.JobId, printObject.JobTitle, status);
                }
                else if (printObject.Status.HasAny(LantavoProcessingStatuses.CreateFailed))
                {
                    // CreateFailed is kept when any other status is set.
                    printObject.Status = status | LantavoProcessingStatuses.CreateFailed;
                }
                else
                {
                    printObject.Status = status;
                }
            }
        }

        /// <summary>
        /// Reorders print objects for first page on top.
        /// </summary>
        /// <param name="printTasks">The print tasks. a FifoList</param>
        /// <param name="isCollated">if set to <c>true</c> [is collated].</param>
        /// <returns>The sorted list of print tasks.</returns>
        /// <exception cref="System.ArgumentNullException">printTasks</exception>
        public static FixupCollection<LantavoPrintTask> ReorderPrintTaskForFirstPageOnTop(IEnumerable<LantavoPrintTask> printTasks, bool isCollated)
        {
            // Stacked pages are reversed, so the first page ends on top. Example, all in one set:
            // T1 and T2 stacked, then T3 on top gives T2, T1, T3. With collation, A1 and A2
            // stacked followed by stacked B1 gives A2, A1, B1.
            if (printTasks == null)
            {
                throw new ArgumentNullException(nameof(printTasks));
            }

            FixupCollection<LantavoPrintTask> ret = new FixupCollection<LantavoPrintTask>();
            List<LantavoPrintTask> temp = new List<LantavoPrintTask>();

            foreach (LantavoPrintTask task in printTasks)
            {
                // It goes like this. We find a print task with a different set number to the one in 'temp' (i.e. 
                // begining of new set)  if it is collated. In that case we reverse 'temp' add it to 'ret', and add 'temp' to ret. 
                // If task is uncollated, and not 'face up' add it to to 'temp'. If a 'face up' page is encountered reverse 'temp'
                // and add it to 'ret' if it exists. Then add the face up page to ret. After this add the last bunch of pages
                // in 'temp' to ret.
                if (isCollated && temp.Any() && task.PrintObjects.First().SetNumber != temp.First().PrintObjects.First().SetNumber)
                {
                    // We have reached a new set, reverse the temp and add it to the result in FIFO order.
                    temp.Reverse();
                    // The pending stack is flushed at each set boundary, but only when collated.
                    // Otherwise stacked pages from several sets are reversed together.
                    foreach (LantavoPrintTask task2 in temp)
                    {
                        ret.Add(task2);
                    }
                    temp.Clear();
                }

                // Now we know we are in the same set;
                switch (task.PrintObjects.First().ExitPaperOrder)
                {
                    // A stacked page waits in temp until a top page, a new set or the end of input
                    // flushes it in reverse.
                    case LantavoPaperOrder.SelectedForNextFileThanStacked:
                        // In this case you add the print task page to the stack.
                        temp.Add(task);
                        break;
                    case LantavoPaperOrder.NotSelected:
                    case LantavoPaperOrder.SelectedForEachFileAlwaysOnTop:

                        // In this case we first write the contents of the temp.
                        if (temp.Any())
                        {
                            temp.Reverse();
                            foreach (LantavoPrintTask tempTask in temp)
                            {
                                ret.Add(tempTask);
                            }

                            temp.Clear();
                        }

                        // And the write the current task
                        ret.Add(task);
                        break;
                    // An unknown order is traced and emitted in place, like a top page, without
                    // flushing the pending stack first.
                    default:
                        LantavoTracer.TraceError("Invalid ExitPaperOrder {0}", task.PrintObjects.First().ExitPaperOrder);
                        ret.Add(task);
                        break;
                }
            }

            // Finally we need to add the last bunch of pages from temp.
            temp.Reverse();
            // The remaining stack is flushed reversed. An empty input gives an empty collection.
            foreach (LantavoPrintTask tempTask in temp)
            {
                ret.Add(tempTask);
            }
            return ret;
        }

        /// <summary>
        /// Reverses the print tasks within set.
        /// </summary>
        /// <param name="printTasks">The print tasks.</param>
        /// <returns>The print tasks, reversed within each set.</returns>
        /// <exception cref="System.ArgumentNullException">printTasks</exception>
        public static FixupCollection<LantavoPrintTask> ReversePrintTasksWithinSet(IEnumerable<LantavoPrintTask> printTasks)
        {
            // Each run of equal set numbers is reversed and the runs keep their order. Example:
            // A1, A2, B1, B2 gives A2, A1, B2, B1. A set that appears again after another set
            // forms its own run. Every task needs at least one print object.
            if (printTasks == null)
            {
                throw new ArgumentNullException(nameof(printTasks));
            }

            FixupCollection<LantavoPrintTask> ret = new FixupCollection<LantavoPrintTask>();
            List<LantavoPrintTask> temp = new List<LantavoPrintTask>();

            foreach (LantavoPrintTask task in printTasks)
            {
                // It goes like this. We find a print page with a different set number to the one in 'temp' (i.e. 
                // begining of new set). In that case we reverse 'temp' add it to 'ret', add 'temp' to ret and continue with the
                // next one.
                if (temp.Any() && task.PrintObjects.First().SetNumber != temp.First().PrintObjects.First().SetNumber)
                {
                    // We have reached a new set, reverse the temp and add it to the result in FIFO order.
                    temp.Reverse();
                    foreach (LantavoPrintTask task2 in temp)
                    {
                        ret.Add(task2);
                    }
                    temp.Clear();
                }

                temp.Add(task);
            }

            temp.Reverse();
            foreach (LantavoPrintTask task in temp)
            {
                ret.Add(task);
            }

            return ret;
        }

        /// <summary>
        /// Checkes if mediaid and size of this task is equal to another task.
        /// Throws ArgumentNullException if parameter other is null.
        /// Throws ArgumentException if parameter other is empty.
        /// Throws InvalidOperationException when this print task is empty.
        /// </summary>
        /// <param name="other">LantavoPrintTask to compare</param>
        /// <returns>True if values are the same, false if they are different.</returns>
        public bool SameMediaIdAndSize(LantavoPrintTask other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The argument is checked before this instance, so an empty other is reported first as
            // ArgumentException.
            if (!other.PrintObjects.Any())
            {
                throw new ArgumentException("Print task is empty", nameof(other));
            }

            if (!PrintObjects.Any())
            {
                throw new InvalidOperationException("Print task is empty");
            }

            var otherpage = other.PrintObjects.First();
            var currentPage = PrintObjects.First();
            // Only the first objects of both tasks are compared.
            return otherpage.MediaId == currentPage.MediaId && otherpage.MediaSizeId == currentPage.MediaSizeId;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(Id={0}, PrinterJobId={1})", Id, PrinterJobId);
        }

        /// <summary>
        /// Gets the unitary job id.
        /// </summary>
        private void GetUnitaryJobId()
        {
            if (PrintObjects != null && PrintObjects.Any())
            {
                var firstJobId = PrintObjects.First().JobId;
                foreach (var printObject in PrintObjects)
                {
                    if (printObject.JobId != firstJobId)
                    {
                        firstJobId = -1;
                        break;
                    }
                }
                _jobId = firstJobId;
            }
            else
            {
                _jobId = -1;
            }
        }

        #region Properties
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [DataMember]
        public virtual long Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the print objects.
        /// </summary>
        /// <value>The print objects.</value>
        [DataMember]
        public virtual Collection<LantavoPrintObject> PrintObjects
        {
            get
            {
                if (_printObjects == null)
                {
                    var collection = new FixupCollection<LantavoPrintObject>();
                    collection.CollectionChanged += FixupPrintObjects;
                    _printObjects = collection;
                }
                return _printObjects;
            }
            set
            {
                // Assigning the same instance does nothing. The fixup handler is kept only on
                // FixupCollection instances.
                if (!ReferenceEquals(_printObjects, value))
                {
                    FixupCollection<LantavoPrintObject> previousValue = _printObjects as FixupCollection<LantavoPrintObject>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupPrintObjects;
                    }
                    _printObjects = value;
                    FixupCollection<LantavoPrintObject> newValue = value as FixupCollection<LantavoPrintObject>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupPrintObjects;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the print set.
        /// </summary>
        /// <value>The print set.</value>
        [DataMember]
        public virtual LantavoPrintSet PrintSet
        {
            get
            {
                return _printSet;
            }
            set
            {
                // The reference check stops the loop between this setter and the print set's
                // collection fixup, which set each other.
                if (!ReferenceEquals(_printSet, value))
                {
                    LantavoPrintSet previousValue = _printSet;
                    _printSet = value;
                    FixupPrintSet(previousValue);
                }
            }
        }

        /// <summary>
        /// Fixups the print set.
        /// </summary>
        /// <param name="previousValue">The previous value.</param>
        private void FixupPrintSet(LantavoPrintSet previousValue)
        {
            // The task is removed from the old set first and then added to the new one. The
            // Contains checks keep the task from being listed twice.
            if (previousValue != null && previousValue.PrintTasks.Contains(this))
            {
                previousValue.PrintTasks.Remove(this);
            }

            if (PrintSet != null && !PrintSet.PrintTasks.Contains(this))
            {
                PrintSet.PrintTasks.Add(this);
            }
        }

        /// <summary>
        /// Fixups the print objects.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void FixupPrintObjects(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (LantavoPrintObject newItem in e.NewItems)
                {
                    newItem.PrintTask = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (LantavoPrintObject oldItem in e.OldItems)
                {
                    // A removed object is cleared only if it still points to this task.
                    if (ReferenceEquals(oldItem.PrintTask, this))
                    {
                        oldItem.PrintTask = null;
                    }
                }
            }
        }

        #endregion
    }
}
