/*
 * Keeps a ribbon group's list of feeder and media-size choices in step with the host printer and
 * the selected job areas, and writes the user's choice back to those job areas. Printer events
 * (host printer swap, media-size collection changes, loaded-media Id changes) rebuild the choice
 * lists through UpdateFeederInfoList. Selection changes and job messages only re-select an entry
 * through UpdateFeederInfoRelatedProperties. Two flags tell model-driven updates apart from user
 * choices: _updatingFeederInfoRelatedProperties stops write-back to the job, and
 * _isAdjustingIsChecked stops the re-check guard on unchecked items. A user's choice reaches the
 * job areas either through the FeederInfo setter or a checkbox's IsChecked, and then goes out as
 * messenger notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.ServiceObjectModel;
using De.Lantavo.Printer;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
	/// <summary>
	/// The derived view model must call Cleanup to detach the handlers that the constructor
	/// attaches to the selection holder, the target controller, the host printer and the messenger.
	/// </summary>
	public abstract class LantavoRibbonGroupMediaSizeViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
	{
		#region private

		private readonly ILantavoTargetController _targetController;
		/// <summary>
		/// Printer whose media-size events are currently subscribed; only RegisterHostPrinter
		/// changes it, so handlers can be detached from the previous printer.
		/// </summary>
		private LantavoInstalledPrinter _hostPrinter;
		/// <summary>
		/// True only while UpdateFeederInfo rewrites IsChecked on the wrapper items, so that those
		/// unchecks are not reverted by CheckableFeederInfoHelper_PropertyChanged.
		/// </summary>
		private bool _isAdjustingIsChecked;
		private readonly object _lockAdjustingIsChecked;
		/// <summary>
		/// Re-entrancy guard for the FeederInfo setter: while set, further assignments are ignored.
		/// </summary>
		private bool _feederInfoLocked;

		private readonly ILantavoProviders _providers;

		/// <summary>
		/// Entries from Auto and Manual feeders plus the leading Auto entry; source of
		/// RollSizesWrapper.
		/// </summary>
		private readonly LantavoObservableCollection<LantavoRollSizeInfoHelper> _rollFeederInfoList;
		/// <summary>
		/// Entries from the first installed CutSheet feeder; source of CutSheetSizesWrapper.
		/// </summary>
		private readonly LantavoObservableCollection<LantavoRollSizeInfoHelper> _manualFeederInfoList;

		/// <summary>
		/// While true, selecting an entry only updates this view model and does not write feeder
		/// type and size id into the job areas.
		/// </summary>
		private bool _updatingFeederInfoRelatedProperties;
		private LantavoFeederType _unitaryFeederType;
		private LantavoMediaInfoSubset _unitaryMediaInfoSubset;

		#endregion

		#region RollSizesWrapper property

		/// <summary>
		/// Checkable wrappers over _rollFeederInfoList; each wrapper's IsChecked changes go to
		/// CheckableFeederInfoHelper_PropertyChanged.
		/// </summary>
		public LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper> RollSizesWrapper
		{
			get;
		}

		#endregion

		#region CutSheetSizesWrapper property

		public LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper> CutSheetSizesWrapper
		{
			get;
		}

		#endregion

		#region ManualFeederActive property

		private bool _manualFeederActive;

		public const string ManualFeederActivePropertyName = "ManualFeederActive";

		/// <summary>
		/// Set at the end of each list rebuild; true when an installed CutSheet feeder was found.
		/// </summary>
		public bool ManualFeederActive
		{
			get
			{
				return _manualFeederActive;
			}
			private set
			{
				if (value != _manualFeederActive)
				{
					_manualFeederActive = value;
					OnPropertyChanged(ManualFeederActivePropertyName);
				}
			}
		}

		#endregion


		#region AllFeederInfos properyt

		/// <summary>
		/// Roll-feeder entries, followed by cut-sheet entries when ManualFeederActive is true;
		/// every lookup by feeder type and size id searches this list.
		/// </summary>
		public LantavoObservableCollection<LantavoRollSizeInfoHelper> AllFeederInfos
		{
			get;
		}

		#endregion

		#region FeederInfo property

		private LantavoRollSizeInfoHelper _feederInfo;

		public const string FeederInfoPropertyName = "FeederInfo";

		public LantavoRollSizeInfoHelper FeederInfo
		{
			get
			{
				return _feederInfo;
			}
			// Assigning an entry also runs SetFeederInfo, which writes to the job areas unless a
			// model-driven update is running; the lock flag drops any nested assignment made
			// during that call.
			set
			{
				if (!_feederInfoLocked && _feederInfo != value)
				{
					_feederInfoLocked = true;
					_feederInfo = value;
					OnPropertyChanged(FeederInfoPropertyName);
					SetFeederInfo(_feederInfo);
					_feederInfoLocked = false;
				}
			}
		}
		#endregion

		private RelayCommand<LantavoCheckableRollSizeInfoHelper> _setFeederInfoCommand;

		public RelayCommand<LantavoCheckableRollSizeInfoHelper> SetFeederInfoCommand
		{
			get
			{
				// Bound to a checkable item; selects the plain entry it wraps, and a null argument
				// ends in the traced exception.
				return _setFeederInfoCommand ?? (_setFeederInfoCommand = new RelayCommand<LantavoCheckableRollSizeInfoHelper>((value) =>
				{
					try
					{
						FeederInfo = value.RollSizeInfo;
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceException(ex);
					}
				}));
			}
		}


		private RelayCommand<LantavoFeederType> _setFeederTypeCommand;

		public RelayCommand<LantavoFeederType> SetFeederTypeCommand
		{
			get
			{
				// Selects the first entry of the given feeder type, or null when AllFeederInfos
				// has none of that type.
				return _setFeederTypeCommand ?? (_setFeederTypeCommand = new RelayCommand<LantavoFeederType>((value) =>
				{
					try
					{
						FeederInfo = AllFeederInfos.FirstOrDefault(x => x.FeederType == value);
					}
					catch (Exception ex)
					{
						LantavoTracer.TraceException(ex);
					}
				}));
			}
		}


		/// <summary>
		/// Handlers are attached before RegisterHostPrinter, and the printer is registered before
		/// the first UpdateFeederInfoList, because the list rebuild reads _hostPrinter.
		/// </summary>
		protected LantavoRibbonGroupMediaSizeViewModelBase(ILantavoTargetController targetController, ILantavoProviders providers) : base(providers)
		{
			_targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
			_providers = providers ?? throw new ArgumentNullException(nameof(providers));
			_rollFeederInfoList = new LantavoObservableCollection<LantavoRollSizeInfoHelper>();
			_manualFeederInfoList = new LantavoObservableCollection<LantavoRollSizeInfoHelper>();
			// Each source item is wrapped by ConvertFromRollSizeInfo, which attaches the IsChecked
			// handler; CleanRollSizeInfoHelper detaches it again.
			RollSizesWrapper = new LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper>(ConvertFromRollSizeInfo, CleanRollSizeInfoHelper)
			{
				SourceItems = new ReadOnlyObservableCollection<LantavoRollSizeInfoHelper>(_rollFeederInfoList)
			};
			CutSheetSizesWrapper = new LantavoSynchronizedCollectionHolder<LantavoRollSizeInfoHelper, LantavoCheckableRollSizeInfoHelper>(ConvertFromRollSizeInfo, CleanRollSizeInfoHelper)
			{
				SourceItems = new ReadOnlyObservableCollection<LantavoRollSizeInfoHelper>(_manualFeederInfoList)
			};
			AllFeederInfos = new LantavoObservableCollection<LantavoRollSizeInfoHelper>();

			_isAdjustingIsChecked = false;
			_lockAdjustingIsChecked = new object();

			SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
			_targetController.PropertyChanged += TargetController_PropertyChanged;
			RegisterHostPrinter(_targetController.HostPrinter);
			UpdateFeederInfoList();

			// The messenger holds this instance weakly; Cleanup unregisters it explicitly.
			WeakReferenceMessenger.Default.Register<LantavoUpdateViewModelJobMessageObject>(this,
				(r, m) => HandleUpdateViewModelJobMessage(m));
		}

		private void HandleUpdateViewModelJobMessage(LantavoUpdateViewModelJobMessageObject obj)
		{
			try
			{
				// Only these two categories matter here, and they are also the categories this
				// class sends, so its own notifications come back through this handler.
				if (obj.UpdateCategory == LantavoJobChangeCategory.JobPropertiesChanged ||
				    obj.UpdateCategory == LantavoJobChangeCategory.UpdateMediaSize)
				{
					// The re-selection runs later on the dispatcher, so the flag is set and
					// cleared inside that queued action rather than around the queuing call.
					LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
					{
						_updatingFeederInfoRelatedProperties = true;
						UpdateFeederInfoRelatedProperties();
						_updatingFeederInfoRelatedProperties = false;
					});
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void SelectedItemsHolder2_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// A selection change keeps the lists as built and only recomputes which entry
				// matches the newly selected job areas.
				if (e.PropertyName == nameof(SelectedItemsHolder2.SelectedItems))
				{
					_updatingFeederInfoRelatedProperties = true;
					UpdateFeederInfoRelatedProperties();
					_updatingFeederInfoRelatedProperties = false;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void TargetController_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// A different host printer means different feeders and sizes, so subscriptions
				// move first and then the lists are rebuilt.
				if (e.PropertyName == nameof(_targetController.HostPrinter))
				{
					RegisterHostPrinter(_targetController.HostPrinter);
					UpdateFeederInfoList();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void CheckableFeederInfoHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == nameof(LantavoCheckableRollSizeInfoHelper.IsChecked))
				{
					if (sender is LantavoCheckableRollSizeInfoHelper checkableRollSizeInfo)
					{
						// A checked item is a user choice unless a model-driven update is running;
						// it then writes type and size id to the job areas, recalculates scaling
						// placement, notifies, and re-syncs the checkmarks.
						if (checkableRollSizeInfo.IsChecked)
						{
							if (!_updatingFeederInfoRelatedProperties)
							{
								LantavoJobItemHelperStatic.SetUnitaryFeederTypeAndMediaSizeId(SelectedItemsHolder2?.SelectedJobAreas, checkableRollSizeInfo.RollSizeInfo.FeederType,
									checkableRollSizeInfo.RollSizeInfo.FeederMediaSizeId);
								LantavoJobItemHelperStatic.CalculateEffectiveScalingPlacement(SelectedItemsHolder2?.SelectedJobAreas, true);
								WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UpdateMediaSize));
								WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.JobPropertiesChanged));
								UpdateFeederInfo();
							}
						}
						else
						{
							// An item unchecked outside UpdateFeederInfo is checked again, so the
							// user can only change the selection by checking another item; the
							// re-check raises this handler again and takes the checked branch,
							// applying that same entry once more.
							lock (_lockAdjustingIsChecked)
							{
								// Monitor locks are re-entrant, so when UpdateFeederInfo raises
								// this handler on its own thread while holding the lock, this code
								// still enters and finds the flag set.
								if (!_isAdjustingIsChecked)
								{
									checkableRollSizeInfo.IsChecked = true;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void HostPrinterMediaSizes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				UpdateFeederInfoList();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void MediaSize_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// Only a change of the loaded media's Id triggers a rebuild; other property
				// changes of the size are ignored.
				if (e.PropertyName == nameof(LantavoSizeTuple.Id))
				{
					UpdateFeederInfoList();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
		/// <summary>
		/// Refreshes which entry is selected without rebuilding the lists, and also passes the
		/// job's media id to the media-size provider.
		/// </summary>
		private void UpdateFeederInfoRelatedProperties()
		{
			_unitaryMediaInfoSubset = LantavoJobItemHelperStatic.CalculateUnitaryMediaInfoSubset(SelectedItemsHolder2?.SelectedJobAreas, Providers.MediaInfoSubsetProvider);
			if (SelectedItemsHolder2?.SelectedItems != null)
			{
				_unitaryFeederType = LantavoJobItemHelperStatic.CalculateUnitaryFeederType(SelectedItemsHolder2?.SelectedJobAreas);
				_unitaryFeederMediaSizeId = LantavoJobItemHelperStatic.CalculateUnitaryFeederMediaSizeId(SelectedItemsHolder2?.SelectedJobAreas);
			}
			else
			{
				// With no selected items, the type becomes Unknown and the size id -2, so
				// FeederTypeAndMediaSizeEqual can match only an entry with those same values.
				_unitaryFeederType = LantavoFeederType.Unknown;
				_unitaryFeederMediaSizeId = -2;
			}
			TriggerUpdateForMediaSizeProvider();
			UpdateFeederInfo();
		}

		private int _unitaryFeederMediaSizeId = -1;

		/// <summary>
		/// With Mixed selected areas, FeederInfo and the checkmarks stay as they were; otherwise
		/// the single matching entry is selected (null if none) and exactly the wrappers of that
		/// entry are checked.
		/// </summary>
		private void UpdateFeederInfo()
		{
			if (_unitaryFeederType != LantavoFeederType.Mixed)
			{
				// SingleOrDefault throws when two entries match; the callers catch and trace that
				// exception, except UpdateFeederInfoList when it runs from the constructor.
				FeederInfo = AllFeederInfos.SingleOrDefault(x =>
					FeederTypeAndMediaSizeEqual(x.FeederType, x.FeederMediaSizeId, _unitaryFeederType,
						_unitaryFeederMediaSizeId));
				lock (_lockAdjustingIsChecked)
				{
					_isAdjustingIsChecked = true;
					foreach (var item in RollSizesWrapper.Items)
					{
						item.IsChecked = item.RollSizeInfo == FeederInfo;
					}
					foreach (var item in CutSheetSizesWrapper.Items)
					{
						item.IsChecked = item.RollSizeInfo == FeederInfo;
					}
					_isAdjustingIsChecked = false;
				}
			}
		}

		private void TriggerUpdateForMediaSizeProvider()
		{
			if (_providers?.MediaSizeProvider != null)
			{
				// Written as an invariant-culture string, or null when the selected areas have no
				// common media info or identifier.
				_providers.MediaSizeProvider.MediaIdAsString = _unitaryMediaInfoSubset?.Identifier?.MediaId.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Compares the feeder type and, for Auto, CutSheet and Manual, also the size id; for Roll
		/// the size id is ignored. For example, Auto 3 against Auto 4 gives false, and Roll 5
		/// against Roll 7 gives true.
		/// </summary>
		private static bool FeederTypeAndMediaSizeEqual(LantavoFeederType feederTypeOne, int feederMediaSizeIdOne,
			LantavoFeederType feederTypeTwo, int feederMediaSizeIdTwo)
		{
			var result = feederTypeOne == feederTypeTwo;

			// An Auto entry with size id -1 matches Roll with -1 even though the types differ;
			// this is checked before the type result is used.
			if (feederTypeOne == LantavoFeederType.Auto && feederTypeTwo == LantavoFeederType.Roll &&
				 feederMediaSizeIdOne == -1 &&
				 feederMediaSizeIdTwo == -1)
			{
				return true;
			}

			if (feederTypeOne == LantavoFeederType.Auto || feederTypeOne == LantavoFeederType.CutSheet ||
				feederTypeOne == LantavoFeederType.Manual)
			{
				result = result && feederMediaSizeIdOne == feederMediaSizeIdTwo;
			}
			return result;
		}

		private LantavoCheckableRollSizeInfoHelper ConvertFromRollSizeInfo(
			LantavoRollSizeInfoHelper rollSizeInfo)
		{
			var result = new LantavoCheckableRollSizeInfoHelper(rollSizeInfo);
			result.PropertyChanged += CheckableFeederInfoHelper_PropertyChanged;
			return result;
		}

		private void CleanRollSizeInfoHelper(
			LantavoRollSizeInfoHelper rollSizeInfo, LantavoCheckableRollSizeInfoHelper checkableRollSizeInfo)
		{
			checkableRollSizeInfo.PropertyChanged -= CheckableFeederInfoHelper_PropertyChanged;
		}

		/// <summary>
		/// Picks the entry in AllFeederInfos that corresponds to a given entry; the Roll case takes
		/// the first Roll entry whatever its size id, and the Mixed case leaves FeederInfo
		/// unchanged.
		/// </summary>
		private void UpdateFeederInfo(LantavoRollSizeInfoHelper feederInfo)
		{
			if (feederInfo == null)
			{
				FeederInfo = null;
			}
			else
			{
				switch (feederInfo.FeederType)
				{
					case LantavoFeederType.Roll:
						FeederInfo = AllFeederInfos.FirstOrDefault(x => x.FeederType == feederInfo.FeederType);
						break;
					case LantavoFeederType.Auto:
					case LantavoFeederType.CutSheet:
					case LantavoFeederType.Manual:
						FeederInfo = AllFeederInfos.FirstOrDefault(x => x.FeederType == feederInfo.FeederType && x.FeederMediaSizeId == feederInfo.FeederMediaSizeId);
						break;
					case LantavoFeederType.Mixed:
						break;
					case LantavoFeederType.Unknown:
					default:
						FeederInfo = null;
						break;
				}
			}
		}

		/// <summary>
		/// Called from the FeederInfo setter; a null entry leaves the job areas untouched but still
		/// sends UpdateMediaSize.
		/// </summary>
		private void SetFeederInfo(LantavoRollSizeInfoHelper feederInfo)
		{
			if (!_updatingFeederInfoRelatedProperties)
			{
				if (feederInfo != null)
				{
					LantavoJobItemHelperStatic.SetUnitaryFeederTypeAndMediaSizeId(SelectedItemsHolder2?.SelectedJobAreas, feederInfo.FeederType,
						feederInfo.FeederMediaSizeId);
				}
				WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.UpdateMediaSize));
			}
		}

		private void RegisterHostPrinter(LantavoInstalledPrinter newHostPrinter)
		{
			// Re-registering the same printer does nothing, which keeps handlers from being
			// attached twice.
			if (_hostPrinter != newHostPrinter)
			{
				if (_hostPrinter != null)
				{
					_hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged -=
						HostPrinterMediaSizes_CollectionChanged;
					// Handlers are detached from the feeders the old printer lists now; each
					// feeder's loaded media size is subscribed separately.
					foreach (var feeder in _hostPrinter.PrinterStateInfo.Feeders)
					{
						feeder.LoadedMedia.MediaSize.PropertyChanged -= MediaSize_PropertyChanged;
					}
				}
				_hostPrinter = newHostPrinter;
				if (_hostPrinter != null)
				{
					_hostPrinter.PrinterStateInfo.MediaSizes.MediaSizes.CollectionChanged +=
						HostPrinterMediaSizes_CollectionChanged;
					foreach (var feeder in _hostPrinter.PrinterStateInfo.Feeders)
					{
						feeder.LoadedMedia.MediaSize.PropertyChanged += MediaSize_PropertyChanged;
					}
				}
			}
		}

		/// <summary>
		/// Recomputes the selection's common feeder type and size id, rebuilds the lists, then
		/// re-selects the matching entry with write-back to the job suppressed.
		/// </summary>
		private void UpdateFeederInfoList()
		{
			if (SelectedItemsHolder2?.SelectedItems != null)
			{
				_unitaryFeederType = LantavoJobItemHelperStatic.CalculateUnitaryFeederType(SelectedItemsHolder2?.SelectedJobAreas);
				_unitaryFeederMediaSizeId = LantavoJobItemHelperStatic.CalculateUnitaryFeederMediaSizeId(SelectedItemsHolder2?.SelectedJobAreas);
			}
			else
			{
				_unitaryFeederType = LantavoFeederType.Unknown;
				_unitaryFeederMediaSizeId = -2;
			}
			UpdateFeederInfoListInternal();
			var saveFeederInfo = AllFeederInfos.SingleOrDefault(x => FeederTypeAndMediaSizeEqual(x.FeederType, x.FeederMediaSizeId, _unitaryFeederType, _unitaryFeederMediaSizeId));
			// try/finally so that the flag is cleared even when re-selection throws; otherwise
			// later user choices would never reach the job areas.
			_updatingFeederInfoRelatedProperties = true;
			try
			{
				UpdateFeederInfo(saveFeederInfo);
			}
			finally
			{
				_updatingFeederInfoRelatedProperties = false;
			}
		}

		private void UpdateFeederInfoListInternal()
		{
			// Stays null when the selected areas have no common media identifier; availability is
			// then queried with a null media id.
			string jobMediaId = null;
			var isManualFeederActive = false;
			_unitaryMediaInfoSubset = LantavoJobItemHelperStatic.CalculateUnitaryMediaInfoSubset(SelectedItemsHolder2?.SelectedJobAreas, Providers.MediaInfoSubsetProvider);
			if (_unitaryMediaInfoSubset?.Identifier != null)
			{
				jobMediaId = _unitaryMediaInfoSubset.Identifier.MediaId.ToString(CultureInfo.InvariantCulture);
			}
			var list = new List<LantavoRollSizeInfoHelper>();
			var listCutsheet = new List<LantavoRollSizeInfoHelper>();
			// The Auto entry is always first, with or without a printer.
			list.Add(new LantavoRollSizeInfoHelper(LantavoFeederType.Auto, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_Auto")));
			if (_hostPrinter != null)
			{
				// Feeders that are not installed add no entries and do not count toward
				// ManualFeederActive.
				var feeders =
					from x in _hostPrinter.PrinterStateInfo.Feeders
					where x.Installed.Installed
					select x;
				var foundManualFeeder = false;
				var foundAutoFeeder = false;
				foreach (var feeder in feeders)
				{
					IEnumerable<LantavoMillimeterSizePlain> availableSizes = null;
					IEnumerable<LantavoMillimeterSizePlain> possibleSizes = null;
					IEnumerable<LantavoMillimeterSizePlain> possibleSizesManual = null;
					switch (feeder.Type)
					{
						// Only the first installed CutSheet feeder adds sizes, and they go to the
						// cut-sheet list; any CutSheet feeder sets ManualFeederActive.
						case LantavoFeederType.CutSheet:
							if (!isManualFeederActive)
							{
								possibleSizesManual = _hostPrinter.GetPossibleSizes(feeder.Type);
								availableSizes = _hostPrinter.GetAvailableSizes(jobMediaId, feeder.Type);
							}
							isManualFeederActive = true;
							break;
						case LantavoFeederType.Manual:
							// Only the first installed feeder of each Manual and Auto type adds
							// sizes; later ones of that type are skipped.
							if (!foundManualFeeder)
							{
								foundManualFeeder = true;
								availableSizes = _hostPrinter.GetAvailableSizes(jobMediaId, feeder.Type);
								possibleSizes = _hostPrinter.GetPossibleSizes(feeder.Type);
							}
							break;
						case LantavoFeederType.Auto:
							if (!foundAutoFeeder)
							{
								foundAutoFeeder = true;
								availableSizes = _hostPrinter.GetAvailableSizes(jobMediaId, feeder.Type);
								possibleSizes = _hostPrinter.GetPossibleSizes(feeder.Type);
							}
							break;
					}
					if (possibleSizes != null)
					{
						// Every possible size becomes an entry, marked available only when its Id
						// also appears among the sizes available for the job's media id.
						foreach (var possibleSize in possibleSizes)
						{
							var available =
								availableSizes?.FirstOrDefault(x => x.Id == possibleSize.Id) != null;
							list.Add(new LantavoRollSizeInfoHelper(feeder.Type, possibleSize.Id,
								available, possibleSize.Width, possibleSize.Height,
								possibleSize.DisplayName));
						}
					}
					if (possibleSizesManual != null)
					{
						foreach (var possibleSize in possibleSizesManual)
						{
							var available =
								availableSizes?.FirstOrDefault(x => x.Id == possibleSize.Id) != null;
							listCutsheet.Add(new LantavoRollSizeInfoHelper(feeder.Type, possibleSize.Id,
								available, possibleSize.Width, possibleSize.Height,
								possibleSize.DisplayName));
						}
					}
				}
				// The new lists are merged into the observed collections; the callback copies the
				// new content into the item that is kept.
				_rollFeederInfoList.UpdateSortedFrom(list,
				(x, y) =>
				{
					x.CopyContentFrom(y);
				});
				_manualFeederInfoList.UpdateSortedFrom(listCutsheet, (x, y) =>
				{
					x.CopyContentFrom(y);
				});
			}
			else
			{
				// Without a printer, only the Auto entry remains and the cut-sheet list is
				// emptied.
				_rollFeederInfoList.Clear();
				_manualFeederInfoList.Clear();
				_rollFeederInfoList.Add(
					new LantavoRollSizeInfoHelper(LantavoFeederType.Auto, LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_Auto")));
			}
			if (isManualFeederActive)
			{
				// ToList takes a snapshot of the roll entries before the cut-sheet entries are
				// appended.
				var all = _rollFeederInfoList.ToList().Concat(_manualFeederInfoList);
				AllFeederInfos.UpdateSortedFrom(all, (x, y) =>
				{
					x.FeederMediaSizeDisplayName = y.FeederMediaSizeDisplayName;
				});
			}
			else
			{
				AllFeederInfos.UpdateSortedFrom(_rollFeederInfoList, (x, y) =>
				{
					x.FeederMediaSizeDisplayName = y.FeederMediaSizeDisplayName;
				});
			}
			// Set after AllFeederInfos is rebuilt, so by the time listeners hear of the change,
			// the combined list already matches.
			ManualFeederActive = isManualFeederActive;
		}

		#region Cleanup

		/// <inheritdoc />
		public override void Cleanup()
		{
			// Detaches the handlers attached in the constructor; RegisterHostPrinter(null) also
			// removes the printer's media-size handlers, before base cleanup runs.
			if (SelectedItemsHolder2 != null)
			{
				SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
			}
			WeakReferenceMessenger.Default.Unregister<LantavoUpdateViewModelJobMessageObject>(this);
			RegisterHostPrinter(null);
			_targetController.PropertyChanged -= TargetController_PropertyChanged;
			base.Cleanup();
		}

		#endregion
	}
}
