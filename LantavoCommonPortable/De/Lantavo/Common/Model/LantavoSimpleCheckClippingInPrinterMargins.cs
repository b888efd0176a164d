/*
 * Clipping-in-printer-margins check on a millimeter border value, with two display-name and key
 * pairs, one for paneling off and one for paneling on, that callers switch between.
 */
using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    public class LantavoSimpleCheckClippingInPrinterMargins : LantavoSimpleCheckBase<LantavoMillimeterBorderPlain>
    {
        private readonly string _displayNameForPanelingIsOff;
        private readonly string _localizationKeyForPanelingIsOff;
        private readonly string _displayNameForPanelingIsOn;
        private readonly string _localizationKeyForPanelingIsOn;

        /// <summary>
        /// The paneling-off pair goes to the base, so the check starts with that name.
        /// </summary>
        public LantavoSimpleCheckClippingInPrinterMargins(
            string displayNameIsOff,
            string localizationKeyIsOff,
            string displayNameIsOn,
            string localizationKeyIsOn,
            Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> simpleCheckResultInfoDictionary,
            bool updateResultStringAutoOn)
            : base(
            displayNameIsOff,
            localizationKeyIsOff,
            simpleCheckResultInfoDictionary,
            updateResultStringAutoOn)
        {
            _displayNameForPanelingIsOff = displayNameIsOff;
            _localizationKeyForPanelingIsOff = localizationKeyIsOff;
            _displayNameForPanelingIsOn = displayNameIsOn;
            _localizationKeyForPanelingIsOn = localizationKeyIsOn;
        }

        /// <summary>
        /// Use the display name for paneling switched off
        /// </summary>
        public void UpdateLocalizedDisplayNameForPanelingIsOff()
        {
            // Changes only name and key; a cached ResultString keeps the previous name until it is
            // rebuilt.
            UpdateLocalizedDisplayName(_displayNameForPanelingIsOff, _localizationKeyForPanelingIsOff);
        }

        /// <summary>
        /// Use the display name for paneling switched on
        /// </summary>
        public void UpdateLocalizedDisplayNameForPanelingIsOn()
        {
            // Same as the off variant, but with the paneling-on pair.
            UpdateLocalizedDisplayName(_displayNameForPanelingIsOn, _localizationKeyForPanelingIsOn);
        }
    }
}
