/*
 * Keeps a panel (tiling) settings editor in step with the selected job areas and writes the user's
 * edits back to them. From the selection it computes a unitary panel setting, the overlap limits,
 * the maximum panel width and whether paneling is allowed. This work runs off the UI thread, and
 * the results are assigned on the dispatcher. Changes to the unitary setting flow back: a new
 * width re-clamps the overlap, while mode, overlap or count changes are pushed to every selected
 * area, panels are consolidated and job-change messages are broadcast. Two flags stop the messages
 * this class sends from re-triggering its own message handler, and Cleanup must run to detach the
 * handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Client.XamlTools.ViewModels {
	public abstract class LantavoPanelSettingViewModelBase : LantavoJobSelectedItemsHolderViewModelBase {
		private readonly ILantavoProviders _providers;
		/// <summary>
		/// True while HandleUpdateViewModelJobMessage runs, across its await.
		/// WeakReferenceMessenger delivers synchronously, so the HorizontalPanelModification
		/// message the handler sends comes straight back to this instance and is dropped here.
		/// </summary>
		private bool _handlingUpdateViewModelJobMessage;
		/// <summary>
		/// True while UpdatePanelAndPlacementSettingModel pushes the model and sends its two
		/// messages, so those messages are not handled again by this instance.
		/// </summary>
		private bool _updatingPanelAndPlacementSettings;
		#region PanelWidthIsEnabled
		private bool _panelWidthIsEnabled;
		public bool PanelWidthIsEnabled {
			get { return _panelWidthIsEnabled; }
			set {
				if(_panelWidthIsEnabled != value) {
					_panelWidthIsEnabled = value;
					OnPropertyChanged(PanelWidthIsEnabledPropertyName);
				}
			}
		}
		public const string PanelWidthIsEnabledPropertyName = "PanelWidthIsEnabled";
		#endregion
		#region PanelCountIsEnabled
		private bool _panelCountIsEnabled;
		public bool PanelCountIsEnabled {
			get { return _panelCountIsEnabled; }
			set {
				if(_panelCountIsEnabled != value) {
					_panelCountIsEnabled = value;
					OnPropertyChanged(PanelCountIsEnabledPropertyName);
				}
			}
		}
		public const string PanelCountIsEnabledPropertyName = "PanelCountIsEnabled";
		#endregion

		#region OverlapIsEnabled
		private bool _panelOverlapIsEnabled;
		public bool OverlapIsEnabled {
			get {
				return _panelOverlapIsEnabled;
			}
			set {
				if(_panelOverlapIsEnabled != value) {
					_panelOverlapIsEnabled = value;
					OnPropertyChanged(PanelOverlapIsEnabledPropertyName);
				}
			}
		}
		public const string PanelOverlapIsEnabledPropertyName = "OverlapIsEnabled";
		#endregion
		#region MaximumPanelWidth
		private double _maximumPanelWidth;
		public double MaximumPanelWidth {
			get { return _maximumPanelWidth; }
			private set {
				if(_maximumPanelWidth != value) {
					_maximumPanelWidth = value;
					OnPropertyChanged(MaximumPanelWidthPropertyName);
				}
			}
		}
		public const string MaximumPanelWidthPropertyName = "MaximumPanelWidth";
		#endregion
		#region MinimumPanelWidth
		/// <summary>
		/// Fixed at 100.0 by the constructor. This_PropertyChanged only clamps the panel width when
		/// MaximumPanelWidth exceeds this same value.
		/// </summary>
		public double MinimumPanelWidth { get; }
		#endregion

		#region MaximumOverlap
		private double _maximumOverlap;
		public double MaximumOverlap {
			get { return _maximumOverlap; }
			private set {
				if(_maximumOverlap != value) {
					_maximumOverlap = value;
					OnPropertyChanged(MaximumOverlapPropertyName);
				}
			}
		}
		public const string MaximumOverlapPropertyName = "MaximumOverlap";
		#endregion

		#region MinimumOverlap
		private double _minimumOverlap;
		public double MinimumOverlap {
			get { return _minimumOverlap; }
			private set {
				if(_minimumOverlap != value) {
					_minimumOverlap = value;
					OnPropertyChanged(MinimumOverlapPropertyName);
				}
			}
		}
		public const string MinimumOverlapPropertyName = "MinimumOverlap";
		#endregion
		#region UnitaryPanelSetting
		private LantavoUnitaryPanelSetting _unitaryPanelSetting;
		public LantavoUnitaryPanelSetting UnitaryPanelSetting {
			get { return _unitaryPanelSetting; }
			// Compared by reference, so assigning a new object with equal values still rewires the
			// handler and notifies. Only the current setting object stays subscribed to
			// UnitaryPanelSetting_PropertyChanged.
			private set {
				if(!ReferenceEquals(_unitaryPanelSetting, value)) {
					if(_unitaryPanelSetting != null) {
						_unitaryPanelSetting.PropertyChanged -= UnitaryPanelSetting_PropertyChanged;
					}
					_unitaryPanelSetting = value;
					if(_unitaryPanelSetting != null) {
						_unitaryPanelSetting.PropertyChanged += UnitaryPanelSetting_PropertyChanged;
					}
					OnPropertyChanged(UnitaryPanelSettingPropertyName);
				}
			}
		}
		public static readonly string UnitaryPanelSettingPropertyName = "UnitaryPanelSetting";
		#endregion

		#region AllowPaneling
		private bool _allowPaneling;
		public bool AllowPaneling {
			get { return _allowPaneling; }
			private set {
				if(_allowPaneling != value) {
					_allowPaneling = value;
					OnPropertyChanged(AllowPanelingPropertyName);
				}
			}
		}
		public static readonly string AllowPanelingPropertyName = "AllowPaneling";
		#endregion

		/// <summary>
		/// Hooks three inputs: selection changes, this object's own property changes and job-change
		/// messages. Cleanup removes all three.
		/// </summary>
		protected LantavoPanelSettingViewModelBase(ILantavoProviders providers) : base(providers) {
			_providers  = providers;

			MinimumPanelWidth = 100.0;

			SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
			this.PropertyChanged += This_PropertyChanged;
			WeakReferenceMessenger.Default.Register<LantavoUpdateViewModelJobMessageObject>(this, (r,m)=> {
				HandleUpdateViewModelJobMessage(m);
			});
		}

		/// <summary>
		/// Is async void, so every exception is caught and traced here. The first switch handles
		/// categories that change panel geometry. The second switch handles the categories on which
		/// the paneling permission depends.
		/// </summary>
		private async void HandleUpdateViewModelJobMessage(LantavoUpdateViewModelJobMessageObject obj) {
			try {
				if (_handlingUpdateViewModelJobMessage || _updatingPanelAndPlacementSettings) {
					return;
				}
				_handlingUpdateViewModelJobMessage = true;

				switch(obj.UpdateCategory) {
					case LantavoJobChangeCategory.HorizontalOrVerticalModification:
					case LantavoJobChangeCategory.MediaSelection:
					case LantavoJobChangeCategory.PageOrderAdd:
					case LantavoJobChangeCategory.PageOrderRemove:
					case LantavoJobChangeCategory.JobPanelAddedDeleted: {
						// When UnitaryPanelSetting is null, the comparison is null != None, which
						// is true, so panels are consolidated in that case as well.
						if(UnitaryPanelSetting?.HorizontalPanelMode != LantavoPanelMode.None) {
							await LantavoDispatcherHelper.RunNormalPriorityAsync(ConsolidateJobPanels).ConfigureAwait(false);

						}
						// Runs on a pool thread after ConfigureAwait(false). This is acceptable
						// because UpdatePanelProperties marshals its own assignments to the
						// dispatcher.
						UpdatePanelProperties();
						WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.HorizontalPanelModification));
						break;
					}
				}
				switch(obj.UpdateCategory) {
					case LantavoJobChangeCategory.MediaSelection:
					case LantavoJobChangeCategory.PageOrderAdd:
					case LantavoJobChangeCategory.PageOrderRemove: {
						// Recomputed on the thread pool and passed to WaitNot rather than awaited,
						// so the flag below is cleared without waiting for it.
						Task.Run(UpdateAllowPaneling).WaitNot("UpdateAllowPaneling");
						break;
					}
				}
				_handlingUpdateViewModelJobMessage = false;
			} catch(Exception ex)  {
				_handlingUpdateViewModelJobMessage = false;
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Only a change of SelectedItems triggers a refresh. The calculation runs on the thread
		/// pool.
		/// </summary>
		private void SelectedItemsHolder2_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if(e.PropertyName == LantavoJobSelectedItemsHolder2.SelectedItemsPropertyName) {
				Task.Run(UpdatePanelProperties);
			}
		}

		private async void UnitaryPanelSetting_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			try {
				switch(e.PropertyName) {
					// A new panel width changes the overlap limits, which are half the width on
					// each side.
					case "PanelWidth": {
						await UpdateMinMaxOverlap().ConfigureAwait(false);
						break;
					}
					case "HorizontalPanelMode":
					case "HorizontalOverlap":
					case "HorizontalCount": {
						await UpdatePanelAndPlacementSettingModel().ConfigureAwait(false);
						break;
					}
				}
			} catch(Exception ex) {
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Reacts to this object's own limit changes by clamping the selection's stored settings. A
		/// fresh setting is calculated from the areas rather than reusing UnitaryPanelSetting.
		/// </summary>
		private void This_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			try {
				LantavoUnitaryPanelSetting panelSetting = null;
				switch(e.PropertyName) {
					case MaximumPanelWidthPropertyName: {
						if(MaximumPanelWidth > 100.0) {
							 panelSetting = LantavoJobItemHelperStatic.CalculateUnitaryPanelSetting(SelectedItemsHolder2.SelectedJobAreas);
							// A PanelWidth of -1 takes the maximum directly. Otherwise the smaller
							// of the two is used: for example, a PanelWidth of 1500 with a maximum
							// of 1200 gives 1200.
							double tmp= panelSetting.PanelWidth != -1 ? Math.Min(panelSetting.PanelWidth, MaximumPanelWidth) : MaximumPanelWidth;
							panelSetting.PanelWidth = tmp;
							LantavoJobItemHelperStatic.PropagatePanelSetting(SelectedItemsHolder2.SelectedJobAreas, panelSetting);
						}
						break;
					}
					case MaximumOverlapPropertyName:
					case MinimumOverlapPropertyName: {
						panelSetting = LantavoJobItemHelperStatic.CalculateUnitaryPanelSetting(SelectedItemsHolder2.SelectedJobAreas);
						if(panelSetting?.HorizontalOverlap!=null) {
							// Clamps the overlap into the range [MinimumOverlap, MaximumOverlap].
							// With limits of ±300, 450 becomes 300 and -500 becomes -300. A null
							// overlap stays null.
							panelSetting.HorizontalOverlap = Math.Max(Math.Min(MaximumOverlap, panelSetting.HorizontalOverlap.Value), MinimumOverlap);
						} else {
							panelSetting.HorizontalOverlap = null;
						}
						LantavoJobItemHelperStatic.PropagatePanelSetting(SelectedItemsHolder2.SelectedJobAreas, panelSetting);
						break;
					}
				}
			}
			catch(Exception ex) {
				LantavoTracer.TraceException(ex);
			}
		}

		public override void Cleanup() {
			this.PropertyChanged -= This_PropertyChanged;
			WeakReferenceMessenger.Default.Unregister<LantavoUpdateViewModelJobMessageObject>(this);
			SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
			base.Cleanup();
		}

		/// <summary>
		/// Does all the calculation on the calling thread, usually a pool thread, then assigns the
		/// results in one dispatcher batch.
		/// </summary>
		private void UpdatePanelProperties() {
			var jobAreas = SelectedItemsHolder2.SelectedJobAreas;
			var unitaryPanelSetting = LantavoJobItemHelperStatic.CalculateUnitaryPanelSetting(jobAreas);
			var unitaryPlacementSetting = LantavoJobItemHelperStatic.CalculateUnitaryPlacementSettingForUpdate(jobAreas);
			var unitaryFinishing = LantavoJobItemHelperStatic.CalculateUnitaryFinishing(jobAreas, _providers);
			double minMaxOverlap = 0.0;
			if(jobAreas!=null && jobAreas.Count > 0) {
				// The overlap limit is half the widest scaled output rectangle among all panels of
				// the selected areas. For example, panel widths of 800 and 1200 give ±600. An
				// empty or null selection leaves the limits at 0.
				minMaxOverlap = jobAreas.SelectMany(x => x.JobPanels).Max(y => y.ScaledAbsoluteOutputRectangle.Size.Width) / 2.0;
			}
			double maximumPanelWidth = CalculateMaximumPanelWidth2();
			bool allowPaneling = CalculateAllowPaneling(unitaryPlacementSetting, unitaryFinishing);
			LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
				// Must be assigned before CalculateIsEnabled, which reads its panel mode. Setting
				// the overlap limits and MaximumPanelWidth afterwards raises This_PropertyChanged,
				// which re-clamps the stored settings.
				UnitaryPanelSetting = unitaryPanelSetting;
				CalculateIsEnabled();
				MaximumOverlap = minMaxOverlap;
				MinimumOverlap = -minMaxOverlap;
				MaximumPanelWidth = maximumPanelWidth;
				AllowPaneling = allowPaneling;
			});
		}

		/// <summary>
		/// A lighter refresh that recomputes only the AllowPaneling flag.
		/// </summary>
		private void UpdateAllowPaneling() {
			var jobAreas = SelectedItemsHolder2.SelectedJobAreas;
			var unitaryPlacementSetting = LantavoJobItemHelperStatic.CalculateUnitaryPlacementSettingForUpdate(jobAreas);
			var unitaryFinishing = LantavoJobItemHelperStatic.CalculateUnitaryFinishing(jobAreas, _providers);
			var allowPaneling = CalculateAllowPaneling(unitaryPlacementSetting, unitaryFinishing);
			LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
				AllowPaneling = allowPaneling;
			});
		}

		/// <summary>
		/// Returns true only if four conditions all hold: nesting is off on the current job item,
		/// the selection has children, the placement mode is None and folding is not requested.
		/// Missing placement, finishing or folding data gives false.
		/// </summary>
		private bool CalculateAllowPaneling(LantavoUnitaryPlacementSetting unitaryPlacementSetting,LantavoFinishing unitaryFinishing) {
			if(SelectedItemsHolder2 == null || unitaryPlacementSetting == null || unitaryFinishing?.Folding == null) {
				return false;
			}
			var allowPaneling = false;
			var currentJobItem = GetCurrentJobItemFromSelection();
			if(currentJobItem?.PrintSetting != null) {
				allowPaneling = currentJobItem.PrintSetting.NestingMode == LantavoNestMode.NestingOff;
			}
			if(allowPaneling) {
				allowPaneling = SelectedItemsHolder2.HasChildren && unitaryPlacementSetting.PlacementMode == LantavoPlacementMode.None && !unitaryFinishing.Folding.DoFolding;
			}
			return allowPaneling;
		}

		/// <summary>
		/// For example, a panel width of 1000 gives limits of ±500. Assigning the limits also fires
		/// This_PropertyChanged for the stored settings.
		/// </summary>
		private async Task UpdateMinMaxOverlap() {
			var valuesHaveBeenUpdated = false;
			var minMaxOverlap = UnitaryPanelSetting.PanelWidth / 2.0;
			MaximumOverlap = minMaxOverlap;
			MinimumOverlap = -minMaxOverlap;

			// A null overlap fails both lifted comparisons, so it is never clamped here.
			if(UnitaryPanelSetting.HorizontalOverlap < MinimumOverlap || UnitaryPanelSetting.HorizontalOverlap > MaximumOverlap) {
				// The clamped value is written to HorizontalOverlap, which
				// UnitaryPanelSetting_PropertyChanged handles. For that reason the model is only
				// pushed below when no clamp was needed.
				UnitaryPanelSetting.HorizontalOverlap = Math.Max(Math.Min(UnitaryPanelSetting.HorizontalOverlap.Value, MaximumOverlap), MinimumOverlap);
				valuesHaveBeenUpdated = true;
			}
			if(!valuesHaveBeenUpdated) {
				await UpdatePanelAndPlacementSettingModel().ConfigureAwait(false);
			}
		}

		private async Task UpdatePanelAndPlacementSettingModel() {
			// With any panel mode set, the placement offsets of every selected area are reset to
			// zero.
			if(UnitaryPanelSetting.HorizontalPanelMode != LantavoPanelMode.None) {
				foreach(var jobArea in SelectedItemsHolder2.SelectedJobAreas) {
					jobArea.PlacementSetting.Offset.Horizontal = 0.0;
					jobArea.PlacementSetting.Offset.Vertical = 0.0;
				}
			}
			if(UnitaryPanelSetting.HorizontalOverlap != null) {
				var overlap = Math.Max(Math.Min(UnitaryPanelSetting.HorizontalOverlap.Value, MaximumOverlap), MinimumOverlap);
				// An out-of-range overlap is first corrected and the method returns. The
				// HorizontalOverlap change then re-enters this method through the handler with a
				// valid value.
				if(overlap != UnitaryPanelSetting.HorizontalOverlap) {
					UnitaryPanelSetting.HorizontalOverlap = overlap;
					return;
				}
			}
			
			// Applies the setting on the thread pool: propagate it, recompute the scaling
			// placement, consolidate the panels, refresh the enabled flags, then notify. The
			// finally block clears the guard flag even if a step throws.
			await Task.Run(() => {
				try {
					_updatingPanelAndPlacementSettings = true;
					var jobAreas = SelectedItemsHolder2.SelectedJobAreas;
					LantavoJobItemHelperStatic.PropagatePanelSetting(jobAreas, UnitaryPanelSetting);
					LantavoJobItemHelperStatic.CalculateEffectiveScalingPlacement(jobAreas, true);
					ConsolidateJobPanels();
					CalculateIsEnabled();
					WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.HorizontalPanelModification));
					WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.JobPanelModification));
				} finally {
					_updatingPanelAndPlacementSettings = false;
				}
			}).ConfigureAwait(true);
		}

		/// <summary>
		/// Decides which inputs are editable for each panel mode, and each one is also gated by
		/// IsEditable. TileHorizontal enables count and overlap, OrizontalPanelWidthAuto enables
		/// width and overlap, and the repeat modes enable overlap only. Any other mode, None
		/// included, disables all three.
		/// </summary>
		private void CalculateIsEnabled() {
			var isEditable = SelectedItemsHolder2.IsEditable;
			switch(UnitaryPanelSetting.HorizontalPanelMode) {
				case LantavoPanelMode.TileHorizontal: {
					PanelCountIsEnabled = isEditable;
					PanelWidthIsEnabled = false;
					OverlapIsEnabled = isEditable;
					break;
				}
				case LantavoPanelMode.OrizontalPanelWidthAuto: {
					PanelCountIsEnabled = false;
					PanelWidthIsEnabled = isEditable;
					OverlapIsEnabled = isEditable;
					break;
				}
				case LantavoPanelMode.RepeatRows:
				case LantavoPanelMode.RepeatColumns: {
					PanelCountIsEnabled = false;
					PanelWidthIsEnabled = false;
					OverlapIsEnabled = isEditable;
					break;
				}
				default: {
					PanelCountIsEnabled = false;
					PanelWidthIsEnabled = false;
					OverlapIsEnabled = false;
					break;
				}
			}
		}

		/// <summary>
		/// Returns the smallest width over the selected pages, starting from double.MaxValue. With
		/// no unitary target, the result stays double.MaxValue. For example, pages allowing 1600
		/// and 1370 give 1370.
		/// </summary>
		private double CalculateMaximumPanelWidth2() {
			var feederWidth = double.MaxValue;
			var firstTargetId = LantavoJobItemHelperStatic.CalculateUnitaryTargetId(SelectedItemsHolder2?.SelectedJobAreas);
			if(firstTargetId != null) {
				foreach(var jobPage in SelectedItemsHolder2.SelectedJobPages) {
					var unitaryFeederMediaSizeId = jobPage.JobAreas.CalculateUnitaryFeederMediaSizeId();
					// A value of -1 from CalculateUnitaryFeederMediaSizeId falls back to the
					// installed printer's MaximumSize.X. Any other target type forces the result
					// to 0 and ends the loop.
					if(unitaryFeederMediaSizeId == -1) {
						// Select the Maximum available with that target
						// Real media size
						var installedPrinter = _providers?.TargetProvider?.GetTargetById(firstTargetId.Value) as LantavoInstalledPrinter;
						if(installedPrinter != null) {
							feederWidth = Math.Min(feederWidth, installedPrinter.MaximumSize.X);
							continue;
						} else {
							LantavoTracer.TraceInfo("Unknown target type. Maximum print size for this target will be set to 0.");
							feederWidth = 0.0;
							break;
						}
					}
					var unitaryMediaInfoId = jobPage.JobAreas.CalculateUnitaryMediaInfoSubset(jobPage.Providers.MediaInfoSubsetProvider)?.Identifier;
					var unitaryFeederType = jobPage.JobAreas.CalculateUnitaryFeederType();
					var doCropOnPrinterMargins = jobPage.JobAreas.CalculateUnitaryPlacementSettingForUpdate().DoCropOnPrinterMargins;
					var size = _providers?.TargetProvider?.GetMaximumSize(firstTargetId.Value, unitaryMediaInfoId, unitaryFeederMediaSizeId, unitaryFeederType, doCropOnPrinterMargins);
					// A null size from the provider counts as 0, which makes the overall result 0.
					feederWidth = Math.Min(feederWidth, size?.Width ?? 0.0);
				}
			}
			return feederWidth;
		}

		private void ConsolidateJobPanels() {
			if(SelectedItemsHolder2?.SelectedItems != null) {
				// Only job pages are consolidated. OfType skips other selected item types.
				foreach(var jobPage in SelectedItemsHolder2.SelectedItems.OfType<LantavoJobPage>()) {
					LantavoJobItemHelperStatic.ConsolidateJobPanels(jobPage, null, true);
				}
			}
		}
	}	
}
