/*
 * Stores the switched-off job validation checks as a list of check type names and exposes them as
 * a preference collection that is built on first use. Each preference gets its check's current
 * state and a callback that writes back through SetJobValidationEnabled. That method edits the
 * list and raises a change for JobValidationSettings. A null list means every check is on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    // Members the WPF client (018) uses on the client setting: which job validation checks are switched on.
    public partial class LantavoWpfClientSettingBase
    {
        /// <summary>Type names of the job validation checks the user switched off; all others are on.</summary>
        [DataMember] private List<string> _disabledJobValidations;

        /// <summary>
        /// Marked IgnoreDataMember, so it is not saved. It is built on the first read of
        /// JobValidationSettings and then kept, so each preference's starting state reflects the
        /// list at that moment.
        /// </summary>
        [IgnoreDataMember] private LantavoPreferenceCollection _jobValidationSettings;

        /// <summary>
        /// One preference per job validation check; switching one on or off is kept in the setting
        /// (saved with it) and tells <see cref="PropertyChanged"/> of this property.
        /// </summary>
        public LantavoPreferenceCollection JobValidationSettings => _jobValidationSettings ??= CreateJobValidationSettings();

        private LantavoPreferenceCollection CreateJobValidationSettings()
        {
            var settings = new LantavoPreferenceCollection();
            settings.Add(LantavoPreferenceFactory.CreateSimpleCheckClippingInPrinterMarginsPreference(IsJobValidationEnabled(typeof(LantavoSimpleCheckClippingInPrinterMargins)), x => SetJobValidationEnabled(typeof(LantavoSimpleCheckClippingInPrinterMargins), x)));
            settings.Add(LantavoPreferenceFactory.CreateSimpleCheckImageClippingPreference(IsJobValidationEnabled(typeof(LantavoSimpleCheckImageClipping)), x => SetJobValidationEnabled(typeof(LantavoSimpleCheckImageClipping), x)));
            settings.Add(LantavoPreferenceFactory.CreateSimpleCheckPageClippingPreference(IsJobValidationEnabled(typeof(LantavoSimpleCheckPageClipping)), x => SetJobValidationEnabled(typeof(LantavoSimpleCheckPageClipping), x)));
            settings.Add(LantavoPreferenceFactory.CreateSimpleCheckPaperTypeNotLoadedPreference(IsJobValidationEnabled(typeof(LantavoSimpleCheckPaperTypeNotLoaded)), x => SetJobValidationEnabled(typeof(LantavoSimpleCheckPaperTypeNotLoaded), x)));
            settings.Add(LantavoPreferenceFactory.CreateSimpleCheckPaperRollSheetSizeNotLoadedPreference(IsJobValidationEnabled(typeof(LantavoSimpleCheckPaperRollSheetSizeNotLoaded)), x => SetJobValidationEnabled(typeof(LantavoSimpleCheckPaperRollSheetSizeNotLoaded), x)));
            settings.Add(LantavoPreferenceFactory.CreateSimpleCheckMissingFontsPreference(IsJobValidationEnabled(typeof(LantavoSimpleCheckMissingFonts)), x => SetJobValidationEnabled(typeof(LantavoSimpleCheckMissingFonts), x)));
            settings.Add(LantavoPreferenceFactory.CreateSimpleCheckMediaFixedPreference(IsJobValidationEnabled(typeof(LantavoSimpleCheckMediaFixed)), x => SetJobValidationEnabled(typeof(LantavoSimpleCheckMediaFixed), x)));
            return settings;
        }

        /// <summary>
        /// Matches by the short type name (Type.Name), not the full name, and treats a null list as
        /// all enabled. For example, if the list holds only "LantavoSimpleCheckMediaFixed", that
        /// check is off and the other six listed above are on.
        /// </summary>
        private bool IsJobValidationEnabled(Type checkType) => _disabledJobValidations == null || !_disabledJobValidations.Contains(checkType.Name);

        private void SetJobValidationEnabled(Type checkType, bool enabled)
        {
            // Returns early when the state would not change, so repeated calls neither add a
            // duplicate name nor raise a change.
            if (IsJobValidationEnabled(checkType) == enabled)
            {
                return;
            }
            // The list is only ever created here when a check is switched off, because enabling
            // against a null list has already returned above.
            _disabledJobValidations ??= new List<string>();
            if (enabled)
            {
                _disabledJobValidations.Remove(checkType.Name);
            }
            else
            {
                _disabledJobValidations.Add(checkType.Name);
            }
            // Reported under the collection's name rather than a per-check name, so listeners only
            // learn that some check changed.
            OnPropertyChanged(nameof(JobValidationSettings));
        }
    }
}
