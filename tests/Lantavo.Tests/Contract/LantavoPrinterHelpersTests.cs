/*
 * Checks the printer model helpers. They turn two printer snapshots or two printer states into
 * change flags, merge one printer into another in place, turn printer info into an installed
 * printer that shares no objects, and round-trip media descriptions through XML to pick a
 * print-mode version. Printer() builds a new, identical printer on every call. Each test edits one
 * such copy and compares it with another, or copies between them, and then checks the resulting
 * flags or the object identities.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Xunit;

namespace Lantavo.Tests.Contract
{
    public sealed class LantavoPrinterHelpersTests
    {
        /// <summary>
        /// Every call builds new objects, so two results are equal by value and share no instance.
        /// The folder state is set so that folder comparisons have a value on both sides.
        /// </summary>
        private static LantavoInstalledPrinter Printer()
        {
            var printer = new LantavoInstalledPrinter { Id = 7, DisplayName = "Plotter", IsAvailable = true, PrintServiceId = 3 };
            printer.PrinterDescription.DisplayName = "Plotter 36";
            printer.Connections.Addresses.Add("127.0.0.1");
            printer.PrinterStateInfo.Folder = new LantavoFolderState();
            return printer;
        }

        [Fact]
        public void ChangedSnapshotGivesTheChangeFlags()
        {
            var current = Printer();
            var other = Printer();
            other.IsPaused = true;
            other.PrintServiceId = 4;
            // These three edits (paused, another print service, folder marked installed) are
            // expected to give exactly the three flags ORed together.
            other.PrinterStateInfo.Folder.Installed.Installed = true;

            var changes = current.ChangesBetweenPrinters(other);

            Assert.Equal(LantavoTargetChangeTypes.PrinterPaused | LantavoTargetChangeTypes.PrintServiceState | LantavoTargetChangeTypes.Statistics, changes);
            // A new printer with the same values gives None, so the comparison is by value, not by
            // reference.
            Assert.Equal(LantavoTargetChangeTypes.None, current.ChangesBetweenPrinters(Printer()));
        }

        /// <summary>
        /// A roll in feeder slot 1 carrying the given media id and remaining paper, with X set to
        /// 914.
        /// </summary>
        private static LantavoFeeder Roll(string mediaId, double remaining)
        {
            var feeder = new LantavoFeeder { Id = 1, Type = LantavoFeederType.FeederSlot1 };
            feeder.Installed.Installed = true;
            feeder.LoadedMedia.MediaIdBidi.MediaId = mediaId;
            feeder.LoadedMedia.MediaSize.X = 914;
            feeder.LoadedMedia.RemainingPaper.Value = remaining;
            return feeder;
        }

        [Fact]
        public void LessPaperIsAMediaChangeAndAnotherMediumAFeederChange()
        {
            var current = Printer().PrinterStateInfo;
            current.Feeders.Add(Roll("11", 50));
            var lessPaper = Printer().PrinterStateInfo;
            lessPaper.Feeders.Add(Roll("11", 40));
            var otherMedium = Printer().PrinterStateInfo;
            otherMedium.Feeders.Add(Roll("12", 50));

            // Only the remaining paper differs (50 against 40), and that alone counts as a media
            // change.
            Assert.Equal(LantavoTargetChangeTypes.MediaFeeders, current.ChangesBetweenPrinterStates(lessPaper));
            // Another media id in the same slot counts as both a feeder change and a media change.
            Assert.Equal(LantavoTargetChangeTypes.PrinterFeeders | LantavoTargetChangeTypes.MediaFeeders, current.ChangesBetweenPrinterStates(otherMedium));
        }

        [Fact]
        public void FolderThatAppearsCountsAsStatistics()
        {
            var current = Printer();
            // The current state has no folder while the other has one, and that is expected to
            // count as statistics.
            current.PrinterStateInfo.Folder = null;

            Assert.Equal(LantavoTargetChangeTypes.Statistics, current.PrinterStateInfo.ChangesBetweenPrinterStates(Printer().PrinterStateInfo));
        }

        [Fact]
        public void CopyMergesIntoTheDestinationsOwnObjects()
        {
            var destination = new LantavoInstalledPrinter();
            // The destination's own connections, feeder collection and state are kept before the
            // copy so the test can check afterwards that they are still the same instances.
            var connections = destination.Connections;
            var feeders = destination.PrinterStateInfo.Feeders;
            var state = destination.PrinterStateInfo.State;
            var merged = false;
            // A property change raised by the state info shows that the merge went through the
            // destination's own objects.
            destination.PrinterStateInfo.PropertyChanged += (sender, e) => merged = true;
            var source = Printer();
            source.IsPaused = true;
            source.PrinterStateInfo.Feeders.Add(Roll("11", 50));
            source.PrinterStateInfo.State.Errors = LantavoPrinterErrors.CoverOpen;

            destination.CopyPropertiesFrom(source);

            // The connections object stays the destination's own, but its addresses come from the
            // source.
            Assert.Same(connections, destination.Connections);
            Assert.Equal(new[] { "127.0.0.1" }, destination.Connections.Addresses);
            Assert.True(destination.IsPaused);
            Assert.Equal("Plotter", destination.DisplayName);
            // The host printer's views follow its feeder collection and state, which stay, and the merge.
            Assert.Equal("11", Assert.Single(feeders).LoadedMedia.MediaIdBidi.MediaId);
            Assert.Same(state, destination.PrinterStateInfo.State);
            Assert.Equal(LantavoPrinterErrors.CoverOpen, state.Errors);
            Assert.True(merged);
            // A plain printer-info destination with an installed printer as the source is expected
            // to throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new LantavoPrinterInfo().CopyPropertiesFrom(source));
        }

        [Fact]
        public void PrinterInfoBecomesAnInstalledPrinterSharingNothing()
        {
            // The installed printer is used through its printer-info type, which is the input
            // ToInstalledPrinter takes.
            LantavoPrinterInfo info = Printer();

            var installed = info.ToInstalledPrinter();

            Assert.Equal(7, installed.Id);
            // The display name comes from the printer description ("Plotter 36"), not from the
            // printer's own name ("Plotter").
            Assert.Equal("Plotter 36", installed.DisplayName);
            // State and connections are new objects with equal contents, so later changes to one
            // printer don't reach the other.
            Assert.NotSame(info.PrinterStateInfo, installed.PrinterStateInfo);
            Assert.NotSame(info.Connections, installed.Connections);
            Assert.Equal(info.Connections.Addresses, installed.Connections.Addresses);
        }

        /// <summary>
        /// One medium (11) with one active version (5), holding print mode 2 with versions 1, 3 and
        /// 2 in that order. Because of the order, "newest" has to be chosen by id, not by position:
        /// -1 gives 3.
        /// </summary>
        private static LantavoMediaInfo Media()
        {
            var printMode = new LantavoPrintMode { Id = 2, DisplayName = "Draft" };
            printMode.PrintModeVersions.Add(new LantavoPrintModeVersion { Id = 1, PrinterParams = "v1" });
            printMode.PrintModeVersions.Add(new LantavoPrintModeVersion { Id = 3, PrinterParams = "v3" });
            printMode.PrintModeVersions.Add(new LantavoPrintModeVersion { Id = 2, PrinterParams = "v2" });
            var compatibility = new LantavoMediaColorantCompatibility();
            compatibility.PrintModes.Add(printMode);
            var version = new LantavoMediaInfoVersion { Id = 5, IsActive = true, MediaType = new LantavoMediaType { MediaTypeParameter = "PAPER", MediaSubTypeParameter = "BOND" } };
            version.MediaColorantCompatibilities.Add(compatibility);
            var media = new LantavoMediaInfo { MediaId = 11, DisplayName = "Bond 80" };
            media.MediaInfoVersions.Add(version);
            return media;
        }

        [Fact]
        public void MediaXmlRoundTripGivesThePrintModePath()
        {
            var manager = new LantavoPrinterSpecificsMedia();
            // The XML comes back as a string, and the stream below feeds it back as UTF-16 bytes
            // behind a byte order mark.
            var xml = manager.SerializeMediaInfo(Media());
            LantavoMediaInfo media;
            // The XML text says it is UTF-16, as the string it was written to.
            using (var stream = new MemoryStream(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(xml)).ToArray()))
            {
                media = manager.DeserializeMediaInfo(stream);
            }

            // -1 takes the newest version of the print mode.
            var path = manager.CreateMediaPrintModeVersionPath(media, 2, -1);

            // The path holds only the chosen chain: medium 11, version 5 with its media type,
            // print mode 2 and print-mode version 3. The version and the print mode inside it have
            // their nested lists emptied.
            Assert.Equal(11, path.MediaId);
            Assert.Equal(5, path.MediaInfoVersion.Id);
            Assert.Equal("BOND", path.MediaInfoVersion.MediaType.MediaSubTypeParameter);
            Assert.Empty(path.MediaInfoVersion.MediaColorantCompatibilities);
            Assert.Empty(path.PrintMode.PrintModeVersions);
            Assert.Equal(3, path.PrintModeVersion.Id);
            // With no further input, ParseMedia returns the PrinterParams of the chosen version:
            // v3 for newest, v2 when version 2 is asked for by id.
            Assert.Equal("v3", manager.ParseMedia(path, null));
            Assert.Equal("v2", manager.ParseMedia(manager.CreateMediaPrintModeVersionPath(media, 2, 2), null));
        }

        [Fact]
        public void UnknownPrintModeIsRefused()
        {
            var manager = new LantavoPrinterSpecificsMedia();

            // An unknown print mode (9) and an unknown version (8) of a known mode both throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => manager.CreateMediaPrintModeVersionPath(Media(), 9, -1));
            Assert.Throws<InvalidOperationException>(() => manager.CreateMediaPrintModeVersionPath(Media(), 2, 8));
        }
    }
}
