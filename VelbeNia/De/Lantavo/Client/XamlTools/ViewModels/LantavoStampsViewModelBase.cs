/*
 * Shows the active stamp presets as checkable wrappers and keeps the selected preset in step with
 * the stamp id of the selected job areas, in both directions. When the selected job areas change,
 * their common preset is computed and selected in the list on the dispatcher. When a preset is
 * selected or checked, its id is written to each selected job area on a background task, and then
 * a job update message is sent. Two flags stop the two directions from feeding each other:
 * _updatingCurrentStampPreset blocks propagation during area-driven selection, and
 * _isAdjustingIsChecked permits unchecking only during bulk adjustment.
 */
using CommunityToolkit.Mvvm.Messaging;

using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Client.XamlTools.ViewModels;

public abstract class LantavoStampsViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
{
    #region Constructors

    protected LantavoStampsViewModelBase(ILantavoProviders providers)
        : base(providers)
    {
        // The base constructor has already run with these providers when this check throws.
        if (providers.StampPresetProvider == null)
        {
            throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("{0}.{1} is null", nameof(providers), nameof(ILantavoProviders.StampPresetProvider)));
        }

        _isAdjustingIsChecked = false;
        _lockAdjustingIsChecked = new object();
        _stampPresetProvider = providers.StampPresetProvider;

        // Each source preset is wrapped and subscribed by ConvertFromStampPreset, and
        // CleanStampPreset unsubscribes removed ones. While this initializer runs the property is
        // not yet assigned, so the converter's null-conditional read gives new wrappers a null
        // current selection.
        StampPresetsWrapper = new LantavoSynchronizedCollectionHolder<LantavoStampPreset, LantavoCheckablePreset<LantavoStampPreset>>(ConvertFromStampPreset, CleanStampPreset)
        {
            SourceItems = _stampPresetProvider.ActiveListEntries
        };

        SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;

        StampPresetsWrapper.PropertyChanged += StampPresetsWrapper_PropertyChanged;
    }

    #endregion

    #region Private Methods

    private void SelectedItemsHolder2_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            if (e.PropertyName == nameof(SelectedItemsHolder2.SelectedItems))
            {
                // UpdateCurrentStampPreset only queues its selection change, so this flag is
                // cleared in finally before that work runs. The queued lambda therefore sets the
                // flag itself.
                _updatingCurrentStampPreset = true;
                UpdateCurrentStampPreset();
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
        finally
        {
            _updatingCurrentStampPreset = false;
        }
    }

    private void StampPresetsWrapper_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            // A selection made through the wrapper is written to the job areas unless an
            // area-driven update has raised the flag.
            if (e.PropertyName == nameof(LantavoSynchronizedCollectionHolder<LantavoStampPreset, LantavoCheckablePreset<LantavoStampPreset>>.SelectedItem))
            {
                PropagateSelectedStampPreset(StampPresetsWrapper?.SelectedItem?.Value);
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    private void CheckableStampPreset_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            if (e.PropertyName == nameof(LantavoCheckablePreset<LantavoStampPreset>.IsChecked))
            {
                if (sender is LantavoCheckablePreset<LantavoStampPreset> checkableStampPreset)
                {
                    // Checking one preset writes it to the job areas and makes it the selection,
                    // and UpdateSelectedItem then adjusts every other wrapper against it.
                    if (checkableStampPreset.IsChecked)
                    {
                        PropagateSelectedStampPreset(checkableStampPreset.Value);

                        UpdateSelectedItem(checkableStampPreset.Value);
                    }
                    else
                    {
                        // A user uncheck is undone by checking the item again, unless
                        // UpdateSelectedItem is adjusting the items. As a result the checked
                        // preset can only change by checking another one.
                        lock (_lockAdjustingIsChecked)
                        {
                            if (_isAdjustingIsChecked == false)
                            {
                                checkableStampPreset.IsChecked = true;
                            }
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", LantavoNewToolsPortable.GetTypeRepresentation(sender));
                }
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    #endregion

    #region Protected Methods

    public override void Cleanup()
    {
        SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;

        StampPresetsWrapper.PropertyChanged -= StampPresetsWrapper_PropertyChanged;
        StampPresetsWrapper.Cleanup();

        base.Cleanup();
    }

    #endregion

    #region Private Methods

    private void UpdateCurrentStampPreset()
    {
        int unitaryStampId = -1;
        LantavoStampPreset? resultStampPreset = null;

        List<LantavoJobArea>? selectedJobAreas = SelectedItemsHolder2.SelectedJobAreas.ToList();

        if (selectedJobAreas != null)
        {
            // Build based on the selected jobAreas
            unitaryStampId = LantavoJobItemHelperStatic.CalculateUnitaryStampId(selectedJobAreas);

            resultStampPreset = LantavoJobItemHelperStatic.CalculateUnitaryStampPreset(unitaryStampId, Providers.StampPresetProvider);
        }

        // Select the stampPreset from the presets view.
        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
            // Raised again here so that the wrapper's SelectedItem change, made from the job
            // areas, is not written back to them by StampPresetsWrapper_PropertyChanged.
            _updatingCurrentStampPreset = true;
            try
            {
                UpdateSelectedItem(resultStampPreset);
            }
            finally
            {
                _updatingCurrentStampPreset = false;
            }
        });
    }

    /// <summary>
    /// Sets the wrapper selection first, then adjusts each wrapper's IsChecked against the preset.
    /// The flag stays raised while this happens so that unchecks made by the adjustment are not
    /// reverted.
    /// </summary>
    private void UpdateSelectedItem(LantavoStampPreset? stampPreset)
    {
        StampPresetsWrapper.SetSelectedItemViaSourceItem(stampPreset);

        lock (_lockAdjustingIsChecked)
        {
            _isAdjustingIsChecked = true;

            foreach (var stampPresetWithIsChecked in StampPresetsWrapper.Items)
            {
                stampPresetWithIsChecked.AdjustIsChecked(stampPreset);
            }

            _isAdjustingIsChecked = false;
        }
    }

    private void PropagateSelectedStampPreset(LantavoStampPreset? stampPreset)
    {
        // A null preset, or a call made during an area-driven update, writes nothing.
        if (stampPreset != null && _updatingCurrentStampPreset == false)
        {
            // The id is captured before the task starts, so the background work uses the selection
            // made at this moment.
            int stampId = stampPreset.Id;

            // The task is not awaited, so the job areas are changed on a thread-pool thread.
            Task.Run(() =>
            {
                LantavoJobSelectedItemsHolder2? jobSelectedItemsHolder2 = SelectedItemsHolder2;

                var jobAreas = jobSelectedItemsHolder2?.SelectedJobAreas.ToList();

                if (jobAreas != null)
                {
                    foreach (LantavoJobArea jobArea in jobAreas)
                    {
                        jobArea.StampId = stampId;
                    }

                    // Sent once, after all areas have been updated, with a category naming the
                    // stamp id as the change.
                    WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.JobAreaStampId));
                }
            });
        }
    }

    private LantavoCheckablePreset<LantavoStampPreset> ConvertFromStampPreset(LantavoStampPreset stampPreset)
    {
        // The new wrapper receives the currently selected preset, which is null while the wrapper
        // collection is still being built in the constructor.
        LantavoCheckablePreset<LantavoStampPreset> checkableStampPreset = new(stampPreset, StampPresetsWrapper?.SelectedItem?.Value);

        checkableStampPreset.PropertyChanged += CheckableStampPreset_PropertyChanged;

        return checkableStampPreset;
    }

    private void CleanStampPreset(LantavoStampPreset stampPreset, LantavoCheckablePreset<LantavoStampPreset> checkableStampPreset)
    {
        // Unsubscribes so that a removed wrapper no longer reaches
        // CheckableStampPreset_PropertyChanged.
        checkableStampPreset.PropertyChanged -= CheckableStampPreset_PropertyChanged;
    }

    #endregion

    #region Properties and Fields

    // Source objects
    private readonly ILantavoStampPresetProvider _stampPresetProvider;

    // Stamps
    public LantavoSynchronizedCollectionHolder<LantavoStampPreset, LantavoCheckablePreset<LantavoStampPreset>> StampPresetsWrapper { get; }

    /// <summary>
    /// True only while UpdateSelectedItem adjusts the check marks, and both reads and writes happen
    /// under _lockAdjustingIsChecked.
    /// </summary>
    private bool _isAdjustingIsChecked;
    private readonly object _lockAdjustingIsChecked;

    /// <summary>
    /// True while the selection is being set from the job areas, and it stops
    /// PropagateSelectedStampPreset from writing the preset back to them.
    /// </summary>
    private bool _updatingCurrentStampPreset;

    #endregion
}
