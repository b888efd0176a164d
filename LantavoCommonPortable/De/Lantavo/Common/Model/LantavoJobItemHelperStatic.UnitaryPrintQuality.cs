/*
 * Collapses properties of several job-hierarchy elements (print-quality settings, job areas,
 * panels and objects) into one shared value per property. Most methods pick a property with a
 * selector and hand it to LantavoUnitaryPropertiesHelpers.UnitaryAggregator, sometimes with an
 * extra value such as -1, None or a NonUnitary constant. The filter-chain methods build their own
 * fold and hand it to GeneralAggregator instead. Overloads taking an ILantavoJobCreationListItem
 * first resolve the item to its job areas or job objects by runtime type, then reuse the
 * collection overloads. Preset lookup combines the unitary print-quality setting, print-mode
 * subset and user SID, and asks the preset provider for a matching active entry.
 */
using De.Lantavo.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Common.Model
{
  public static partial class LantavoJobItemHelperStatic
  {
    #region Color Management

    /// <summary>
    /// Reads each setting's color space; unlike the Invert, Brightness and gamma methods below, no
    /// extra value is handed to the aggregator.
    /// </summary>
    public static LantavoColorManagementColorSpace CalculateUnitaryPrintQualitySettingColorManagementColorSpaceForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, LantavoColorManagementColorSpace>(unitaryPrintQualitySettings, c => c.ColorManagementColorSpace);

    public static LantavoColorMode CalculateUnitaryPrintQualitySettingColorModeForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, LantavoColorMode>(unitaryPrintQualitySettings, (LantavoUnitaryPrintQualitySetting c) => c.ColorMode);

    /// <summary>
    /// Same shape as the ColorMode method above, but aggregates each setting's EffectiveColorMode
    /// property rather than ColorMode.
    /// </summary>
    public static LantavoColorMode CalculateUnitaryPrintQualitySettingEffectiveColorModeForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, LantavoColorMode>(unitaryPrintQualitySettings, (LantavoUnitaryPrintQualitySetting c) => c.EffectiveColorMode);

    /// <summary>
    /// The NonUnitaryInvert constant of the setting type is passed as the aggregator's extra
    /// argument; Brightness and both gamma methods below follow the same pattern with their own
    /// NonUnitary constants.
    /// </summary>
    public static bool? CalculateUnitaryPrintQualitySettingInvertForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, bool?>(unitaryPrintQualitySettings, (LantavoUnitaryPrintQualitySetting c) => c.Invert, LantavoUnitaryPrintQualitySetting.NonUnitaryInvert);

    public static double? CalculateUnitaryPrintQualitySettingBrightnessForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, double?>(unitaryPrintQualitySettings, (LantavoUnitaryPrintQualitySetting c) => c.Brightness, LantavoUnitaryPrintQualitySetting.NonUnitaryBrightness);

    public static double? CalculateUnitaryPrintQualitySettingGammaBlueYellowForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, double?>(unitaryPrintQualitySettings, (LantavoUnitaryPrintQualitySetting c) => c.GammaBlueYellow, LantavoUnitaryPrintQualitySetting.NonUnitaryGammaBlueYellow);

    public static double? CalculateUnitaryPrintQualitySettingGammaGreenRedForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, double?>(unitaryPrintQualitySettings, (LantavoUnitaryPrintQualitySetting c) => c.GammaGreenRed, LantavoUnitaryPrintQualitySetting.NonUnitaryGammaGreenRed);

    /// <summary>
    /// Keeps one RGB filter chain only while every child's chain is value-equal to the seed;
    /// otherwise the result is null.
    /// </summary>
    public static LantavoPrintFilterChainRgb CalculateUnitaryPrintQualitySettingFilterChainRgbForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
    {
      // The fold is built here and handed to GeneralAggregator, which decides what collection is
      // passed in as children.
      Func<IEnumerable<LantavoUnitaryPrintQualitySetting>, LantavoPrintFilterChainRgb> innerAggFunc = children =>
      {
        // The seed comes from the first element of the outer unitaryPrintQualitySettings, not from
        // children; an empty outer collection gives a null seed and therefore a null result.
        return children.Aggregate(unitaryPrintQualitySettings.Any() ? unitaryPrintQualitySettings.First().FilterChainRgb : null, (agg, c) =>
        {
          // Once agg is null it stays null, and a null chain on any child also yields null.
          // Example: chains A, A2 (value-equal to A), B gives A, then A, then null.
          if (agg != null && c.FilterChainRgb != null)
          {
            // On a match the seed instance is carried forward, not the child's chain, so a
            // non-null result is always the first setting's object.
            return agg.ValueEquals(c.FilterChainRgb, true) ? agg : null;
          }

          return null;
        });
      };

      return LantavoUnitaryPropertiesHelpers.GeneralAggregator(unitaryPrintQualitySettings, innerAggFunc);
    }

    /// <summary>
    /// Same fold as the RGB method, applied to FilterChainLab.
    /// </summary>
    public static LantavoPrintFilterChainLab CalculateUnitaryPrintQualitySettingFilterChainLabForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
    {
      Func<IEnumerable<LantavoUnitaryPrintQualitySetting>, LantavoPrintFilterChainLab> innerAggFunc = children =>
      {
        return children.Aggregate(unitaryPrintQualitySettings.Any() ? unitaryPrintQualitySettings.First().FilterChainLab : null, (agg, c) =>
        {
          if (agg != null && c.FilterChainLab != null)
          {
            return agg.ValueEquals(c.FilterChainLab, true) ? agg : null;
          }

          return null;
        });
      };

      return LantavoUnitaryPropertiesHelpers.GeneralAggregator(unitaryPrintQualitySettings, innerAggFunc);
    }

    /// <summary>
    /// Same fold as the RGB method, applied to FilterChainCmyk.
    /// </summary>
    public static LantavoPrintFilterChainCmyk CalculateUnitaryPrintQualitySettingFilterChainCmykForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
    {
      Func<IEnumerable<LantavoUnitaryPrintQualitySetting>, LantavoPrintFilterChainCmyk> innerAggFunc = children =>
      {
        return children.Aggregate(unitaryPrintQualitySettings.Any() ? unitaryPrintQualitySettings.First().FilterChainCmyk : null, (agg, c) =>
        {
          if (agg != null && c.FilterChainCmyk != null)
          {
            return agg.ValueEquals(c.FilterChainCmyk, true) ? agg : null;
          }

          return null;
        });
      };

      return LantavoUnitaryPropertiesHelpers.GeneralAggregator(unitaryPrintQualitySettings, innerAggFunc);
    }

    /// <summary>
    /// Same fold as the RGB method, applied to FilterChainGray.
    /// </summary>
    public static LantavoPrintFilterChainGray CalculateUnitaryPrintQualitySettingFilterChainGrayForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
    {
      Func<IEnumerable<LantavoUnitaryPrintQualitySetting>, LantavoPrintFilterChainGray> innerAggFunc = children =>
      {
        return children.Aggregate(unitaryPrintQualitySettings.Any() ? unitaryPrintQualitySettings.First().FilterChainGray : null, (agg, c) =>
        {
          if (agg != null && c.FilterChainGray != null)
          {
            return agg.ValueEquals(c.FilterChainGray, true) ? agg : null;
          }

          return null;
        });
      };

      return LantavoUnitaryPropertiesHelpers.GeneralAggregator(unitaryPrintQualitySettings, innerAggFunc);
    }

    /// <summary>
    /// Same fold as the RGB method, applied to FilterChainBlack.
    /// </summary>
    public static LantavoPrintFilterChainBlack CalculateUnitaryPrintQualitySettingFilterChainBlackForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
    {
      Func<IEnumerable<LantavoUnitaryPrintQualitySetting>, LantavoPrintFilterChainBlack> innerAggFunc = children =>
      {
        return children.Aggregate(unitaryPrintQualitySettings.Any() ? unitaryPrintQualitySettings.First().FilterChainBlack : null, (agg, c) =>
        {
          if (agg != null && c.FilterChainBlack != null)
          {
            return agg.ValueEquals(c.FilterChainBlack, true) ? agg : null;
          }

          return null;
        });
      };

      return LantavoUnitaryPropertiesHelpers.GeneralAggregator(unitaryPrintQualitySettings, innerAggFunc);
    }

    /// <summary>
    /// The selector reaches through UnitaryIccSetting, and no extra value is given to the
    /// aggregator.
    /// </summary>
    public static LantavoRenderingIntent CalculateUnitaryPrintQualitySettingRenderingIntentForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, LantavoRenderingIntent>(unitaryPrintQualitySettings, c => c.UnitaryIccSetting.RenderingIntent);

    /// <summary>
    /// Profile ids are plain ints, so -1 is handed to the aggregator as the extra argument; the
    /// CMYK method below does the same.
    /// </summary>
    public static int CalculateUnitaryPrintQualitySettingRgbProfileIdForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, int>(unitaryPrintQualitySettings, c => c.UnitaryIccSetting.RgbInputProfileId, -1);

    public static int CalculateUnitaryPrintQualitySettingCmykProfileIdForUpdate(this IEnumerable<LantavoUnitaryPrintQualitySetting> unitaryPrintQualitySettings)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryPrintQualitySetting, int>(unitaryPrintQualitySettings, c => c.UnitaryIccSetting.CmykInputProfileId, -1);

    #endregion

    #region PrintQualityPreset

    /// <summary>
    /// Distinct keeps an area shared by several panels from being counted more than once, and
    /// ToList materializes the projection before the area overload enumerates it.
    /// </summary>
    public static string CalculateUnitaryPrintQualityPresetUserSid(this IEnumerable<LantavoJobPanel> jobPanels)
      => CalculateUnitaryPrintQualityPresetUserSid(jobPanels.Select(x => x.JobArea).Distinct().ToList());

    /// <summary>
    /// The null-conditional maps a null area to a null SID instead of throwing.
    /// </summary>
    public static string CalculateUnitaryPrintQualityPresetUserSid(this IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoJobArea, string>(jobAreas, c => c?.PrintQualityPresetUserSid);

    /// <summary>
    /// Writes the given SID onto every area, overwriting existing values even when userSid is null.
    /// </summary>
    public static void PropagateUnitaryPrintQualityPresetUserSid(this IEnumerable<LantavoJobArea> jobAreas, string userSid)
    {
      // The null check keeps foreach from throwing; an empty collection simply returns.
      if (jobAreas == null || !jobAreas.Any())
      {
        return;
      }

      foreach (var c in jobAreas)
      {
        c.PrintQualityPresetUserSid = userSid;
      }
    }

    /// <summary>
    /// Returns null when the area, its Providers or the preset provider is missing.
    /// </summary>
    public static LantavoPrintQualityPreset CalculateUnitaryPrintQualityPreset(this LantavoJobArea jobArea)
    {
      LantavoPrintQualityPreset printQualityPreset = null;
      if (jobArea?.Providers?.PrintQualityPresetProvider != null)
      {
        // Both inputs come from the area's own overloads; the print-mode subset overload here
        // takes no provider argument.
        var unitaryPrintQualitySetting = jobArea.CalculateUnitaryPrintQualitySetting();
        var unitaryPrintModeSubset = jobArea.CalculateUnitaryPrintModeSubset();

        // The lookup is keyed by the SID stored on this area, not an aggregated one.
        printQualityPreset = 
          jobArea.Providers.PrintQualityPresetProvider.FindActiveListEntryByUserSidAndSetting(jobArea.PrintQualityPresetUserSid,
                                                                                              unitaryPrintQualitySetting,
                                                                                              unitaryPrintModeSubset);
      }
      return printQualityPreset;
    }

    /// <summary>
    /// Container items resolve to a collection of areas, while area, panel and object resolve to a
    /// single area; an unrecognized type leaves both null and returns null.
    /// </summary>
    public static LantavoPrintQualityPreset CalculateUnitaryPrintQualityPreset(this ILantavoJobCreationListItem creationListItem)
    {
      IEnumerable<LantavoJobArea> jobAreas = null;
      LantavoJobArea jobArea = null;
      LantavoPrintQualityPreset printQualityPreset = null;

      // Determine jobAreas or jobArea
      if (creationListItem is LantavoJobItem jobItem)
      {
        jobAreas = jobItem.AllJobAreas();
      }
      else if (creationListItem is LantavoJobFile jobFile)
      {
        jobAreas = jobFile.AllJobAreas();
      }
      else if (creationListItem is LantavoJobPage jobPage)
      {
        // ToList materializes the page's areas so the Any and FirstOrDefault calls below do not
        // enumerate the source again.
        jobAreas = jobPage.JobAreas.ToList();
      }
      else if (creationListItem is LantavoJobArea lantavoJobArea)
      {
        jobArea = lantavoJobArea;
      }
      else if (creationListItem is LantavoJobPanel jobPanel)
      {
        jobArea = jobPanel.JobArea;
      }
      else if (creationListItem is LantavoJobObject jobObject)
      {
        // JobPanel is dereferenced without a null check, so an object must be attached to a panel
        // here.
        jobArea = jobObject.JobPanel.JobArea;
      }

      if (jobArea != null)
      {
        // A single area uses its own Providers through the single-area overload.
        printQualityPreset = jobArea.CalculateUnitaryPrintQualityPreset();
      }
      else if (jobAreas != null && jobAreas.Any())
      {
        // Providers are taken from the first area that has any; the other areas' providers are not
        // consulted.
        var providers = jobAreas.FirstOrDefault(x => x.Providers != null)?.Providers;
        // Both providers are required, because the media-info provider feeds the print-mode subset
        // and the preset provider performs the lookup.
        if (providers?.MediaInfoSubsetProvider != null && providers?.PrintQualityPresetProvider != null)
        {
          printQualityPreset =
            jobAreas.CalculateUnitaryPrintQualityPreset(providers.MediaInfoSubsetProvider,
                                                        providers.PrintQualityPresetProvider);
        }
      }

      return printQualityPreset;
    }

    /// <summary>
    /// Setting, print-mode subset and SID are each aggregated over the same areas, then passed to
    /// the provider overload below.
    /// </summary>
    public static LantavoPrintQualityPreset CalculateUnitaryPrintQualityPreset(this IEnumerable<LantavoJobArea> jobAreas, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider, ILantavoPrintQualityPresetProvider printQualityPresetProvider)
    {
      return CalculateUnitaryPrintQualityPreset(printQualityPresetProvider, jobAreas.CalculateUnitaryPrintQualitySetting(), jobAreas.CalculateUnitaryPrintModeSubset(mediaInfoSubsetProvider), jobAreas.CalculateUnitaryPrintQualityPresetUserSid());
    }

    /// <summary>
    /// Same as the area version, but the SID is aggregated from the panels' distinct areas.
    /// </summary>
    public static LantavoPrintQualityPreset CalculateUnitaryPrintQualityPreset(this IEnumerable<LantavoJobPanel> jobPanels, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider, ILantavoPrintQualityPresetProvider printQualityPresetProvider)
    {
      return CalculateUnitaryPrintQualityPreset(printQualityPresetProvider, jobPanels.CalculateUnitaryPrintQualitySetting(), jobPanels.CalculateUnitaryPrintModeSubset(mediaInfoSubsetProvider), jobPanels.CalculateUnitaryPrintQualityPresetUserSid());
    }

    public static LantavoPrintQualityPreset CalculateUnitaryPrintQualityPreset(this LantavoJobPanel jobPanel, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider, ILantavoPrintQualityPresetProvider printQualityPresetProvider)
    {
      // Wraps the single panel in a one-element list so the collection overload can be reused.
      return CalculateUnitaryPrintQualityPreset(new List<LantavoJobPanel> { jobPanel }, mediaInfoSubsetProvider, printQualityPresetProvider);
    }

    public static LantavoPrintQualityPreset CalculateUnitaryPrintQualityPreset(this ILantavoPrintQualityPresetProvider printQualityPresetProvider, LantavoUnitaryPrintQualitySetting unitaryPrintQualitySetting, LantavoPrintModeSubset unitaryPrintModeSubset, string userSid)
    {
      LantavoPrintQualityPreset printQualityPreset = null;
      // A null provider yields null instead of throwing.
      if (printQualityPresetProvider != null)
      {
        printQualityPreset =
          printQualityPresetProvider.FindActiveListEntryByUserSidAndSetting(userSid, unitaryPrintQualitySetting,
                                                                            unitaryPrintModeSubset);
      }
      return printQualityPreset;
    }

    #endregion

    #region Color Mode

    /// <summary>
    /// Flag mask for the job types in which FullColor is allowed, tested with HasAny below.
    /// </summary>
    private const LantavoJobTypes ColorAllowedJobTypes = (LantavoJobTypes)112;

    /// <summary>
    /// A null panel gives None; a null JobArea also gives None, because the area overload handles a
    /// null receiver.
    /// </summary>
    public static LantavoColorMode CalculateEffectiveColorMode(this LantavoJobPanel jobPanel) => jobPanel?.JobArea.CalculateEffectiveColorMode() ?? LantavoColorMode.None;

    public static LantavoColorMode CalculateEffectiveColorMode(this LantavoJobArea jobArea)
    {
      if (jobArea == null)
      {
        return LantavoColorMode.None;
      }

      // Starts from the mode configured on the area; PrintQualitySetting is accessed without a
      // null check.
      var effectiveColorMode = jobArea.PrintQualitySetting.ColorMode;

      // Only SameAsInput is replaced, and only when a page exists; if the page lacks file detail
      // or job type, the page overload returns SameAsInput, so the result can still be
      // SameAsInput.
      if (effectiveColorMode == LantavoColorMode.SameAsInput && jobArea.JobPage != null)
      {
        effectiveColorMode = jobArea.JobPage.CalculateEffectiveColorMode();
      }
      return effectiveColorMode;
    }

    /// <summary>
    /// Each area's effective mode, not its configured mode, is what gets aggregated.
    /// </summary>
    public static LantavoColorMode CalculateUnitaryEffectiveColorMode(this IEnumerable<LantavoJobArea> jobAreas) => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, CalculateEffectiveColorMode);

    private static LantavoColorMode CalculateEffectiveColorMode(this LantavoJobPage jobPage) => CalculateEffectiveColorMode(jobPage?.PageDetail, jobPage?.JobItem?.JobType);

    /// <summary>
    /// Needs both file detail and job type; otherwise SameAsInput is returned so the caller keeps
    /// its unresolved value.
    /// </summary>
    private static LantavoColorMode CalculateEffectiveColorMode(this LantavoPageDetail pageDetail, LantavoJobTypes? jobType)
    {
      if (pageDetail?.FileDetail != null && jobType != null)
      {
        // True when the job type shares any flag with ColorAllowedJobTypes.
        var isColorAllowed = jobType.Value.HasAny(ColorAllowedJobTypes);
        return pageDetail.ColorMode.CalculateEffectiveColorMode(pageDetail.FileDetail.FileType, isColorAllowed);
      }
      return LantavoColorMode.SameAsInput;
    }

    /// <summary>
    /// Maps a requested mode to the mode the file type can deliver. Example: Pdf with FullColor
    /// when color is not allowed takes the else branch and yields Grayscale, whereas Pdf with Color
    /// stays Color.
    /// </summary>
    public static LantavoColorMode CalculateEffectiveColorMode(this LantavoColorMode colorMode, LantavoFileType fileType, bool isColorAllowed)
    {
      LantavoColorMode effectiveColor;

      // FullColor survives only with permission; FullColor without it falls through to the
      // file-type rules.
      if (isColorAllowed && colorMode == LantavoColorMode.FullColor)
      {
        effectiveColor = LantavoColorMode.FullColor;
      }
      else
      {
        switch (fileType)
        {
          // These three file types always give Color, whatever mode was requested.
          case LantavoFileType.Flash:
          case LantavoFileType.Independent:
          case LantavoFileType.Pcl:
            effectiveColor = LantavoColorMode.Color;
            break;

          // Pdf keeps Color; every other request, including a disallowed FullColor, becomes
          // Grayscale.
          case LantavoFileType.Pdf:
            effectiveColor = colorMode == LantavoColorMode.Color ? LantavoColorMode.Color : LantavoColorMode.Grayscale;
            break;

          // Raster and Vector always give Grayscale.
          case LantavoFileType.Raster:
          case LantavoFileType.Vector:
            effectiveColor = LantavoColorMode.Grayscale;
            break;
          // Unknown file types are traced as warnings, and the requested mode is returned
          // unchanged.
          default:
            LantavoTracer.TraceWarning("Unsupported file type {0}", fileType);
            effectiveColor = colorMode;
            break;
        }
      }
      return effectiveColor;
    }

    /// <summary>
    /// A null area maps to None, and None is also passed as the aggregator's extra argument.
    /// </summary>
    public static LantavoColorMode CalculateUnitaryColorMode(this IEnumerable<LantavoJobArea> jobAreas)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoJobArea, LantavoColorMode>(jobAreas,
                                                                                 c => c?.PrintQualitySetting.ColorMode ?? LantavoColorMode.None,
                                                                                 LantavoColorMode.None);

    #endregion

    #region PrintSize

    /// <summary>
    /// Panel and object cases wrap a single area that may be null; an unrecognized item type leaves
    /// jobAreas null.
    /// </summary>
    public static LantavoMillimeterSize CalculateUnitaryPrintSize(this ILantavoJobCreationListItem creationListItem)
    {
      IEnumerable<LantavoJobArea> jobAreas = null;
      // Determine jobAreas
      if (creationListItem is LantavoJobItem jobItem)
      {
        jobAreas = jobItem.AllJobAreas();
      }
      else if (creationListItem is LantavoJobFile jobFile)
      {
        jobAreas = jobFile.AllJobAreas();
      }
      else if (creationListItem is LantavoJobPage jobPage)
      {
        jobAreas = jobPage.JobAreas;
      }
      else if (creationListItem is LantavoJobArea lantavoJobArea)
      {
        jobAreas = new List<LantavoJobArea> { lantavoJobArea };
      }
      else if (creationListItem is LantavoJobPanel jobPanel)
      {
        jobAreas = new List<LantavoJobArea> { jobPanel?.JobArea };
      }
      else if (creationListItem is LantavoJobObject jobObject)
      {
        jobAreas = new List<LantavoJobArea> { jobObject?.JobPanel?.JobArea };
      }

      // A null jobAreas is handled by the collection overload, which returns a non-unitary size.
      return jobAreas.CalculateUnitaryPrintSize();
    }
    public static LantavoMillimeterSize CalculateUnitaryPrintSize(this IEnumerable<LantavoJobArea> jobAreas)
    {
      // Starts from a non-unitary size, which is returned unchanged for a null or empty
      // collection.
      var result = LantavoMillimeterSize.CreateNonUnitary();
      if (jobAreas != null && jobAreas.Any())
      {
        // Width and height are aggregated separately over the same areas before being applied
        // together.
        result.Update(jobAreas.CalculateUnitaryPrintSizeWidth(), jobAreas.CalculateUnitaryPrintSizeHeight());
      }

      return result;
    }
    /// <summary>
    /// Single-area variant that reads the size directly instead of aggregating.
    /// </summary>
    public static LantavoMillimeterSize CalculateUnitaryPrintSize(this LantavoJobArea jobArea)
    {
      var result = LantavoMillimeterSize.CreateNonUnitary();

      if (jobArea != null)
      {
        result.Update(jobArea.CalculateUnitaryPrintSizeWidth(), jobArea.CalculateUnitaryPrintSizeHeight());
      }

      return result;
    }

    /// <summary>
    /// Each area's width goes through UnitaryRoundAbsolutes before reaching the aggregator, with -1
    /// as the extra argument; the selector does not null-check the area or its placement.
    /// </summary>
    private static double CalculateUnitaryPrintSizeWidth(this IEnumerable<LantavoJobArea> jobAreas) => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, c => c.EffectiveScalingPlacement.OutputImageSize.Width.UnitaryRoundAbsolutes(), -1d);
    /// <summary>
    /// A missing placement or output size falls back to the type's default value before rounding.
    /// </summary>
    private static double CalculateUnitaryPrintSizeWidth(this LantavoJobArea jobArea) => (jobArea?.EffectiveScalingPlacement?.OutputImageSize?.Width ?? default).UnitaryRoundAbsolutes();

    /// <summary>
    /// Mirrors the width aggregation for height, including the -1 extra argument.
    /// </summary>
    private static double CalculateUnitaryPrintSizeHeight(this IEnumerable<LantavoJobArea> jobAreas) => LantavoUnitaryPropertiesHelpers.UnitaryAggregator(jobAreas, c => c.EffectiveScalingPlacement.OutputImageSize.Height.UnitaryRoundAbsolutes(), -1d);

    /// <summary>
    /// Mirrors the single-area width method, with the same default fallback.
    /// </summary>
    private static double CalculateUnitaryPrintSizeHeight(this LantavoJobArea jobArea) => (jobArea?.EffectiveScalingPlacement?.OutputImageSize?.Height ?? default).UnitaryRoundAbsolutes();


    #endregion

    #region IsActive

    /// <summary>
    /// A null object counts as NonUnitary; otherwise the result depends only on its status flags.
    /// </summary>
    public static LantavoProcessState CalculateUnitaryActive(this LantavoJobObject jobObject)
      => jobObject == null
           ? LantavoProcessState.NonUnitary
           : jobObject.Status.CalculateUnitaryActive();

    /// <summary>
    /// Containers are expanded to all their job objects, a single object is evaluated directly, and
    /// an unrecognized type stays NonUnitary.
    /// </summary>
    public static LantavoProcessState CalculateUnitaryActive(this ILantavoJobCreationListItem creationListItem)
    {
      IEnumerable<LantavoJobObject> jobObjects = null;
      var isActive = LantavoProcessState.NonUnitary;

      if (creationListItem is LantavoJobItem jobItem)
      {
        jobObjects = jobItem.AllJobObjects();
      }
      else if (creationListItem is LantavoJobFile jobFile)
      {
        jobObjects = jobFile.AllJobObjects();
      }
      else if (creationListItem is LantavoJobPage jobPage)
      {
        jobObjects = jobPage.AllJobObjects();
      }
      else if (creationListItem is LantavoJobArea jobArea)
      {
        jobObjects = jobArea.AllJobObjects();
      }
      else if (creationListItem is LantavoJobPanel jobPanel)
      {
        // ToList materializes the panel's objects before aggregation.
        jobObjects = jobPanel.JobObjects.ToList();
      }
      else if (creationListItem is LantavoJobObject jobObject)
      {
        isActive = jobObject.Status.CalculateUnitaryActive();
      }

      // Runs only for container types, because jobObjects stays null in the single-object branch.
      if (jobObjects != null)
      {
        isActive = jobObjects.CalculateUnitaryActive();
      }

      return isActive;
    }

    /// <summary>
    /// NonUnitary is the aggregator's extra argument; each object's state comes from its status
    /// flags.
    /// </summary>
    public static LantavoProcessState CalculateUnitaryActive(this IEnumerable<LantavoJobObject> jobObjects)
      => LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoJobObject, LantavoProcessState>(jobObjects, c => c.Status.CalculateUnitaryActive(), LantavoProcessState.NonUnitary);

    /// <summary>
    /// Any ObjectAborted flag gives False; every other status, including no flags at all, gives
    /// True, so this overload never returns NonUnitary.
    /// </summary>
    public static LantavoProcessState CalculateUnitaryActive(this LantavoProcessingStatuses status)
      => status.HasAny(LantavoProcessingStatuses.ObjectAborted)
           ? LantavoProcessState.False
           : LantavoProcessState.True;

    /// <summary>
    /// Flattens the objects of all panels, and Distinct drops objects listed under more than one
    /// panel. A null area or a null panel list short-circuits the chain, so null is passed on to
    /// the collection overload.
    /// </summary>
    public static LantavoProcessState CalculateUnitaryActive(this LantavoJobArea jobArea)
      => CalculateUnitaryActive(jobArea?
         .JobPanels?
         .SelectMany(x => x?.JobObjects)
         .Distinct()
         .ToList());

    #endregion
  }
}
