/*
 * Declares the lookup contracts for each kind of preset list. Every interface fixes
 * ILantavoListEntryProvider to one entry type, so the id lookups, the active collection and its
 * Synchronization lock come from the base. The preset interfaces add searches by setting, each in
 * a plain form and a form that also takes a user SID. Overloads differ in whether they take the
 * composite setting or its Unitary counterpart, so callers can search with whichever
 * representation they hold.
 */
namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Finds the active print quality preset that fits a setting, preferring the given user's.
    /// </summary>
    public interface ILantavoPrintQualityPresetProvider : ILantavoListEntryProvider<LantavoPrintQualityPreset>
    {
        /// <summary>
        /// The print mode can be given as a LantavoPrintModeSubset or as an int tag; this pair
        /// takes the subset.
        /// </summary>
        LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset);
        LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset);
        /// <summary>
        /// The same two searches with the print mode as an int tag instead of a subset.
        /// </summary>
        LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoPrintQualitySetting setting, int printModeTag);
        LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoPrintQualitySetting setting, int printModeTag);
        /// <summary>
        /// Variants taking the Unitary print quality setting, again with either a subset or a tag.
        /// </summary>
        LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset);
        LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset);
        LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoUnitaryPrintQualitySetting setting, int printModeTag);
        LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryPrintQualitySetting setting, int printModeTag);
    }

    /// <summary>
    /// Finds the active PostScript preset that fits a setting.
    /// </summary>
    public interface ILantavoPsPresetProvider : ILantavoListEntryProvider<LantavoPsPreset>
    {
        /// <summary>
        /// Searches by either the composite or the Unitary PostScript setting; the UserSid forms
        /// add the user to the search.
        /// </summary>
        LantavoPsPreset FindActiveListEntryBySetting(LantavoPsSetting setting);
        LantavoPsPreset FindActiveListEntryBySetting(LantavoUnitaryPsSetting setting);
        LantavoPsPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoPsSetting setting);
        LantavoPsPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryPsSetting setting);
    }

    /// <summary>
    /// Finds the active HP-GL preset that fits a setting.
    /// </summary>
    public interface ILantavoHpglPresetProvider : ILantavoListEntryProvider<LantavoHpglPreset>
    {
        /// <summary>
        /// The same four-way pattern as the PostScript provider, for HP-GL settings.
        /// </summary>
        LantavoHpglPreset FindActiveListEntryBySetting(LantavoHpglSetting setting);
        LantavoHpglPreset FindActiveListEntryBySetting(LantavoUnitaryHpglSetting setting);
        LantavoHpglPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoHpglSetting setting);
        LantavoHpglPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryHpglSetting setting);
    }

    /// <summary>
    /// Finds the active scaling/placement preset that fits the settings.
    /// </summary>
    public interface ILantavoScalingPlacementPresetProvider : ILantavoListEntryProvider<LantavoScalingPlacementPreset>
    {
        LantavoScalingPlacementPreset FindActiveListEntryBySetting(LantavoScalingPlacementSetting setting);
        LantavoScalingPlacementPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoScalingPlacementSetting setting);
        /// <summary>
        /// The Unitary form splits the search into a scaling part and a placement part, passed as
        /// two arguments instead of one combined setting.
        /// </summary>
        LantavoScalingPlacementPreset FindActiveListEntryBySetting(LantavoUnitaryScalingSetting settingA, LantavoUnitaryPlacementSetting settingB);
        LantavoScalingPlacementPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryScalingSetting settingA, LantavoUnitaryPlacementSetting settingB);
    }

    /// <summary>
    /// Finds the active scan quality preset that fits a scan setting.
    /// </summary>
    public interface ILantavoScanQualityPresetProvider : ILantavoListEntryProvider<LantavoScanQualityPreset>
    {
        /// <summary>
        /// Scan presets have only one setting type, so there is no Unitary overload.
        /// </summary>
        LantavoScanQualityPreset FindActiveListEntryBySetting(LantavoScanSetting setting);
        LantavoScanQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoScanSetting setting);
    }

    /// <summary>
    /// Finds the active technical label preset that fits a label.
    /// </summary>
    public interface ILantavoTechnicalLabelPresetProvider : ILantavoListEntryProvider<LantavoTechnicalLabelPreset>
    {
        /// <summary>
        /// The same four-way pattern, with a technical label as the setting.
        /// </summary>
        LantavoTechnicalLabelPreset FindActiveListEntryBySetting(LantavoTechnicalLabel setting);
        LantavoTechnicalLabelPreset FindActiveListEntryBySetting(LantavoUnitaryTechnicalLabel setting);
        LantavoTechnicalLabelPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoTechnicalLabel setting);
        LantavoTechnicalLabelPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryTechnicalLabel setting);
    }

    /// <summary>
    /// Gives the stamp presets and the local path of a stamp image.
    /// </summary>
    public interface ILantavoStampPresetProvider : ILantavoListEntryProvider<LantavoStampPreset>
    {
        /// <summary>
        /// Turns a stamp's image subpath name into a path; this is the only member beyond the base
        /// lookups.
        /// </summary>
        string ResolveImagePath(string imageSubpathName);
    }

    /// <summary>
    /// Adds no members: fonts, hot folders, e-mail print presets and color profiles are only listed
    /// and found by id through the base interface.
    /// </summary>
    public interface ILantavoFontPresetProvider : ILantavoListEntryProvider<LantavoFontEntry>
    {
    }

    public interface ILantavoHotFolderPresetProvider : ILantavoListEntryProvider<LantavoHotFolderPreset>
    {
    }

    public interface ILantavoEmailPrintPresetProvider : ILantavoListEntryProvider<LantavoEmailPrintPreset>
    {
    }

    public interface ILantavoColorProfileProvider : ILantavoListEntryProvider<LantavoColorProfile>
    {
    }
}
