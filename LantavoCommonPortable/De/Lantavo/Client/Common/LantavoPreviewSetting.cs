namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The static class LantavoPreviewSetting holds the preview settings.
    /// </summary>
    public static class LantavoPreviewSetting
    {
        /// <summary>
        /// If true (default) the current preview mode is "print job dependent preview" - 
        /// otherwise the current preview mode is "high resolution preview: always".
        /// </summary>
        public static bool EnableUpscaleDownscalePreviewMode { get; set; } = true;
    }
}
