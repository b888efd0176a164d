/*
 * Represents one print mode of one media as a bindable row with check, print, processing, default
 * and calibration flags. The constructor stores the media, print mode and colorant identifiers,
 * subscribes to its own PropertyChanged and then fills the display name, date, default and
 * calibration state from the print mode's active version. Setting ProfileFilename recomputes
 * IsProcessed through that subscription until Reset removes it. MediaPrintModeId combines the
 * stored identifiers with the active version's id on each read.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools
{
    public class LantavoProfilingWizardPrintModeContainer : INotifyPropertyChanged
    {
        public LantavoMediaIdentifier MediaId { get; private set; }
        public LantavoColorantTypes ColorantTypes { get; private set; }
        public LantavoPrintMode PrintMode { get; private set; }


        private string _displayString;
        /// <summary>
        /// Every setter skips the event when the value is unchanged, so assigning the same value
        /// again triggers no listeners.
        /// </summary>
        public string DisplayString { get { return _displayString; } set { if (_displayString != value) { _displayString = value; OnPropertyChanged(); } } }
        private DateTime _date;
        public DateTime Date { get { return _date; } set { if (_date != value) { _date = value; OnPropertyChanged(); } } }
        private string _usedBy;
        public string UsedBy { get { return _usedBy; } set { if (_usedBy != value) { _usedBy = value; OnPropertyChanged(); } } }

        private bool _isChecked;
        public bool IsChecked { get { return _isChecked; } set { if (_isChecked != value) { _isChecked = value; OnPropertyChanged(); } } }
        private bool _isPrinted;
        public bool IsPrinted { get { return _isPrinted; } set { if (_isPrinted != value) { _isPrinted = value; OnPropertyChanged(); } } }
        private bool _isProcessed;
        public bool IsProcessed { get { return _isProcessed; } set { if (_isProcessed != value) { _isProcessed = value; OnPropertyChanged(); } } }
        private bool _isDefault;
        public bool IsDefault { get { return _isDefault; } set { if (_isDefault != value) { _isDefault = value; OnPropertyChanged(); } } }
        private bool _isCalibrated;
        public bool IsCalibrated { get { return _isCalibrated; } set { if (_isCalibrated != value) { _isCalibrated = value; OnPropertyChanged(); } } }

        private string _profileFilename;
        public string ProfileFilename { get { return _profileFilename; } set { if (_profileFilename != value) { _profileFilename = value; OnPropertyChanged(); } } }
        private bool _singleStateDependentOperationPossible;
        /// <summary>
        /// Only code in the same assembly can change this flag; bindings see it as read-only.
        /// </summary>
        public bool SingleStateDependentOperationPossible { get { return _singleStateDependentOperationPossible; } internal set { if (_singleStateDependentOperationPossible != value) { _singleStateDependentOperationPossible = value; OnPropertyChanged(); } } }

        /// <summary>
        /// Built anew on every read, so it reflects whichever version is active at that moment;
        /// PrintMode must not be null here.
        /// </summary>
        public LantavoMediaPrintModeIdentifier MediaPrintModeId
        {
            get
            {
                return new LantavoMediaPrintModeIdentifier
                {
                    MediaGroupId = MediaId.MediaGroupId,
                    MediaId = MediaId.MediaId,
                    MediaVersionId = MediaId.MediaVersionId,
                    ColorantType = ColorantTypes,
                    PrintModeId = PrintMode.Id,
                    PrintModeVersionId = PrintMode.ActivePrintModeVersion().Id
                };
            }
        }


        public LantavoProfilingWizardPrintModeContainer(LantavoMediaIdentifier mediaId, LantavoPrintMode printMode, LantavoColorantTypes colorantTypes)
        {
            MediaId = mediaId;
            ColorantTypes = colorantTypes;
            PrintMode = printMode;
            // Subscribed before Initialize, so the initial assignments already raise events,
            // though only ProfileFilename is acted on.
            PropertyChanged += This_PropertyChanged;
            Initialize();
        }

        #region INotifyPropertyChanged Member

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #region Events

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "ProfileFilename")
                {
                    // True only for a non-blank path to an existing file. Existence is checked at
                    // assignment time and not later, so deleting the file afterwards leaves
                    // IsProcessed true.
                    IsProcessed = !string.IsNullOrWhiteSpace(ProfileFilename) && System.IO.File.Exists(ProfileFilename);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// After this call, ProfileFilename changes no longer update IsProcessed; other listeners
        /// stay subscribed.
        /// </summary>
        public void Reset()
        {
            PropertyChanged -= This_PropertyChanged;
        }

        #endregion
        #region public overrides

        public override string ToString()
        {
            // Returns null when PrintMode was null at construction, since DisplayString is then
            // never set.
            return DisplayString;
        }

        #endregion
        #region private implementation

        private void Initialize()
        {
            // With a null print mode every field keeps its default. With no versions only the
            // display name is set, a warning is traced and the version lookups are skipped.
            if (PrintMode != null)
            {
                DisplayString = PrintMode.DisplayName;
                if (PrintMode.PrintModeVersions.Any())
                {
                    Date = PrintMode.ActivePrintModeVersion().CreationDate;
                    IsDefault = PrintMode.ActivePrintModeVersion().Id == PrintMode.DefaultPrintModeVersion().Id;
                    IsCalibrated = PrintMode.ActivePrintModeVersion().IsCalibrated;
                }
                else
                {
                    LantavoTracer.TraceWarning("PrintMode {0} without any print mode versions", DisplayString);
                }
            }
        }

        #endregion

    }
}
