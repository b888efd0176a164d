/*
 * Derives one combined ("unitary") value per print setting from a set of unitary job pages, and
 * sorts an observable page collection by such values. Almost every calculation maps each page to
 * its ModelJobPage, flattens the JobAreas of all pages into one lazy LantavoJobArea sequence, and
 * hands it to the matching method of LantavoJobItemHelperStatic, so the combining rules live
 * there. Mirroring and user rotation go through LantavoUnitaryPropertiesHelpers.UnitaryAggregator
 * instead. Preset lookups first combine a setting and a user SID from the areas, then let a
 * provider search its active entries, and a missing provider yields null. SortJobPages reorders
 * the collection in place, using private key builders for color mode and placement.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.LantavoJdfCommunication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  /// <summary>
  /// Statische Helfer-Klasse für die Ermittlung von konsistenten <see cref="LantavoUnitaryJobPage"/>-Eigenschaften
  /// </summary>
  public static partial class LantavoUnitaryJobPageHelperStatic
  {
    /// <summary>
    /// Ermittelt die einheitliche <see cref="LantavoMirroring"/>
    /// </summary>
    /// <param name="unitaryJobPages"><see cref="LantavoUnitaryJobPage"/>-Liste, über die die einheitliche <see cref="LantavoMirroring"/> ermittelt werden soll</param>
    /// <returns>Einheitliche <see cref="LantavoMirroring"/></returns>
    /// <remarks>
    /// Die einheitliche <see cref="LantavoMirroring"/> ist <see cref="F:LantavoMirroring.ToBeDefined"/>, falls die <see cref="LantavoMirroring"/>
    /// in a) nicht in eine einheitliche <see cref="LantavoMirroring"/> kombiniert wird (Auflistung beinhaltet mehr als 1 unterschiedlichen Werte) oder b)
    /// mindestens eine der <see cref="LantavoMirroring"/> <see cref="F:LantavoMirroring.ToBeDefined"/> ist
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="unitaryJobPages"/> ist null</exception>
    public static LantavoMirroring CalculateUnitaryMirroring(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryJobPage, LantavoMirroring>((IEnumerable<LantavoUnitaryJobPage>)unitaryJobPages, (Func<LantavoUnitaryJobPage, LantavoMirroring>)(c => c.UnitaryMirroring), LantavoMirroring.Undefined, LantavoMirroring.ToBeDefined);

    /// <summary>
    /// Ermittelt die einheitliche <see cref="LantavoUnitaryScalingSetting"/>
    /// </summary>
    /// <param name="unitaryJobPages"><see cref="LantavoUnitaryJobPage"/>-Liste, über die die einheitliche <see cref="LantavoUnitaryScalingSetting"/> ermittelt werden soll</param>
    /// <returns>Einheitliche <see cref="LantavoUnitaryScalingSetting"/></returns>
    public static LantavoUnitaryScalingSetting CalculateUnitaryScalingSetting(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoJobItemHelperStatic.CalculateUnitaryScalingSettingForUpdate((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));

    /// <summary>
    /// Ermittelt die einheitliche <see cref="P:LantavoUnitaryScalingSetting.UserRotation"/>
    /// </summary>
    /// <param name="unitaryJobPages"><see cref="LantavoUnitaryJobPage"/>-Liste, über die die einheitliche <see cref="P:LantavoUnitaryScalingSetting.UserRotation"/> ermittelt werden soll</param>
    /// <returns>Einheitliche <see cref="P:LantavoUnitaryScalingSetting.UserRotation"/></returns>
    /// <remarks>
    /// Die einheitliche <see cref="P:LantavoUnitaryScalingSetting.UserRotation"/> ist <see cref="F:LantavoRotation.ToBeDefined"/>, falls die <see cref="P:LantavoUnitaryScalingSetting.UserRotation"/>
    /// in a) nicht in eine einheitliche <see cref="P:LantavoUnitaryScalingSetting.UserRotation"/> kombiniert wird (Auflistung beinhaltet mehr als 1 unterschiedlichen Werte) oder b)
    /// mindestens eine der <see cref="P:LantavoUnitaryScalingSetting.UserRotation"/> <see cref="F:LantavoRotation.ToBeDefined"/> ist
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="unitaryJobPages"/> ist null</exception>
    public static LantavoRotation CalculateUnitaryUserRotation(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoUnitaryPropertiesHelpers.UnitaryAggregator<LantavoUnitaryJobPage, LantavoRotation>((IEnumerable<LantavoUnitaryJobPage>)unitaryJobPages, (Func<LantavoUnitaryJobPage, LantavoRotation>)(c => c.UnitaryUserRotation), LantavoRotation.Undefined, LantavoRotation.ToBeDefined);
    /// <summary>
    /// Combines the print quality setting over every job area of every page, so a page with two
    /// areas contributes both and the result reflects areas, not pages. Select checks its source at
    /// once, so a null page list throws ArgumentNullException from LINQ here.
    /// </summary>
    public static LantavoUnitaryPrintQualitySetting CalculateUnitaryPrintQualitySetting(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoJobItemHelperStatic.CalculateUnitaryPrintQualitySetting((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    /// <summary>
    /// Returns the user SID combined across all areas, which the setting-based
    /// CalculateUnitaryPrintQualityPreset overload needs together with the combined setting and
    /// print mode subset.
    /// </summary>
    public static string CalculateUnitaryPrintQualityPresetUserSid(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoJobItemHelperStatic.CalculateUnitaryPrintQualityPresetUserSid((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    /// <summary>
    /// Combines the print mode subset over all areas; the media info subset provider is forwarded
    /// unchanged and not checked for null here.
    /// </summary>
    public static LantavoPrintModeSubset CalculateUnitaryPrintModeSubset(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
    {
      return LantavoJobItemHelperStatic.CalculateUnitaryPrintModeSubset((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)), mediaInfoSubsetProvider);
    }
    /// <summary>
    /// Area-based route to the print quality preset: both providers go to the helper, which does
    /// combination and lookup itself rather than calling the overload below.
    /// </summary>
    public static LantavoPrintQualityPreset CalculateUnitaryPrintQualityPreset(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider,
      ILantavoPrintQualityPresetProvider printQualityPresetProvider)
    {
      return LantavoJobItemHelperStatic.CalculateUnitaryPrintQualityPreset((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)), mediaInfoSubsetProvider, printQualityPresetProvider);
    }
    /// <summary>
    /// Setting-based route for callers that already hold the combined values, for example from
    /// CalculateUnitaryPrintQualitySetting, CalculateUnitaryPrintModeSubset and
    /// CalculateUnitaryPrintQualityPresetUserSid.
    /// </summary>
    public static LantavoPrintQualityPreset CalculateUnitaryPrintQualityPreset(
      LantavoUnitaryPrintQualitySetting unitaryPrintQualitySetting,
      LantavoPrintModeSubset unitaryPrintModeSubset,
      ILantavoPrintQualityPresetProvider printQualityPresetProvider,
      string userSid)
    {
      // The null-conditional call returns null without a lookup when no provider is given;
      // setting, subset and SID are passed on as they are, null values included.
      return printQualityPresetProvider?.FindActiveListEntryByUserSidAndSetting(userSid, unitaryPrintQualitySetting, unitaryPrintModeSubset);
    }
    /// <summary>
    /// Resolves the stamp preset through the stamp id that is combined across all job areas.
    /// </summary>
    public static LantavoStampPreset CalculateUnitaryStampPreset(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      ILantavoStampPresetProvider stampPresetProvider)
    {
      // The id is computed before the provider is checked, so the areas are enumerated even when
      // the result will be null.
      int unitaryStampId = LantavoJobItemHelperStatic.CalculateUnitaryStampId((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
      // Without a provider the result is null; otherwise the provider searches its active entries
      // for that id, and what it returns for an id that stands for mixed values is up to the
      // provider.
      return stampPresetProvider == null ? (LantavoStampPreset)null : stampPresetProvider.FindActiveListEntryById(unitaryStampId);
    }
    /// <summary>
    /// Resolves the Ps preset in two steps: combine setting and user SID from the areas, then
    /// delegate to the setting-based overload, which does the provider and setting null checks.
    /// </summary>
    public static LantavoPsPreset CalculateUnitaryPsPreset(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      ILantavoPsPresetProvider psPresetProvider)
    {
      IEnumerable<LantavoJobArea> source = unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas));
      // Returns null when there are no job areas at all, as with an empty page list or pages
      // without areas, so the helpers never receive an empty sequence. The source is lazy, so Any
      // and each of the two helper calls walk the pages anew.
      if (source == null || !source.Any<LantavoJobArea>())
        return (LantavoPsPreset)null;
      LantavoUnitaryPsSetting setting = LantavoJobItemHelperStatic.CalculateUnitaryPsSetting(source);
      string userSid = LantavoJobItemHelperStatic.CalculateUnitaryPsPresetUserSid(source);
      // Setting and SID come from the same area sequence, so the lookup pairs values that describe
      // the same set of areas.
      return CalculateUnitaryPsPreset(setting, psPresetProvider, userSid);
    }
    /// <summary>
    /// Ps preset lookup for callers that already hold the combined setting and user SID.
    /// </summary>
    public static LantavoPsPreset CalculateUnitaryPsPreset(
      LantavoUnitaryPsSetting unitaryPsSetting,
      ILantavoPsPresetProvider psPresetProvider,
      string userSid)
    {
      // Null when either the provider or the setting is missing; userSid is not checked here and
      // reaches the provider as given, even if null.
      return psPresetProvider == null || unitaryPsSetting == null ? (LantavoPsPreset)null : psPresetProvider.FindActiveListEntryByUserSidAndSetting(userSid, unitaryPsSetting);
    }
    /// <summary>
    /// Combined Ps setting over all areas; the same value CalculateUnitaryPsPreset feeds into its
    /// lookup.
    /// </summary>
    public static LantavoUnitaryPsSetting CalculateUnitaryPsSetting(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoJobItemHelperStatic.CalculateUnitaryPsSetting((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    /// <summary>
    /// Combined Ps preset user SID over all areas, the second lookup input next to the setting.
    /// </summary>
    public static string CalculateUnitaryPsPresetUserSid(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoJobItemHelperStatic.CalculateUnitaryPsPresetUserSid((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    /// <summary>
    /// Hpgl counterpart of CalculateUnitaryPsPreset, with the same combine-then-lookup flow.
    /// </summary>
    public static LantavoHpglPreset CalculateUnitaryHpglPreset(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      ILantavoHpglPresetProvider hpglPresetProvider)
    {
      // No emptiness check precedes the helpers here, so an empty page list or pages without areas
      // go straight into CalculateUnitaryHpglSetting and CalculateUnitaryHpglUserSid, and their
      // results decide the outcome.
      IEnumerable<LantavoJobArea> source = unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas));
      LantavoUnitaryHpglSetting setting = LantavoJobItemHelperStatic.CalculateUnitaryHpglSetting(source);
      string userSid = LantavoJobItemHelperStatic.CalculateUnitaryHpglUserSid(source);
      // The overload turns a null combined setting or a missing provider into a null result.
      return CalculateUnitaryHpglPreset(setting, hpglPresetProvider, userSid);
    }
    /// <summary>
    /// Hpgl preset lookup for callers that already hold the combined setting and user SID.
    /// </summary>
    public static LantavoHpglPreset CalculateUnitaryHpglPreset(
      LantavoUnitaryHpglSetting unitaryHpglSetting,
      ILantavoHpglPresetProvider hpglPresetProvider,
      string userSid)
    {
      // Null when either the provider or the setting is missing; userSid goes to the provider
      // unchecked.
      return hpglPresetProvider == null || unitaryHpglSetting == null ? (LantavoHpglPreset)null : hpglPresetProvider.FindActiveListEntryByUserSidAndSetting(userSid, unitaryHpglSetting);
    }
    /// <summary>
    /// Combined Hpgl setting over all areas.
    /// </summary>
    public static LantavoUnitaryHpglSetting CalculateUnitaryHpglSetting(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoJobItemHelperStatic.CalculateUnitaryHpglSetting((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    /// <summary>
    /// Combined Hpgl user SID over all areas.
    /// </summary>
    public static string CalculateUnitaryHpglUserSid(IEnumerable<LantavoUnitaryJobPage> unitaryJobPages) =>
      LantavoJobItemHelperStatic.CalculateUnitaryHpglUserSid((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    /// <summary>
    /// Exit tray location combined over all areas; the target provider is forwarded to the helper.
    /// </summary>
    public static LantavoExitTrayLocation CalculateUnitaryExitTrayLocations(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      ILantavoTargetProvider targetProvider)
    {
      return LantavoJobItemHelperStatic.CalculateUnitaryExitTrayLocations((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)), targetProvider);
    }
    /// <summary>
    /// Finishing combined over all areas; the whole provider set is forwarded rather than a single
    /// provider.
    /// </summary>
    public static LantavoFinishing CalculateUnitaryFinishing(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      ILantavoProviders providers)
    {
      return LantavoJobItemHelperStatic.CalculateUnitaryFinishing((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)), providers);
    }
    /// <summary>
    /// Uses the helper's ForUpdate placement calculation, like CalculateUnitaryScalingSetting does
    /// for scaling; the two result types match the parameters of PropagateScalingPlacementBy.
    /// </summary>
    public static LantavoUnitaryPlacementSetting CalculateUnitaryPlacementSetting(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages)
    {
      return LantavoJobItemHelperStatic.CalculateUnitaryPlacementSettingForUpdate((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    }
    /// <summary>
    /// Feeder type combined over all areas of all pages.
    /// </summary>
    public static LantavoFeederType CalculateUnitaryFeederType(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages)
    {
      return LantavoJobItemHelperStatic.CalculateUnitaryFeederType((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    }
    /// <summary>
    /// Feeder media size id combined over all areas, returned as a plain int.
    /// </summary>
    public static int CalculateUnitaryFeederMediaSizeId(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages)
    {
      return LantavoJobItemHelperStatic.CalculateUnitaryFeederMediaSizeId((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)));
    }
    /// <summary>
    /// Media info subset combined over all areas, resolved with the given provider.
    /// </summary>
    public static LantavoMediaInfoSubset CalculateUnitaryMediaInfoSubset(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
    {
      return LantavoJobItemHelperStatic.CalculateUnitaryMediaInfoSubset((IEnumerable<LantavoJobArea>)unitaryJobPages.Select<LantavoUnitaryJobPage, LantavoJobPage>((Func<LantavoUnitaryJobPage, LantavoJobPage>)(x => x.ModelJobPage)).SelectMany<LantavoJobPage, LantavoJobArea>((Func<LantavoJobPage, IEnumerable<LantavoJobArea>>)(y => (IEnumerable<LantavoJobArea>)y.JobAreas)), mediaInfoSubsetProvider);
    }
    /// <summary>
    /// Writes a scaling and a placement setting back into pages, the reverse direction of the
    /// Calculate methods; each page's own PropagateScalingPlacementBy decides how the values reach
    /// its areas.
    /// </summary>
    public static void PropagateScalingPlacementBy(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      LantavoUnitaryScalingSetting unitaryScalingSetting,
      LantavoUnitaryPlacementSetting unitaryPlacementSetting)
    {
      // A null list is a silent no-op, unlike SortJobPages, which throws for null.
      if (unitaryJobPages == null)
        return;
      // Pages are updated one after another in enumeration order; if one call throws, the pages
      // before it keep their new values.
      foreach (LantavoUnitaryJobPage unitaryJobPage in unitaryJobPages)
        unitaryJobPage.PropagateScalingPlacementBy(unitaryScalingSetting, unitaryPlacementSetting);
    }
    /// <summary>
    /// Recalculates effective scaling and placement for the areas of each page; enforce is
    /// forwarded unchanged to every call.
    /// </summary>
    public static void CalculateEffectiveScalingPlacement(
      IEnumerable<LantavoUnitaryJobPage> unitaryJobPages,
      bool enforce)
    {
      // Null or empty input does nothing; on a lazy source Any already enumerates its first
      // element.
      if (unitaryJobPages == null || !unitaryJobPages.Any<LantavoUnitaryJobPage>())
        return;
      // Each page's areas go to the helper in a separate call, so areas of different pages are
      // never handled together, unlike the Calculate methods, which flatten all pages first.
      foreach (LantavoUnitaryJobPage unitaryJobPage in unitaryJobPages)
        LantavoJobItemHelperStatic.CalculateEffectiveScalingPlacement((IEnumerable<LantavoJobArea>)unitaryJobPage.ModelJobPage.JobAreas, enforce);
    }
    /// <summary>
    /// Erstellt den Sortierungsschlüssel für <paramref name="colorMode"/>
    /// </summary>
    /// <param name="colorMode">Eigenschaft, zu der ein Sortierungsschlüssel erstellt werden soll</param>
    /// <param name="useDescendingOrder"><c>true</c>: Absteigende Sortierungsfolge wurde verlangt, <c>false</c>: Aufsteigende Sortierungsfolge wurde verlangt</param>
    /// <returns>Sortierungsschlüssel für <paramref name="colorMode"/></returns>
    /// <remarks>Benutzt werden die <see cref="T:LantavoColorMode"/>-Werte:
    /// <see cref="F:LantavoColorMode.Color"/>: 1,
    /// <see cref="F:LantavoColorMode.Gray"/>: 2,
    /// <see cref="F:LantavoColorMode.BlackWhite"/> = 3
    /// 
    /// ist <paramref name="colorMode"/> == null, dann entspricht der Sortierungsschlüssel
    /// <see cref="F:System.Int32.MaxValue"/>
    /// falls eine absteigende Sortierung verlangt wurde, ansonsten
    /// <see cref="F:System.Int32.MinValue"/></remarks>
    private static int CreateColorModeKey(LantavoColorMode? colorMode, bool useDescendingOrder)
    {
      // GetValueOrDefault is reached only when a value exists; an enum value other than the three
      // listed falls through the switch to the same fallback as null.
      if (colorMode.HasValue)
      {
        switch (colorMode.GetValueOrDefault())
        {
          case LantavoColorMode.Color:
            return 1;
          case LantavoColorMode.Gray:
            return 2;
          case LantavoColorMode.BlackWhite:
            return 3;
        }
      }
      // The fallback is the extreme key in the requested direction, so missing modes sort before
      // keys 1 to 3 either way. Example ascending with Gray, null, Color: keys 2, int.MinValue, 1,
      // giving order null, Color, Gray.
      return useDescendingOrder ? int.MaxValue : int.MinValue;
    }
    /// <summary>
    /// Builds a text key from a placement setting: the mode's integer value, plus an underscore and
    /// the anchor's integer value for the two anchor modes.
    /// </summary>
    private static string CreatePlacementKey(LantavoUnitaryPlacementSetting placementSetting)
    {
      // A null setting and mode None both map to the empty string, so such pages share one key.
      if (placementSetting == null || placementSetting.PlacementMode == LantavoPlacementMode.None)
        return string.Empty;
      string empty = string.Empty;
      // Concatenating the boxed int yields the decimal digits of the enum's underlying value, not
      // its name.
      string str = empty + (object)(int)placementSetting.PlacementMode;
      // Only AnchorToRoll and AnchorToPage add a suffix: with mode value m and anchor value a the
      // key is "m_a", while any other mode keys by "m" alone, ignoring anchors.
      if (placementSetting.PlacementMode == LantavoPlacementMode.AnchorToRoll)
        str = str + "_" + (object)(int)placementSetting.AnchorRoll;
      else if (placementSetting.PlacementMode == LantavoPlacementMode.AnchorToPage)
        str = str + "_" + (object)(int)placementSetting.AnchorPage;
      // The returned key is compared as text by ReorderCollection, not as numbers.
      return str;
    }
    /// <summary>
    /// Sortiert <paramref name="jobPages"/> nach <paramref name="sortBy"/>
    /// </summary>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="jobPages"/> ist null</exception>
    public static void SortJobPages(
      this ObservableCollection<LantavoUnitaryJobPage> jobPages,
      LantavoSortPagesBy sortBy,
      bool useDescendingOrder)
    {
      // Unlike the propagate and calculate helpers, a null collection is rejected here with an
      // exception.
      if (jobPages == null)
        throw new ArgumentNullException(nameof (jobPages));
      // Each case picks a key selector and passes the same direction flag to ReorderCollection; a
      // sortBy value with no case leaves the collection as it is.
      switch (sortBy)
      {
        case LantavoSortPagesBy.Folding:
          // Missing page, finishing or folding all give the empty string, so these pages share one
          // key.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => jp?.UnitaryFinishing?.Folding?.DisplayName ?? string.Empty), useDescendingOrder);
          break;
        case LantavoSortPagesBy.Stamp:
          // Pages without a stamp key by the empty string.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => jp?.UnitaryStamp?.DisplayName ?? string.Empty), useDescendingOrder);
          break;
        case LantavoSortPagesBy.UserRotation:
          // The key is the enum's ToString text, so rotations order by name, not by numeric value;
          // a null page gives a null key.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => jp?.UnitaryUserRotation.ToString()), useDescendingOrder);
          break;
        case LantavoSortPagesBy.MediaInfoSubset:
          // Media info subset display name is the key; a null name becomes the empty string.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => jp?.UnitaryMediaInfoSubset.DisplayName ?? string.Empty), useDescendingOrder);
          break;
        case LantavoSortPagesBy.TwoUpPrinting:
          // Nullable bool key from the print setting; a null page yields null.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, bool?>((Func<LantavoUnitaryJobPage, bool?>)(jp => jp?.UnitaryPrintSetting.DoTwoUpPrinting), useDescendingOrder);
          break;
        case LantavoSortPagesBy.Mirroring:
          // Mirroring also sorts by the enum's name text.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => jp.UnitaryMirroring.ToString()), useDescendingOrder);
          break;
        case LantavoSortPagesBy.MediaSizeId:
          // Nullable int key; a null page yields null.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, int?>((Func<LantavoUnitaryJobPage, int?>)(jp => jp?.UnitaryFeederMediaSizeId), useDescendingOrder);
          break;
        case LantavoSortPagesBy.ColorMode:
          // The direction flag is used twice: inside the key to place missing color modes, and for
          // the reorder itself.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, int>((Func<LantavoUnitaryJobPage, int>)(jp => LantavoUnitaryJobPageHelperStatic.CreateColorModeKey((LantavoColorMode?)jp?.UnitaryPrintQualitySetting?.EffectiveColorMode, useDescendingOrder)), useDescendingOrder);
          break;
        case LantavoSortPagesBy.Placement:
          // Placement key from CreatePlacementKey; a null page passes a null setting and gets the
          // empty string.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => LantavoUnitaryJobPageHelperStatic.CreatePlacementKey(jp?.UnitaryPlacementSetting)), useDescendingOrder);
          break;
        case LantavoSortPagesBy.HpglPreset:
          // Hpgl preset display name, empty for a page without preset.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => jp?.UnitaryHpglPreset?.DisplayName ?? string.Empty), useDescendingOrder);
          break;
        case LantavoSortPagesBy.PsPreset:
          // Ps preset display name, empty for a page without preset.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => jp?.UnitaryPsPreset?.DisplayName ?? string.Empty), useDescendingOrder);
          break;
        case LantavoSortPagesBy.PrintQualityPreset:
          // Print quality preset display name, empty for a page without preset.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, string>((Func<LantavoUnitaryJobPage, string>)(jp => jp?.UnitaryPrintQualityPreset?.DisplayName ?? string.Empty), useDescendingOrder);
          break;
        case LantavoSortPagesBy.ScalingFactor:
          jobPages.ReorderCollection<LantavoUnitaryJobPage, double>((Func<LantavoUnitaryJobPage, double>)(jp =>
          {
            // A missing page, preset or setting makes the whole chain null.
            double? factor = jp?.UnitaryScalingPlacementPreset?.Setting?.ScalingSetting.Factor;
            // A missing factor becomes 0.0, so such pages sort together with pages whose factor
            // really is 0.
            return !factor.HasValue ? 0.0 : factor.GetValueOrDefault();
          }), useDescendingOrder);
          break;
        case LantavoSortPagesBy.IgnoreWastage:
          // Nullable bool key; a null page yields null.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, bool?>((Func<LantavoUnitaryJobPage, bool?>)(jp => jp?.UnitaryIgnoreWastage), useDescendingOrder);
          break;
        case LantavoSortPagesBy.IsInkedArea:
          // Nullable bool key for the inked-area flag; a null page yields null.
          jobPages.ReorderCollection<LantavoUnitaryJobPage, bool?>((Func<LantavoUnitaryJobPage, bool?>)(jp => jp?.UnitaryIsInkedArea), useDescendingOrder);
          break;
      }
    }
  }
}
