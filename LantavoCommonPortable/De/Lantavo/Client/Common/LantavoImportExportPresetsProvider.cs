/*
 * Imports and exports device presets through a single XML file. Import runs in two steps:
 * PrepareImportPresetsAsync reads and version-checks the file and splits its lists into presets
 * and image or font resources. ApplyImportPresetsAsync then hands each preset list to the
 * controller for its type and restores stamp images before the stamp presets are stored. Export
 * mirrors this: PrepareExportPresetsAsync collects each controller's visible Default-tagged
 * entries and embeds the stamp images, and ApplyExportPresetsAsync merges everything and
 * serializes it. ImportPresetsAsync and ExportPresetsAsync chain the two steps, and
 * CheckResourcesAsync may run between the import steps to disable stamps whose font is missing.
 */
namespace De.Lantavo.Client.Common
{
  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Common;
  using De.Lantavo.Common.FileSystem;
  using De.Lantavo.Common.FileSystem.Common;
  using De.Lantavo.Common.Model;
  using De.Lantavo.Common.PresetImportExport;
  using Ninject;
  using Ninject.Injection;
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Threading.Tasks;

  [SuppressMessage("Recognizer", "CA1303:LocalizeText", Justification = "unused")]
  [SuppressMessage("Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "need this many resources")]
  public class LantavoImportExportPresetsProvider : ILantavoImportExportPresetsProvider
  {

    #region Fields

    /// <summary>
    /// Written into the exported header as the reader module name; it is computed once for the type
    /// and shared by all instances.
    /// </summary>
    private static readonly string ASSEMBLY_FULL_NAME = typeof(LantavoImportExportPresetsProvider).Assembly.FullName;
    /// <summary>
    /// AddImages stores this value as NameOfType on every embedded stamp image, and
    /// AddImageResource restores only resources carrying exactly this value, so both sides depend
    /// on it staying unchanged.
    /// </summary>
    private const string STAMP_PRESET_RESOURCE_IMAGE = "STAMP_PRESET_RESOURCE_IMAGE";

    /// <summary>
    /// The same array is passed to both SerializeInto and DeserializeFrom, so export and import use
    /// one set of types; a preset type added to the export path needs an entry here as well.
    /// </summary>
    private static readonly Type[] _importExportKnownTypes = new Type[]
    {
      typeof(LantavoPrintQualityPreset),
      typeof(LantavoStampPreset),
      typeof(LantavoScalingPlacementPreset),
      typeof(LantavoScanQualityPreset),
      typeof(LantavoHpglPreset),
      typeof(LantavoPsPreset),
      typeof(LantavoFoldingPreset),
      typeof(LantavoFileFormatOutputPreset),
      typeof(LantavoNotificationEntry),
      typeof(LantavoJobNotificationEntry),
      typeof(LantavoMachineNotificationEntry),
      typeof(LantavoMeteredNotificationEntry),
      typeof(LantavoPageSizeHelper),
      typeof(LantavoImageEntry),
      typeof(LantavoFontEntry),
      typeof(LantavoTechnicalLabelPreset)
    };

    #endregion

    #region Fields

    /// <summary>
    /// Page sizes are read and written through this controller's PageSizeHelperController, not
    /// through the controller itself.
    /// </summary>
    private readonly ILantavoPageSizeController _pageSizeController;
    private readonly ILantavoListEntryController<LantavoPrintQualityPreset> _printQualityPresetController;
    private readonly ILantavoListEntryController<LantavoStampPreset> _stampPresetController;
    private readonly ILantavoListEntryController<LantavoScalingPlacementPreset> _scalingPlacementPresetController;
    private readonly ILantavoListEntryController<LantavoScanQualityPreset> _scanQualityPresetController;
    private readonly ILantavoListEntryController<LantavoHpglPreset> _hpglPresetController;
    private readonly ILantavoListEntryController<LantavoPsPreset> _psPresetController;
    private readonly ILantavoListEntryController<LantavoFoldingPreset> _foldingPresetController;
    /// <summary>
    /// Has its own interface but offers the same VisibleListEntries and AddOrUpdateListEntriesAsync
    /// members used for the generic list controllers.
    /// </summary>
    private readonly ILantavoFileFormatOutputPresetController _fileFormatOutputPresetController;
    private readonly ILantavoListEntryController<LantavoTechnicalLabelPreset> _technicalLabelPresetController;
    /// <summary>
    /// One controller holds all notification entries; export splits them into three typed lists by
    /// their flags, and import routes all four notification type names back to it.
    /// </summary>
    private readonly ILantavoListEntryController<LantavoNotificationEntry> _notificationPresetController;
    /// <summary>
    /// Read only by CheckForMissingFonts, which looks up the font names used by imported stamp
    /// presets.
    /// </summary>
    private readonly ILantavoListEntryController<LantavoFontEntry> _fontEntryController;
    /// <summary>
    /// Used on export to find the image file behind each stamp and on import to detect images that
    /// already exist under a given display name.
    /// </summary>
    private readonly ILantavoListEntryController<LantavoImageEntry> _imageEntryController;
    /// <summary>
    /// Used only by FileUpload to send restored stamp images as stamp image uploads.
    /// </summary>
    private readonly ILantavoFileTransferController _fileTransferController;
    #endregion

    #region Construction/Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoImportExportPresetsProvider" /> class.
    /// </summary>
    /// <param name="pageSizeController">The page size controller.</param>
    /// <param name="printQualityPresetController">The print quality preset controller.</param>
    /// <param name="stampPresetController">The stamp preset controller.</param>
    /// <param name="scalingPlacementPresetController">The scaling placement preset controller.</param>
    /// <param name="scanQualityPresetController">The scan quality preset presentation controller.</param>
    /// <param name="hpglPresetController">The hpgl preset controller.</param>
    /// <param name="psPresetController">The PS preset controller.</param>
    /// <param name="foldingPresetController">The folding preset controller.</param>
    /// <param name="fileFormatOutputPresetController">The file format output preset controller.</param>
    /// <param name="notificationPresetController">The notification preset controller.</param>
    /// <param name="fontEntryController">The font entry controller.</param>
    /// <param name="imageEntryController">The image entry controller.</param>
    /// <param name="fileTransferController">The file transfer controller</param>
    /// <param name="technicalLabelPresetController">The technical label presets controller</param>
    [Inject]
    public LantavoImportExportPresetsProvider(
      ILantavoPageSizeController pageSizeController,
      ILantavoListEntryController<LantavoPrintQualityPreset> printQualityPresetController,
      ILantavoListEntryController<LantavoStampPreset> stampPresetController,
      ILantavoListEntryController<LantavoScalingPlacementPreset> scalingPlacementPresetController,
      ILantavoListEntryController<LantavoScanQualityPreset> scanQualityPresetController,
      ILantavoListEntryController<LantavoHpglPreset> hpglPresetController,
      ILantavoListEntryController<LantavoPsPreset> psPresetController,
      ILantavoListEntryController<LantavoFoldingPreset> foldingPresetController,
      ILantavoFileFormatOutputPresetController fileFormatOutputPresetController,
      ILantavoListEntryController<LantavoNotificationEntry> notificationPresetController,
      ILantavoListEntryController<LantavoFontEntry> fontEntryController,
      ILantavoListEntryController<LantavoImageEntry> imageEntryController,
      ILantavoFileTransferController fileTransferController,
      ILantavoListEntryController<LantavoTechnicalLabelPreset> technicalLabelPresetController)
    {
      // Null dependencies are only traced, not rejected; the preset steps test each controller
      // field before use, so a missing controller drops that preset type from import and export
      // instead of failing construction.
      if (pageSizeController == null) LantavoTracer.TraceInfo("pageSizeController is null");
      if (printQualityPresetController == null) LantavoTracer.TraceInfo("printQualityPresetController is null");
      if (stampPresetController == null) LantavoTracer.TraceInfo("stampPresetController is null");
      if (scalingPlacementPresetController == null) LantavoTracer.TraceInfo("scalingPlacementPresetController is null");
      if (scanQualityPresetController == null) LantavoTracer.TraceInfo("scanQualityPresetController is null");
      if (hpglPresetController == null) LantavoTracer.TraceInfo("hpglPresetController is null");
      if (psPresetController == null) LantavoTracer.TraceInfo("psPresetController is null");
      if (foldingPresetController == null) LantavoTracer.TraceInfo("foldingPresetController is null");
      if (fileFormatOutputPresetController == null) LantavoTracer.TraceInfo("fileFormatOutputPresetController is null");
      if (notificationPresetController == null) LantavoTracer.TraceInfo("notificationPresetController is null");
      if (fontEntryController == null) LantavoTracer.TraceInfo("fontEntryController is null");
      if (imageEntryController == null) LantavoTracer.TraceInfo("imageEntryController is null");
      if (fileTransferController == null) LantavoTracer.TraceInfo("fileTransferController is null");
      if (technicalLabelPresetController == null) LantavoTracer.TraceInfo("technicalLabelPresetController is null");

      _pageSizeController = pageSizeController;
      _printQualityPresetController = printQualityPresetController;
      _stampPresetController = stampPresetController;
      _scalingPlacementPresetController = scalingPlacementPresetController;
      _scanQualityPresetController = scanQualityPresetController;
      _hpglPresetController = hpglPresetController;
      _psPresetController = psPresetController;
      _foldingPresetController = foldingPresetController;
      _fileFormatOutputPresetController = fileFormatOutputPresetController;
      _notificationPresetController = notificationPresetController;
      _fontEntryController = fontEntryController;
      _imageEntryController = imageEntryController;
      _fileTransferController = fileTransferController;
      _technicalLabelPresetController = technicalLabelPresetController;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads the presets file and adds the presets to the given container.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="enabledContainer">The enabled container.</param>
    /// <param name="additionalContainer">The additional container.</param>
    /// <returns></returns>
    public Task<(bool dataExists, bool foldingExists)> PrepareImportPresetsAsync(string fileName,
      LantavoEnabledListOfEnabledListEntriesContainer enabledContainer,
      LantavoListOfListEntriesContainer additionalContainer)
    {
      // The null checks come before the empty check, so a null name raises ArgumentNullException
      // while an empty one raises ArgumentException.
      if (fileName == null) throw new ArgumentNullException(nameof(fileName));
      if (enabledContainer == null) throw new ArgumentNullException(nameof(enabledContainer));
      if (additionalContainer == null) throw new ArgumentNullException(nameof(additionalContainer));
      if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is empty", nameof(fileName));

      // The file is read on the thread pool; an exception from deserialization surfaces through
      // the returned task rather than at the call.
      return Task.Run(() =>
     {
       // Counts the folding presets in the file; it stays 0 when the header version does not
       // match, so foldingExists is then false.
       int NumberOfFilteredEntries = 0;
       var entries = LantavoXmlManager.DeserializeFrom<LantavoListOfListEntriesContainer>(fileName, _importExportKnownTypes);
       // Only the exact current version is accepted; for any other version nothing is added to
       // either container, and dataExists then reflects only what enabledContainer already held,
       // which is false for the fresh container ImportPresetsAsync passes in.
       if (entries.Header.HeaderVersion == LantavoListOfListEntriesContainer.CurrentVersion)
       {
         foreach (var listEntry in entries.Entries)
         {
           // Ids stored in the file are reset on every list, whatever its type, before the entries
           // are copied into the containers.
           listEntry.ResetIds();

           // Page-size lists are recognized by full type name; the as-cast skips any entry that is
           // not a page size helper, and both the entry's group id and its group helper's id are
           // set to 0.
           if (listEntry.FullName == typeof(LantavoPageSizeHelper).FullName)
           {
             // Convert format group id to 0
             foreach (var pageSize in listEntry.Entries)
             {
               var format = pageSize as LantavoPageSizeHelper;
               if (format != null)
               {
                 format.GroupId = 0;
                 format.PageSizeGroupHelper.Id = 0;
               }
             }
           }
         }
         // Counted on the unfiltered file content, so folding presets are seen here even though
         // they reach enabledContainer only through the filter on the next line.
         NumberOfFilteredEntries = LantavoEnabledListOfEnabledListEntriesContainer.GetNumberOfFilteredEntries(entries, x => x.FullName == typeof(LantavoFoldingPreset).FullName);
         // The two predicates are exact complements: image and font lists go only to
         // additionalContainer and every other list goes to enabledContainer, so resources travel
         // beside the presets without being applied as presets.
         enabledContainer.UpdateFrom(entries, x => x.FullName != typeof(LantavoImageEntry).FullName && x.FullName != typeof(LantavoFontEntry).FullName);
         additionalContainer.UpdateFrom(entries, x => x.FullName == typeof(LantavoImageEntry).FullName || x.FullName == typeof(LantavoFontEntry).FullName);
       }
       else
         LantavoTracer.TraceWarning("Unsupported file-version. Found " + entries.Header.HeaderVersion + ", expected " + LantavoListOfListEntriesContainer.CurrentVersion);

       // dataExists looks only at enabledContainer, so a file that holds nothing but images or
       // fonts yields false and ImportPresetsAsync then skips the apply step.
       return (dataExists: enabledContainer.Count > 0, foldingExists: NumberOfFilteredEntries > 0);
     });
    }

    /// <summary>
    ///   Applies the import presets asynchronous.
    /// </summary>
    /// <param name="enabledContainer">The enabled container.</param>
    /// <param name="additionalContainer">The additional container.</param>
    /// <param name="stampImagePath">The stamp image path.</param>
    /// <returns></returns>
    public async Task<bool> ApplyImportPresetsAsync(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer,
      LantavoListOfListEntriesContainer additionalContainer, string stampImagePath)
    {
      // Starts true and passes through UpdateResult after each list, so one failed entry anywhere
      // makes the result false; the remaining lists are still applied.
      bool result = true;
      if (enabledContainer == null) throw new ArgumentNullException(nameof(enabledContainer));
      if (additionalContainer == null) throw new ArgumentNullException(nameof(additionalContainer));

      // Dispatch below iterates this container built from the enabled container; each list's
      // FullName selects the controller that receives it.
      var filtered = new LantavoListOfListEntriesContainer(enabledContainer);
      foreach (var listEntries in filtered.Entries)
      {
        // When the matching controller field is null the condition fails, the chain falls through
        // to the final else, and the list is traced as unknown rather than applied.
        if (listEntries.FullName == typeof(LantavoPageSizeHelper).FullName && _pageSizeController != null)
        {
          // The returned tuples report per-entry errors, which UpdateResult folds into the overall
          // result.
          var resultInner =
            await _pageSizeController.PageSizeHelperController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoPrintQualityPreset).FullName && _printQualityPresetController != null)
        {
          var resultInner =
            await _printQualityPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoStampPreset).FullName && _stampPresetController != null)
        {
          // Images must be restored before the stamps are stored, because AddImageResource
          // rewrites each matching stamp's ImagePath to the name under which its image exists or
          // is uploaded.
          AddImageResource(additionalContainer, listEntries, stampImagePath);
          var resultInner = await _stampPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoScalingPlacementPreset).FullName && _scalingPlacementPresetController != null)
        {
          var resultInner =
            await _scalingPlacementPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoScanQualityPreset).FullName && _scanQualityPresetController != null)
        {
          var resultInner =
            await _scanQualityPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoHpglPreset).FullName && _hpglPresetController != null)
        {
          var resultInner = await _hpglPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoPsPreset).FullName && _psPresetController != null)
        {
          var resultInner = await _psPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoFoldingPreset).FullName && _foldingPresetController != null)
        {
          var resultInner = await _foldingPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoFileFormatOutputPreset).FullName && _fileFormatOutputPresetController != null)
        {
          var resultInner =
            await _fileFormatOutputPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if (listEntries.FullName == typeof(LantavoTechnicalLabelPreset).FullName && _technicalLabelPresetController != null)
        {
          var resultInner =
            await _technicalLabelPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else if ((listEntries.FullName == typeof(LantavoNotificationEntry).FullName ||
                  listEntries.FullName == typeof(LantavoJobNotificationEntry).FullName ||
                  listEntries.FullName == typeof(LantavoMachineNotificationEntry).FullName ||
                  listEntries.FullName == typeof(LantavoMeteredNotificationEntry).FullName) &&
                 _notificationPresetController != null)
        {
          var resultInner =
            await _notificationPresetController.AddOrUpdateListEntriesAsync(listEntries.Entries).ConfigureAwait(false);
          result = UpdateResult(result, resultInner);
        }
        else
        {
          // Also reached for a known type whose controller is null, not only for names missing
          // from the chain.
          LantavoTracer.TraceWarning("Unknown filtered entry type (" + listEntries.FullName + ")");
        }
      }

      return result;
    }

    /// <summary>
    ///   Checks the resources asynchronous.
    /// </summary>
    /// <param name="enabledContainer">The enabled container.</param>
    /// <returns>The missing names or null/empty, if everything is fine</returns>
    /// <exception cref="System.ArgumentNullException">enabledContainer</exception>
    public Task<string> CheckResourcesAsync(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer)
    {
      if (enabledContainer == null) throw new ArgumentNullException(nameof(enabledContainer));

      // Only the first stamp-preset list is checked; with none, CheckForMissingFonts receives null
      // and returns an empty string. To affect the import it has to run after
      // PrepareImportPresetsAsync and before ApplyImportPresetsAsync, because it clears IsEnabled
      // on stamp entries in the container that the apply step reads.
      return Task.Run(() => CheckForMissingFonts(enabledContainer.Entries.FirstOrDefault(x => x.FullName == typeof(LantavoStampPreset).FullName)));
    }

    /// <summary>
    ///   Imports the presets.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    /// <param name="stampImagePath">The stamp image path.</param>
    /// <returns></returns>
    public async Task<(bool dataExists, bool foldingExists)> ImportPresetsAsync(string fileName, string stampImagePath)
    {
      // Null is checked before empty so the two cases raise different exception types.
      if (fileName == null) throw new ArgumentNullException(nameof(fileName));
      if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is empty", nameof(fileName));

      // Fresh containers ensure that dataExists reflects only the content of this file; the font
      // check is not performed on this path.
      var enabledContainer = new LantavoEnabledListOfEnabledListEntriesContainer();
      var additionalContainer = new LantavoListOfListEntriesContainer();
      var preStepResult = await PrepareImportPresetsAsync(fileName, enabledContainer, additionalContainer).ConfigureAwait(false);

      // Presets are applied only when the file produced at least one list; dataExists is then
      // replaced by the apply result while foldingExists keeps the value from the prepare step.
      // For example, a file with folding presets and one failing entry returns (false, true).
      if (preStepResult.dataExists)
      {
        var stepResult = await ApplyImportPresetsAsync(enabledContainer, additionalContainer, stampImagePath).ConfigureAwait(false);
        preStepResult.dataExists = stepResult;
      }
      return preStepResult;
    }

    /// <summary>
    ///   Prepares the presets enabled container and additional container for export.
    /// </summary>
    /// <param name="enabledContainer">The enabled container.</param>
    /// <param name="additionalContainer">The additional container.</param>
    /// <param name="stampImagePath">The stamp image path.</param>
    /// <returns>Success: presets can be exported.</returns>
    public Task<bool> PrepareExportPresetsAsync(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer,
      LantavoListOfListEntriesContainer additionalContainer, string stampImagePath)
    {
      if (enabledContainer == null) throw new ArgumentNullException(nameof(enabledContainer));
      if (additionalContainer == null) throw new ArgumentNullException(nameof(additionalContainer));

      return Task.Run(() =>
      {
        // Both containers are cleared first, so calling this again with the same containers does
        // not accumulate lists.
        enabledContainer.Clear();
        additionalContainer.Clear();

        #region page size helpers
        // Each block below follows the same pattern: a container typed to the preset class is
        // filled with the controller's visible entries tagged Default, and entries with any other
        // tag are not exported.
        if (_pageSizeController != null)
        {
          var pageContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoPageSizeHelper));
          pageContainer.Add(_pageSizeController.PageSizeHelperController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(pageContainer);
        }
        #endregion

        #region print quality presets
        if (_printQualityPresetController != null)
        {
          var printQualityContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoPrintQualityPreset));
          printQualityContainer.Add(_printQualityPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(printQualityContainer);
        }
        #endregion

        #region stamp presets
        if (_stampPresetController != null)
        {
          var stampContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoStampPreset));
          stampContainer.Add(_stampPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(stampContainer);
          // Called after stampContainer is filled, because AddImages reads the stamp entries to
          // decide which image files to embed.
          AddImages(additionalContainer, stampContainer, stampImagePath);
        }
        #endregion

        #region scaling placement presets
        if (_scalingPlacementPresetController != null)
        {
          var scalingPlacementContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoScalingPlacementPreset));
          scalingPlacementContainer.Add(_scalingPlacementPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(scalingPlacementContainer);
        }
        #endregion

        #region scan quality presets
        if (_scanQualityPresetController != null)
        {
          var scanQualityContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoScanQualityPreset));
          scanQualityContainer.Add(_scanQualityPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(scanQualityContainer);
        }
        #endregion

        #region hpgl quality presets
        if (_hpglPresetController != null)
        {
          var hpglContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoHpglPreset));
          hpglContainer.Add(_hpglPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(hpglContainer);
        }
        #endregion

        #region ps quality presets
        if (_psPresetController != null)
        {
          var psContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoPsPreset));
          psContainer.Add(_psPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(psContainer);
        }
        #endregion

        #region folding quality presets
        if (_foldingPresetController != null)
        {
          var foldingContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoFoldingPreset));
          foldingContainer.Add(_foldingPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(foldingContainer);
        }
        #endregion

        #region file format output presets
        if (_fileFormatOutputPresetController != null)
        {
          var fileFormatOutputContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoFileFormatOutputPreset));
          fileFormatOutputContainer.Add(_fileFormatOutputPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(fileFormatOutputContainer);
        }
        #endregion


        #region technical label presets

        if (_technicalLabelPresetController != null)
        {
          var fileFormatOutputContainer = new LantavoEnabledListEntriesContainer(typeof(LantavoTechnicalLabelPreset));
          fileFormatOutputContainer.Add(_technicalLabelPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default));
          enabledContainer.Add(fileFormatOutputContainer);
        }
        #endregion

        #region notifications
        if (_notificationPresetController != null)
        {
          // Notification entries are split into three lists by flag groups; an entry whose flags
          // hit several groups lands in more than one list, and one with none of these flags is
          // not exported. For example, an entry with JobCompletedLocallyById and DailyJobCount
          // appears in both the job and the metered list.
          var jobEntries = new LantavoEnabledListEntriesContainer(typeof(LantavoJobNotificationEntry));
          jobEntries.Add(_notificationPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default &&
                                                                                    (x.Notifications & (LantavoNotificationTypes.JobCompletedLocallyById | LantavoNotificationTypes.AttentionJobsLocallyById| LantavoNotificationTypes.AttentionJobsOnServerById)) != 0));
          enabledContainer.Add(jobEntries);
          var machineEntries = new LantavoEnabledListEntriesContainer(typeof(LantavoMachineNotificationEntry));
          machineEntries.Add(_notificationPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default &&
                                                                                         (x.Notifications & (LantavoNotificationTypes.RulerLeftById | LantavoNotificationTypes.RulerLeftByName | LantavoNotificationTypes.RulerReachedById | LantavoNotificationTypes.RulerReachedByName |
                                                                                                            LantavoNotificationTypes.LocalPrinterHttpStatusById | LantavoNotificationTypes.PrinterHttpStatusByName | LantavoNotificationTypes.PrinterJobStatusByName | LantavoNotificationTypes.PrinterJobStatusByDriverName| 
                                                                                                            LantavoNotificationTypes.ManageAppNotStartedById | LantavoNotificationTypes.ManageAppStartedById | LantavoNotificationTypes.ManageAppClosedById)) != 0));
          enabledContainer.Add(machineEntries);
          var meteredEntries = new LantavoEnabledListEntriesContainer(typeof(LantavoMeteredNotificationEntry));
          meteredEntries.Add(_notificationPresetController.VisibleListEntries.Where(x => x.TagType == LantavoTagType.Default &&
                                                                                         (x.Notifications & (LantavoNotificationTypes.LargeOrderUpload | LantavoNotificationTypes.DailyJobCount)) != 0));
          enabledContainer.Add(meteredEntries);
        }
        #endregion

        // The result counts the list containers added above, not the entries inside them.
        return enabledContainer.Entries.Any();
      });
    }

    /// <summary>
    /// Applies the export presets to file.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    /// <param name="enabledContainer">The enabled container.</param>
    /// <param name="additionalContainer">The additional container.</param>
    /// <returns></returns>
    public Task<bool> ApplyExportPresetsAsync(string fileName, LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer)
    {
      if (fileName == null) throw new ArgumentNullException(nameof(fileName));
      if (enabledContainer == null) throw new ArgumentNullException(nameof(enabledContainer));
      if (additionalContainer == null) throw new ArgumentNullException(nameof(additionalContainer));
      if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is null or empty", nameof(fileName));

      return Task.Run(() =>
      {
        // Enabled preset lists and the image lists from additionalContainer are merged into one
        // container, so they are written to the same file; on import they are separated again by
        // type name.
        var filtered = new LantavoListOfListEntriesContainer(enabledContainer);
        foreach (var listEntry in additionalContainer.Entries)
        {
          filtered.Add(listEntry);
        }
        // The header records the UTC creation time, only the file name without its directory, and
        // this assembly's full name.
        filtered.Header.CreationDate = DateTime.UtcNow;
        filtered.Header.XmlFile.Name = Path.GetFileName(fileName);
        // A missing reader module is created here so that its name can be set on the next line.
        if (filtered.Header.ReaderModule == null)
        {
          filtered.Header.ReaderModule = new LantavoReaderModule();
        }
        filtered.Header.ReaderModule.Name = ASSEMBLY_FULL_NAME;
        LantavoXmlManager.SerializeInto(fileName, filtered, _importExportKnownTypes);

        // Returns true whenever serialization returns; a failure to write surfaces as an exception
        // through the task.
        return true;
      });
    }


    /// <summary>
    /// Chains the two export steps and writes no file when the prepare step found no preset lists.
    /// </summary>
    public async Task<bool> ExportPresetsAsync(string fileName, string stampImagePath)
    {
      if (fileName == null) throw new ArgumentNullException(nameof(fileName));
      if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("File name is null or empty", nameof(fileName));

      var enabledContainer = new LantavoEnabledListOfEnabledListEntriesContainer();
      var additionalContainer = new LantavoListOfListEntriesContainer();

      var preStepResult = await PrepareExportPresetsAsync(enabledContainer, additionalContainer, stampImagePath).ConfigureAwait(false);

      // When preparation fails the false result is returned unchanged and the file is left
      // untouched.
      if (preStepResult)
      {
        LantavoTracer.TraceInfo("Save presets to file");
        preStepResult = await ApplyExportPresetsAsync(fileName, enabledContainer, additionalContainer).ConfigureAwait(false);
      }
      else
        LantavoTracer.TraceInfo("No presets available -> no file is written");
      return preStepResult;
    }

    #endregion

    #region Helper

    /// <summary>
    /// Once result is false the inner result is not enumerated at all; otherwise enumeration stops
    /// at the first error. For example, true with entries (ok, error, error) traces a single
    /// warning and returns false.
    /// </summary>
    private static bool UpdateResult(bool result, System.Collections.Generic.IEnumerable<(string name, int objectId, bool isError)> innerResult)
    {
      if (result)
      {
        foreach (var (_, _, isError) in innerResult)
        {
          if (isError)
          {
            LantavoTracer.TraceWarning("Import of entry failed");
            result = false;
            break;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Yields an empty string rather than a partial path when either part is null or empty.
    /// </summary>
    private static string ResolveFilePath(string rootPathName, string subPathName)
    {
      if (!string.IsNullOrEmpty(rootPathName) && !string.IsNullOrEmpty(subPathName))
        return Path.Combine(rootPathName, subPathName);
      return string.Empty;
    }

    /// <summary>
    /// Does nothing for an empty path; otherwise it starts a file interaction for the path, passing
    /// null for the remaining arguments.
    /// </summary>
    private void FileUpload(string filePath, LantavoInteractionCategory interactionCategory)
    {
      if (!string.IsNullOrEmpty(filePath))
      {
        var fileInfo = new LantavoFileInfoBasic(filePath);
        _fileTransferController.InitiateFileInteraction(null, interactionCategory, fileInfo, null, null);
      }
    }

    /// <summary>
    /// Each missing prerequisite is traced on its own, but restoration runs only when both the
    /// image controller and the stamp image path are present.
    /// </summary>
    private void AddImageResource(LantavoListOfListEntriesContainer additionalContainer, LantavoListEntriesContainer stampContainer, string stampImagePath)
    {
      if (_imageEntryController == null)
        LantavoTracer.TraceWarning("Stamp image controller not found.");
      if (string.IsNullOrEmpty(stampImagePath))
        LantavoTracer.TraceWarning("Stamp image path not set.");
      if (_imageEntryController != null && !string.IsNullOrEmpty(stampImagePath))
      {
        // Only image lists from the file are scanned, and within them only binary resources tagged
        // with the stamp image marker are restored.
        var resourceNames = additionalContainer.Entries.Where(x => x.FullName == typeof(LantavoImageEntry).FullName);
        foreach (LantavoListEntriesContainer container in resourceNames)
        {
          if (container.Resources != null)
          {
            foreach (LantavoBinaryEntryContainer resource in container.Resources)
            {
              if (resource.NameOfType == STAMP_PRESET_RESOURCE_IMAGE)
              {
                // Finds the first Default-tagged stamp whose image file name, without its
                // directory, equals the resource name; other stamps using the same image are not
                // rewritten by this resource.
                var stamp = stampContainer.Entries.FirstOrDefault(x => x.TagType == LantavoTagType.Default && Path.GetFileName((x as LantavoStampPreset).Setting.ImagePath) == resource.NameOfEntry) as LantavoStampPreset;
                if (stamp != null)
                {
                  var outFile = resource.NameOfEntry;
                  var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(resource.NameOfEntry);
                  var extension = Path.GetExtension(resource.NameOfEntry);
                  var pathPart = Path.GetDirectoryName(stamp.Setting.ImagePath);
                  // Chooses a target name: the loop stops when no visible image has the candidate
                  // name or when the existing image has identical bytes; otherwise it tries
                  // numbered names. For example, if logo.png exists with different content and
                  // logo (1).png is free, outFile becomes logo (1).png.
                  int counter = 1;
                  while (true)
                  {
                    var file = _imageEntryController.VisibleListEntries.FirstOrDefault(x => x.DisplayName == outFile);
                    if (file == null)
                      break;
                    var sourcePathName = ResolveFilePath(stampImagePath, file.RelativeFileName);
                    var sourceBytes = File.ReadAllBytes(sourcePathName);
                    if (sourceBytes.SequenceEqual(resource.Data))
                      break;
                    outFile = string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", fileNameWithoutExtension, counter++, extension);
                  }
                  // Re-checked after the loop: a visible image under the chosen name means its
                  // bytes already match, so nothing is uploaded.
                  var isExistingImage = _imageEntryController.VisibleListEntries.Where(x => x.DisplayName == outFile).Any();
                  // The new path keeps the directory part of the stamp's original ImagePath and
                  // joins it with a backslash to the chosen file name.
                  stamp.Setting.ImagePath = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", pathPart, outFile);
                  if (!isExistingImage)
                  {
                    // The resource bytes are written to the temp directory under the chosen name,
                    // so the uploaded file carries that name.
                    var pathFileName = Path.Combine(LantavoNewTools.GetTempPath(), outFile);
                    File.WriteAllBytes(pathFileName, resource.Data);
                    FileUpload(pathFileName, LantavoInteractionCategory.StampImageUpload);
                  }
                }
              }
            }
          }
          else
          {
            // Traced for each image list in the file that carries no resources.
            LantavoTracer.TraceWarning("Stamp image resource not found.");
          }
        }
      }
    }

    /// <summary>
    /// Each stamp's TextFontFamily is compared against the Name of the visible font entries; every
    /// missing name is appended, comma-separated, and its entry is disabled. For example, two
    /// stamps using unknown fonts give "FontA, FontB"; a name used by several such stamps appears
    /// once for each. Returns an empty string when all fonts are found, when there is no stamp
    /// list, or when the font controller is absent.
    /// </summary>
    private string CheckForMissingFonts(LantavoEnabledListEntriesContainer stampContainer)
    {
      var stringBuilder = new StringBuilder();
      if (stampContainer != null)
      {
        if (_fontEntryController != null)
        {
          foreach (var enabledListEntry in stampContainer.Entries)
          {
            var fontEntryName = (enabledListEntry.ListEntry as LantavoStampPreset).Setting.TextFontFamily;
            var fontEntry = _fontEntryController?.VisibleListEntries.FirstOrDefault(x => x.Name == fontEntryName);
            if (fontEntry == null)
            {
              if (stringBuilder.Length > 0)
                stringBuilder.Append(", ");
              stringBuilder.Append(fontEntryName);
              enabledListEntry.IsEnabled = false;
            }
          }
        }
        else
        {
          LantavoTracer.TraceWarning("Stamp font controller not found.");
        }
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Builds one image list for export together with the raw bytes of each stamp image as binary
    /// resources.
    /// </summary>
    private void AddImages(LantavoListOfListEntriesContainer additionalContainer, LantavoEnabledListEntriesContainer listEntries, string stampImagePath)
    {
      if (_imageEntryController == null)
        LantavoTracer.TraceWarning("Stamp image controller not found.");
      if (string.IsNullOrEmpty(stampImagePath))
        LantavoTracer.TraceWarning("Stamp image path not set.");
      if (_imageEntryController != null && !string.IsNullOrEmpty(stampImagePath))
      {
        // An empty stamp list adds no image list at all.
        if (listEntries.Entries.Any())
        {
          var modified = new LantavoListEntriesContainer(typeof(LantavoImageEntry));
          var resourceNames = new System.Collections.Generic.List<LantavoBinaryEntryContainer>();
          foreach (var listEntry in listEntries.Entries)
          {
            // Only stamps with a non-empty ImagePath are considered, and the image entry must
            // match that path exactly through RelativeFileName and be tagged Default.
            var stampSetting = (listEntry.ListEntry as LantavoStampPreset)?.Setting;
            var imagePathName = stampSetting?.ImagePath;
            if (!string.IsNullOrEmpty(imagePathName))
            {
              var imageEntry = _imageEntryController?.VisibleListEntries.FirstOrDefault(x => x.RelativeFileName == imagePathName);
              if (imageEntry != null && imageEntry.TagType == LantavoTagType.Default)
              {
                modified.Add(imageEntry);
                // The bytes are read from the stamp image root joined with the relative path; the
                // resource is named by the bare file name, which AddImageResource later compares
                // against the file name of each stamp's ImagePath.
                var fileBytes = File.ReadAllBytes(ResolveFilePath(stampImagePath, imagePathName));
                var name = Path.GetFileName(imageEntry.RelativeFileName);
                resourceNames.Add(new LantavoBinaryEntryContainer(name, STAMP_PRESET_RESOURCE_IMAGE, fileBytes));
              }
            }
          }
          // Resources are set only when at least one image was found, but the image list is added
          // to additionalContainer even when it is empty.
          if (resourceNames.Any())
            modified.Resources = resourceNames;
          additionalContainer.Add(modified);
        }
      }
    }
    #endregion
  }
}
