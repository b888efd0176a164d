/*
 * Extension methods that copy one installed printer's data onto another, compute change flags
 * between two printer snapshots, and convert a printer info model into an installed printer.
 * CopyPropertiesFrom assigns most members directly but updates connections, state info, placement
 * and exit tray configuration on the destination's own objects. ChangesBetweenPrinters builds on
 * ChangesBetweenPrinterStates and ORs in flags for differences on the printer object itself.
 * ToInstalledPrinter detaches the data through a DataContractSerializer round trip, then moves
 * each property value by reflection onto a new LantavoInstalledPrinter.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Represents extension methods for <see cref="LantavoPrinter"/>s and extension methods associated to <see cref="LantavoPrinter"/>.
    /// </summary>
    public static class LantavoPrinterRelatedExtensions
    {
        /// <summary>
        /// Copies the properties from the given source <see cref="ILantavoTarget"/> to the given destination <see cref="ILantavoTarget"/>.
        /// </summary>
        /// <param name="destination">The destination <see cref="ILantavoTarget"/>.</param>
        /// <param name="source">The source <see cref="ILantavoTarget"/>.</param>
        public static void CopyPropertiesFrom(this ILantavoTarget destination, ILantavoTarget source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            // Only LantavoInstalledPrinter sources are copied; any other source type leaves the
            // destination unchanged without an error.
            var lantavoInstalledPrinter = source as LantavoInstalledPrinter;

            if (lantavoInstalledPrinter != null)
            {
                var destLantavoInstaledPrinter = destination as LantavoInstalledPrinter;
                // Both sides must be installed printers; a mismatch throws an ArgumentException
                // that names 'source', even though the destination's type is the incompatible one.
                if (!(destination is LantavoInstalledPrinter))
                {
                    throw new ArgumentException("Incompatible target types", "source");
                }

                // Connections, PrinterStateInfo, Placement and ExitTrayConfiguration are updated
                // through UpdateFrom or Merge on the objects the destination already holds, while
                // every other member here is a plain assignment from the source.
                destLantavoInstaledPrinter.Connections.UpdateFrom(lantavoInstalledPrinter.Connections);
                destLantavoInstaledPrinter.Description = lantavoInstalledPrinter.Description;
                destLantavoInstaledPrinter.DisplayName = lantavoInstalledPrinter.DisplayName;
                destLantavoInstaledPrinter.IsAvailable = lantavoInstalledPrinter.IsAvailable;
                destLantavoInstaledPrinter.IsInConfiguration = lantavoInstalledPrinter.IsInConfiguration;
                destLantavoInstaledPrinter.IsPaused = lantavoInstalledPrinter.IsPaused;
                destLantavoInstaledPrinter.PrintServiceId = lantavoInstalledPrinter.PrintServiceId;
                destLantavoInstaledPrinter.DefaultColorMediaId = lantavoInstalledPrinter.DefaultColorMediaId;
                destLantavoInstaledPrinter.DefaultMonoMediaId = lantavoInstalledPrinter.DefaultMonoMediaId;
                destLantavoInstaledPrinter.MediaTypeSlots = lantavoInstalledPrinter.MediaTypeSlots;
                destLantavoInstaledPrinter.PrinterStateInfo.Merge(lantavoInstalledPrinter.PrinterStateInfo);
                destLantavoInstaledPrinter.Placement.Merge(lantavoInstalledPrinter.Placement);
                destLantavoInstaledPrinter.ExitTrayConfiguration.Merge(lantavoInstalledPrinter.ExitTrayConfiguration);
                destLantavoInstaledPrinter.Margins = lantavoInstalledPrinter.Margins;
                destLantavoInstaledPrinter.MaximumSize = lantavoInstalledPrinter.MaximumSize;
                destLantavoInstaledPrinter.MinimumSize = lantavoInstalledPrinter.MinimumSize;
                destLantavoInstaledPrinter.Modules = lantavoInstalledPrinter.Modules;
                destLantavoInstaledPrinter.PrinterDescription = lantavoInstalledPrinter.PrinterDescription;
                destLantavoInstaledPrinter.LantavoHeader = lantavoInstalledPrinter.LantavoHeader;
            }
        }

        /// <summary>
        /// Computes the changes between printers.
        /// </summary>
        /// <param name="current">The current printer.</param>
        /// <param name="other">The other printer.</param>
        /// <returns>
        /// A <see cref="LantavoTargetChangeTypes" /> providing the changes made on the current <see cref="LantavoInstalledPrinter" />.
        /// </returns>
        public static LantavoTargetChangeTypes ChangesBetweenPrinters(this LantavoInstalledPrinter current, LantavoInstalledPrinter other)
        {
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // The result starts with the state comparison, so the feeder, media, printer state and
            // statistics flags come from there; the checks below only add bits with |= and never
            // clear one.
            var result = current.PrinterStateInfo.ChangesBetweenPrinterStates(other.PrinterStateInfo);
            if (current.IsInConfiguration != other.IsInConfiguration)
            {
                result |= LantavoTargetChangeTypes.PrinterConfiguration;
            }

            if (current.IsPaused != other.IsPaused)
            {
                result |= LantavoTargetChangeTypes.PrinterPaused;
            }

            // A change in availability and a change in print service id both set the same
            // PrintServiceState flag, so the result cannot tell the two apart.
            if (current.IsAvailable != other.IsAvailable)
            {
                result |= LantavoTargetChangeTypes.PrintServiceState;
            }

            if (current.PrintServiceId != other.PrintServiceId)
            {
                result |= LantavoTargetChangeTypes.PrintServiceState;
            }

            // Only MaximumWastage is compared on the placement; any other placement difference
            // sets no flag.
            if (current.Placement.MaximumWastage != other.Placement.MaximumWastage)
            {
                result |= LantavoTargetChangeTypes.PlacementEvaluation;
            }

            return result;
        }

        /// <summary>
        /// Computes the changes between printer states.
        /// </summary>
        /// <param name="current">The current printer state.</param>
        /// <param name="other">The other printer state.</param>
        /// <returns>A <see cref="LantavoTargetChangeTypes"/> providing the changes made on the current <see cref="LantavoInstalledPrinter"/>.</returns>
        public static LantavoTargetChangeTypes ChangesBetweenPrinterStates(this LantavoPrinterStateInfo current, LantavoPrinterStateInfo other)
        {
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            LantavoTargetChangeTypes result = LantavoTargetChangeTypes.None;

            // Only feeders that are installed and report no error are compared, so a feeder that
            // gets an error leaves the compared set and registers as a change only if its media no
            // longer appears among the remaining feeders.
            var currIstalledFeederses = current.Feeders.Where(x => x.Installed.Installed && x.State.Errors == LantavoFeederErrors.LantavoNoError);
            var otherInstalledFeederses = other.Feeders.Where(x => x.Installed.Installed && x.State.Errors == LantavoFeederErrors.LantavoNoError);
            // Distinct media ids are compared as sets. Example: current feeders with ids A, B, B
            // give [A, B], other feeders with B, A give [B, A]; the counts are equal and Except is
            // empty, so PrinterFeeders is not set. Since both lists are distinct, equal counts
            // plus an empty Except means the sets are equal.
            var currentFeedersList = currIstalledFeederses.Select(x => x.LoadedMedia.MediaIdBidi.MediaId).Distinct().ToList();
            var otherFeedersList = otherInstalledFeederses.Select(x => x.LoadedMedia.MediaIdBidi.MediaId).Distinct().ToList();

            if (currentFeedersList.Count != otherFeedersList.Count)
            {
                result |= LantavoTargetChangeTypes.PrinterFeeders;
            }
            else if (currentFeedersList.Except(otherFeedersList).Any())
            {
                result |= LantavoTargetChangeTypes.PrinterFeeders;
            }

            // The same set comparison is applied to tuples of size, remaining paper, media id and
            // error state, which compare by value. Example: remaining paper on one feeder dropping
            // from 10.0 to 9.5 sets MediaFeeders even though the media ids are unchanged.
            var currentMediaList = currIstalledFeederses.Select(x => new Tuple<double, double, double, string, LantavoFeederErrors>(x.LoadedMedia.MediaSize.X, x.LoadedMedia.MediaSize.Y, x.LoadedMedia.RemainingPaper.Value, x.LoadedMedia.MediaIdBidi.MediaId, x.State.Errors)).Distinct().ToList();
            var otherMediaList = otherInstalledFeederses.Select(x => new Tuple<double, double, double, string, LantavoFeederErrors>(x.LoadedMedia.MediaSize.X, x.LoadedMedia.MediaSize.Y, x.LoadedMedia.RemainingPaper.Value, x.LoadedMedia.MediaIdBidi.MediaId, x.State.Errors)).Distinct().ToList();

            if (currentMediaList.Count != otherMediaList.Count)
            {
                result |= LantavoTargetChangeTypes.MediaFeeders;
            }
            else if (currentMediaList.Except(otherMediaList).Any())
            {
                result |= LantavoTargetChangeTypes.MediaFeeders;
            }

            // PrinterState is set whenever ValueEquals reports a difference between the two
            // states.
            if (!current.State.ValueEquals(other.State))
            {
                result |= LantavoTargetChangeTypes.PrinterState;
            }

            var currentFolder = current.Folder;
            var otherFolder = other.Folder;
            // Two null folders count as equal, and a null current with a non-null other counts as
            // changed; a non-null current is handed to ValueEquals even when the other folder is
            // null.
            if ((currentFolder != null && !currentFolder.ValueEquals(otherFolder)) ||
                (currentFolder == null && otherFolder != null))
            {
                result |= LantavoTargetChangeTypes.Statistics;
            }

            // The trace is written only when at least one flag is set, so unchanged snapshots
            // produce no log output.
            if (result != LantavoTargetChangeTypes.None)
            {
                LantavoTracer.TraceInfo("Printer state has changed. The computed changes are: {0}.", result);
            }

            return result;
        }

        /// <summary>
        /// Converts your model <see cref="LantavoPrinterInfo"/> to an <see cref="LantavoInstalledPrinter"/>
        /// by copying all object values to the new object. Attributes, e.g. DisplayVisible are lost!.
        /// </summary>
        /// <param name="printerInfo">The printerInfo to convert.</param>
        /// <returns>The converted <see cref="LantavoInstalledPrinter"/></returns>
        public static LantavoInstalledPrinter ToInstalledPrinter(this LantavoPrinterInfo printerInfo)
        {
            if (printerInfo == null)
            {
                throw new ArgumentNullException("printerInfo");
            }

            var result = new LantavoInstalledPrinter();
            // Writing and reading back through the serializer yields printerInfo2, a separate
            // object graph, so the new installed printer does not hold the caller's instances;
            // members the serializer does not write come back with default values.
            var ser = new DataContractSerializer(typeof(LantavoPrinterInfo));
            using (var memStream = new MemoryStream())
            {
                ser.WriteObject(memStream, printerInfo);
                // The stream must be rewound after writing, otherwise ReadObject would start at
                // the end of the data and fail.
                memStream.Position = 0;
                var printerInfo2 = (LantavoPrinterInfo)ser.ReadObject(memStream);

                // Values are read from the copy printerInfo2, not from the argument; destination
                // properties without a setter are skipped by the CanWrite check.
                foreach (var propertyInfo in typeof(LantavoPrinterInfo).GetProperties())
                {
                    // Every public property of LantavoPrinterInfo must exist on
                    // LantavoInstalledPrinter, otherwise GetProperty returns null and this
                    // throws.
                    if (result.GetType().GetProperty(propertyInfo.Name).CanWrite)
                    {
                        result.GetType().GetProperty(propertyInfo.Name).SetValue(result, propertyInfo.GetValue(printerInfo2, null), null);
                    }
                }
            }

            // DisplayName is overwritten with the description's name after the copy, so it
            // replaces any DisplayName taken over by reflection; a null PrinterDescription throws
            // here.
            result.DisplayName = result.PrinterDescription.DisplayName;
            return result;
        }
    }
}
