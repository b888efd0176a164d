/*
 * Presents the settings of a PostScript-style preset (transparency, minimum feature size and line
 * width, interpolation, screen frequency, dither resolution and mode, annotations) as
 * change-notifying properties for editing. Values are loaded from a preset's Setting, or set to
 * defaults when there is no preset, and written back into the preset's existing Setting on save.
 * The view model listens to its own PropertyChanged event, so an edit to any property other than
 * CurrentPsSetting calls TriggerSettingUpdate. DoUpdateCurrentSetting builds a new
 * LantavoPsSetting from the current values and publishes it as CurrentPsSetting. Cleanup removes
 * the self-subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.AttributeHelper;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.LantavoMessageBoxes;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
	[LantavoFeaturePart("PresetAdmin", "PresetSetup")]
	public class LantavoPsPresetAdministrationViewModel
		: LantavoGenericPreviewAwarePresetAdministrationViewModel<LantavoPsPreset>
	{
		#region Properties

		#region ApplyTransparency

		/// <summary>
		/// Each of these name constants is passed to OnPropertyChanged, and This_PropertyChanged
		/// compares against CurrentPsSettingPropertyName to tell which notifications must not start
		/// another update.
		/// </summary>
		public const string ApplyTransparencyPropertyName = "ApplyTransparency";

		private bool _applyTransparency;

		public bool ApplyTransparency
		{
			get
			{
				return _applyTransparency;
			}

			set
			{
				// The guard means assigning the current value raises no notification, so it
				// triggers no setting update.
				if (_applyTransparency != value)
				{
					_applyTransparency = value;
					OnPropertyChanged(ApplyTransparencyPropertyName);
				}
			}
		}

		#endregion ApplyTransparency

		#region MinFeatureSizes

		/// <summary>
		/// Filled once in the constructor with four entries; None is not among them, and
		/// CheckDataOfViewModel rejects None.
		/// </summary>
		public IEnumerable<LantavoPostscriptMinFeatureSize> MinFeatureSizes { get; }

		#endregion MinFeatureSizes

		#region MinFeatureSize

		public const string MinFeatureSizePropertyName = "MinFeatureSize";

		private LantavoPostscriptMinFeatureSize _minFeatureSize;

		public LantavoPostscriptMinFeatureSize MinFeatureSize
		{
			get
			{
				return _minFeatureSize;
			}

			set
			{
				if (_minFeatureSize != value)
				{
					_minFeatureSize = value;
					OnPropertyChanged(MinFeatureSizePropertyName);
				}
			}
		}

		#endregion MinFeatureSize

		#region MinLineWidths

		public IEnumerable<LantavoPostscriptMinLineWidth> MinLineWidths { get; }

		#endregion MinLineWidths

		#region MinLineWidth

		public const string MinLineWidthPropertyName = "MinLineWidth";

		private LantavoPostscriptMinLineWidth _minLineWidth;

		public LantavoPostscriptMinLineWidth MinLineWidth
		{
			get
			{
				return _minLineWidth;
			}

			set
			{
				if (_minLineWidth != value)
				{
					_minLineWidth = value;
					OnPropertyChanged(MinLineWidthPropertyName);
				}
			}
		}

		#endregion MinLineWidth

		#region NoInterpolation

		public const string NoInterpolationPropertyName = "NoInterpolation";

		private bool _noInterpolation;

		public bool NoInterpolation
		{
			get
			{
				return _noInterpolation;
			}

			set
			{
				if (_noInterpolation != value)
				{
					_noInterpolation = value;
					OnPropertyChanged(NoInterpolationPropertyName);
				}
			}
		}

		#endregion NoInterpolation

		#region ScreenFrequency

		public const string ScreenFrequencyPropertyName = "ScreenFrequency";

		private double _screenFrequency;

		public double ScreenFrequency
		{
			get
			{
				return _screenFrequency;
			}

			set
			{
				// Exact comparison: any difference raises a notification, and because NaN != NaN
				// is true, assigning NaN notifies every time.
				if (_screenFrequency != value)
				{
					_screenFrequency = value;
					OnPropertyChanged(ScreenFrequencyPropertyName);
				}
			}
		}

		#endregion ScreenFrequency

		#region DitherPPI

		public const string DitherPPIPropertyName = "DitherPPI";

		private double _ditherPPI;

		public double DitherPPI
		{
			get
			{
				return _ditherPPI;
			}

			set
			{
				if (_ditherPPI != value)
				{
					_ditherPPI = value;
					OnPropertyChanged(DitherPPIPropertyName);
				}
			}
		}

		#endregion DitherPPI

		#region DitherModes

		/// <summary>
		/// Eight fixed choices set in the constructor, starting with NONE.
		/// </summary>
		public IEnumerable<LantavoPostscriptDitherModeEx> DitherModes { get; }

		#endregion DitherModes

		#region DitherMode

		public const string DitherModePropertyName = "DitherMode";

		private LantavoPostscriptDitherModeEx _ditherMode;

		public LantavoPostscriptDitherModeEx DitherMode
		{
			get
			{
				return _ditherMode;
			}

			set
			{
				if (_ditherMode != value)
				{
					_ditherMode = value;
					OnPropertyChanged(DitherModePropertyName);
				}
			}
		}

		#endregion DitherMode

		#region CurrentPsSetting

		public const string CurrentPsSettingPropertyName = "CurrentPsSetting";

		private LantavoPsSetting _currentPsSetting;

		/// <summary>
		/// Has a private setter and is assigned only by DoUpdateCurrentSetting. Its own change
		/// notification is skipped by This_PropertyChanged; otherwise publishing a snapshot would
		/// start yet another rebuild.
		/// </summary>
		public LantavoPsSetting CurrentPsSetting
		{
			get
			{
				return _currentPsSetting;
			}

			private set
			{
				if (_currentPsSetting == value)
				{
					return;
				}
				_currentPsSetting = value;
				OnPropertyChanged(CurrentPsSettingPropertyName);
			}
		}

		#endregion CurrentPsSetting

		#region ShowAnnotations

		public const string ShowAnnotationsPropertyName = "ShowAnnotations";

		private bool _showAnnotations;

		public bool ShowAnnotations
		{
			get
			{
				return _showAnnotations;
			}

			set
			{
				if (_showAnnotations != value)
				{
					_showAnnotations = value;
					OnPropertyChanged(ShowAnnotationsPropertyName);
				}
			}
		}

		#endregion ShowAnnotations

		#region IsEnabled

		/// <summary>
		/// These flags are get-only and always true in this class.
		/// </summary>
		public bool ApplyTransparencyIsEnabled { get; } = true;

		public bool MinFeatureSizeIsEnabled { get; } = true;

		public bool MinLineWidthIsEnabled { get; } = true;

		public bool NoInterpolationIsEnabled { get; } = true;
	
		public bool ScreenFrequencyIsEnabled { get; } = true;
		
		public bool DitherModeIsEnabled { get; } = true;

		#endregion IsEnabled

		#endregion Properties

		#region Constructor, Destructor, Initialization

		/// <summary>
		/// Ninject supplies the four dependencies, which go straight to the base class. The option
		/// lists are filled before subscribing to PropertyChanged.
		/// </summary>
		[Inject]
		public LantavoPsPresetAdministrationViewModel(
			ILantavoListEntryController<LantavoPsPreset> controller,
			ILantavoUserAccountingController userAccountingController,
			ILantavoFeatureManager featureManager,
			ILantavoJobItemsController jobItemsController) :
				base(controller, userAccountingController, featureManager, jobItemsController)
		{
			MinFeatureSizes = new List<LantavoPostscriptMinFeatureSize>()
			{
				LantavoPostscriptMinFeatureSize.Power1,
				LantavoPostscriptMinFeatureSize.Power2,
				LantavoPostscriptMinFeatureSize.Power3,
				LantavoPostscriptMinFeatureSize.Power4
			};
			MinLineWidths = new List<LantavoPostscriptMinLineWidth>()
			{
				LantavoPostscriptMinLineWidth.Power1,
				LantavoPostscriptMinLineWidth.Power2,
				LantavoPostscriptMinLineWidth.Power3,
				LantavoPostscriptMinLineWidth.Power4
			};
			DitherModes = new List<LantavoPostscriptDitherModeEx>()
			{
				LantavoPostscriptDitherModeEx.NONE,
				LantavoPostscriptDitherModeEx.ORDERED_DITHER_FOR_HALFTONE,
				LantavoPostscriptDitherModeEx.BAYER,
				LantavoPostscriptDitherModeEx.IBS,
				LantavoPostscriptDitherModeEx.DITHER_4X4,
				LantavoPostscriptDitherModeEx.DITHER_8X8,
				LantavoPostscriptDitherModeEx.DITHER_16X16,
				LantavoPostscriptDitherModeEx.DITHER_32X32
			};

			// Self-subscription; Cleanup removes it again.
			PropertyChanged += This_PropertyChanged;
		}

		#endregion Constructor, Destructor, Initialization

		private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Exceptions are traced and swallowed, so a failing update does not propagate back
			// into the property setter that raised the event.
			try
			{
				if (e.PropertyName == CurrentPsSettingPropertyName)
				{
					return;
				}
				TriggerSettingUpdate();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Throws ArgumentNullException on null and copies all eight values. It is shared by
		/// DoUpdateCurrentSetting and CopyDataFromViewModelToItem, so the snapshot and the saved
		/// preset receive the same set of fields.
		/// </summary>
		private void CopyDataFromViewModelToPsSetting(LantavoPsSetting psSetting)
		{
			if (psSetting == null)
			{
				throw new ArgumentNullException(nameof(psSetting));
			}

			psSetting.ApplyTransparency = ApplyTransparency;
			psSetting.MinFeatureSize = MinFeatureSize;
			psSetting.MinLineWidth = MinLineWidth;
			psSetting.NoInterpolation = NoInterpolation;
			psSetting.ScreenFrequency = ScreenFrequency;
			psSetting.DitherPPI = DitherPPI;
			psSetting.DitherMode = DitherMode;
			psSetting.ShowAnnotations = ShowAnnotations;
		}

		protected override void DoUpdateCurrentSetting()
		{
			// A fresh object each time, so the previously published CurrentPsSetting is not
			// altered.
			var setting = new LantavoPsSetting();
			CopyDataFromViewModelToPsSetting(setting);
			CurrentPsSetting = setting;
		}

		// check preset configuration

		protected override bool CheckDataOfViewModel()
		{
			// The base check runs first and short-circuits. For example, a ScreenFrequency of 0
			// passes and -1 fails; NaN also fails, because every comparison with NaN is false.
			return
				base.CheckDataOfViewModel() &&
				MinFeatureSize != LantavoPostscriptMinFeatureSize.None &&
				MinLineWidth != LantavoPostscriptMinLineWidth.None &&
				ScreenFrequency >= 0 &&
				DitherMode != default(LantavoPostscriptDitherModeEx);
		}

		// handling of item and view model

		#region Item

		protected override void CopyDataToViewModelFromItem(LantavoPsPreset item)
		{
			// The base copy runs first. Each assignment below that changes a value raises
			// PropertyChanged, so loading one item can trigger up to eight setting updates.
			base.CopyDataToViewModelFromItem(item);
			if (item != null)
			{
				// Expects item.Setting to be non-null; a null Setting makes the first read throw
				// NullReferenceException.
				var setting = item.Setting;
				ApplyTransparency = setting.ApplyTransparency;
				MinFeatureSize = setting.MinFeatureSize;
				MinLineWidth = setting.MinLineWidth;
				NoInterpolation = setting.NoInterpolation;
				ScreenFrequency = setting.ScreenFrequency;
				DitherPPI = setting.DitherPPI;
				DitherMode = setting.DitherMode;
				ShowAnnotations = setting.ShowAnnotations;
			}
			else
			{
				// Defaults used when there is no item. A ScreenFrequency of 90.0 meets the >= 0
				// rule, Power1 is used for both sizes, DitherPPI is 150.0, and interpolation is
				// off while annotations are on.
				ApplyTransparency = false;
				MinFeatureSize = LantavoPostscriptMinFeatureSize.Power1;
				MinLineWidth = LantavoPostscriptMinLineWidth.Power1;
				NoInterpolation = true;
				ScreenFrequency = 90.0;
				DitherPPI = 150.0;
				DitherMode = LantavoPostscriptDitherModeEx.NONE;
				ShowAnnotations = true;
			}
		}

		protected override void CopyDataFromViewModelToItem(LantavoPsPreset item)
		{
			base.CopyDataFromViewModelToItem(item);
			// The item must be non-null. Its existing Setting object is modified in place rather
			// than replaced, and DisplayName comes from PresetName.
			var setting = item.Setting;
			item.DisplayName = PresetName;
			CopyDataFromViewModelToPsSetting(setting);
		}

		#endregion Item

		public override void Cleanup()
		{
			// Unsubscribes before the base cleanup, so later property changes no longer trigger
			// setting updates.
			PropertyChanged -= This_PropertyChanged;
			base.Cleanup();
		}
	}
}
