namespace De.Lantavo.Common.Localization
{
    /// <summary>Texts of the preset editors (titles), by resource key, in the current culture.</summary>
    public static class LantavoEditorResources
    {
        public static string Editor_ScalingPlacementPreset_Title => Get(nameof(Editor_ScalingPlacementPreset_Title));
        public static string Editor_ScanQualityPreset_Title => Get(nameof(Editor_ScanQualityPreset_Title));
        public static string Editor_StampPreset_Title => Get(nameof(Editor_StampPreset_Title));

        private static string Get(string resourceKey)
        {
            // Each read looks the key up again in the current culture, so the titles follow a
            // culture change. The class name is passed as the hint.
            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKeyWithHint(resourceKey, nameof(LantavoEditorResources));
        }
    }
}
