using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Lantavo.Tests.Client;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientAdmin
{
    /// <summary>
    /// The host printer, print services and printer infos; media from templates, renamed,
    /// cloned and deleted; media groups; page sizes with their groups and main groups.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoTargetsAndMediaTests
    {
        /// <summary>
        /// The display name is set on both the printer and its description, and the test later
        /// renames only the description.
        /// </summary>
        internal static LantavoInstalledPrinter NewHostPrinter()
        {
            var printer = new LantavoInstalledPrinter { Id = 7, PrintServiceId = 3, DisplayName = "Plotter", Template = new LantavoPrinterTemplate { MediaGroupId = 5 } };
            printer.PrinterDescription.DisplayName = "Plotter";
            // The test expects this slot to produce a media template named Bond with the extension
            // " (1)". A preset whose MediaTypeParameter is "12" is cloned from that template.
            printer.MediaTypeSlots.Add(new LantavoMediaTypeSlot { Slot = 1, MediaType = 12, DisplayName = "Bond" });
            return printer;
        }

        [Fact]
        public async Task HostPrinterMediaAndPageSizesGoThroughTheServer()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            // The kernel is declared after the server, so it is disposed first when the test ends.
            using var kernel = LantavoAdminComposition.Start(new[]
            {
                typeof(ILantavoTargetController), typeof(ILantavoPrinterInfoController), typeof(ILantavoMediaInfoController),
                typeof(ILantavoMediaTagController), typeof(ILantavoMediaPresetController), typeof(ILantavoPageSizeController)
            });
            // Every later call needs the logged-on connection, so a failed log-on stops the test
            // here and not at some later wait.
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn));
            var targets = kernel.Get<ILantavoTargetController>();
            // The handler is attached before UpdateTarget so the change cannot be missed.
            var hostPrinterChanged = false;
            targets.HostPrinterChanged += (sender, e) => hostPrinterChanged = true;

            targets.UpdateTarget(NewHostPrinter());
            // The test waits for the event and the new HostPrinter together, because either one
            // alone could be seen first.
            Assert.True(LantavoClientComposition.WaitFor(() => hostPrinterChanged && targets.HostPrinter?.Id == 7));
            Assert.True(LantavoClientComposition.WaitFor(() => targets.PrintServices.Any(s => s.Id == 3 && s.PrinterIds.Contains(7))));

            // The description name comes back through the printer infos and names the media group.
            kernel.Get<ILantavoPrinterInfoController>().UpdatePrinterDescriptionDisplayName("Plotter A0");
            var tags = kernel.Get<ILantavoMediaTagController>();
            // Media group 5 comes from the printer template and takes the new description name.
            Assert.True(LantavoClientComposition.WaitFor(() => tags.MediaGroupDisplayer.Any(g => g.MediaGroupId == 5 && g.DisplayName == "Plotter A0")));

            // A new medium is cloned from the printer's template for its media type.
            var presets = kernel.Get<ILantavoMediaPresetController>();
            Assert.True(LantavoClientComposition.WaitFor(() => presets.MediaTemplates.Any(t => t.DisplayName == "Bond" && t.DisplayExtension == " (1)")));
            // MediaTypeParameter is a string, so "12" stands for the slot's media type 12.
            await presets.AddOrUpdateListEntryAsync(new LantavoMediaPreset { DisplayName = "Bond 90", MediaTypeParameter = "12" });
            var media = kernel.Get<ILantavoMediaInfoController>();
            Assert.True(LantavoClientComposition.WaitFor(() => media.GetAllMediaInfoSubsetsForTarget(7).Any(m => m.DisplayName == "Bond 90")));
            Assert.True(LantavoClientComposition.WaitFor(() => presets.AllListEntries.Any(p => p.DisplayName == "Bond 90")));

            // Single assumes the preset produced exactly one medium for target 7 and throws if
            // there are more.
            var mediaId = media.GetAllMediaInfoSubsetsForTarget(7).Single().Identifier.MediaId;
            media.RenameMedia(mediaId, 5, "Bond 80");
            // The clone is made from the renamed medium before that medium is deleted, so its
            // source still exists.
            var cloneId = media.CreateMediaByCloningMedia(mediaId, 5, "Bond copy", null, true, 1);
            media.DeleteMedia(mediaId, 5);
            // SequenceEqual compares ids, names, count and order, so only the clone may be left.
            Assert.True(LantavoClientComposition.WaitFor(() => media.GetAllMediaInfoSubsetsForTarget(7).Select(m => (m.Identifier.MediaId, m.DisplayName)).SequenceEqual(new[] { (cloneId, "Bond copy") })));
            // The clone keeps the media type parameter of its source.
            Assert.Equal("12", media.GetMediaInfoSubsetsByMediaGroupId(5).Single().MediaType.MediaTypeParameter);

            // Page sizes sit in groups of main groups; each list is stored and fetched on its own change.
            var pageSizes = kernel.Get<ILantavoPageSizeController>();
            // The call returns one tuple per stored entry, and Item2 is the new id. Single asserts
            // that exactly one entry was stored.
            var mainGroupId = (await pageSizes.PageSizeMainGroupController.AddOrUpdateListEntryAsync(new LantavoPageSizeMainGroup { DisplayName = "ISO" })).Single().Item2;
            Assert.True(LantavoClientComposition.WaitFor(() => pageSizes.PageSizeMainGroupController.AllListEntries.Any(g => g.Id == mainGroupId)));
            var mainGroup = pageSizes.PageSizeMainGroupController.AllListEntries.Single(g => g.Id == mainGroupId);
            // The group gets both the main group's id and the stored main group object.
            var groupId = (await pageSizes.PageSizeGroupHelperController.AddOrUpdateListEntryAsync(
                new LantavoPageSizeGroupHelper { DisplayName = "A series", MainGroupId = mainGroupId, PageSizeMainGroup = mainGroup, TagType = LantavoTagType.MediaGroup })).Single().Item2;
            Assert.True(LantavoClientComposition.WaitFor(() => pageSizes.PageSizeGroupHelperController.VisibleListEntries.Any(g => g.Id == groupId)));
            // The group is read from AllListEntries once it shows in VisibleListEntries.
            var group = pageSizes.PageSizeGroupHelperController.AllListEntries.Single(g => g.Id == groupId);
            await pageSizes.PageSizeHelperController.AddOrUpdateListEntryAsync(new LantavoPageSizeHelper { DisplayName = "A0", GroupId = groupId, PageSizeGroupHelper = group });
            Assert.True(LantavoClientComposition.WaitFor(() => pageSizes.PageSizeHelperController.VisibleListEntries.Any(p => p.DisplayName == "A0")));
        }
    }
}
