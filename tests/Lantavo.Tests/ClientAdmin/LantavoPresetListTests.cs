/*
 * Registers a controller for each preset kind and adds entries through a shared helper. The helper
 * returns the id the server assigns and waits until the entry shows up in the controller's
 * AllListEntries. The large test stores one entry of each kind and checks that fonts and colour
 * profiles cannot be sent. It then checks that a provider follows its controller, and exports the
 * presets to a temporary file and imports them again. The second test checks how a name that is
 * already taken is numbered.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.PresetImportExport;
using Lantavo.Tests.Client;
using Ninject;
using Xunit;

namespace Lantavo.Tests.ClientAdmin
{
    /// <summary>
    /// Every kind of preset list is stored and fetched back through its controller, a new
    /// entry with a taken name is renamed, the providers follow, and presets go to a file and back.
    /// </summary>
    [Collection(LantavoClientCollection.Name)]
    public sealed class LantavoPresetListTests
    {
        /// <summary>
        /// Controllers and providers enabled on top of the client's default set; the import/export
        /// provider depends on the list controllers being present.
        /// </summary>
        private static readonly Type[] PresetControllerTypes =
        {
            typeof(ILantavoListEntryController<LantavoScalingPlacementPreset>), typeof(ILantavoListEntryController<LantavoStampPreset>),
            typeof(ILantavoListEntryController<LantavoPrintQualityPreset>), typeof(ILantavoListEntryController<LantavoScanQualityPreset>),
            typeof(ILantavoListEntryController<LantavoHpglPreset>), typeof(ILantavoListEntryController<LantavoPsPreset>),
            typeof(ILantavoListEntryController<LantavoTechnicalLabelPreset>), typeof(ILantavoListEntryController<LantavoFontEntry>),
            typeof(ILantavoListEntryController<LantavoImageEntry>), typeof(ILantavoListEntryController<LantavoHotFolderPreset>),
            typeof(ILantavoListEntryController<LantavoEmailPrintPreset>), typeof(ILantavoListEntryController<LantavoColorProfile>),
            typeof(ILantavoFileFormatOutputPresetController), typeof(ILantavoSettingController), typeof(ILantavoMasterSecretEncryptionProvider),
            typeof(ILantavoUserAccountingController), typeof(ILantavoStampPresetProvider), typeof(ILantavoPageSizeController),
            typeof(ILantavoImportExportPresetsProvider)
        };

        /// <summary>
        /// The add returns a sequence of tuples; Single demands exactly one, and Item2 is the id.
        /// The type name is passed as the assertion message, so a failure names the preset kind.
        /// </summary>
        private static async Task<int> AddAndFetchAsync<T>(ILantavoListEntryController<T> controller, T entry) where T : class, ILantavoListEntry
        {
            var id = (await controller.AddOrUpdateListEntryAsync(entry)).Single().Item2;
            Assert.True(id > 0, typeof(T).Name);
            // entry.DisplayName is read after the add, so a name the server changed is what the
            // wait looks for.
            Assert.True(LantavoClientComposition.WaitFor(() => controller.AllListEntries.Any(x => x.Id == id && x.DisplayName == entry.DisplayName)), typeof(T).Name);
            return id;
        }

        /// <summary>
        /// For kinds with a parameterless constructor: builds an entry that has only a name and
        /// adds it through the kernel's controller.
        /// </summary>
        private static Task<int> AddAndFetchAsync<T>(IKernel kernel, string name) where T : class, ILantavoListEntry, new()
            => AddAndFetchAsync(kernel.Get<ILantavoListEntryController<T>>(), new T { DisplayName = name });

        [Fact]
        public async Task EveryPresetKindIsStoredAndFetchedAndGoesToAFileAndBack()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            using var kernel = LantavoAdminComposition.Start(PresetControllerTypes);
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn));

            // Only entries of the default tag type are exported.
            await AddAndFetchAsync(kernel.Get<ILantavoListEntryController<LantavoPrintQualityPreset>>(), new LantavoPrintQualityPreset { DisplayName = "Draft", TagType = LantavoTagType.Default });
            // Without the default tag type this entry stays out of the export, which is why only
            // print quality "Draft" comes back later.
            await AddAndFetchAsync<LantavoScanQualityPreset>(kernel, "Photo");
            await AddAndFetchAsync<LantavoScalingPlacementPreset>(kernel, "Fit");
            // The server offers the fonts installed on its machine; stamps name them.
            var fonts = kernel.Get<ILantavoListEntryController<LantavoFontEntry>>();
            // Fonts are offered by the server, so the test waits until at least one is visible
            // before naming it.
            Assert.True(LantavoClientComposition.WaitFor(() => fonts.VisibleListEntries.Any()));
            var stamps = kernel.Get<ILantavoListEntryController<LantavoStampPreset>>();
            var copy = new LantavoStampPreset { DisplayName = "Copy", TagType = LantavoTagType.Default };
            // Uses a font the server has, so this stamp passes the resource check on import.
            copy.Setting.TextFontFamily = fonts.VisibleListEntries.First().Name;
            var stampId = await AddAndFetchAsync(stamps, copy);
            var draft = new LantavoStampPreset { DisplayName = "Draft stamp", TagType = LantavoTagType.Default };
            // This font is absent, so the stamp is reported by CheckResourcesAsync and left out of
            // the import.
            draft.Setting.TextFontFamily = "NoSuchFont";
            await AddAndFetchAsync(stamps, draft);
            await AddAndFetchAsync<LantavoFoldingPreset>(kernel, "Z-fold");
            await AddAndFetchAsync<LantavoHpglPreset>(kernel, "Pens");
            await AddAndFetchAsync<LantavoPsPreset>(kernel, "Level 3");
            await AddAndFetchAsync<LantavoTechnicalLabelPreset>(kernel, "Title block");
            await AddAndFetchAsync<LantavoImageEntry>(kernel, "Logo");
            await AddAndFetchAsync<LantavoHotFolderPreset>(kernel, "Inbox");
            await AddAndFetchAsync<LantavoEmailPrintPreset>(kernel, "Mail in");
            // The file format output presets have their own controller interface, which the helper
            // takes as their list-entry controller.
            await AddAndFetchAsync<LantavoFileFormatOutputPreset>(kernel.Get<ILantavoFileFormatOutputPresetController>(), new LantavoFileFormatOutputPreset { DisplayName = "PDF" });
            // The entry is a job notification, added through the controller of its base type.
            await AddAndFetchAsync(kernel.Get<ILantavoListEntryController<LantavoNotificationEntry>>(), new LantavoJobNotificationEntry { DisplayName = "Job done", Notifications = LantavoNotificationTypes.JobCompletedLocallyById });

            // Fonts and colour profiles come from the server only; the client has nothing to send.
            Assert.Empty(await fonts.AddOrUpdateListEntryAsync(new LantavoFontEntry { DisplayName = "Arial" }));
            // An empty result means the controller sent nothing for this kind.
            Assert.Empty(await kernel.Get<ILantavoListEntryController<LantavoColorProfile>>().AddOrUpdateListEntryAsync(new LantavoColorProfile { DisplayName = "sRGB" }));

            // The provider shows the active public entries of its controller.
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoStampPresetProvider>().ActiveListEntries.Any(x => x.Id == stampId)));

            // Exported presets come back as new entries next to the old ones.
            var printQuality = kernel.Get<ILantavoListEntryController<LantavoPrintQualityPreset>>();
            // A unique file name in the temp folder, deleted in the finally block even when an
            // assertion fails.
            var file = Path.Combine(Path.GetTempPath(), $"lantavo-presets-{Guid.NewGuid():N}.xml");
            try
            {
                var importExport = kernel.Get<ILantavoImportExportPresetsProvider>();
                Assert.True(await importExport.ExportPresetsAsync(file, Path.GetTempPath()));
                var enabled = new LantavoEnabledListOfEnabledListEntriesContainer();
                var additional = new LantavoListOfListEntriesContainer();
                // Fills the enabled and additional containers from the exported file.
                Assert.Equal((true, false), await importExport.PrepareImportPresetsAsync(file, enabled, additional));
                // A stamp whose font the server lacks is left out of the import.
                Assert.Equal("NoSuchFont", await importExport.CheckResourcesAsync(enabled));
                Assert.True(await importExport.ApplyImportPresetsAsync(enabled, additional, Path.GetTempPath()));
                // The imported print quality preset collides with "Draft" and is stored as "Draft
                // (1)".
                Assert.True(LantavoClientComposition.WaitFor(() => printQuality.AllListEntries.Select(x => x.DisplayName).OrderBy(x => x).SequenceEqual(new[] { "Draft", "Draft (1)" })));
                // "Copy" comes back as "Copy (1)", and no second "Draft stamp" appears because its
                // font is missing.
                Assert.True(LantavoClientComposition.WaitFor(() => stamps.AllListEntries.Select(x => x.DisplayName).OrderBy(x => x).SequenceEqual(new[] { "Copy", "Copy (1)", "Draft stamp" })));
            }
            finally
            {
                // Runs whether or not the import assertions passed.
                File.Delete(file);
            }
        }

        [Fact]
        public async Task NewEntryWithATakenNameGetsTheNextFreeNumber()
        {
            await using var server = await LantavoStandInServer.StartAsync();
            // Only the HPGL controller is added to the default set.
            using var kernel = LantavoAdminComposition.Start(new[] { typeof(ILantavoListEntryController<LantavoHpglPreset>) });
            Assert.True(LantavoClientComposition.WaitFor(() => kernel.Get<ILantavoConnectionController>().IsLoggedOn));
            var hpgl = kernel.Get<ILantavoListEntryController<LantavoHpglPreset>>();
            await AddAndFetchAsync<LantavoHpglPreset>(kernel, "Pens");
            // "Pens" and "Pens (1)" are now taken, so the next free number is 2.
            await AddAndFetchAsync<LantavoHpglPreset>(kernel, "Pens (1)");

            var renamed = new LantavoHpglPreset { DisplayName = "Pens" };
            // The server's rename is written back into this same object, which the assertion below
            // reads.
            await AddAndFetchAsync(hpgl, renamed);
            var privateOne = new LantavoHpglPreset { DisplayName = "Pens", UserSid = "S-1-5-21-7" };
            // Entry with a UserSid set; it is added under the same name.
            await AddAndFetchAsync(hpgl, privateOne);

            Assert.Equal("Pens (2)", renamed.DisplayName);
            // The entry with a UserSid keeps its name, despite the public "Pens".
            Assert.Equal("Pens", privateOne.DisplayName);
        }
    }
}
