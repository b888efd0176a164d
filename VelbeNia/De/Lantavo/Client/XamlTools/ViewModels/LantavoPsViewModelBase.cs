/*
 * Keeps the PS preset shown by a view model in step with the selected job items, and lets the user
 * pick a preset through checkable wrappers. The provider's active entries are mirrored into
 * PsPresetsWrapper, with each entry wrapped by ConvertFromPsPreset. Three things work out the
 * matching preset from the selected job areas and apply it on the dispatcher: a change of
 * selection, a change in the provider list, and a property change on the selected preset. A user
 * check or a wrapper selection pushes the preset to the selected job areas on a background task
 * and sends an update message. Cleanup detaches the handlers that the constructor and the wrappers
 * attached.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
	public abstract class LantavoPsViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
	{
		private readonly ILantavoPsPresetProvider   _psPresetProvider;

		/// <summary>
		/// True only while UpdateSelectedItem adjusts every wrapper's check state. SelectPsPreset
		/// reads it under the same lock, so an item unchecked by that loop is not forced back to
		/// checked.
		/// </summary>
		private          bool                   _isAdjustingIsChecked;
		private readonly object                 _lockAdjustingIsChecked;

		/// <summary>
		/// Set while the selection is being applied from job data. PropagateSelectedPsSettings does
		/// nothing while it is true, so a preset worked out from the job areas is not written back
		/// to them.
		/// </summary>
		private          bool                   _updatingPsPreset;
		
		public const string SelectedPsPresetPropertyName = "SelectedPsPreset";
		private LantavoPsPreset _selectedPsPreset;
		public LantavoPsPreset SelectedPsPreset
		{
			get => _selectedPsPreset;
			set
			{
				// A new preset triggers nothing if it is the same reference. Otherwise the
				// subscription moves from the old preset to the new one, so only the current
				// preset's property changes lead to recomputation.
				if (_selectedPsPreset != value)
				{
					if (_selectedPsPreset != null)
					{
						_selectedPsPreset.PropertyChanged -= SelectedPsPreset_PropertyChanged;
					}
					_selectedPsPreset = value;
					if (_selectedPsPreset != null)
					{
						_selectedPsPreset.PropertyChanged += SelectedPsPreset_PropertyChanged;
					}

					OnPropertyChanged(SelectedPsPresetPropertyName);
				}
			}
		}

		public ReadOnlyObservableCollection<LantavoPsPreset> SelectablePsPresets => _psPresetProvider.ActiveListEntries;
		public LantavoSynchronizedCollectionHolder<LantavoPsPreset, LantavoCheckablePreset<LantavoPsPreset>> PsPresetsWrapper { get; }

		protected LantavoPsViewModelBase(ILantavoProviders providers) : base(providers)
		{
			if (providers.PsPresetProvider == null)
			{
				throw new ArgumentException(nameof(providers.PsPresetProvider));
			}

			this._isAdjustingIsChecked = false;
			this._lockAdjustingIsChecked = new();

			_psPresetProvider = providers.PsPresetProvider;

			// ConvertFromPsPreset builds a wrapper for a source entry and CleanPsPreset detaches
			// its handler.
			PsPresetsWrapper = new(ConvertFromPsPreset, CleanPsPreset)
			{
				SourceItems = _psPresetProvider.ActiveListEntries
			};
			
			((INotifyCollectionChanged)_psPresetProvider.ActiveListEntries).CollectionChanged += PsPresetProviderActivePresets_CollectionChanged;
			
			SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
			PsPresetsWrapper.PropertyChanged += PsPresetsWrapper_PropertyChanged;
		}

		private void SelectedItemsHolder2_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == nameof(SelectedItemsHolder2.SelectedItems))
				{
					// Only the synchronous part of UpdateSelectedPsPreset runs under this flag.
					// The selection it works out is applied in separately queued work, which sets
					// the flag again itself.
					LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
					{
						_updatingPsPreset = true;
						UpdateSelectedPsPreset();
						_updatingPsPreset = false;
					});
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		private void PsPresetsWrapper_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == nameof(PsPresetsWrapper.SelectedItem))
				{
					// A null selection is ignored. A non-null one is pushed to the job areas,
					// unless an update is running, and is then marked checked.
					if (PsPresetsWrapper.SelectedItem != null)
					{
						PropagateSelectedPsSettings(PsPresetsWrapper.SelectedItem.Value);
						PsPresetsWrapper.SelectedItem.IsChecked = true;
					}
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		private void PsPresetProviderActivePresets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e == null)
			{
				LantavoTracer.TraceError("Unexpected error: NotifyCollectionChangedEventArgs is null.");
				return;
			}

			try
			{
				// Cleared in finally, so an exception from the update or the send cannot leave
				// propagation suppressed.
				_updatingPsPreset = true;
				UpdateSelectedPsPreset();
				// Sent after every provider list change, with the Folders range, even when the
				// selected preset stays the same.
				WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Settings, LantavoJobChangeRange.Folders));
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
			finally
			{
				_updatingPsPreset = false;
			}
		}

		private void SelectedPsPreset_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			try
			{
				_updatingPsPreset = true;
				UpdateSelectedPsPreset();
				_updatingPsPreset = false;
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}
		
		private void CheckablePsPreset_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e == null)
			{
				LantavoTracer.TraceError("Unexpected error: PropertyChangedEventArgs is null.");
				return;
			}

			try
			{
				// Only IsChecked changes matter; other wrapper property changes are ignored.
				if (e.PropertyName == "IsChecked")
				{
					if (sender is LantavoCheckablePreset<LantavoPsPreset> checkablePsPreset)
					{
						SelectPsPreset(checkablePsPreset);
					}
					else
					{
						LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", sender.GetTypeRepresentation());
					}
				}
			}
			catch (Exception exception)
			{
				LantavoTracer.TraceException(exception);
			}
		}

		public override void Cleanup()
		{
			SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
			((INotifyCollectionChanged)_psPresetProvider.ActiveListEntries).CollectionChanged -= PsPresetProviderActivePresets_CollectionChanged;
			if (_selectedPsPreset != null)
			{
				_selectedPsPreset.PropertyChanged -= SelectedPsPreset_PropertyChanged;
			}
			PsPresetsWrapper.Cleanup();
			base.Cleanup();
		}

		private void SelectPsPreset(LantavoCheckablePreset<LantavoPsPreset> checkablePsPreset)
		{
			// Unchecking is not allowed outside bulk adjustment. For example, if the user unchecks
			// the checked item A, IsChecked is set back to true, which raises this handler again
			// through the checked branch, so A is propagated and selected again.
			if (checkablePsPreset.IsChecked)
			{
				PropagateSelectedPsSettings(checkablePsPreset.Value);
				UpdateSelectedItem(checkablePsPreset.Value);
			}
			else
			{
				lock (_lockAdjustingIsChecked)
				{
					if (!_isAdjustingIsChecked)
					{
						checkablePsPreset.IsChecked = true;
					}
				}
			}
		}

		private void PropagateSelectedPsSettings(LantavoPsPreset psPreset)
		{
			// A null preset or a running update skips propagation. Otherwise the write to the job
			// areas and the message run on a thread-pool task, not on the calling thread.
			if (!_updatingPsPreset && psPreset != null)
			{
				Task.Run(() =>
				{
					LantavoJobItemHelperStatic.PropagateUnitaryPsPreset(SelectedItemsHolder2?.SelectedJobAreas, psPreset);
					WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Settings));
				});
			}
		}

		private void UpdateSelectedPsPreset()
		{
			// Stays null when the selected areas give no common setting. UpdateSelectedItem(null)
			// then clears the selection and unchecks the wrappers. If SelectedItems is null,
			// nothing is queued at all.
			LantavoPsPreset resultPsPreset = null;
			if (SelectedItemsHolder2?.SelectedItems != null)
			{
				var unitaryPsSetting = LantavoJobItemHelperStatic.CalculateUnitaryPsSetting(SelectedItemsHolder2?.SelectedJobAreas);
				// The match is found by user SID and setting together, both worked out from the
				// same selected job areas.
				var psUserSid = LantavoJobItemHelperStatic.CalculateUnitaryPsPresetUserSid(SelectedItemsHolder2?.SelectedJobAreas);
				var psSetting = unitaryPsSetting.PsSetting();

				if (psSetting != null)
				{
					resultPsPreset = _psPresetProvider.FindActiveListEntryByUserSidAndSetting(psUserSid, psSetting);
				}
				// Selection and check state are changed on the dispatcher, after this method has
				// returned, so the flag is set again around UpdateSelectedItem inside the queued
				// work.
				LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
				{
					_updatingPsPreset = true;
					try
					{
						UpdateSelectedItem(resultPsPreset);
					}
					finally
					{
						_updatingPsPreset = false;
					}
				});
			}
		}

		private void UpdateSelectedItem(LantavoPsPreset psPreset)
		{
			// The wrapper selection is set first. Its property change handler calls
			// PropagateSelectedPsSettings, which stays inert when this runs from the queued work
			// in UpdateSelectedPsPreset.
			PsPresetsWrapper.SetSelectedItemViaSourceItem(psPreset);
			SelectedPsPreset = psPreset;
			lock (_lockAdjustingIsChecked)
			{
				_isAdjustingIsChecked = true;
				foreach (var item in PsPresetsWrapper.Items)
				{
					item.AdjustIsChecked(psPreset);
				}
				_isAdjustingIsChecked = false;
			}
		}

		private LantavoCheckablePreset<LantavoPsPreset> ConvertFromPsPreset(LantavoPsPreset psPreset)
		{
			// While the constructor is still building the wrapper, PsPresetsWrapper is null, so
			// these first wrappers are created with no selected preset.
			var selectedPsPreset = PsPresetsWrapper?.SelectedItem?.Value;
			var checkablePsPreset = new LantavoCheckablePreset<LantavoPsPreset>(psPreset, selectedPsPreset);
			checkablePsPreset.PropertyChanged += CheckablePsPreset_PropertyChanged;
			return checkablePsPreset;
		}

		private void CleanPsPreset(LantavoPsPreset psPreset, LantavoCheckablePreset<LantavoPsPreset> checkablePsPreset)
		{
			// Detaching stops a removed entry's wrapper from calling SelectPsPreset later.
			checkablePsPreset.PropertyChanged -= CheckablePsPreset_PropertyChanged;
		}
	}
}
