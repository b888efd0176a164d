/*
 * Edits technical label presets: where the label sits on the page and which fields it prints. The
 * fields are one flags value, LabelFields, with one bool property per flag so each can bind to its
 * own checkbox. Each bool property reads or toggles its bit through LabelFields, whose setter
 * notifies for itself and for every bool property. The class listens to its own PropertyChanged:
 * any change other than CurrentSetting calls TriggerSettingUpdate, and DoUpdateCurrentSetting
 * builds a new LantavoTechnicalLabel from Position and LabelFields. Loading a preset copies its
 * setting into the view model, or applies defaults when there is none, and saving copies the
 * values back.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using CommunityToolkit.Mvvm.ComponentModel;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    [LantavoFeaturePart("PresetAdmin", "PresetSetup")]
    public class LantavoTechnicalLabelPresetAdministrationViewModel
        : LantavoGenericPreviewAwarePresetAdministrationViewModel<LantavoTechnicalLabelPreset>
    {
        public const string CurrentSettingPropertyName = "CurrentSetting";
        /// <summary>
        /// Replaced by a new object on each DoUpdateCurrentSetting, never changed in place.
        /// </summary>
        private LantavoTechnicalLabel _currentSetting = default;
        public LantavoTechnicalLabel CurrentSetting
        {
            get { return _currentSetting; }
            private set
            {
                // Compares references, so a new label with identical values still raises a
                // notification.
                if (!ReferenceEquals(_currentSetting, value))
                {
                    _currentSetting = value;
                    OnPropertyChanged(CurrentSettingPropertyName);
                }
            }
        }
        public const string PositionPropertyName = "Position";
        /// <summary>
        /// BottomRight is also the position applied when no preset item is loaded.
        /// </summary>
        private LantavoLabelPosition _position = LantavoLabelPosition.BottomRight;
        public LantavoLabelPosition Position
        {
            get { return _position; }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    OnPropertyChanged(PositionPropertyName);
                }
            }
        }

        public const string LabelFieldsPropertyName = "LabelFields";
        private LantavoTechnicalLabelFields _labelFields = default(LantavoTechnicalLabelFields);
        public LantavoTechnicalLabelFields LabelFields
        {
            get { return _labelFields; }
            set
            {
                // Every bool property is derived from LabelFields, so all of their names are
                // raised here; a new flag property must add its name too, or its checkbox won't
                // refresh. This_PropertyChanged reacts to every name except CurrentSetting, so one
                // flag change calls TriggerSettingUpdate once for each name raised here.
                if (_labelFields != value)
                {
                    _labelFields = value;
                    OnPropertyChanged(LabelFieldsPropertyName);
                    OnPropertyChanged(LabelFieldsDateTimePropertyName);
                    OnPropertyChanged(LabelFieldsProgramNamePropertyName);
                    OnPropertyChanged(LabelFieldsProgramVersionPropertyName);
                    OnPropertyChanged(LabelFieldsSourceDpiPropertyName);
                    OnPropertyChanged(LabelFieldsOutputDpiPropertyName);
                    OnPropertyChanged(LabelFieldsScannerPropertyName);
                    OnPropertyChanged(LabelFieldsPrinterPropertyName);
                    OnPropertyChanged(LabelFieldsFilterPropertyName);
                    OnPropertyChanged(LabelFieldsColorManagementPropertyName);
                    OnPropertyChanged(LabelFieldsScalePropertyName);
                    OnPropertyChanged(LabelFieldsWorkstationPropertyName);
                    OnPropertyChanged(LabelFieldsJobNumberPropertyName);
                    OnPropertyChanged(LabelFieldsJobOwnerPropertyName);
                    OnPropertyChanged(LabelFieldsJobTitlePropertyName);
                    OnPropertyChanged(LabelFieldsFileNamePropertyName);
                    OnPropertyChanged(LabelFieldsFileSpecificPresetPropertyName);
                    OnPropertyChanged(LabelFieldsAccountingPropertyName);
                    OnPropertyChanged(LabelFieldsPageSetCopyNumberPropertyName);
                }
            }
        }
        public const string LabelFieldsDateTimePropertyName = "LabelFieldsDateTime";
        /// <summary>
        /// Pattern shared by all flag properties. Example: LabelFields = DateTime|Scanner; setting
        /// this to false runs &amp;= ~DateTime, which leaves Scanner. Setting it to true when the
        /// bit is already set leaves LabelFields unchanged, so nothing is raised.
        /// </summary>
        public bool LabelFieldsDateTime
        { 
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.DateTime); }
            set 
            { 
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.DateTime;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.DateTime;
                }
            }
        }

        public const string LabelFieldsProgramNamePropertyName = "LabelFieldsProgramName";
        /// <summary>
        /// Same bit toggle as LabelFieldsDateTime, for the ProgramName flag.
        /// </summary>
        public bool LabelFieldsProgramName
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.ProgramName); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.ProgramName;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.ProgramName;
                }
            }
        }

        public const string LabelFieldsProgramVersionPropertyName = "LabelFieldsProgramVersion";
        public bool LabelFieldsProgramVersion
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.ProgramVersion); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.ProgramVersion;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.ProgramVersion;
                }
            }
        }

        public const string LabelFieldsSourceDpiPropertyName = "LabelFieldsSourceDpi";
        public bool LabelFieldsSourceDpi
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.SourceDpi); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.SourceDpi;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.SourceDpi;
                }
            }
        }

        public const string LabelFieldsOutputDpiPropertyName = "LabelFieldsOutputDpi";
        public bool LabelFieldsOutputDpi
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.OutputDpi); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.OutputDpi;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.OutputDpi;
                }
            }
        }

        public const string LabelFieldsScannerPropertyName = "LabelFieldsScanner";
        public bool LabelFieldsScanner
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.Scanner); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.Scanner;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.Scanner;
                }
            }
        }

        public const string LabelFieldsPrinterPropertyName = "LabelFieldsPrinter";
        /// <summary>
        /// Same bit toggle, for the Printer flag; every flag property writes through LabelFields
        /// rather than a field of its own.
        /// </summary>
        public bool LabelFieldsPrinter
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.Printer); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.Printer;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.Printer;
                }
            }
        }

        public const string LabelFieldsFilterPropertyName = "LabelFieldsFilter";
        public bool LabelFieldsFilter
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.Filter); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.Filter;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.Filter;
                }
            }
        }

        public const string LabelFieldsColorManagementPropertyName = "LabelFieldsColorManagement";
        public bool LabelFieldsColorManagement
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.ColorManagement); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.ColorManagement;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.ColorManagement;
                }
            }
        }

        public const string LabelFieldsScalePropertyName = "LabelFieldsScale";
        public bool LabelFieldsScale
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.Scale); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.Scale;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.Scale;
                }
            }
        }

        public const string LabelFieldsWorkstationPropertyName = "LabelFieldsWorkstation";
        public bool LabelFieldsWorkstation
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.Workstation); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.Workstation;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.Workstation;
                }
            }
        }

        /// <summary>
        /// Same bit toggle, for the JobNumber flag.
        /// </summary>
        public const string LabelFieldsJobNumberPropertyName = "LabelFieldsJobNumber";
        public bool LabelFieldsJobNumber
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.JobNumber); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.JobNumber;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.JobNumber;
                }
            }
        }

        public const string LabelFieldsJobOwnerPropertyName = "LabelFieldsJobOwner";
        public bool LabelFieldsJobOwner
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.JobOwner); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.JobOwner;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.JobOwner;
                }
            }
        }

        public const string LabelFieldsJobTitlePropertyName = "LabelFieldsJobTitle";
        public bool LabelFieldsJobTitle
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.JobTitle); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.JobTitle;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.JobTitle;
                }
            }
        }

        public const string LabelFieldsFileSpecificPresetPropertyName = "LabelFieldsFileSpecificPreset";
        public bool LabelFieldsFileSpecificPreset
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.FileSpecificPreset); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.FileSpecificPreset;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.FileSpecificPreset;
                }
            }
        }

        public const string LabelFieldsAccountingPropertyName = "LabelFieldsAccounting";
        /// <summary>
        /// Same bit toggle, for the Accounting flag.
        /// </summary>
        public bool LabelFieldsAccounting
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.Accounting); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.Accounting;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.Accounting;
                }
            }
        }

        public const string LabelFieldsPageSetCopyNumberPropertyName = "LabelFieldsPageSetCopyNumber";
        public bool LabelFieldsPageSetCopyNumber
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.PageSetCopyNumber); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.PageSetCopyNumber;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.PageSetCopyNumber;
                }
            }
        }

        public const string LabelFieldsFileNamePropertyName = "LabelFieldsFileName";
        /// <summary>
        /// Same bit toggle, for the FileName flag. It is declared last, but its name is raised in
        /// the LabelFields setter between JobTitle and FileSpecificPreset.
        /// </summary>
        public bool LabelFieldsFileName
        {
            get { return LabelFields.HasFlag(LantavoTechnicalLabelFields.FileName); }
            set
            {
                if (value)
                {
                    LabelFields |= LantavoTechnicalLabelFields.FileName;
                }
                else
                {
                    LabelFields &= ~LantavoTechnicalLabelFields.FileName;
                }
            }
        }

        /// <summary>
        /// Selectable positions, in this order. None is not offered, which matches
        /// CheckDataOfViewModel rejecting it.
        /// </summary>
        public IEnumerable<LantavoLabelPosition> Positions { get; } = new List<LantavoLabelPosition>()
        {
            LantavoLabelPosition.TopLeft,
            LantavoLabelPosition.TopCenter,
            LantavoLabelPosition.TopRight,
            LantavoLabelPosition.CenterLeft,
            LantavoLabelPosition.CenterRight,
            LantavoLabelPosition.BottomLeft,
            LantavoLabelPosition.BottomCenter,
            LantavoLabelPosition.BottomRight,
            LantavoLabelPosition.InsideTopLeft,
            LantavoLabelPosition.InsideTopRight,
            LantavoLabelPosition.InsideBottomLeft,
            LantavoLabelPosition.InsideBottomRight,
        };

        /// <summary>
        /// Fixed at true; neither value is ever changed.
        /// </summary>
        public bool PositionIsEnabled { get; } = true;
        public bool LabelFieldsIsEnabled { get; } = true;

        /// <summary>
        /// Ninject uses this constructor for injection; all four dependencies are passed to the
        /// base class.
        /// </summary>
        [Ninject.Inject]
        public LantavoTechnicalLabelPresetAdministrationViewModel(
            ILantavoListEntryController<LantavoTechnicalLabelPreset> controller,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager,
            ILantavoJobItemsController jobItemsController)
            : base(controller, userAccountingController, featureManager, jobItemsController)
        {
            // Self-subscription so edits to Position or the flags refresh the preview setting;
            // Cleanup removes it.
            PropertyChanged += This_PropertyChanged;
        }

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // CurrentSetting is excluded because DoUpdateCurrentSetting sets it; reacting to
                // it would trigger again the update that produced it.
                if (e.PropertyName != CurrentSettingPropertyName)
                {
                    TriggerSettingUpdate();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Copies only Position and LabelFields into the setting; a null setting throws.
        /// </summary>
        private void CopyDataFromViewModelToSetting(LantavoTechnicalLabel setting)
        {
            if (setting is null)
            {
                throw new ArgumentNullException(nameof(setting));
            }

            setting.Position = Position;
            setting.LabelFields = LabelFields;
        }

        protected override void DoUpdateCurrentSetting()
        {
            // A new instance on every call, so CurrentSetting's reference check always sees a
            // change and notifies.
            var setting = new LantavoTechnicalLabel();
            CopyDataFromViewModelToSetting(setting);
            CurrentSetting = setting;
        }

        protected override bool CheckDataOfViewModel()
        {
            // Keeps the base checks and adds one more: a position of None makes the data invalid
            // even if the base check passed.
            bool returnValue = base.CheckDataOfViewModel();
            if (Position == LantavoLabelPosition.None)
            {
                returnValue = false;
            }
            return returnValue;
        }

        protected override void CopyDataToViewModelFromItem(LantavoTechnicalLabelPreset item)
        {
            // The base copy runs first, then the label values, taken from the item's setting or
            // from defaults when the item is null.
            base.CopyDataToViewModelFromItem(item);
            if (item is not null)
            {
                var setting = item.Setting;
                Position = setting.Position;
                LabelFields = setting.LabelFields;
            }
            else
            {
                Position = LantavoLabelPosition.BottomRight;
                // With no item, every one of the 18 label fields is switched on.
                LabelFields = LantavoTechnicalLabelFields.DateTime 
                    |  LantavoTechnicalLabelFields.ProgramName
                    | LantavoTechnicalLabelFields.ProgramVersion
                    | LantavoTechnicalLabelFields.SourceDpi
                    | LantavoTechnicalLabelFields.OutputDpi
                    | LantavoTechnicalLabelFields.Scanner
                    | LantavoTechnicalLabelFields.Printer
                    | LantavoTechnicalLabelFields.Filter
                    | LantavoTechnicalLabelFields.ColorManagement
                    | LantavoTechnicalLabelFields.Scale
                    | LantavoTechnicalLabelFields.Workstation
                    | LantavoTechnicalLabelFields.JobNumber
                    | LantavoTechnicalLabelFields.JobOwner
                    | LantavoTechnicalLabelFields.JobTitle
                    | LantavoTechnicalLabelFields.FileSpecificPreset
                    | LantavoTechnicalLabelFields.Accounting
                    | LantavoTechnicalLabelFields.PageSetCopyNumber
                    | LantavoTechnicalLabelFields.FileName;
            }
        }

        protected override void CopyDataFromViewModelToItem(LantavoTechnicalLabelPreset item)
        {
            // Order: base data, then DisplayName from PresetName, then Position and LabelFields
            // into the item's existing setting object.
            base.CopyDataFromViewModelToItem(item);
            var setting = item.Setting;
            item.DisplayName = PresetName;
            CopyDataFromViewModelToSetting(setting);
        }

        public override void Cleanup()
        {
            // Removes the self-subscription made in the constructor before the base cleanup.
            PropertyChanged -= This_PropertyChanged;
            base.Cleanup();
        }
    }
}
