/*
 * Computes "unitary" values for a selection of job areas, panels or pages: the one value they
 * share, or a fallback value when they do not share one. The matching Propagate and Set methods
 * write a single value onto every area. Plain values are passed to
 * LantavoUnitaryPropertiesHelpers.UnitaryAggregator with a selector and, in most calls, a fallback
 * such as -1, null, Mixed, None or NotSpecific. Whole setting objects go through UnitarySetting,
 * which copies the first area's setting and compares the others by their serialized form. Writes
 * go through ForEachArea. IsOversized reads the output size that
 * CalculateEffectiveScalingPlacement stores, so it depends on placement having been calculated
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Common.Model
{
  /// <summary>
  /// The members of <see cref="LantavoJobItemHelperStatic"/> that its callers use and none of the
  /// other parts defines: the unitary ("same value across the selection") values of job areas
  /// and their propagation.
  /// </summary>
  public static partial class LantavoJobItemHelperStatic
  {
    #region Print quality setting and print mode

    /// <summary>The print quality setting of the area as unitary setting; null without area or setting.</summary>
    public static LantavoUnitaryPrintQualitySetting CalculateUnitaryPrintQualitySetting(this LantavoJobArea jobArea)
      => jobArea == null ? null : CalculateUnitaryPrintQualitySetting(new[] { jobArea });

    /// <summary>
    /// The setting the areas share: made from the first area's setting, with the effective colour mode
    /// of the areas, and marked non-unitary when the areas' settings differ; null without settings.
    /// </summary>
    public static LantavoUnitaryPrintQualitySetting CalculateUnitaryPrintQualitySetting(this IEnumerable<LantavoJobArea> jobAreas)
    {
      // The result holds the areas that have a setting, not the settings themselves. Areas without
      // a setting are dropped, so a selection where only some areas have a setting can still count
      // as unitary. UnitarySetting behaves differently: there, a missing setting marks the result
      // non-unitary.
      var settings = jobAreas?.Where(x => x?.PrintQualitySetting != null).ToList();
      if (settings == null || settings.Count == 0)
      {
        return null;
      }

      // The first area's setting is the base. The result is non-unitary as soon as any later
      // area's setting fails ContentEquals against it. The effective colour mode is worked out
      // from the same filtered areas.
      var first = settings[0].PrintQualitySetting;
      return new LantavoUnitaryPrintQualitySetting(first)
      {
        EffectiveColorMode = settings.CalculateUnitaryEffectiveColorMode(),
        NonUnitary = settings.Skip(1).Any(x => !first.ContentEquals(x.PrintQualitySetting)),
      };
    }

    /// <summary>
    /// Several panels of one area collapse to a single area through Distinct, so that area is not
    /// counted more than once. A null panel sequence throws in Select.
    /// </summary>
    public static LantavoUnitaryPrintQualitySetting CalculateUnitaryPrintQualitySetting(this IEnumerable<LantavoJobPanel> jobPanels)
      => CalculateUnitaryPrintQualitySetting(jobPanels.Select(x => x.JobArea).Distinct().ToList());

    /// <summary>
    /// The print mode of the area: from the media infos the providers have for its target, the media
    /// of the area, then its print mode; null when one is missing.
    /// </summary>
    public static LantavoPrintModeSubset CalculateUnitaryPrintModeSubset(this LantavoJobArea jobArea)
      => jobArea == null ? null : CalculateUnitaryPrintModeSubset(jobArea, jobArea.Providers?.MediaInfoSubsetProvider);

    /// <summary>
    /// Each area is resolved on its own. One unresolved area, or a null area, makes the whole
    /// result null. Otherwise every subset must match the first subset's PrintModeId and
    /// ColorantType. For example, two areas on print mode 3 with the same colorant return the first
    /// area's subset, while one area on mode 4 gives null.
    /// </summary>
    public static LantavoPrintModeSubset CalculateUnitaryPrintModeSubset(this IEnumerable<LantavoJobArea> jobAreas, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
    {
      var subsets = jobAreas?.Select(x => CalculateUnitaryPrintModeSubset(x, mediaInfoSubsetProvider)).ToList();
      if (subsets == null || subsets.Count == 0 || subsets.Any(x => x == null))
      {
        return null;
      }

      // The subset object returned is the first area's own instance, not a merged copy.
      return subsets.All(x => x.Identifier?.PrintModeId == subsets[0].Identifier?.PrintModeId && x.ColorantType == subsets[0].ColorantType) ? subsets[0] : null;
    }

    public static LantavoPrintModeSubset CalculateUnitaryPrintModeSubset(this IEnumerable<LantavoJobPanel> jobPanels, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
      => CalculateUnitaryPrintModeSubset(jobPanels.Select(x => x.JobArea).Distinct().ToList(), mediaInfoSubsetProvider);

    /// <summary>
    /// The single-area resolution used by both public forms. Without a media identifier or a
    /// provider there is nothing to look up, so it returns null.
    /// </summary>
    private static LantavoPrintModeSubset CalculateUnitaryPrintModeSubset(LantavoJobArea jobArea, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
    {
      if (jobArea?.MediaIdentifier == null || mediaInfoSubsetProvider == null)
      {
        return null;
      }

      // The media info is chosen among the target's subsets by MediaId alone, and the first match
      // wins.
      var mediaInfoSubset = mediaInfoSubsetProvider.GetMediaInfoSubsetsForTarget(jobArea.TargetId)?
        .FirstOrDefault(x => x.Identifier != null && x.Identifier.MediaId == jobArea.MediaIdentifier.MediaId);
      // When the area has no PrintModeIdentifier, the first print mode of the media is taken.
      // Otherwise the first one with the same PrintModeId is taken, and the result is null if
      // there is none.
      return mediaInfoSubset?.PrintModeSubsets?
        .FirstOrDefault(x => jobArea.PrintModeIdentifier == null || x.Identifier?.PrintModeId == jobArea.PrintModeIdentifier.PrintModeId);
    }

    #endregion

    #region Scaling and placement

    /// <summary>Recalculates the effective scaling and placement of each area (see the single-area form).</summary>
    public static void CalculateEffectiveScalingPlacement(IEnumerable<LantavoJobArea> jobAreas, bool enforce)
    {
      // A null sequence does nothing. A null entry inside the sequence reaches the single-area
      // form, which throws.
      if (jobAreas == null)
      {
        return;
      }

      // Iterates over a list copy of the sequence, so the sequence is enumerated only once.
      foreach (var jobArea in jobAreas.ToList())
      {
        jobArea.CalculateEffectiveScalingPlacement(enforce);
      }
    }

    /// <summary>
    /// Works out what the area prints: its rectangle on the page scaled by the scaling factor, the
    /// output size (width and height swapped for a quarter turn), rotation, anchor and white border
    /// from the placement. Without <paramref name="enforce"/> an area whose output size is already
    /// set is left as it is.
    /// </summary>
    public static void CalculateEffectiveScalingPlacement(this LantavoJobArea jobArea, bool enforce)
    {
      // Unlike most methods here, a null area throws instead of being ignored.
      if (jobArea == null)
      {
        throw new ArgumentNullException(nameof(jobArea));
      }

      // The effective setting is created on first use and stored on the area, so later calls reuse
      // and overwrite the same object.
      var effective = jobArea.EffectiveScalingPlacement ?? (jobArea.EffectiveScalingPlacement = new LantavoScalingPlacementSetting());
      // An output size with a zero or negative side counts as unset and is always recalculated,
      // even without enforce.
      if (!enforce && effective.OutputImageSize != null && effective.OutputImageSize.Width > 0 && effective.OutputImageSize.Height > 0)
      {
        return;
      }

      var source = jobArea.SourceRectangle;
      var scaling = jobArea.ScalingSetting ?? new LantavoScalingSetting();
      // A factor of zero or below is treated as 1, so the output is never collapsed to a zero
      // size.
      var factor = scaling.ScalingFactor > 0 ? scaling.ScalingFactor : 1.0;
      // NoRotation and ToBeDefined both become Rotation0, so OutputRotation always holds an actual
      // angle.
      var rotation = scaling.UserRotation == LantavoRotation.NoRotation || scaling.UserRotation == LantavoRotation.ToBeDefined
        ? LantavoRotation.Rotation0
        : scaling.UserRotation;
      var quarterTurn = rotation == LantavoRotation.Rotation90 || rotation == LantavoRotation.Rotation270;

      // AbsoluteRectangle keeps the unscaled source. The effective rectangle multiplies all four
      // values, including the offsets. Example: source (10, 20, 100, 50) with factor 2 becomes
      // (20, 40, 200, 100).
      jobArea.AbsoluteRectangle.CopyContent(source);
      jobArea.EffectiveAbsoluteRectangle.CopyContent(new LantavoMillimeterRectangle(source.Left * factor, source.Top * factor, source.Width * factor, source.Height * factor));
      effective.ScalingFactor = factor;
      effective.OutputRotation = rotation;
      // For a quarter turn, width and height are swapped after scaling. Example: a 100×50 source
      // at factor 2 with Rotation90 gives an output of 100 wide and 200 high.
      effective.OutputImageSize.Update(quarterTurn ? source.Height * factor : source.Width * factor,
                                       quarterTurn ? source.Width * factor : source.Height * factor);
      // Without a placement setting, the anchor and white border are not touched. A reused
      // effective object then keeps its earlier values.
      if (jobArea.PlacementSetting != null)
      {
        effective.OutputAnchorRoll = jobArea.PlacementSetting.AnchorRoll;
        effective.OutputWhiteBorder.CopyContent(jobArea.PlacementSetting.WhiteBorder);
      }

      // Panel rectangles act as fractions of the effective area. Example: area (20, 40, 200, 100)
      // and panel (0.5, 0, 0.5, 1) give (120, 40, 100, 100).
      foreach (var jobPanel in jobArea.JobPanels)
      {
        var panel = jobPanel.Rectangle;
        var area = jobArea.EffectiveAbsoluteRectangle;
        jobPanel.ScaledAbsoluteRectangle.CopyContent(new LantavoMillimeterRectangle(area.Left + panel.Left * area.Width, area.Top + panel.Top * area.Height,
                                                                                     panel.Width * area.Width, panel.Height * area.Height));
      }
    }

    /// <summary>
    /// Copies the first area's scaling setting. It is marked non-unitary if another area differs,
    /// or if any area has no scaling setting (see UnitarySetting).
    /// </summary>
    public static LantavoUnitaryScalingSetting CalculateUnitaryScalingSettingForUpdate(this IEnumerable<LantavoJobArea> jobAreas)
      => UnitarySetting(jobAreas, x => x.ScalingSetting, x => new LantavoUnitaryScalingSetting(x));

    public static LantavoUnitaryPlacementSetting CalculateUnitaryPlacementSettingForUpdate(this IEnumerable<LantavoJobArea> jobAreas)
      => UnitarySetting(jobAreas, x => x.PlacementSetting, x => new LantavoUnitaryPlacementSetting(x));

    /// <summary>
    /// Looks up the active preset that matches the user sid and both unitary settings. Without a
    /// provider the result is null.
    /// </summary>
    public static LantavoScalingPlacementPreset CalculateUnitaryScalingPlacementPreset(ILantavoScalingPlacementPresetProvider scalingPlacementPresetProvider,
      LantavoUnitaryScalingSetting unitaryScalingSetting, LantavoUnitaryPlacementSetting unitaryPlacementSetting, string userSid)
      => scalingPlacementPresetProvider?.FindActiveListEntryByUserSidAndSetting(userSid, unitaryScalingSetting, unitaryPlacementSetting);

    public static LantavoUnitaryPanelSetting CalculateUnitaryPanelSetting(IEnumerable<LantavoJobArea> jobAreas)
      => UnitarySetting(jobAreas, x => x.PanelSetting, x => new LantavoUnitaryPanelSetting(x));

    /// <summary>
    /// Areas without a panel setting get a new one first, so that CopyContentFrom has a target.
    /// </summary>
    public static void PropagatePanelSetting(IEnumerable<LantavoJobArea> jobAreas, LantavoPanelSetting panelSetting)
      => ForEachArea(jobAreas, x => (x.PanelSetting ??= new LantavoPanelSetting()).CopyContentFrom(panelSetting));

    public static LantavoUnitaryPrintSetting CalculateUnitaryPrintSetting(IEnumerable<LantavoJobArea> jobAreas)
    {
      // Only areas with a print setting take part. Null areas and areas without a setting are
      // skipped.
      var areas = jobAreas?.Where(x => x?.PrintSetting != null).ToList();
      if (areas == null || areas.Count == 0)
      {
        // With no print settings at all, the result is an empty unitary setting whose nesting mode
        // is NotSpecific.
        return new LantavoUnitaryPrintSetting { NestingMode = LantavoNestMode.NotSpecific };
      }

      var result = new LantavoUnitaryPrintSetting(areas[0].PrintSetting);
      // When the settings differ, only NestingMode is recalculated through the aggregator. Every
      // other value stays as the first area's.
      if (areas.Skip(1).Any(x => !x.PrintSetting.ValueEquals(areas[0].PrintSetting, true)))
      {
        result.NestingMode = LantavoUnitaryPropertiesHelpers.UnitaryAggregator(areas, x => x.PrintSetting.NestingMode, LantavoNestMode.NotSpecific);
      }
      return result;
    }

    #endregion

    #region Copies, wastage, inked area, oversize

    /// <summary>
    /// A result of -1 is the fallback value passed to the aggregator.
    /// </summary>
    public static int CalculateUnitaryCopyCount(this IEnumerable<LantavoJobPanel> jobPanels)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobPanels, x => x.Copies, -1);

    /// <summary>
    /// Flattens the panels of every area, so each panel gets the same copy count. A null area
    /// sequence becomes null and is then ignored.
    /// </summary>
    public static void PropagateCopies(IEnumerable<LantavoJobArea> jobAreas, int copies)
      => PropagateCopies(jobAreas?.SelectMany(x => x.JobPanels).ToList(), copies);

    /// <summary>Sets the copies of each panel and adds or removes job objects so that there is one per copy.</summary>
    public static void PropagateCopies(IEnumerable<LantavoJobPanel> jobPanels, int copies)
    {
      // A copy count below 1 is ignored, so 0 can never empty the panels.
      if (jobPanels == null || copies < 1)
      {
        return;
      }

      foreach (var jobPanel in jobPanels.ToList())
      {
        jobPanel.Copies = copies;
        // The first job object serves as the template. A panel without job objects gets its Copies
        // value set, but no objects are added.
        var template = jobPanel.JobObjects.FirstOrDefault();
        while (template != null && jobPanel.JobObjects.Count < copies)
        {
          var jobObject = CloneOneJobObject(template);
          // The number is taken from the count before Add. Example: with one object and copies =
          // 3, the clones get CopyNumber 2 and 3.
          jobObject.CopyNumber = jobPanel.JobObjects.Count + 1;
          jobPanel.JobObjects.Add(jobObject);
        }
        // Removes from the end, so the lowest-numbered copies stay. Going from 3 back to 1 keeps
        // the first object.
        while (jobPanel.JobObjects.Count > copies)
        {
          jobPanel.JobObjects.RemoveAt(jobPanel.JobObjects.Count - 1);
        }
      }
    }

    /// <summary>
    /// The type arguments are written out because the null fallback alone does not fix TResult to
    /// bool?.
    /// </summary>
    public static bool? CalculateUnitaryIgnoreWastage(IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoJobArea, bool?>(jobAreas, x => x.IgnoreWastage, null);

    public static void PropagateIgnoreWastage(IEnumerable<LantavoJobArea> jobAreas, bool ignoreWastage)
      => ForEachArea(jobAreas, x => x.IgnoreWastage = ignoreWastage);

    public static bool? CalculateUnitaryIsInkedArea(IEnumerable<LantavoJobPage> jobPages)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoJobPage, bool?>(jobPages, x => x.IsInkedArea, null);

    /// <summary>
    /// A null sequence does nothing, but a null page inside it throws.
    /// </summary>
    public static void PropagateIsInkedArea(IEnumerable<LantavoJobPage> jobPages, bool isInkedArea)
    {
      foreach (var jobPage in jobPages ?? Enumerable.Empty<LantavoJobPage>())
      {
        jobPage.IsInkedArea = isInkedArea;
      }
    }

    /// <summary>
    /// Whether the areas are larger than their targets take (output width beyond the maximum target
    /// width): true or false when all areas agree, null when they differ or none can be judged.
    /// </summary>
    public static bool? CalculateUnitaryIsOversized(IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoJobArea, bool?>(jobAreas, IsOversized, null);

    /// <summary>
    /// Returns null when there is no target provider or no output size to judge. This is why
    /// placement has to be calculated before an area can be judged.
    /// </summary>
    private static bool? IsOversized(LantavoJobArea jobArea)
    {
      var targetProvider = jobArea?.Providers?.TargetProvider;
      var outputSize = jobArea?.EffectiveScalingPlacement?.OutputImageSize;
      if (targetProvider == null || outputSize == null)
      {
        return null;
      }

      // The maximum size depends on the target, the media, the requested feeder and whether
      // cropping on printer margins is on. Cropping counts as off when there is no placement
      // setting.
      var maximumSize = targetProvider.GetMaximumSize(jobArea.TargetId, jobArea.MediaIdentifier, jobArea.RequestedFeederMediaSizeId,
                                                      jobArea.RequestedFeederType, jobArea.PlacementSetting?.DoCropOnPrinterMargins ?? false);
      // Without a positive maximum width, the area cannot be judged and gives null rather than
      // false.
      if (maximumSize == null || maximumSize.Width <= 0)
      {
        return null;
      }

      // Height is only checked when the maximum height is positive. Example: an output of
      // 1200×3000 against a maximum of 1067×0 is oversized because of its width alone.
      return outputSize.Width > maximumSize.Width || (maximumSize.Height > 0 && outputSize.Height > maximumSize.Height);
    }

    #endregion

    /// <summary>Sets the state of the objects: Stop aborts them, any other state clears the abort.</summary>
    public static void PropagateUnitaryActive(this IEnumerable<LantavoJobObject> jobObjects, LantavoProcessState state)
    {
      // Only the ObjectAborted bit is changed and all other status bits are kept. Null objects are
      // skipped, and a null sequence does nothing.
      foreach (var jobObject in jobObjects?.Where(x => x != null).ToList() ?? new List<LantavoJobObject>())
      {
        jobObject.Status = state == LantavoProcessState.Stop
          ? jobObject.Status | LantavoProcessingStatuses.ObjectAborted
          : jobObject.Status & ~LantavoProcessingStatuses.ObjectAborted;
      }
    }

    #region Target, media and feeder

    /// <summary>The target all areas print on (from the target provider); null when they differ or it is unknown.</summary>
    public static ILantavoTarget CalculateUnitaryTarget(this IEnumerable<LantavoJobArea> jobAreas, ILantavoTargetProvider targetProvider)
    {
      // Both the id and a provider must be known. If one of them is missing, the result is null.
      var targetId = CalculateUnitaryTargetId(jobAreas);
      // An explicit provider wins. Otherwise the provider of the first area that has one is used.
      var provider = targetProvider ?? jobAreas?.FirstOrDefault(x => x?.Providers?.TargetProvider != null)?.Providers.TargetProvider;
      return targetId == null || provider == null ? null : provider.GetTargetById(targetId.Value);
    }

    /// <summary>The target all areas share; null when they differ or there is none.</summary>
    public static long? CalculateUnitaryTargetId(IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoJobArea, long?>(jobAreas, x => x.TargetId, null);

    /// <summary>
    /// Wraps the area in a one-element array and uses the area's own provider.
    /// </summary>
    public static LantavoMediaInfoSubset CalculateUnitaryMediaInfoSubset(this LantavoJobArea jobArea)
      => jobArea == null ? null : CalculateUnitaryMediaInfoSubset(new[] { jobArea }, jobArea.Providers?.MediaInfoSubsetProvider);

    /// <summary>The media info of the media all areas use on their targets; null when they differ or it is unknown.</summary>
    public static LantavoMediaInfoSubset CalculateUnitaryMediaInfoSubset(this IEnumerable<LantavoJobArea> jobAreas, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
    {
      // Returns null straight away when there are no areas or no provider to look up media infos.
      if (jobAreas == null || mediaInfoSubsetProvider == null)
      {
        return null;
      }

      // For each area, the media info is found by MediaId among the subsets of that area's target.
      // Areas without a media identifier give null. The results are then aggregated with a null
      // fallback.
      return LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x =>
        x?.MediaIdentifier == null
          ? null
          : mediaInfoSubsetProvider.GetMediaInfoSubsetsForTarget(x.TargetId)?
              .FirstOrDefault(m => m.Identifier != null && m.Identifier.MediaId == x.MediaIdentifier.MediaId), null);
    }

    /// <summary>
    /// Only the media identifier is written. The media info itself is not stored on the areas.
    /// </summary>
    public static void PropagateMediaInfoSubset(this IEnumerable<LantavoJobArea> jobAreas, LantavoMediaIdentifier mediaIdentifier)
      => ForEachArea(jobAreas, x => x.MediaIdentifier = mediaIdentifier);

    public static void PropagateUnitaryTargetId(this IEnumerable<LantavoJobArea> jobAreas, long targetId)
      => ForEachArea(jobAreas, x => x.TargetId = targetId);

    /// <summary>
    /// A print mode without an identifier leaves every area unchanged.
    /// </summary>
    public static void PropagateUnitaryPrintModeSubset(this IEnumerable<LantavoJobArea> jobAreas, LantavoPrintModeSubset printModeSubset)
      => ForEachArea(jobAreas, x =>
      {
        if (printModeSubset?.Identifier == null)
        {
          return;
        }

        // Each area gets a new identifier holding the id, tag id and tag type, so areas do not
        // share the subset's identifier object.
        x.PrintModeIdentifier = new LantavoPrintModeIdentifier
        {
          PrintModeId = printModeSubset.Identifier.PrintModeId,
          TagId = printModeSubset.Identifier.TagId,
          TagType = printModeSubset.Identifier.TagType,
        };
      });

    /// <summary>
    /// Areas without a print quality setting get a new one, so the colour mode always has a setting
    /// to live in.
    /// </summary>
    public static void PropagateColorMode(this IEnumerable<LantavoJobArea> jobAreas, LantavoColorMode colorMode)
      => ForEachArea(jobAreas, x => (x.PrintQualitySetting ??= new LantavoPrintQualitySetting()).ColorMode = colorMode);

    public static void PropagateColorManagementColorSpace(this IEnumerable<LantavoJobArea> jobAreas, LantavoColorManagementColorSpace colorSpace)
      => ForEachArea(jobAreas, x => (x.PrintQualitySetting ??= new LantavoPrintQualitySetting()).ColorManagementColorSpace = colorSpace);

    /// <summary>
    /// Mixed is the fallback passed to the aggregator.
    /// </summary>
    public static LantavoFeederType CalculateUnitaryFeederType(this IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x => x.RequestedFeederType, LantavoFeederType.Mixed);

    /// <summary>
    /// Uses -1 as the fallback, as the copy count and stamp id do.
    /// </summary>
    public static int CalculateUnitaryFeederMediaSizeId(this IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x => x.RequestedFeederMediaSizeId, -1);

    /// <summary>
    /// Type and media size id are always written together, so they stay consistent with each other
    /// on each area.
    /// </summary>
    public static void SetUnitaryFeederTypeAndMediaSizeId(IEnumerable<LantavoJobArea> jobAreas, LantavoFeederType feederType, int feederMediaSizeId)
      => ForEachArea(jobAreas, x =>
      {
        x.RequestedFeederType = feederType;
        x.RequestedFeederMediaSizeId = feederMediaSizeId;
      });

    /// <summary>
    /// A null page gives a null area list, which ForEachArea ignores.
    /// </summary>
    public static void SetUnitaryFeederTypeAndMediaSizeId(this LantavoJobPage jobPage, LantavoFeederType feederType, int feederMediaSizeId)
      => SetUnitaryFeederTypeAndMediaSizeId(jobPage?.JobAreas, feederType, feederMediaSizeId);

    /// <summary>
    /// The exit trays the targets of all areas offer (from the printers' exit tray configuration,
    /// names separated by commas); None when the areas differ or nothing is known.
    /// </summary>
    public static LantavoExitTrayLocation CalculateUnitaryExitTrayLocations(IEnumerable<LantavoJobArea> jobAreas, ILantavoTargetProvider targetProvider)
    {
      // Without areas or a target provider nothing can be known, so None is returned.
      if (jobAreas == null || targetProvider == null)
      {
        return LantavoExitTrayLocation.None;
      }

      return LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x =>
      {
        // Only targets that are LantavoPrinterInfo have an exit tray configuration. Any other
        // target gives None.
        var printer = targetProvider.GetTargetById(x.TargetId) as LantavoPrinterInfo;
        var configured = printer?.ExitTrayConfiguration?.ExitTray;
        // Parsing ignores case. Enum.TryParse accepts comma-separated names and combines them. A
        // blank or unparsable value gives None.
        return !string.IsNullOrWhiteSpace(configured) && Enum.TryParse(configured, true, out LantavoExitTrayLocation location)
          ? location
          : LantavoExitTrayLocation.None;
      }, LantavoExitTrayLocation.None);
    }

    #endregion

    #region Presets (finishing, HPGL, PS, stamp, technical label, print quality)

    public static LantavoUnitaryFinishing CalculateUnitaryFinishing(IEnumerable<LantavoJobArea> jobAreas, ILantavoProviders providers)
    {
      // Areas without finishing count as folding id -1, which the aggregator also uses as its
      // fallback.
      var folding = LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x => x.Finishing?.FoldingPresetId ?? -1, -1);
      var result = new LantavoUnitaryFinishing { Providers = providers, FoldingPresetId = folding };
      // Because ?: binds more loosely than ??, a non-unitary id gives null. Otherwise the first
      // area's folding object is used, or a provider lookup by id when that area has none.
      result.Folding = folding < 0 ? null : jobAreas.First().Finishing?.Folding ?? providers?.FoldingPresetProvider?.FindActiveListEntryById(folding);
      return result;
    }

    /// <summary>
    /// A null finishing passes a null folding, which clears the folding on every area.
    /// </summary>
    public static void PropagateUnitaryFinishing(IEnumerable<LantavoJobArea> jobAreas, LantavoFinishing finishing)
      => PropagateUnitaryFinishing(jobAreas, finishing?.Folding);

    public static void PropagateUnitaryFinishing(IEnumerable<LantavoJobArea> jobAreas, LantavoFoldingPreset foldingPreset)
      => ForEachArea(jobAreas, x =>
      {
        // A missing finishing is created with the area's own providers.
        x.Finishing ??= new LantavoFinishing { Providers = x.Providers };
        x.Finishing.Folding = foldingPreset;
        // A null preset stores -1, which CalculateUnitaryFinishing reads back as no folding.
        x.Finishing.FoldingPresetId = foldingPreset?.Id ?? -1;
      });

    /// <summary>
    /// Works the same way as the scaling form: a missing HPGL setting on any area also marks the
    /// result non-unitary.
    /// </summary>
    public static LantavoUnitaryHpglSetting CalculateUnitaryHpglSetting(IEnumerable<LantavoJobArea> jobAreas)
      => UnitarySetting(jobAreas, x => x.HpglSetting, x => new LantavoUnitaryHpglSetting(x));

    /// <summary>
    /// The user sid the areas share. Null areas give null here.
    /// </summary>
    public static string CalculateUnitaryHpglUserSid(IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x => x?.HpglPresetUserSid);

    public static void PropagateUnitaryHpglPreset(IEnumerable<LantavoJobArea> jobAreas, LantavoHpglPreset hpglPreset)
      => ForEachArea(jobAreas, x =>
      {
        // Each area gets its own new setting instance built from the preset. A null preset or
        // setting clears the area's setting.
        x.HpglSetting = hpglPreset?.Setting == null ? null : new LantavoHpglSetting(hpglPreset.Setting);
        // A preset without a setting still writes its user sid, even though the setting itself is
        // cleared.
        x.HpglPresetUserSid = hpglPreset?.UserSid;
      });

    public static LantavoUnitaryPsSetting CalculateUnitaryPsSetting(IEnumerable<LantavoJobArea> jobAreas)
      => UnitarySetting(jobAreas, x => x.PsSetting, x => new LantavoUnitaryPsSetting(x));

    public static string CalculateUnitaryPsPresetUserSid(IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x => x?.PsPresetUserSid);

    public static void PropagateUnitaryPsPreset(IEnumerable<LantavoJobArea> jobAreas, LantavoPsPreset psPreset)
      => ForEachArea(jobAreas, x =>
      {
        // Same rule as HPGL: each area gets a new instance, and a null preset or setting clears
        // it.
        x.PsSetting = psPreset?.Setting == null ? null : new LantavoPsSetting(psPreset.Setting);
        x.PsPresetUserSid = psPreset?.UserSid;
      });

    /// <summary>The stamp all areas use; -1 when they differ or none is set.</summary>
    public static int CalculateUnitaryStampId(IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x => x.StampSetting?.StampId ?? -1, -1);

    /// <summary>
    /// A negative id, including the -1 fallback, gives null without a lookup.
    /// </summary>
    public static LantavoStampPreset CalculateUnitaryStampPreset(int stampId, ILantavoStampPresetProvider stampPresetProvider)
      => stampId < 0 ? null : stampPresetProvider?.FindActiveListEntryById(stampId);

    public static LantavoUnitaryTechnicalLabel CalculateUnitaryTechnicalLabel(IEnumerable<LantavoJobArea> jobAreas)
      => UnitarySetting(jobAreas, x => x.TechnicalLabel, x => new LantavoUnitaryTechnicalLabel(x));

    public static string CalculateUnitaryTechnicalLabelPresetUserSid(IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, x => x?.TechnicalLabelPresetUserSid);

    public static void PropagateUnitaryTechnicalLabelPreset(IEnumerable<LantavoJobArea> jobAreas, LantavoTechnicalLabelPreset technicalLabelPreset)
      => ForEachArea(jobAreas, x =>
      {
        var setting = technicalLabelPreset?.Setting;
        // A null preset or setting clears the label. Otherwise each area gets a new label built
        // from four values of the preset's setting.
        x.TechnicalLabel = setting == null ? null : new LantavoTechnicalLabel { Enabled = setting.Enabled, Text = setting.Text, LabelFields = setting.LabelFields, Position = setting.Position };
        x.TechnicalLabelPresetUserSid = technicalLabelPreset?.UserSid;
      });

    public static void PropagateUnitaryPrintQualityPreset(IEnumerable<LantavoJobArea> jobAreas, LantavoPrintQualityPreset printQualityPreset)
      => ForEachArea(jobAreas, x =>
      {
        // Unlike the HPGL and PS presets, a null preset or setting leaves the areas unchanged
        // instead of clearing them.
        if (printQualityPreset?.Setting == null)
        {
          return;
        }

        x.PrintQualitySetting = new LantavoPrintQualitySetting(printQualityPreset.Setting);
        x.PrintQualityPresetUserSid = printQualityPreset.UserSid;
      });

    #endregion

    #region Helpers

    /// <summary>
    /// The setting the areas share as unitary copy, made from the first area's setting and marked
    /// non-unitary when the areas' settings differ in content; null when no area has the setting.
    /// </summary>
    private static TUnitary UnitarySetting<TSetting, TUnitary>(IEnumerable<LantavoJobArea> jobAreas, Func<LantavoJobArea, TSetting> select, Func<TSetting, TUnitary> create)
      where TSetting : class
      where TUnitary : class
    {
      // Null areas are skipped, and so are areas whose selected setting is null.
      var settings = jobAreas?.Where(x => x != null).Select(select).Where(x => x != null).ToList();
      if (settings == null || settings.Count == 0)
      {
        return null;
      }

      var result = create(settings[0]);
      // Settings are compared by their serialized form. A count shortfall also counts as a
      // difference. Example: three areas, two with equal settings and one without, give 2 < 3, so
      // the result is non-unitary.
      var nonUnitary = settings.Skip(1).Any(x => LantavoModelCloning.Serialize(x) != LantavoModelCloning.Serialize(settings[0]))
                       || settings.Count < jobAreas.Count(x => x != null);
      // The flag is set by reflection through the property name NonUnitary. If a unitary type
      // lacks that property, or it is renamed, nothing is flagged.
      var flag = result.GetType().GetProperty("NonUnitary");
      flag?.SetValue(result, nonUnitary);
      return result;
    }

    private static void ForEachArea(IEnumerable<LantavoJobArea> jobAreas, Action<LantavoJobArea> action)
    {
      // A null sequence and null entries are skipped. The action runs over a list copy taken
      // before the first call.
      foreach (var jobArea in jobAreas?.Where(x => x != null).ToList() ?? new List<LantavoJobArea>())
      {
        action(jobArea);
      }
    }

    #endregion
  }
}
