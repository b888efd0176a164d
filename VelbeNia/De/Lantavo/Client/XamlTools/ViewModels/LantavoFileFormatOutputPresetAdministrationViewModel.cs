/*
 * Backs an editing form for file-output presets. It mirrors one output setting as bindable
 * properties, one group per field, and turns edits back into that setting. A private working copy,
 * _setting, sits between the form and the preset or caller. The CopyData methods move values in
 * either direction. The PropertyChanged handler, subscribed in the constructor, reacts to each
 * edit: it recomputes enable flags, refreshes the compression method lists, writes values into the
 * working copy or resets it to defaults. The flag _updateItemAllowed is cleared while values are
 * pushed into the properties, so those pushes are not treated as user edits, and resets reach the
 * form later through one queued dispatcher call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    [LantavoFeaturePart(LantavoFeature.PresetAdmin, LantavoFeature.PresetSetup)]
    public class LantavoFileFormatOutputPresetAdministrationViewModel : LantavoGenericPresetAdministrationViewModel<LantavoFileFormatOutputPreset>
    {
        #region private fields

        /// <summary>
        /// Supplies default settings, the fields each output format supports, the compression
        /// methods per format and colour depth, and the value information for each method. It is
        /// assigned once in the constructor, which throws on null, so later code reads it without
        /// checks.
        /// </summary>
        private readonly ILantavoFileFormatOutputPresetController _fileFormatOutputPresetController;

        /// <summary>
        /// True while a deferred copy from _setting into the properties is queued on the
        /// dispatcher. A second request made before that copy runs is dropped, so several resets in
        /// one burst of edits lead to a single copy.
        /// </summary>
        private bool _copyDataToViewModelFromItemRequested;
        /// <summary>
        /// While false, the PropertyChanged handler still recomputes enable states but does not
        /// write edited values into _setting or reset it. It is cleared around each programmatic
        /// push of values into the properties, so those pushes are not taken as user edits. It
        /// starts true, so edits made right after construction are recorded.
        /// </summary>
        private bool _updateItemAllowed = true;
        /// <summary>
        /// Working copy of the setting being edited. Incoming settings and preset settings are
        /// copied into it with UpdateFrom rather than kept by reference. Resets to defaults are
        /// applied to it before they are copied back into the properties.
        /// </summary>
        private readonly LantavoFileFormatOutputSetting _setting = new LantavoFileFormatOutputSetting();

        /// <summary>
        /// Selected output format. It decides which fields are enabled and which compression
        /// methods each colour depth offers.
        /// </summary>
        private LantavoImageDataOutputFormat _imageDataFormat;
        /// <summary>
        /// Whether a mono compression method can be chosen. It comes from the format's setup fields
        /// and, when a setting is loaded, from whether that setting's mono method differs from
        /// None. It feeds the mono value enable flag and decides whether the method is saved or
        /// replaced by None.
        /// </summary>
        private bool _fileCompressionMonoMethodIsEnabled;
        private LantavoFileCompressionMethod _fileCompressionMonoMethod;
        private bool _fileCompressionMonoValueIsEnabled;
        /// <summary>
        /// Mono compression value as a plain int. A setting with no value loads as 0, and the value
        /// is clamped into the minimum to maximum range whenever that range applies.
        /// </summary>
        private int _fileCompressionMonoValue;
        /// <summary>
        /// Range and default for the mono value, taken from the controller for the current mono
        /// method. They are refreshed only while the value is enabled. After a switch to a method
        /// without a value, they keep the numbers of the earlier method.
        /// </summary>
        private int _fileCompressionMonoValueMinimum;
        private int _fileCompressionMonoValueMaximum;
        private int _fileCompressionMonoValueDefault;
        /// <summary>
        /// Loaded from and saved to the ConfirmOnSubmission flag of the setting's mono compression
        /// entry. It is one input of the mono on-submission flag.
        /// </summary>
        private bool _fileCompressionMonoValueConfirmOnSubmission;
        /// <summary>
        /// Derived value. It is true only when the mono value is enabled, its confirm flag is set
        /// and ColorDepths includes Mono. It is recomputed in code and never loaded from or saved
        /// to a setting.
        /// </summary>
        private bool _fileCompressionMonoValueIsEnabledOnSubmission;
        /// <summary>
        /// The gray group repeats the mono scheme: same derivations, with the Gray flag and the
        /// setting's FileCompressionGray entry.
        /// </summary>
        private bool _fileCompressionGrayMethodIsEnabled;
        private LantavoFileCompressionMethod _fileCompressionGrayMethod;
        private bool _fileCompressionGrayValueIsEnabled;
        private int _fileCompressionGrayValue;
        private int _fileCompressionGrayValueMinimum;
        private int _fileCompressionGrayValueMaximum;
        private int _fileCompressionGrayValueDefault;
        private bool _fileCompressionGrayValueConfirmOnSubmission;
        private bool _fileCompressionGrayValueIsEnabledOnSubmission;
        /// <summary>
        /// The colour group repeats the mono scheme with the Color flag and the setting's
        /// FileCompressionColor entry.
        /// </summary>
        private bool _fileCompressionColorMethodIsEnabled;
        private LantavoFileCompressionMethod _fileCompressionColorMethod;
        private bool _fileCompressionColorValueIsEnabled;
        private int _fileCompressionColorValue;
        private int _fileCompressionColorValueMinimum;
        private int _fileCompressionColorValueMaximum;
        private int _fileCompressionColorValueDefault;
        private bool _fileCompressionColorValueConfirmOnSubmission;
        private bool _fileCompressionColorValueIsEnabledOnSubmission;
        /// <summary>
        /// Each metadata, password and permission field below has four parts. These are whether the
        /// field applies to the current format, the value, the setting's confirm flag, and a
        /// derived on-submission flag that is true only when the first and third parts are both
        /// true.
        /// </summary>
        private bool _titleValueIsEnabled;
        private string _titleValue;
        private bool _titleValueConfirmOnSubmission;
        private bool _titleValueIsEnabledOnSubmission;
        private bool _authorValueIsEnabled;
        private string _authorValue;
        private bool _authorValueConfirmOnSubmission;
        private bool _authorValueIsEnabledOnSubmission;
        private bool _subjectValueIsEnabled;
        private string _subjectValue;
        private bool _subjectValueConfirmOnSubmission;
        private bool _subjectValueIsEnabledOnSubmission;
        private bool _keywordsValueIsEnabled;
        private string _keywordsValue;
        private bool _keywordsValueConfirmOnSubmission;
        private bool _keywordsValueIsEnabledOnSubmission;
        private bool _commentValueIsEnabled;
        private string _commentValue;
        private bool _commentValueConfirmOnSubmission;
        private bool _commentValueIsEnabledOnSubmission;
        private bool _copyrightValueIsEnabled;
        private string _copyrightValue;
        private bool _copyrightValueConfirmOnSubmission;
        private bool _copyrightValueIsEnabledOnSubmission;
        private bool _userPasswordValueIsEnabled;
        private string _userPasswordValue;
        private bool _userPasswordValueConfirmOnSubmission;
        private bool _userPasswordValueIsEnabledOnSubmission;
        /// <summary>
        /// Derived value: true when the owner password field is enabled and holds a non-empty
        /// value.
        /// </summary>
        private bool _ownerPasswordIsSet;
        /// <summary>
        /// Derived value: true when the owner password field is enabled and either holds a value
        /// already or has its confirm flag set.
        /// </summary>
        private bool _ownerPasswordCouldBeSet;
        private bool _ownerPasswordValueIsEnabled;
        private string _ownerPasswordValue;
        private bool _ownerPasswordValueConfirmOnSubmission;
        private bool _ownerPasswordValueIsEnabledOnSubmission;
        private bool _allowPrintingValueIsEnabled;
        private bool _allowPrintingValue;
        private bool _allowPrintingValueConfirmOnSubmission;
        private bool _allowPrintingValueIsEnabledOnSubmission;
        private bool _allowModificationValueIsEnabled;
        private bool _allowModificationValue;
        private bool _allowModificationValueConfirmOnSubmission;
        private bool _allowModificationValueIsEnabledOnSubmission;
        private bool _allowAnnotationsSignaturesValueIsEnabled;
        private bool _allowAnnotationsSignaturesValue;
        private bool _allowAnnotationsSignaturesValueConfirmOnSubmission;
        private bool _allowAnnotationsSignaturesValueIsEnabledOnSubmission;
        private bool _allowGraphicExtractionValueIsEnabled;
        private bool _allowGraphicExtractionValue;
        private bool _allowGraphicExtractionValueConfirmOnSubmission;
        private bool _allowGraphicExtractionValueIsEnabledOnSubmission;
        /// <summary>
        /// Colour depths as flags. Among the derived flags, only the three compression
        /// on-submission flags read it, each through HasFlag for its own depth.
        /// </summary>
        private LantavoColorDepths _colorDepths;

        #endregion private fields

        /// <summary>
        /// Setting this through the property runs the handler. The handler refreshes the enable
        /// states and method lists and, outside a programmatic copy, resets _setting for the new
        /// format.
        /// </summary>
        public LantavoImageDataOutputFormat ImageDataFormat
        {
            get => _imageDataFormat;
            set
            {
                if (_imageDataFormat != value)
                {
                    _imageDataFormat = value;
                    OnPropertyChanged(nameof(ImageDataFormat));
                }
            }
        }

        #region File compression mono

        /// <summary>
        /// Private setter, so only this view model decides the value, from the format's setup
        /// fields or the loaded setting. A change makes the handler recompute whether the mono
        /// value is enabled, its range, and its clamped value.
        /// </summary>
        public bool FileCompressionMonoMethodIsEnabled
        {
            get => _fileCompressionMonoMethodIsEnabled;
            private set
            {
                if (_fileCompressionMonoMethodIsEnabled != value)
                {
                    _fileCompressionMonoMethodIsEnabled = value;
                    OnPropertyChanged(nameof(FileCompressionMonoMethodIsEnabled));
                }
            }
        }

        /// <summary>
        /// A user change first saves all current edits into _setting, then resets only the mono
        /// compression part for the new method. The result is copied back into the properties
        /// later, on the dispatcher.
        /// </summary>
        public LantavoFileCompressionMethod FileCompressionMonoMethod
        {
            get => _fileCompressionMonoMethod;
            set
            {
                if (_fileCompressionMonoMethod != value)
                {
                    _fileCompressionMonoMethod = value;
                    OnPropertyChanged(nameof(FileCompressionMonoMethod));
                }
            }
        }

        /// <summary>
        /// True only when the controller's value information for the current mono method says so
        /// and the method itself is enabled. A change updates the mono on-submission flag.
        /// </summary>
        public bool FileCompressionMonoValueIsEnabled
        {
            get => _fileCompressionMonoValueIsEnabled;
            private set
            {
                if (_fileCompressionMonoValueIsEnabled != value)
                {
                    _fileCompressionMonoValueIsEnabled = value;
                    OnPropertyChanged(nameof(FileCompressionMonoValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// A user change is stored at once in _setting.FileCompressionMono.Value, without a full
        /// copy of the view model. Changes made during a programmatic copy are not stored there.
        /// </summary>
        public int FileCompressionMonoValue
        {
            get => _fileCompressionMonoValue;
            set
            {
                if (_fileCompressionMonoValue != value)
                {
                    _fileCompressionMonoValue = value;
                    OnPropertyChanged(nameof(FileCompressionMonoValue));
                }
            }
        }

        /// <summary>
        /// Publicly settable, but the view model overwrites this with the controller's information
        /// whenever it recomputes the mono enable state while the value is enabled.
        /// </summary>
        public int FileCompressionMonoValueMinimum
        {
            get => _fileCompressionMonoValueMinimum;
            set
            {
                if (_fileCompressionMonoValueMinimum != value)
                {
                    _fileCompressionMonoValueMinimum = value;
                    OnPropertyChanged(nameof(FileCompressionMonoValueMinimum));
                }
            }
        }

        /// <summary>
        /// Upper bound used when the mono value is clamped. If it is below the minimum, clamping
        /// returns this maximum.
        /// </summary>
        public int FileCompressionMonoValueMaximum
        {
            get => _fileCompressionMonoValueMaximum;
            set
            {
                if (_fileCompressionMonoValueMaximum != value)
                {
                    _fileCompressionMonoValueMaximum = value;
                    OnPropertyChanged(nameof(FileCompressionMonoValueMaximum));
                }
            }
        }

        public int FileCompressionMonoValueDefault
        {
            get => _fileCompressionMonoValueDefault;
            set
            {
                if (_fileCompressionMonoValueDefault != value)
                {
                    _fileCompressionMonoValueDefault = value;
                    OnPropertyChanged(nameof(FileCompressionMonoValueDefault));
                }
            }
        }

        /// <summary>
        /// Loaded from and saved to the setting. A change updates the mono on-submission flag.
        /// </summary>
        public bool FileCompressionMonoValueConfirmOnSubmission
        {
            get => _fileCompressionMonoValueConfirmOnSubmission;
            set
            {
                if (_fileCompressionMonoValueConfirmOnSubmission != value)
                {
                    _fileCompressionMonoValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(FileCompressionMonoValueConfirmOnSubmission));
                }
            }
        }

        /// <summary>
        /// Recomputed whenever the value enable flag, the confirm flag or ColorDepths changes, and
        /// once more at the end of CopyDataToViewModelFromSetting.
        /// </summary>
        public bool FileCompressionMonoValueIsEnabledOnSubmission
        {
            get => _fileCompressionMonoValueIsEnabledOnSubmission;
            private set
            {
                if (_fileCompressionMonoValueIsEnabledOnSubmission != value)
                {
                    _fileCompressionMonoValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(FileCompressionMonoValueIsEnabledOnSubmission));
                }
            }
        }

        #endregion File compression mono

        #region File compression gray

        /// <summary>
        /// Private setter. It follows the gray method bit of the format's setup fields, or whether
        /// a loaded setting's gray method differs from None.
        /// </summary>
        public bool FileCompressionGrayMethodIsEnabled
        {
            get => _fileCompressionGrayMethodIsEnabled;
            private set
            {
                if (_fileCompressionGrayMethodIsEnabled != value)
                {
                    _fileCompressionGrayMethodIsEnabled = value;
                    OnPropertyChanged(nameof(FileCompressionGrayMethodIsEnabled));
                }
            }
        }

        /// <summary>
        /// A user change saves all edits into _setting and resets only the gray compression part
        /// for the new method before the deferred copy back.
        /// </summary>
        public LantavoFileCompressionMethod FileCompressionGrayMethod
        {
            get => _fileCompressionGrayMethod;
            set
            {
                if (_fileCompressionGrayMethod != value)
                {
                    _fileCompressionGrayMethod = value;
                    OnPropertyChanged(nameof(FileCompressionGrayMethod));
                }
            }
        }

        public bool FileCompressionGrayValueIsEnabled
        {
            get => _fileCompressionGrayValueIsEnabled;
            private set
            {
                if (_fileCompressionGrayValueIsEnabled != value)
                {
                    _fileCompressionGrayValueIsEnabled = value;
                    OnPropertyChanged(nameof(FileCompressionGrayValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// A user change is stored at once in _setting.FileCompressionGray.Value unless a
        /// programmatic copy is running.
        /// </summary>
        public int FileCompressionGrayValue
        {
            get => _fileCompressionGrayValue;
            set
            {
                if (_fileCompressionGrayValue != value)
                {
                    _fileCompressionGrayValue = value;
                    OnPropertyChanged(nameof(FileCompressionGrayValue));
                }
            }
        }

        /// <summary>
        /// Minimum, maximum and default are replaced only while the gray value is enabled.
        /// Otherwise they keep their earlier numbers.
        /// </summary>
        public int FileCompressionGrayValueMinimum
        {
            get => _fileCompressionGrayValueMinimum;
            set
            {
                if (_fileCompressionGrayValueMinimum != value)
                {
                    _fileCompressionGrayValueMinimum = value;
                    OnPropertyChanged(nameof(FileCompressionGrayValueMinimum));
                }
            }
        }

        public int FileCompressionGrayValueMaximum
        {
            get => _fileCompressionGrayValueMaximum;
            set
            {
                if (_fileCompressionGrayValueMaximum != value)
                {
                    _fileCompressionGrayValueMaximum = value;
                    OnPropertyChanged(nameof(FileCompressionGrayValueMaximum));
                }
            }
        }

        public int FileCompressionGrayValueDefault
        {
            get => _fileCompressionGrayValueDefault;
            set
            {
                if (_fileCompressionGrayValueDefault != value)
                {
                    _fileCompressionGrayValueDefault = value;
                    OnPropertyChanged(nameof(FileCompressionGrayValueDefault));
                }
            }
        }

        public bool FileCompressionGrayValueConfirmOnSubmission
        {
            get => _fileCompressionGrayValueConfirmOnSubmission;
            set
            {
                if (_fileCompressionGrayValueConfirmOnSubmission != value)
                {
                    _fileCompressionGrayValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(FileCompressionGrayValueConfirmOnSubmission));
                }
            }
        }

        /// <summary>
        /// True only with the gray value enabled, its confirm flag set and Gray included in
        /// ColorDepths.
        /// </summary>
        public bool FileCompressionGrayValueIsEnabledOnSubmission
        {
            get => _fileCompressionGrayValueIsEnabledOnSubmission;
            private set
            {
                if (_fileCompressionGrayValueIsEnabledOnSubmission != value)
                {
                    _fileCompressionGrayValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(FileCompressionGrayValueIsEnabledOnSubmission));
                }
            }
        }

        #endregion File compression gray

        #region File compression color

        /// <summary>
        /// Private setter. It follows the colour method bit of the setup fields, or the loaded
        /// setting's colour method compared with None.
        /// </summary>
        public bool FileCompressionColorMethodIsEnabled
        {
            get => _fileCompressionColorMethodIsEnabled;
            private set
            {
                if (_fileCompressionColorMethodIsEnabled != value)
                {
                    _fileCompressionColorMethodIsEnabled = value;
                    OnPropertyChanged(nameof(FileCompressionColorMethodIsEnabled));
                }
            }
        }

        /// <summary>
        /// FileCompressionMethods also clears this backing field directly, without going through
        /// this setter or its notification.
        /// </summary>
        public LantavoFileCompressionMethod FileCompressionColorMethod
        {
            get => _fileCompressionColorMethod;
            set
            {
                if (_fileCompressionColorMethod != value)
                {
                    _fileCompressionColorMethod = value;
                    OnPropertyChanged(nameof(FileCompressionColorMethod));
                }
            }
        }

        public bool FileCompressionColorValueIsEnabled
        {
            get => _fileCompressionColorValueIsEnabled;
            private set
            {
                if (_fileCompressionColorValueIsEnabled != value)
                {
                    _fileCompressionColorValueIsEnabled = value;
                    OnPropertyChanged(nameof(FileCompressionColorValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// A user change is stored at once in _setting.FileCompressionColor.Value unless a
        /// programmatic copy is running.
        /// </summary>
        public int FileCompressionColorValue
        {
            get => _fileCompressionColorValue;
            set
            {
                if (_fileCompressionColorValue != value)
                {
                    _fileCompressionColorValue = value;
                    OnPropertyChanged(nameof(FileCompressionColorValue));
                }
            }
        }

        /// <summary>
        /// Replaced from the controller only while the colour value is enabled, and then used to
        /// clamp the colour value.
        /// </summary>
        public int FileCompressionColorValueMinimum
        {
            get => _fileCompressionColorValueMinimum;
            set
            {
                if (_fileCompressionColorValueMinimum != value)
                {
                    _fileCompressionColorValueMinimum = value;
                    OnPropertyChanged(nameof(FileCompressionColorValueMinimum));
                }
            }
        }

        public int FileCompressionColorValueMaximum
        {
            get => _fileCompressionColorValueMaximum;
            set
            {
                if (_fileCompressionColorValueMaximum != value)
                {
                    _fileCompressionColorValueMaximum = value;
                    OnPropertyChanged(nameof(FileCompressionColorValueMaximum));
                }
            }
        }

        public int FileCompressionColorValueDefault
        {
            get => _fileCompressionColorValueDefault;
            set
            {
                if (_fileCompressionColorValueDefault != value)
                {
                    _fileCompressionColorValueDefault = value;
                    OnPropertyChanged(nameof(FileCompressionColorValueDefault));
                }
            }
        }

        public bool FileCompressionColorValueConfirmOnSubmission
        {
            get => _fileCompressionColorValueConfirmOnSubmission;
            set
            {
                if (_fileCompressionColorValueConfirmOnSubmission != value)
                {
                    _fileCompressionColorValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(FileCompressionColorValueConfirmOnSubmission));
                }
            }
        }

        /// <summary>
        /// True only with the colour value enabled, its confirm flag set and Color included in
        /// ColorDepths.
        /// </summary>
        public bool FileCompressionColorValueIsEnabledOnSubmission
        {
            get => _fileCompressionColorValueIsEnabledOnSubmission;
            private set
            {
                if (_fileCompressionColorValueIsEnabledOnSubmission != value)
                {
                    _fileCompressionColorValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(FileCompressionColorValueIsEnabledOnSubmission));
                }
            }
        }

        #endregion File compression color

        #region Meta data

        /// <summary>
        /// Private setter. It follows the TitleValue bit of the current format's setup fields.
        /// </summary>
        public bool TitleValueIsEnabled
        {
            get => _titleValueIsEnabled;
            private set
            {
                if (_titleValueIsEnabled != value)
                {
                    _titleValueIsEnabled = value;
                    OnPropertyChanged(nameof(TitleValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// The setter compares strings by content, and null differs from empty. Loads turn a null
        /// title into an empty string, and saves write null while the field is disabled. Edits stay
        /// here until a full copy into a setting.
        /// </summary>
        public string TitleValue
        {
            get => _titleValue;
            set
            {
                if (_titleValue != value)
                {
                    _titleValue = value;
                    OnPropertyChanged(nameof(TitleValue));
                }
            }
        }

        /// <summary>
        /// A change updates the title on-submission flag.
        /// </summary>
        public bool TitleValueConfirmOnSubmission
        {
            get => _titleValueConfirmOnSubmission;
            set
            {
                if (_titleValueConfirmOnSubmission != value)
                {
                    _titleValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(TitleValueConfirmOnSubmission));
                }
            }
        }

        /// <summary>
        /// Example: title enabled and confirm set gives true. If either is false, the result is
        /// false.
        /// </summary>
        public bool TitleValueIsEnabledOnSubmission
        {
            get => _titleValueIsEnabledOnSubmission;
            private set
            {
                if (_titleValueIsEnabledOnSubmission != value)
                {
                    _titleValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(TitleValueIsEnabledOnSubmission));
                }
            }
        }

        public bool AuthorValueIsEnabled
        {
            get => _authorValueIsEnabled;
            private set
            {
                if (_authorValueIsEnabled != value)
                {
                    _authorValueIsEnabled = value;
                    OnPropertyChanged(nameof(AuthorValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Loaded as an empty string when the setting holds null. It is saved only while
        /// AuthorValueIsEnabled is true.
        /// </summary>
        public string AuthorValue
        {
            get => _authorValue;
            set
            {
                if (_authorValue != value)
                {
                    _authorValue = value;
                    OnPropertyChanged(nameof(AuthorValue));
                }
            }
        }

        /// <summary>
        /// A change updates the author on-submission flag.
        /// </summary>
        public bool AuthorValueConfirmOnSubmission
        {
            get => _authorValueConfirmOnSubmission;
            set
            {
                if (_authorValueConfirmOnSubmission != value)
                {
                    _authorValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(AuthorValueConfirmOnSubmission));
                }
            }
        }

        public bool AuthorValueIsEnabledOnSubmission
        {
            get => _authorValueIsEnabledOnSubmission;
            private set
            {
                if (_authorValueIsEnabledOnSubmission != value)
                {
                    _authorValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(AuthorValueIsEnabledOnSubmission));
                }
            }
        }

        public bool SubjectValueIsEnabled
        {
            get => _subjectValueIsEnabled;
            private set
            {
                if (_subjectValueIsEnabled != value)
                {
                    _subjectValueIsEnabled = value;
                    OnPropertyChanged(nameof(SubjectValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Loaded as an empty string when the setting holds null. It is saved only while
        /// SubjectValueIsEnabled is true.
        /// </summary>
        public string SubjectValue
        {
            get => _subjectValue;
            set
            {
                if (_subjectValue != value)
                {
                    _subjectValue = value;
                    OnPropertyChanged(nameof(SubjectValue));
                }
            }
        }

        public bool SubjectValueConfirmOnSubmission
        {
            get => _subjectValueConfirmOnSubmission;
            set
            {
                if (_subjectValueConfirmOnSubmission != value)
                {
                    _subjectValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(SubjectValueConfirmOnSubmission));
                }
            }
        }

        public bool SubjectValueIsEnabledOnSubmission
        {
            get => _subjectValueIsEnabledOnSubmission;
            private set
            {
                if (_subjectValueIsEnabledOnSubmission != value)
                {
                    _subjectValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(SubjectValueIsEnabledOnSubmission));
                }
            }
        }

        public bool KeywordsValueIsEnabled
        {
            get => _keywordsValueIsEnabled;
            private set
            {
                if (_keywordsValueIsEnabled != value)
                {
                    _keywordsValueIsEnabled = value;
                    OnPropertyChanged(nameof(KeywordsValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Loaded as an empty string when the setting holds null. It is saved only while
        /// KeywordsValueIsEnabled is true.
        /// </summary>
        public string KeywordsValue
        {
            get => _keywordsValue;
            set
            {
                if (_keywordsValue != value)
                {
                    _keywordsValue = value;
                    OnPropertyChanged(nameof(KeywordsValue));
                }
            }
        }

        public bool KeywordsValueConfirmOnSubmission
        {
            get => _keywordsValueConfirmOnSubmission;
            set
            {
                if (_keywordsValueConfirmOnSubmission != value)
                {
                    _keywordsValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(KeywordsValueConfirmOnSubmission));
                }
            }
        }

        public bool KeywordsValueIsEnabledOnSubmission
        {
            get => _keywordsValueIsEnabledOnSubmission;
            private set
            {
                if (_keywordsValueIsEnabledOnSubmission != value)
                {
                    _keywordsValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(KeywordsValueIsEnabledOnSubmission));
                }
            }
        }

        public bool CommentValueIsEnabled
        {
            get => _commentValueIsEnabled;
            private set
            {
                if (_commentValueIsEnabled != value)
                {
                    _commentValueIsEnabled = value;
                    OnPropertyChanged(nameof(CommentValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Loaded as an empty string when the setting holds null. It is saved only while
        /// CommentValueIsEnabled is true.
        /// </summary>
        public string CommentValue
        {
            get => _commentValue;
            set
            {
                if (_commentValue != value)
                {
                    _commentValue = value;
                    OnPropertyChanged(nameof(CommentValue));
                }
            }
        }

        public bool CommentValueConfirmOnSubmission
        {
            get => _commentValueConfirmOnSubmission;
            set
            {
                if (_commentValueConfirmOnSubmission != value)
                {
                    _commentValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(CommentValueConfirmOnSubmission));
                }
            }
        }

        public bool CommentValueIsEnabledOnSubmission
        {
            get => _commentValueIsEnabledOnSubmission;
            private set
            {
                if (_commentValueIsEnabledOnSubmission != value)
                {
                    _commentValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(CommentValueIsEnabledOnSubmission));
                }
            }
        }

        public bool CopyrightValueIsEnabled
        {
            get => _copyrightValueIsEnabled;
            private set
            {
                if (_copyrightValueIsEnabled != value)
                {
                    _copyrightValueIsEnabled = value;
                    OnPropertyChanged(nameof(CopyrightValueIsEnabled));
                }
            }
        }

        public string CopyrightValue
        {
            get => _copyrightValue;
            set
            {
                if (_copyrightValue != value)
                {
                    _copyrightValue = value;
                    OnPropertyChanged(nameof(CopyrightValue));
                }
            }
        }

        public bool CopyrightValueConfirmOnSubmission
        {
            get => _copyrightValueConfirmOnSubmission;
            set
            {
                if (_copyrightValueConfirmOnSubmission != value)
                {
                    _copyrightValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(CopyrightValueConfirmOnSubmission));
                }
            }
        }

        public bool CopyrightValueIsEnabledOnSubmission
        {
            get => _copyrightValueIsEnabledOnSubmission;
            private set
            {
                if (_copyrightValueIsEnabledOnSubmission != value)
                {
                    _copyrightValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(CopyrightValueIsEnabledOnSubmission));
                }
            }
        }

        #endregion Meta data

        #region Passwords

        /// <summary>
        /// Private setter. It follows the UserPasswordValue bit of the setup fields.
        /// </summary>
        public bool UserPasswordValueIsEnabled
        {
            get => _userPasswordValueIsEnabled;
            private set
            {
                if (_userPasswordValueIsEnabled != value)
                {
                    _userPasswordValueIsEnabled = value;
                    OnPropertyChanged(nameof(UserPasswordValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Held as a plain string like the text fields, and saved to the setting only while the
        /// field is enabled.
        /// </summary>
        public string UserPasswordValue
        {
            get => _userPasswordValue;
            set
            {
                if (_userPasswordValue != value)
                {
                    _userPasswordValue = value;
                    OnPropertyChanged(nameof(UserPasswordValue));
                }
            }
        }

        /// <summary>
        /// A change updates the user password on-submission flag.
        /// </summary>
        public bool UserPasswordValueConfirmOnSubmission
        {
            get => _userPasswordValueConfirmOnSubmission;
            set
            {
                if (_userPasswordValueConfirmOnSubmission != value)
                {
                    _userPasswordValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(UserPasswordValueConfirmOnSubmission));
                }
            }
        }

        public bool UserPasswordValueIsEnabledOnSubmission
        {
            get => _userPasswordValueIsEnabledOnSubmission;
            private set
            {
                if (_userPasswordValueIsEnabledOnSubmission != value)
                {
                    _userPasswordValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(UserPasswordValueIsEnabledOnSubmission));
                }
            }
        }

        /// <summary>
        /// Recomputed only when the owner password value, its enable flag or its confirm flag
        /// changes. Example: enabled with an empty value gives false, and enabled with a value
        /// gives true.
        /// </summary>
        public bool OwnerPasswordIsSet
        {
            get => _ownerPasswordIsSet;
            private set
            {
                if (_ownerPasswordIsSet != value)
                {
                    _ownerPasswordIsSet = value;
                    OnPropertyChanged(nameof(OwnerPasswordIsSet));
                }
            }
        }

        /// <summary>
        /// Example: enabled, empty value and confirm set gives true. Enabled, empty value and
        /// confirm cleared gives false. Disabled gives false whatever the value.
        /// </summary>
        public bool OwnerPasswordCouldBeSet
        {
            get => _ownerPasswordCouldBeSet;
            private set
            {
                if (_ownerPasswordCouldBeSet != value)
                {
                    _ownerPasswordCouldBeSet = value;
                    OnPropertyChanged(nameof(OwnerPasswordCouldBeSet));
                }
            }
        }

        /// <summary>
        /// Private setter. It follows the OwnerPasswordValue bit of the setup fields and also feeds
        /// the two set-state flags.
        /// </summary>
        public bool OwnerPasswordValueIsEnabled
        {
            get => _ownerPasswordValueIsEnabled;
            private set
            {
                if (_ownerPasswordValueIsEnabled != value)
                {
                    _ownerPasswordValueIsEnabled = value;
                    OnPropertyChanged(nameof(OwnerPasswordValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// A change updates OwnerPasswordIsSet and OwnerPasswordCouldBeSet. It does not update the
        /// on-submission flag, which does not depend on the value.
        /// </summary>
        public string OwnerPasswordValue
        {
            get => _ownerPasswordValue;
            set
            {
                if (_ownerPasswordValue != value)
                {
                    _ownerPasswordValue = value;
                    OnPropertyChanged(nameof(OwnerPasswordValue));
                }
            }
        }

        /// <summary>
        /// Besides the on-submission flag, a change updates OwnerPasswordCouldBeSet, which accepts
        /// this flag in place of a value.
        /// </summary>
        public bool OwnerPasswordValueConfirmOnSubmission
        {
            get => _ownerPasswordValueConfirmOnSubmission;
            set
            {
                if (_ownerPasswordValueConfirmOnSubmission != value)
                {
                    _ownerPasswordValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(OwnerPasswordValueConfirmOnSubmission));
                }
            }
        }

        public bool OwnerPasswordValueIsEnabledOnSubmission
        {
            get => _ownerPasswordValueIsEnabledOnSubmission;
            private set
            {
                if (_ownerPasswordValueIsEnabledOnSubmission != value)
                {
                    _ownerPasswordValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(OwnerPasswordValueIsEnabledOnSubmission));
                }
            }
        }

        #endregion Passwords

        #region Permissions

        /// <summary>
        /// Permission flags follow the same pattern with bool values. A setting with no value loads
        /// as false, and a disabled flag is saved as null.
        /// </summary>
        public bool AllowPrintingValueIsEnabled
        {
            get => _allowPrintingValueIsEnabled;
            private set
            {
                if (_allowPrintingValueIsEnabled != value)
                {
                    _allowPrintingValueIsEnabled = value;
                    OnPropertyChanged(nameof(AllowPrintingValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Saved as true or false only while AllowPrintingValueIsEnabled is true, otherwise as
        /// null.
        /// </summary>
        public bool AllowPrintingValue
        {
            get => _allowPrintingValue;
            set
            {
                if (_allowPrintingValue != value)
                {
                    _allowPrintingValue = value;
                    OnPropertyChanged(nameof(AllowPrintingValue));
                }
            }
        }

        public bool AllowPrintingValueConfirmOnSubmission
        {
            get => _allowPrintingValueConfirmOnSubmission;
            set
            {
                if (_allowPrintingValueConfirmOnSubmission != value)
                {
                    _allowPrintingValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(AllowPrintingValueConfirmOnSubmission));
                }
            }
        }

        public bool AllowPrintingValueIsEnabledOnSubmission
        {
            get => _allowPrintingValueIsEnabledOnSubmission;
            private set
            {
                if (_allowPrintingValueIsEnabledOnSubmission != value)
                {
                    _allowPrintingValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(AllowPrintingValueIsEnabledOnSubmission));
                }
            }
        }

        public bool AllowModificationValueIsEnabled
        {
            get => _allowModificationValueIsEnabled;
            private set
            {
                if (_allowModificationValueIsEnabled != value)
                {
                    _allowModificationValueIsEnabled = value;
                    OnPropertyChanged(nameof(AllowModificationValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Saved as true or false only while AllowModificationValueIsEnabled is true, otherwise as
        /// null.
        /// </summary>
        public bool AllowModificationValue
        {
            get => _allowModificationValue;
            set
            {
                if (_allowModificationValue != value)
                {
                    _allowModificationValue = value;
                    OnPropertyChanged(nameof(AllowModificationValue));
                }
            }
        }

        public bool AllowModificationValueConfirmOnSubmission
        {
            get => _allowModificationValueConfirmOnSubmission;
            set
            {
                if (_allowModificationValueConfirmOnSubmission != value)
                {
                    _allowModificationValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(AllowModificationValueConfirmOnSubmission));
                }
            }
        }

        public bool AllowModificationValueIsEnabledOnSubmission
        {
            get => _allowModificationValueIsEnabledOnSubmission;
            private set
            {
                if (_allowModificationValueIsEnabledOnSubmission != value)
                {
                    _allowModificationValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(AllowModificationValueIsEnabledOnSubmission));
                }
            }
        }

        public bool AllowAnnotationsSignaturesValueIsEnabled
        {
            get => _allowAnnotationsSignaturesValueIsEnabled;
            private set
            {
                if (_allowAnnotationsSignaturesValueIsEnabled != value)
                {
                    _allowAnnotationsSignaturesValueIsEnabled = value;
                    OnPropertyChanged(nameof(AllowAnnotationsSignaturesValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Saved as true or false only while AllowAnnotationsSignaturesValueIsEnabled is true,
        /// otherwise as null.
        /// </summary>
        public bool AllowAnnotationsSignaturesValue
        {
            get => _allowAnnotationsSignaturesValue;
            set
            {
                if (_allowAnnotationsSignaturesValue != value)
                {
                    _allowAnnotationsSignaturesValue = value;
                    OnPropertyChanged(nameof(AllowAnnotationsSignaturesValue));
                }
            }
        }

        public bool AllowAnnotationsSignaturesValueConfirmOnSubmission
        {
            get => _allowAnnotationsSignaturesValueConfirmOnSubmission;
            set
            {
                if (_allowAnnotationsSignaturesValueConfirmOnSubmission != value)
                {
                    _allowAnnotationsSignaturesValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(AllowAnnotationsSignaturesValueConfirmOnSubmission));
                }
            }
        }

        public bool AllowAnnotationsSignaturesValueIsEnabledOnSubmission
        {
            get => _allowAnnotationsSignaturesValueIsEnabledOnSubmission;
            private set
            {
                if (_allowAnnotationsSignaturesValueIsEnabledOnSubmission != value)
                {
                    _allowAnnotationsSignaturesValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(AllowAnnotationsSignaturesValueIsEnabledOnSubmission));
                }
            }
        }

        public bool AllowGraphicExtractionValueIsEnabled
        {
            get => _allowGraphicExtractionValueIsEnabled;
            private set
            {
                if (_allowGraphicExtractionValueIsEnabled != value)
                {
                    _allowGraphicExtractionValueIsEnabled = value;
                    OnPropertyChanged(nameof(AllowGraphicExtractionValueIsEnabled));
                }
            }
        }

        /// <summary>
        /// Saved as true or false only while AllowGraphicExtractionValueIsEnabled is true,
        /// otherwise as null.
        /// </summary>
        public bool AllowGraphicExtractionValue
        {
            get => _allowGraphicExtractionValue;
            set
            {
                if (_allowGraphicExtractionValue != value)
                {
                    _allowGraphicExtractionValue = value;
                    OnPropertyChanged(nameof(AllowGraphicExtractionValue));
                }
            }
        }

        public bool AllowGraphicExtractionValueConfirmOnSubmission
        {
            get => _allowGraphicExtractionValueConfirmOnSubmission;
            set
            {
                if (_allowGraphicExtractionValueConfirmOnSubmission != value)
                {
                    _allowGraphicExtractionValueConfirmOnSubmission = value;
                    OnPropertyChanged(nameof(AllowGraphicExtractionValueConfirmOnSubmission));
                }
            }
        }

        public bool AllowGraphicExtractionValueIsEnabledOnSubmission
        {
            get => _allowGraphicExtractionValueIsEnabledOnSubmission;
            private set
            {
                if (_allowGraphicExtractionValueIsEnabledOnSubmission != value)
                {
                    _allowGraphicExtractionValueIsEnabledOnSubmission = value;
                    OnPropertyChanged(nameof(AllowGraphicExtractionValueIsEnabledOnSubmission));
                }
            }
        }

        #endregion Permissions

        /// <summary>
        /// Set by CopyDataToViewModelFromSetting or by a binding. A change recomputes every
        /// on-submission flag through ColorDepthUpdate.
        /// </summary>
        public LantavoColorDepths ColorDepths
        {
            get => _colorDepths;
            set
            {
                if (_colorDepths != value)
                {
                    _colorDepths = value;
                    OnPropertyChanged(nameof(ColorDepths));
                }
            }
        }

        /// <summary>
        /// Fixed at true with no setter, so this view model never disables the format selector.
        /// </summary>
        public bool ImageDataFormatIsEnabled { get; } = true;

        /// <summary>
        /// The four formats offered for selection, in this order. It is a plain list, so changes to
        /// it would not notify a bound control.
        /// </summary>
        public IEnumerable<LantavoImageDataOutputFormat> ImageDataFormats { get; } = new List<LantavoImageDataOutputFormat>
        {
            LantavoImageDataOutputFormat.Pdf,
            LantavoImageDataOutputFormat.Tiff,
            LantavoImageDataOutputFormat.SearchablePdf,
            LantavoImageDataOutputFormat.Svg
        };

        /// <summary>
        /// Method list for each colour depth, refilled by FileCompressionMethods from the
        /// controller for the current format. A list is refreshed only while its method is enabled,
        /// so a disabled depth keeps its earlier list.
        /// </summary>
        public ObservableCollection<LantavoFileCompressionMethod> FileCompressionMonoMethods { get; } = new ObservableCollection<LantavoFileCompressionMethod>();
        public ObservableCollection<LantavoFileCompressionMethod> FileCompressionGrayMethods { get; } = new ObservableCollection<LantavoFileCompressionMethod>();
        public ObservableCollection<LantavoFileCompressionMethod> FileCompressionColorMethods { get; } = new ObservableCollection<LantavoFileCompressionMethod>();

        /// <summary>
        /// Ninject calls this constructor. Only the preset controller is checked here; the other
        /// two dependencies go to the base class as they are.
        /// </summary>
        [Inject]
        public LantavoFileFormatOutputPresetAdministrationViewModel(ILantavoFileFormatOutputPresetController fileFormatOutputPresetController, ILantavoUserAccountingController userAccountingController, ILantavoFeatureManager featureManager)
            : base(fileFormatOutputPresetController, userAccountingController, featureManager)
        {
            _fileFormatOutputPresetController = fileFormatOutputPresetController ?? throw new ArgumentNullException(nameof(fileFormatOutputPresetController));
            // Subscribing to its own PropertyChanged makes every property change run
            // This_PropertyChanged synchronously, including changes raised from inside that
            // handler.
            PropertyChanged += This_PropertyChanged;
        }

        #region CopyDataFromToXyz

        /// <summary>
        /// Loads a caller's setting together with the colour depths and brings every derived flag
        /// in line. The order matters. ColorDepths comes first, then the copy into _setting and
        /// into the properties, then the setup-field enable states. Next, the method-enabled flags
        /// are overridden from the given setting and the method lists are refreshed with writes
        /// suppressed. The value ranges and clamping follow, and the on-submission flags are
        /// recomputed last.
        /// </summary>
        public void CopyDataToViewModelFromSetting(LantavoFileFormatOutputSetting setting, LantavoColorDepths colorDepths)
        {
            // A null setting is rejected here, unlike in CopyDataToViewModelFromItem, which falls
            // back to controller defaults.
            if (setting == null)
            {
                throw new ArgumentNullException(nameof(setting));
            }

            ColorDepths = colorDepths;
            // Copied into the working copy first, so later resets and saves start from this
            // setting and never alter the caller's object.
            _setting.UpdateFrom(setting);
            CopyDataToViewModelFromSettingInternal(_setting);

            // Sets every field enable flag from the current format, so the on-submission and
            // compression handlers run for each flag that changed.
            UpdateGeneralEnableStates();
            // These lines replace the setup-field result for the three compression methods only. A
            // format that offers a method, paired with a setting that stores None, leaves that
            // method disabled.
            FileCompressionMonoMethodIsEnabled = setting.FileCompressionMono.Method != LantavoFileCompressionMethod.None;
            FileCompressionGrayMethodIsEnabled = setting.FileCompressionGray.Method != LantavoFileCompressionMethod.None;
            FileCompressionColorMethodIsEnabled = setting.FileCompressionColor.Method != LantavoFileCompressionMethod.None;
            // Writes are suppressed while the lists are refilled, so the forced method
            // notifications do not reset _setting's compression. The finally block turns writes
            // back on even if the controller throws.
            _updateItemAllowed = false;
            try
            {
                FileCompressionMethods();
            }
            finally
            {
                _updateItemAllowed = true;
            }
            // Runs after the list refresh, so each range belongs to the method that survived it.
            // Clamping here happens with writes enabled, so a clamped value is also stored in
            // _setting.
            UpdateCompressionEnableStates(LantavoColorDepths.Mono);
            UpdateCompressionEnableStates(LantavoColorDepths.Gray);
            UpdateCompressionEnableStates(LantavoColorDepths.Color);

            // Recomputed in one pass because the handler reacts only to properties whose value
            // actually changed, and ColorDepths was applied before the other inputs were loaded.
            FileCompressionMonoValueIsEnabledOnSubmission = FileCompressionMonoValueIsEnabled && FileCompressionMonoValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Mono);
            FileCompressionGrayValueIsEnabledOnSubmission = FileCompressionGrayValueIsEnabled && FileCompressionGrayValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Gray);
            FileCompressionColorValueIsEnabledOnSubmission = FileCompressionColorValueIsEnabled && FileCompressionColorValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Color);
            TitleValueIsEnabledOnSubmission = TitleValueIsEnabled && TitleValueConfirmOnSubmission;
            AuthorValueIsEnabledOnSubmission = AuthorValueIsEnabled && AuthorValueConfirmOnSubmission;
            SubjectValueIsEnabledOnSubmission = SubjectValueIsEnabled && SubjectValueConfirmOnSubmission;
            KeywordsValueIsEnabledOnSubmission = KeywordsValueIsEnabled && KeywordsValueConfirmOnSubmission;
            CommentValueIsEnabledOnSubmission = CommentValueIsEnabled && CommentValueConfirmOnSubmission;
            CopyrightValueIsEnabledOnSubmission = CopyrightValueIsEnabled && CopyrightValueConfirmOnSubmission;
            UserPasswordValueIsEnabledOnSubmission = UserPasswordValueIsEnabled && UserPasswordValueConfirmOnSubmission;
            OwnerPasswordValueIsEnabledOnSubmission = OwnerPasswordValueIsEnabled && OwnerPasswordValueConfirmOnSubmission;
            AllowPrintingValueIsEnabledOnSubmission = AllowPrintingValueIsEnabled && AllowPrintingValueConfirmOnSubmission;
            AllowModificationValueIsEnabledOnSubmission = AllowModificationValueIsEnabled && AllowModificationValueConfirmOnSubmission;
            AllowAnnotationsSignaturesValueIsEnabledOnSubmission = AllowAnnotationsSignaturesValueIsEnabled && AllowAnnotationsSignaturesValueConfirmOnSubmission;
            AllowGraphicExtractionValueIsEnabledOnSubmission = AllowGraphicExtractionValueIsEnabled && AllowGraphicExtractionValueConfirmOnSubmission;
        }

        /// <summary>
        /// Writes the form state into _setting and then, if a target is given, copies _setting into
        /// it. A null target still updates the working copy.
        /// </summary>
        public void CopyDataFromViewModelToSetting(LantavoFileFormatOutputSetting setting)
        {
            CopyDataFromViewModelToSettingInternal(_setting);
            setting?.UpdateFrom(_setting);
        }

        /// <summary>
        /// Called when an item is to be shown. The base part runs first. Then the item's setting,
        /// or a controller default when the item is null, becomes the working copy and is pushed
        /// into the properties. Enable states change here only through the handler cases of
        /// properties that actually changed.
        /// </summary>
        protected override void CopyDataToViewModelFromItem(LantavoFileFormatOutputPreset item)
        {
            base.CopyDataToViewModelFromItem(item);
            if (item != null)
            {
                _setting.UpdateFrom(item.Setting);
            }
            else
            {
                // A fresh default setting from the controller stands in for a missing item, so the
                // form never shows values left over from the previous item.
                _setting.UpdateFrom(_fileFormatOutputPresetController.CreateDefaultSetting());
            }

            CopyDataToViewModelFromSettingInternal(_setting);
        }

        /// <summary>
        /// Writes the form state straight into the item's own setting instead of going through
        /// _setting. With a null item, no setting is written here.
        /// </summary>
        protected override void CopyDataFromViewModelToItem(LantavoFileFormatOutputPreset item)
        {
            base.CopyDataFromViewModelToItem(item);
            CopyDataFromViewModelToSettingInternal(item?.Setting);
        }

        #endregion CopyDataFromToXyz

        /// <summary>
        /// Returns true in every state; this class makes no field checks.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Central reaction to every property change of this view model. Derived flags are always
        /// recomputed, but _setting is touched only while _updateItemAllowed is true. Cases that
        /// reset _setting only set a local flag, and the copy back into the properties is queued
        /// once at the end. Exceptions are traced and swallowed, so a failing controller call does
        /// not escape the setter that raised the event.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Records whether any case reset _setting, so at most one deferred copy is
                // requested per event.
                var copyDataToViewModelFromSettingInternal = false;
                switch (e.PropertyName)
                {
                    // A new format changes which fields apply and which methods each depth offers,
                    // so both are refreshed before the reset. The reset then replaces the working
                    // copy's values for the new format, and those reach the form through the
                    // deferred copy.
                    case nameof(ImageDataFormat):
                        UpdateGeneralEnableStates();
                        FileCompressionMethods();
                        if (_updateItemAllowed)
                        {
                            _setting.ResetToDefault(ImageDataFormat);
                            copyDataToViewModelFromSettingInternal = true;
                        }

                        break;
                    // All current edits are saved into _setting before the compression reset so
                    // they survive it; the reset then replaces only the mono part. Text and
                    // permission edits reach _setting only through such full saves. Without this
                    // step, the deferred copy would bring back whatever _setting held before those
                    // edits.
                    case nameof(FileCompressionMonoMethod):
                        UpdateCompressionEnableStates(LantavoColorDepths.Mono);
                        if (_updateItemAllowed)
                        {
                            CopyDataFromViewModelToSettingInternal(_setting);
                            _setting.ResetToDefaultCompression(FileCompressionMonoMethod, LantavoColorDepths.Mono);
                            copyDataToViewModelFromSettingInternal = true;
                        }

                        break;
                    // An enable change alters whether the mono value applies, so its range and
                    // clamping are recomputed. Nothing is written to _setting here.
                    case nameof(FileCompressionMonoMethodIsEnabled):
                        UpdateCompressionEnableStates(LantavoColorDepths.Mono);
                        break;
                    // Only this value is written, so other pending edits stay in the properties
                    // until the next full save into _setting.
                    case nameof(FileCompressionMonoValue):
                        if (_updateItemAllowed)
                        {
                            _setting.FileCompressionMono.Value = FileCompressionMonoValue;
                        }

                        break;
                    // Same sequence as the mono method: save all edits, reset the gray compression
                    // part, then queue the copy back.
                    case nameof(FileCompressionGrayMethod):
                        UpdateCompressionEnableStates(LantavoColorDepths.Gray);
                        if (_updateItemAllowed)
                        {
                            CopyDataFromViewModelToSettingInternal(_setting);
                            _setting.ResetToDefaultCompression(FileCompressionGrayMethod, LantavoColorDepths.Gray);
                            copyDataToViewModelFromSettingInternal = true;
                        }

                        break;
                    case nameof(FileCompressionGrayMethodIsEnabled):
                        UpdateCompressionEnableStates(LantavoColorDepths.Gray);
                        break;
                    case nameof(FileCompressionGrayValue):
                        if (_updateItemAllowed)
                        {
                            _setting.FileCompressionGray.Value = FileCompressionGrayValue;
                        }

                        break;
                    // Same sequence as the mono method for the colour compression part.
                    case nameof(FileCompressionColorMethod):
                        UpdateCompressionEnableStates(LantavoColorDepths.Color);
                        if (_updateItemAllowed)
                        {
                            CopyDataFromViewModelToSettingInternal(_setting);
                            _setting.ResetToDefaultCompression(FileCompressionColorMethod, LantavoColorDepths.Color);
                            copyDataToViewModelFromSettingInternal = true;
                        }

                        break;
                    case nameof(FileCompressionColorMethodIsEnabled):
                        UpdateCompressionEnableStates(LantavoColorDepths.Color);
                        break;
                    case nameof(FileCompressionColorValue):
                        if (_updateItemAllowed)
                        {
                            _setting.FileCompressionColor.Value = FileCompressionColorValue;
                        }

                        break;
                    // Each on-submission flag is its enable flag AND its confirm flag, and the
                    // compression ones also need their depth in ColorDepths. Example: mono value
                    // enabled, confirm set and ColorDepths without Mono gives false.
                    case nameof(FileCompressionMonoValueIsEnabled):
                    case nameof(FileCompressionMonoValueConfirmOnSubmission):
                        FileCompressionMonoValueIsEnabledOnSubmission = FileCompressionMonoValueIsEnabled && FileCompressionMonoValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Mono);
                        break;
                    case nameof(FileCompressionGrayValueIsEnabled):
                    case nameof(FileCompressionGrayValueConfirmOnSubmission):
                        FileCompressionGrayValueIsEnabledOnSubmission = FileCompressionGrayValueIsEnabled && FileCompressionGrayValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Gray);
                        break;
                    case nameof(FileCompressionColorValueIsEnabled):
                    case nameof(FileCompressionColorValueConfirmOnSubmission):
                        FileCompressionColorValueIsEnabledOnSubmission = FileCompressionColorValueIsEnabled && FileCompressionColorValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Color);
                        break;
                    case nameof(TitleValueIsEnabled):
                    case nameof(TitleValueConfirmOnSubmission):
                        TitleValueIsEnabledOnSubmission = TitleValueIsEnabled && TitleValueConfirmOnSubmission;
                        break;
                    case nameof(AuthorValueIsEnabled):
                    case nameof(AuthorValueConfirmOnSubmission):
                        AuthorValueIsEnabledOnSubmission = AuthorValueIsEnabled && AuthorValueConfirmOnSubmission;
                        break;
                    case nameof(SubjectValueIsEnabled):
                    case nameof(SubjectValueConfirmOnSubmission):
                        SubjectValueIsEnabledOnSubmission = SubjectValueIsEnabled && SubjectValueConfirmOnSubmission;
                        break;
                    case nameof(KeywordsValueIsEnabled):
                    case nameof(KeywordsValueConfirmOnSubmission):
                        KeywordsValueIsEnabledOnSubmission = KeywordsValueIsEnabled && KeywordsValueConfirmOnSubmission;
                        break;
                    case nameof(CommentValueIsEnabled):
                    case nameof(CommentValueConfirmOnSubmission):
                        CommentValueIsEnabledOnSubmission = CommentValueIsEnabled && CommentValueConfirmOnSubmission;
                        break;
                    case nameof(CopyrightValueConfirmOnSubmission):
                    case nameof(CopyrightValueIsEnabled):
                        CopyrightValueIsEnabledOnSubmission = CopyrightValueIsEnabled && CopyrightValueConfirmOnSubmission;
                        break;
                    case nameof(UserPasswordValueIsEnabled):
                    case nameof(UserPasswordValueConfirmOnSubmission):
                        UserPasswordValueIsEnabledOnSubmission = UserPasswordValueIsEnabled && UserPasswordValueConfirmOnSubmission;
                        break;
                    // Owner password changes also refresh the two set-state flags; the worked
                    // examples are on those properties.
                    case nameof(OwnerPasswordValueIsEnabled):
                    case nameof(OwnerPasswordValueConfirmOnSubmission):
                        OwnerPasswordValueIsEnabledOnSubmission = OwnerPasswordValueIsEnabled && OwnerPasswordValueConfirmOnSubmission;
                        OwnerPasswordIsSet = OwnerPasswordValueIsEnabled && !string.IsNullOrEmpty(OwnerPasswordValue);
                        OwnerPasswordCouldBeSet = OwnerPasswordValueIsEnabled && (!string.IsNullOrEmpty(OwnerPasswordValue) || OwnerPasswordValueConfirmOnSubmission);
                        break;
                    case nameof(OwnerPasswordValue):
                        OwnerPasswordIsSet = OwnerPasswordValueIsEnabled && !string.IsNullOrEmpty(OwnerPasswordValue);
                        OwnerPasswordCouldBeSet = OwnerPasswordValueIsEnabled && (!string.IsNullOrEmpty(OwnerPasswordValue) || OwnerPasswordValueConfirmOnSubmission);
                        break;
                    case nameof(AllowPrintingValueIsEnabled):
                    case nameof(AllowPrintingValueConfirmOnSubmission):
                        AllowPrintingValueIsEnabledOnSubmission = AllowPrintingValueIsEnabled && AllowPrintingValueConfirmOnSubmission;
                        break;
                    case nameof(AllowModificationValueIsEnabled):
                    case nameof(AllowModificationValueConfirmOnSubmission):
                        AllowModificationValueIsEnabledOnSubmission = AllowModificationValueIsEnabled && AllowModificationValueConfirmOnSubmission;
                        break;
                    case nameof(AllowAnnotationsSignaturesValueIsEnabled):
                    case nameof(AllowAnnotationsSignaturesValueConfirmOnSubmission):
                        AllowAnnotationsSignaturesValueIsEnabledOnSubmission = AllowAnnotationsSignaturesValueIsEnabled && AllowAnnotationsSignaturesValueConfirmOnSubmission;
                        break;
                    case nameof(AllowGraphicExtractionValueIsEnabled):
                    case nameof(AllowGraphicExtractionValueConfirmOnSubmission):
                        AllowGraphicExtractionValueIsEnabledOnSubmission = AllowGraphicExtractionValueIsEnabled && AllowGraphicExtractionValueConfirmOnSubmission;
                        break;
                    // ColorDepths is an input to the compression on-submission flags, so all of
                    // them are recomputed.
                    case nameof(ColorDepths):
                        ColorDepthUpdate();
                        break;
                }

                // The copy is queued instead of run here. This handler runs inside a property
                // setter, and a synchronous copy would fire many more setters and handler calls
                // before the current one finished.
                if (copyDataToViewModelFromSettingInternal)
                {
                    CopyDataToViewModelFromSettingInternalBeginInvoke();
                }
            }
            catch (Exception ex)
            {
                // The exception is only traced, so the property keeps its new value even if its
                // follow-up work stopped part way.
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Recomputes every on-submission flag in one pass. Only the three compression flags read
        /// ColorDepths; the rest are recomputed too, so all flags agree after a depth change.
        /// </summary>
        private void ColorDepthUpdate()
        {
            FileCompressionMonoValueIsEnabledOnSubmission = FileCompressionMonoValueIsEnabled && FileCompressionMonoValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Mono);
            FileCompressionGrayValueIsEnabledOnSubmission = FileCompressionGrayValueIsEnabled && FileCompressionGrayValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Gray);
            FileCompressionColorValueIsEnabledOnSubmission = FileCompressionColorValueIsEnabled && FileCompressionColorValueConfirmOnSubmission && ColorDepths.HasFlag(LantavoColorDepths.Color);
            TitleValueIsEnabledOnSubmission = TitleValueIsEnabled && TitleValueConfirmOnSubmission;
            AuthorValueIsEnabledOnSubmission = AuthorValueIsEnabled && AuthorValueConfirmOnSubmission;
            SubjectValueIsEnabledOnSubmission = SubjectValueIsEnabled && SubjectValueConfirmOnSubmission;
            KeywordsValueIsEnabledOnSubmission = KeywordsValueIsEnabled && KeywordsValueConfirmOnSubmission;
            CommentValueIsEnabledOnSubmission = CommentValueIsEnabled && CommentValueConfirmOnSubmission;
            CopyrightValueIsEnabledOnSubmission = CopyrightValueIsEnabled && CopyrightValueConfirmOnSubmission;
            UserPasswordValueIsEnabledOnSubmission = UserPasswordValueIsEnabled && UserPasswordValueConfirmOnSubmission;
            OwnerPasswordValueIsEnabledOnSubmission = OwnerPasswordValueIsEnabled && OwnerPasswordValueConfirmOnSubmission;
            AllowPrintingValueIsEnabledOnSubmission = AllowPrintingValueIsEnabled && AllowPrintingValueConfirmOnSubmission;
            AllowModificationValueIsEnabledOnSubmission = AllowModificationValueIsEnabled && AllowModificationValueConfirmOnSubmission;
            AllowAnnotationsSignaturesValueIsEnabledOnSubmission = AllowAnnotationsSignaturesValueIsEnabled && AllowAnnotationsSignaturesValueConfirmOnSubmission;
            AllowGraphicExtractionValueIsEnabledOnSubmission = AllowGraphicExtractionValueIsEnabled && AllowGraphicExtractionValueConfirmOnSubmission;
        }

        /// <summary>
        /// Queues one copy from _setting into the properties on the application dispatcher at
        /// Normal priority. The request flag is cleared when the copy starts, so a request made
        /// from then on queues a new copy rather than being lost.
        /// </summary>
        private void CopyDataToViewModelFromSettingInternalBeginInvoke()
        {
            if (!_copyDataToViewModelFromItemRequested)
            {
                _copyDataToViewModelFromItemRequested = true;
                // The lambda runs later on the application's dispatcher thread, after the handler
                // that asked for it has returned.
                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(
                        () =>
                        {
                            _copyDataToViewModelFromItemRequested = false;
                            // Reads _setting when it runs, not when it was queued, so every change
                            // made to the working copy in between is included.
                            CopyDataToViewModelFromSettingInternal(_setting);
                        })
                );
            }
        }

        /// <summary>
        /// Pushes every stored field of a setting into the properties with _updateItemAllowed
        /// cleared, so the handler only recomputes derived state and neither feeds values back nor
        /// resets _setting. Enable flags are not loaded; they stay as the format and methods
        /// decide. A null setting loads the controller's default setting through one nested call.
        /// </summary>
        private void CopyDataToViewModelFromSettingInternal(LantavoFileFormatOutputSetting setting)
        {
            _updateItemAllowed = false;
            try
            {
                if (setting != null)
                {
                    // Set first, because a changed format makes the handler refill the method
                    // lists, so the method values assigned next come after the lists for the new
                    // format are in place.
                    ImageDataFormat = setting.ImageDataFormat;
                    FileCompressionMonoMethod = setting.FileCompressionMono.Method;
                    // A missing compression value becomes 0 and a missing permission becomes
                    // false. Text values below fall back to an empty string.
                    FileCompressionMonoValue = setting.FileCompressionMono.Value.GetValueOrDefault();
                    FileCompressionMonoValueConfirmOnSubmission = setting.FileCompressionMono.ConfirmOnSubmission;
                    FileCompressionGrayMethod = setting.FileCompressionGray.Method;
                    FileCompressionGrayValue = setting.FileCompressionGray.Value.GetValueOrDefault();
                    FileCompressionGrayValueConfirmOnSubmission = setting.FileCompressionGray.ConfirmOnSubmission;
                    FileCompressionColorMethod = setting.FileCompressionColor.Method;
                    FileCompressionColorValue = setting.FileCompressionColor.Value.GetValueOrDefault();
                    FileCompressionColorValueConfirmOnSubmission = setting.FileCompressionColor.ConfirmOnSubmission;
                    TitleValue = setting.Title.Value ?? string.Empty;
                    TitleValueConfirmOnSubmission = setting.Title.ConfirmOnSubmission;
                    AuthorValue = setting.Author.Value ?? string.Empty;
                    AuthorValueConfirmOnSubmission = setting.Author.ConfirmOnSubmission;
                    SubjectValue = setting.Subject.Value ?? string.Empty;
                    SubjectValueConfirmOnSubmission = setting.Subject.ConfirmOnSubmission;
                    KeywordsValue = setting.Keywords.Value ?? string.Empty;
                    KeywordsValueConfirmOnSubmission = setting.Keywords.ConfirmOnSubmission;
                    CommentValue = setting.Comment.Value ?? string.Empty;
                    CommentValueConfirmOnSubmission = setting.Comment.ConfirmOnSubmission;
                    CopyrightValue = setting.Copyright.Value ?? string.Empty;
                    CopyrightValueConfirmOnSubmission = setting.Copyright.ConfirmOnSubmission;
                    UserPasswordValue = setting.UserPassword.Value ?? string.Empty;
                    UserPasswordValueConfirmOnSubmission = setting.UserPassword.ConfirmOnSubmission;
                    OwnerPasswordValue = setting.OwnerPassword.Value ?? string.Empty;
                    OwnerPasswordValueConfirmOnSubmission = setting.OwnerPassword.ConfirmOnSubmission;
                    AllowPrintingValue = setting.AllowPrinting.Value.GetValueOrDefault();
                    AllowPrintingValueConfirmOnSubmission = setting.AllowPrinting.ConfirmOnSubmission;
                    AllowModificationValue = setting.AllowModification.Value.GetValueOrDefault();
                    AllowModificationValueConfirmOnSubmission = setting.AllowModification.ConfirmOnSubmission;
                    AllowAnnotationsSignaturesValue = setting.AllowAnnotationsSignatures.Value.GetValueOrDefault();
                    AllowAnnotationsSignaturesValueConfirmOnSubmission = setting.AllowAnnotationsSignatures.ConfirmOnSubmission;
                    AllowGraphicExtractionValue = setting.AllowGraphicExtraction.Value.GetValueOrDefault();
                    AllowGraphicExtractionValueConfirmOnSubmission = setting.AllowGraphicExtraction.ConfirmOnSubmission;
                }
                else
                {
                    // The nested call clears and restores the flag on its own, and the outer
                    // finally then sets it again.
                    CopyDataToViewModelFromSettingInternal(_fileFormatOutputPresetController.CreateDefaultSetting());
                }
            }
            finally
            {
                // The flag always ends as true, not as the value the caller had, so a caller that
                // cleared it finds it set again after this returns.
                _updateItemAllowed = true;
            }
        }

        /// <summary>
        /// Writes the properties into a setting. Each field whose enable flag is off is stored as
        /// None or null instead of its current value, while confirm flags are written regardless.
        /// Example: with the mono method disabled and FileCompressionMonoMethod holding some
        /// method, the setting receives None. A null setting writes nothing.
        /// </summary>
        private void CopyDataFromViewModelToSettingInternal(LantavoFileFormatOutputSetting setting)
        {
            if (setting != null)
            {
                setting.ImageDataFormat = ImageDataFormat;
                setting.FileCompressionMono.Method = FileCompressionMonoMethodIsEnabled ? FileCompressionMonoMethod : LantavoFileCompressionMethod.None;
                // The value depends on its own enable flag, which already requires the method to
                // be enabled, so a disabled method also stores a null value.
                setting.FileCompressionMono.Value = FileCompressionMonoValueIsEnabled ? FileCompressionMonoValue : (int?)null;
                setting.FileCompressionMono.ConfirmOnSubmission = FileCompressionMonoValueConfirmOnSubmission;
                setting.FileCompressionGray.Method = FileCompressionGrayMethodIsEnabled ? FileCompressionGrayMethod : LantavoFileCompressionMethod.None;
                setting.FileCompressionGray.Value = FileCompressionGrayValueIsEnabled ? FileCompressionGrayValue : (int?)null;
                setting.FileCompressionGray.ConfirmOnSubmission = FileCompressionGrayValueConfirmOnSubmission;
                setting.FileCompressionColor.Method = FileCompressionColorMethodIsEnabled ? FileCompressionColorMethod : LantavoFileCompressionMethod.None;
                setting.FileCompressionColor.Value = FileCompressionColorValueIsEnabled ? FileCompressionColorValue : (int?)null;
                setting.FileCompressionColor.ConfirmOnSubmission = FileCompressionColorValueConfirmOnSubmission;
                setting.Title.Value = TitleValueIsEnabled ? TitleValue : null;
                setting.Title.ConfirmOnSubmission = TitleValueConfirmOnSubmission;
                setting.Author.Value = AuthorValueIsEnabled ? AuthorValue : null;
                setting.Author.ConfirmOnSubmission = AuthorValueConfirmOnSubmission;
                setting.Subject.Value = SubjectValueIsEnabled ? SubjectValue : null;
                setting.Subject.ConfirmOnSubmission = SubjectValueConfirmOnSubmission;
                setting.Keywords.Value = KeywordsValueIsEnabled ? KeywordsValue : null;
                setting.Keywords.ConfirmOnSubmission = KeywordsValueConfirmOnSubmission;
                setting.Comment.Value = CommentValueIsEnabled ? CommentValue : null;
                setting.Comment.ConfirmOnSubmission = CommentValueConfirmOnSubmission;
                setting.Copyright.Value = CopyrightValueIsEnabled ? CopyrightValue : null;
                setting.Copyright.ConfirmOnSubmission = CopyrightValueConfirmOnSubmission;
                setting.UserPassword.Value = UserPasswordValueIsEnabled ? UserPasswordValue : null;
                setting.UserPassword.ConfirmOnSubmission = UserPasswordValueConfirmOnSubmission;
                setting.OwnerPassword.Value = OwnerPasswordValueIsEnabled ? OwnerPasswordValue : null;
                setting.OwnerPassword.ConfirmOnSubmission = OwnerPasswordValueConfirmOnSubmission;
                setting.AllowPrinting.Value = AllowPrintingValueIsEnabled ? AllowPrintingValue : (bool?)null;
                setting.AllowPrinting.ConfirmOnSubmission = AllowPrintingValueConfirmOnSubmission;
                setting.AllowModification.Value = AllowModificationValueIsEnabled ? AllowModificationValue : (bool?)null;
                setting.AllowModification.ConfirmOnSubmission = AllowModificationValueConfirmOnSubmission;
                setting.AllowAnnotationsSignatures.Value = AllowAnnotationsSignaturesValueIsEnabled ? AllowAnnotationsSignaturesValue : (bool?)null;
                setting.AllowAnnotationsSignatures.ConfirmOnSubmission = AllowAnnotationsSignaturesValueConfirmOnSubmission;
                setting.AllowGraphicExtraction.Value = AllowGraphicExtractionValueIsEnabled ? AllowGraphicExtractionValue : (bool?)null;
                setting.AllowGraphicExtraction.ConfirmOnSubmission = AllowGraphicExtractionValueConfirmOnSubmission;
            }
        }

        /// <summary>
        /// Asks the controller which fields the current format supports and sets each enable flag
        /// from the matching bit. Each flag that changes runs its handler case, so the
        /// on-submission flags and compression ranges follow.
        /// </summary>
        private void UpdateGeneralEnableStates()
        {
            var setupFields = _fileFormatOutputPresetController.FileFormatOutputPresetSetupFields(ImageDataFormat);
            FileCompressionMonoMethodIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.FileCompressionMonoMethod);
            FileCompressionGrayMethodIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.FileCompressionGrayMethod);
            FileCompressionColorMethodIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.FileCompressionColorMethod);
            TitleValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.TitleValue);
            AuthorValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.AuthorValue);
            SubjectValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.SubjectValue);
            KeywordsValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.KeywordsValue);
            CommentValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.CommentValue);
            CopyrightValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.CopyrightValue);
            UserPasswordValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.UserPasswordValue);
            OwnerPasswordValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.OwnerPasswordValue);
            AllowPrintingValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.AllowPrintingValue);
            AllowModificationValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.AllowModificationValue);
            AllowAnnotationsSignaturesValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.AllowAnnotationsSignaturesValue);
            AllowGraphicExtractionValueIsEnabled = setupFields.HasFlag(LantavoFileFormatOutputPresetSetupFields.AllowGraphicExtractionValue);
        }

        /// <summary>
        /// For one depth, asks the controller about the current method. Item1 is combined with the
        /// method enable flag to give the value enable flag, and Items 2 to 4 become the minimum,
        /// maximum and default, but only while the value is enabled. The value is then clamped. A
        /// depth other than Mono, Gray or Color matches no case and reaches the clamp, which does
        /// nothing for it either.
        /// </summary>
        private void UpdateCompressionEnableStates(LantavoColorDepths fileImageColor)
        {
            switch (fileImageColor)
            {
                case LantavoColorDepths.Mono:
                    {
                        var compressionInformation = _fileFormatOutputPresetController.FileCompressionValueInformation(FileCompressionMonoMethod);
                        // The value enable flag is set before the range, so its handler sees the
                        // old range; that case only recomputes the on-submission flag and does not
                        // use the range.
                        FileCompressionMonoValueIsEnabled = compressionInformation.Item1 && FileCompressionMonoMethodIsEnabled;
                        if (FileCompressionMonoValueIsEnabled)
                        {
                            FileCompressionMonoValueMinimum = compressionInformation.Item2;
                            FileCompressionMonoValueMaximum = compressionInformation.Item3;
                            FileCompressionMonoValueDefault = compressionInformation.Item4;
                        }
                    }

                    break;
                case LantavoColorDepths.Gray:
                    {
                        var compressionInformation = _fileFormatOutputPresetController.FileCompressionValueInformation(FileCompressionGrayMethod);
                        FileCompressionGrayValueIsEnabled = compressionInformation.Item1 && FileCompressionGrayMethodIsEnabled;
                        if (FileCompressionGrayValueIsEnabled)
                        {
                            FileCompressionGrayValueMinimum = compressionInformation.Item2;
                            FileCompressionGrayValueMaximum = compressionInformation.Item3;
                            FileCompressionGrayValueDefault = compressionInformation.Item4;
                        }
                    }

                    break;
                case LantavoColorDepths.Color:
                    {
                        var compressionInformation = _fileFormatOutputPresetController.FileCompressionValueInformation(FileCompressionColorMethod);
                        FileCompressionColorValueIsEnabled = compressionInformation.Item1 && FileCompressionColorMethodIsEnabled;
                        if (FileCompressionColorValueIsEnabled)
                        {
                            FileCompressionColorValueMinimum = compressionInformation.Item2;
                            FileCompressionColorValueMaximum = compressionInformation.Item3;
                            FileCompressionColorValueDefault = compressionInformation.Item4;
                        }
                    }

                    break;
            }

            // Clamping runs last so it uses the range just fetched. When the value changes, its
            // handler stores the result in _setting if writes are allowed.
            AdjustCompressionValues(fileImageColor);
        }

        /// <summary>
        /// Refills the list of each enabled depth for the current format and keeps the previous
        /// method when the new list contains it, else takes the first entry. The test compares the
        /// match with None, so a previous None is replaced by the first entry, and an empty list
        /// yields the enum's default value. The explicit notification afterwards makes the handler
        /// run even when the choice did not change, so enable states and ranges match the new list.
        /// </summary>
        private void FileCompressionMethods()
        {
            if (FileCompressionMonoMethodIsEnabled)
            {
                // Saved before the refill, because the list binding may change the selected method
                // while the list is replaced.
                var fileCompressionMethodOld = FileCompressionMonoMethod;
                FileCompressionMonoMethods.ClearAndAdd(_fileFormatOutputPresetController.FileCompressionMethods(ImageDataFormat, LantavoColorDepths.Mono));
                if (FileCompressionMonoMethods.FirstOrDefault(x => x == fileCompressionMethodOld) != LantavoFileCompressionMethod.None)
                {
                    FileCompressionMonoMethod = fileCompressionMethodOld;
                }
                else
                {
                    FileCompressionMonoMethod = FileCompressionMonoMethods.FirstOrDefault();
                }

                OnPropertyChanged(nameof(FileCompressionMonoMethod));
            }

            if (FileCompressionGrayMethodIsEnabled)
            {
                var fileCompressionMethodOld = FileCompressionGrayMethod;
                FileCompressionGrayMethods.ClearAndAdd(_fileFormatOutputPresetController.FileCompressionMethods(ImageDataFormat, LantavoColorDepths.Gray));
                if (FileCompressionGrayMethods.FirstOrDefault(x => x == fileCompressionMethodOld) != LantavoFileCompressionMethod.None)
                {
                    FileCompressionGrayMethod = fileCompressionMethodOld;
                }
                else
                {
                    FileCompressionGrayMethod = FileCompressionGrayMethods.FirstOrDefault();
                }

                OnPropertyChanged(nameof(FileCompressionGrayMethod));
            }

            if (FileCompressionColorMethodIsEnabled)
            {
                var fileCompressionMethodOld = FileCompressionColorMethod;
                FileCompressionColorMethods.ClearAndAdd(_fileFormatOutputPresetController.FileCompressionMethods(ImageDataFormat, LantavoColorDepths.Color));
                // Cleared straight in the backing field without a notification, so the assignment
                // below compares against this cleared value instead of the old one.
                _fileCompressionColorMethod = LantavoFileCompressionMethod.None;
                if (FileCompressionColorMethods.FirstOrDefault(x => x == fileCompressionMethodOld) != LantavoFileCompressionMethod.None)
                {
                    FileCompressionColorMethod = fileCompressionMethodOld;
                }
                else
                {
                    FileCompressionColorMethod = FileCompressionColorMethods.FirstOrDefault();
                }

                OnPropertyChanged(nameof(FileCompressionColorMethod));
            }
        }

        /// <summary>
        /// Clamps the value of one depth into its current range, only while that value is enabled;
        /// a disabled value keeps whatever it held.
        /// </summary>
        private void AdjustCompressionValues(LantavoColorDepths fileImageColor)
        {
            switch (fileImageColor)
            {
                case LantavoColorDepths.Mono:
                    if (FileCompressionMonoValueIsEnabled)
                    {
                        FileCompressionMonoValue = AdjustValue(FileCompressionMonoValue, FileCompressionMonoValueMinimum, FileCompressionMonoValueMaximum);
                    }

                    break;
                case LantavoColorDepths.Gray:
                    if (FileCompressionGrayValueIsEnabled)
                    {
                        FileCompressionGrayValue = AdjustValue(FileCompressionGrayValue, FileCompressionGrayValueMinimum, FileCompressionGrayValueMaximum);
                    }

                    break;
                case LantavoColorDepths.Color:
                    if (FileCompressionColorValueIsEnabled)
                    {
                        FileCompressionColorValue = AdjustValue(FileCompressionColorValue, FileCompressionColorValueMinimum, FileCompressionColorValueMaximum);
                    }

                    break;
            }
        }

        /// <summary>
        /// Clamps value into the range from minimum to maximum. Example: 120 with 0 and 100 gives
        /// Max(120, 0) = 120, then Min(120, 100) = 100, and -5 gives 0. If minimum exceeds maximum,
        /// maximum wins: 7 with 10 and 5 gives 10, then 5.
        /// </summary>
        private static int AdjustValue(int value, int minimum, int maximum)
        {
            return Math.Min(Math.Max(value, minimum), maximum);
        }
    }
}
