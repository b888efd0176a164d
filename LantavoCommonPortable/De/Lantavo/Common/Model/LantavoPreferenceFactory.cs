/*
 * Builds preconfigured preference objects, one per job-validation check type. Each method returns
 * a new LantavoPreferenceBase whose type argument names the check class, with a fixed English
 * display name, a localization key, the caller's enabled flag and update callback, and the shared
 * result-string setting.
 */
using System;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Stateless, so every call returns a new instance and nothing is shared between calls.
    /// </summary>
    public static class LantavoPreferenceFactory
    {
        #region fields

        /// <summary>
        /// Passed as the last constructor argument of every preference created here, so changing it
        /// affects all seven.
        /// </summary>
        private const bool UPDATE_RESULTSTRING_AUTO_ON = false;

        #endregion

        #region methods

        /// <summary>
        /// enabled and updateAction are passed through unchanged and not validated, so a null
        /// callback reaches the constructor as is.
        /// </summary>
        public static LantavoPreferenceBase<LantavoSimpleCheckClippingInPrinterMargins> CreateSimpleCheckClippingInPrinterMarginsPreference(bool enabled, Action<bool> updateAction)
        {
            return new LantavoPreferenceBase<LantavoSimpleCheckClippingInPrinterMargins>(
                "Clipping in printer margins",
                "_JobValidationPreference_ClippingInPrinterMargins_Name",
                enabled,
                updateAction,
                UPDATE_RESULTSTRING_AUTO_ON);
        }

        public static LantavoPreferenceBase<LantavoSimpleCheckImageClipping> CreateSimpleCheckImageClippingPreference(bool enabled, Action<bool> updateAction)
        {
            return new LantavoPreferenceBase<LantavoSimpleCheckImageClipping>(
                "Image clipping",
                "_JobValidationPreference_ImageClipping_Name",
                enabled,
                updateAction,
                UPDATE_RESULTSTRING_AUTO_ON);
        }

        public static LantavoPreferenceBase<LantavoSimpleCheckPageClipping> CreateSimpleCheckPageClippingPreference(bool enabled, Action<bool> updateAction)
        {
            return new LantavoPreferenceBase<LantavoSimpleCheckPageClipping>(
                "Page clipping",
                "_JobValidationPreference_PageClipping_Name",
                enabled,
                updateAction,
                UPDATE_RESULTSTRING_AUTO_ON);
        }

        public static LantavoPreferenceBase<LantavoSimpleCheckPaperTypeNotLoaded> CreateSimpleCheckPaperTypeNotLoadedPreference(bool enabled, Action<bool> updateAction)
        {
            return new LantavoPreferenceBase<LantavoSimpleCheckPaperTypeNotLoaded>(
                "Paper type not loaded",
                "_JobValidationPreference_PaperTypeNotLoaded_Name",
                enabled,
                updateAction,
                UPDATE_RESULTSTRING_AUTO_ON);
        }

        public static LantavoPreferenceBase<LantavoSimpleCheckPaperRollSheetSizeNotLoaded> CreateSimpleCheckPaperRollSheetSizeNotLoadedPreference(bool enabled, Action<bool> updateAction)
        {
            return new LantavoPreferenceBase<LantavoSimpleCheckPaperRollSheetSizeNotLoaded>(
                "Paper roll/sheet size not loaded",
                "_JobValidationPreference_PaperRollSheetSizeNotLoaded_Name",
                enabled,
                updateAction,
                UPDATE_RESULTSTRING_AUTO_ON);
        }


        public static LantavoPreferenceBase<LantavoSimpleCheckMissingFonts> CreateSimpleCheckMissingFontsPreference(bool enabled, Action<bool> updateAction)
        {
            return new LantavoPreferenceBase<LantavoSimpleCheckMissingFonts>(
                "Missing fonts",
                "_JobValidationPreference_MissingFonts_Name",
                enabled,
                updateAction,
                UPDATE_RESULTSTRING_AUTO_ON);
        }


        /// <summary>
        /// Same pattern as the other methods; only the type argument, English name and key differ.
        /// </summary>
        public static LantavoPreferenceBase<LantavoSimpleCheckMediaFixed> CreateSimpleCheckMediaFixedPreference(bool enabled, Action<bool> updateAction)
        {
            return new LantavoPreferenceBase<LantavoSimpleCheckMediaFixed>(
                "Media fixed",
                "_JobValidationPreference_MediaFixed_Name",
                enabled,
                updateAction,
                UPDATE_RESULTSTRING_AUTO_ON);
        }

        #endregion
    }
}
