using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
namespace De.Lantavo.Client.XamlTools.ViewModels;

/// <summary>
/// Base class for viewmodels that have a printer media control (paper size).
/// </summary>
public abstract class LantavoPrinterMediaViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
{
    #region fields

    /// <summary>
    /// Flag used to indicate if IsChecked is currently adjusted from within the ViewModel.
    /// <br/> Is used in the PropertyChanged-EventHandler to check if the happened property change should do something.
    /// </summary>
    private bool _isAdjustingIsChecked;

    /// <summary>
    /// Lock object for <see cref="_isAdjustingIsChecked"/>.
    /// </summary>
    private readonly object _lockAdjustingIsChecked;

    // The MediaInfoSubsets that should be displayed
    private readonly LantavoObservableCollection<LantavoMediaInfoSubset> _mediaInfoSubsets;

    // the controllers to query for MediaInfoSubsets and the active printer
    private readonly ILantavoTargetController _targetController;
    /// <summary>
    /// The wrapper's items are built and torn down through ConvertFromMediaInfoSubset and
    /// CleanMediaInfoSubset, which subscribe and unsubscribe each media's PropertyChanged.
    /// </summary>
    private readonly ILantavoMediaInfoController _mediaInfoController;

    /// <summary>
    /// Flag used to indicate that instance is currently setting a MediaInfoSubset over the <see cref="LantavoJobSelectedItemsHolderViewModelBase.SelectedItemsHolder2"/>.
    /// <br/> Is used in the SelectedItemsHolder2.PropertyChanged-EventHandler to check if the happened property change is from within this instance.
    /// </summary>
    private bool _updatingMediaInfoSubset;

    #endregion fields

    #region Properties

    /// <summary>
    /// Wrapper straight to the wrapped <see cref="ILantavoMediaInfoSubset"/>s of the viewmodel.
    /// </summary>
    public LantavoSynchronizedCollectionHolder<LantavoMediaInfoSubset, LantavoCheckablePrinterMedia> PrinterMediasWrapper { get; }

    #endregion Properties

    #region constructing

    /// <summary>
    /// Initialize a <see cref="LantavoPrinterMediaViewModelBase"/> with the given parameters.
    /// </summary>
    protected LantavoPrinterMediaViewModelBase(ILantavoProviders providers, ILantavoTargetController targetController, ILantavoMediaInfoController mediaInfoController) : base(providers)
    {
        // init fields

        _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
        _mediaInfoController = mediaInfoController ?? throw new ArgumentNullException(nameof(mediaInfoController));

        // Both controller events can fire before the fields below are assigned, and
        // UpdateMediaInfoSubsets touches _mediaInfoSubsets only inside a dispatcher callback.
        _targetController.PropertyChanged += TargetController_PropertyChanged;
        _mediaInfoController.MediaInfoSubsetsForTargetChanged += MediaInfoController_MediaInfoSubsetsForTargetChanged;

        _mediaInfoSubsets = new LantavoObservableCollection<LantavoMediaInfoSubset>();
        // The wrapper reads through a read-only view, so _mediaInfoSubsets stays the only place
        // the list is changed.
        PrinterMediasWrapper = new LantavoSynchronizedCollectionHolder<LantavoMediaInfoSubset, LantavoCheckablePrinterMedia>(
            ConvertFromMediaInfoSubset,
            CleanMediaInfoSubset)
        { SourceItems = new ReadOnlyObservableCollection<LantavoMediaInfoSubset>(_mediaInfoSubsets) };
        PrinterMediasWrapper.PropertyChanged += PrinterMediasWrapper_PropertyChanged;

        // The lock object must exist before any media is created, because the checked-state
        // handler locks on it.
        _isAdjustingIsChecked = false;
        _lockAdjustingIsChecked = new object();

        // hook events

        SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;

        // initial update of MediaInfoSubsets
        _ = Task.Run(UpdateMediaInfoSubsets);
    }
    #endregion constructing


    #region EventHandling

    /// <summary>
    /// Event called when the MediaInfoSubsets for the selected Target changed.
    /// <br/> -> Update MediaInfoSubsets
    /// </summary>
    private void MediaInfoController_MediaInfoSubsetsForTargetChanged(object? sender, EventArgs e)
    {
        // Errors are traced, not rethrown, so one failing refresh cannot break the controller that
        // raised the event.
        try
        {
            UpdateMediaInfoSubsets();
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Event called when a property changed in the <see cref="ILantavoTargetController"/> controller.
    /// <br/> -> if the Printer changed update MediaInfoSubsets
    /// </summary>
    private void TargetController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            // Only a printer change needs a refresh; other target properties are ignored.
            if (e.PropertyName == nameof(ILantavoTargetProvider.HostPrinter))
            {
                UpdateMediaInfoSubsets();
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Event called when a property changed in one of the <see cref="LantavoCheckablePrinterMedia"/>s.
    /// <br/> -> a media got checked -> propagate and select its mediaInfoSubset
    /// <br/> _or_ a user want to uncheck a currently checked media -> adjust it to be checked still
    /// </summary>
    private void CheckablePrinterMedia_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // With no event args the property name cannot be checked, so the call is traced and
        // dropped.
        if (e == null)
        {
            LantavoTracer.TraceError("Unexpected error: PropertyChangedEventArgs is null.");
            return;
        }

        try
        {
            if (e.PropertyName == nameof(LantavoCheckablePrinterMedia.IsChecked))
            {
                LantavoCheckablePrinterMedia? checkableMedia = sender as LantavoCheckablePrinterMedia;
                if (checkableMedia != null)
                {
                    // Checking a media is the user's pick: it is written to the job areas, then
                    // the wrapper's selection and the other medias' checks are brought into line.
                    if (checkableMedia.IsChecked) // only if the media is now IsChecked
                    {
                        PropagateSelectedMediaInfoSubset(checkableMedia.Value);
                        UpdateSelectedItem(checkableMedia.Value);
                    }
                    else // only if the media was unchecked
                    {
                        // A checked media cannot be unchecked by the user, so it is checked again
                        // at once. UpdateSelectedItem sets _isAdjustingIsChecked while it unchecks
                        // the others, and those unchecks are left alone.
                        lock (this._lockAdjustingIsChecked)
                        {
                            // but not if it is a result of a workaround loop from with-in this viewmodel
                            if (!_isAdjustingIsChecked)
                                checkableMedia.IsChecked = true;
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", sender.GetTypeRepresentation());
                }
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Event called when a property on the SelectedItemsHolder2 changed.
    /// <br/> -> if the SelectedItems changed -> update current MediaInfoSubset
    /// </summary>
    private void SelectedItemsHolder2_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e == null)
        {
            LantavoTracer.TraceError("Unexpected error: PropertyChangedEventArgs is null.");
            return;
        }

        try
        {
            // A new selection of job areas can have a different common media, so the displayed
            // pick is recalculated.
            if (e.PropertyName == nameof(LantavoJobSelectedItemsHolder2.SelectedItems))
            {
                UpdateCurrentMediaInfoSubset();
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    /// <summary>
    /// Event called when a property changed in the PropertyWrapper for LantavoCheckablePrinterMedias.
    /// <br/> -> SelectedItem changed -> trigger PropagateSelectedMediaInfoSubset
    /// </summary>
    private void PrinterMediasWrapper_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e == null)
        {
            LantavoTracer.TraceError("Unexpected error: PropertyChangedEventArgs is null.");
            return;
        }

        try
        {
            // A selection made in the wrapper itself is written to the job areas.
            // PropagateSelectedMediaInfoSubset does nothing for null or while the view model sets
            // the selection itself.
            if (e.PropertyName == nameof(LantavoSynchronizedCollectionHolder<LantavoMediaInfoSubset, LantavoCheckablePrinterMedia>.SelectedItem))
            {
                PropagateSelectedMediaInfoSubset(PrinterMediasWrapper?.SelectedItem?.Value);
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }
    #endregion Eventhandling


    #region (re)calculating of needed data

    /// <summary>
    /// Updates the MediaInfoSubsets by fetching what is currently available.
    /// </summary>
    private void UpdateMediaInfoSubsets()
    {
        // get MediaInfoSubsets of the currently selected printer
        ReadOnlyObservableCollection<LantavoMediaInfoSubset>? mediaInfoSubsets = null;
        // With no printer the list is emptied instead of keeping the previous printer's media.
        if (_targetController?.HostPrinter != null)
        {
            long printerId = _targetController.HostPrinter.Id;
            mediaInfoSubsets = _mediaInfoController.GetMediaInfoSubsetsForTarget(printerId);
        }

        // The list is bound to the view, so it is replaced on the dispatcher. This can run on a
        // worker thread from the constructor's Task.Run.
        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
            this._mediaInfoSubsets.ReplaceRangeSuccessively(mediaInfoSubsets ?? new ReadOnlyObservableCollection<LantavoMediaInfoSubset>(new ObservableCollection<LantavoMediaInfoSubset>()));
        });
        // The selection is recalculated after the list change is queued, so the recalculated pick
        // is applied after the new items exist.
        UpdateCurrentMediaInfoSubset();
    }

    /// <summary>
    /// Will trigger PropagateMediaInfoSubset with the provided mediaInfoSubset if there currently is no change applying at the moment.
    /// </summary>
    private void PropagateSelectedMediaInfoSubset(LantavoMediaInfoSubset mediaInfoSubset)
    {
        // While _updatingMediaInfoSubset is set, the selection reflects the job areas and is not
        // written back. This stops a change from echoing between the view and the job.
        if (mediaInfoSubset != null && !_updatingMediaInfoSubset)
        {
            // The job areas are copied with ToList before the worker thread iterates them.
            var jobAreas = SelectedItemsHolder2.SelectedJobAreas.ToList();
            var jobId = SelectedItemsHolder2.JobId;
            _ = Task.Run(() =>
            {
                LantavoJobItemHelperStatic.PropagateMediaInfoSubset(jobAreas, mediaInfoSubset.Identifier);
                WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(jobId, LantavoJobChangeCategory.MediaInfoSubset));
            });
        }
    }

    /// <summary>
    /// Updates the PrinterMedia with the value calculated from the selected job areas
    /// </summary>
    private void UpdateCurrentMediaInfoSubset()
    {
        // Stays null when there are no selected job areas. A null result clears the selection.
        LantavoMediaInfoSubset? resultMediaPreset = null;
        var jobAreas = this.SelectedItemsHolder2.SelectedJobAreas?.ToList();
        if (jobAreas != null)
        {
            resultMediaPreset = LantavoJobItemHelperStatic.CalculateUnitaryMediaInfoSubset(jobAreas, this.Providers.MediaInfoSubsetProvider);
        }

        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
            try
            {
                // The flag is reset in finally, so an exception in UpdateSelectedItem cannot leave
                // propagation switched off.
                _updatingMediaInfoSubset = true;
                UpdateSelectedItem(resultMediaPreset);
            }
            finally
            {
                _updatingMediaInfoSubset = false;
            }
        });
    }

    /// <summary>
    /// Will set the given mediaInfoSubset in the wrapper and locks from the views manipulation.
    /// </summary>
    private void UpdateSelectedItem(LantavoMediaInfoSubset mediaInfoSubset)
    {
        // The wrapper selection is set first, then each media's check state is adjusted to match.
        this.PrinterMediasWrapper.SetSelectedItemViaSourceItem(mediaInfoSubset);

        // Lock to avoid PropertyChanged => IsChecked threading race condition
        lock (this._lockAdjustingIsChecked)
        {
            // The flag is only true inside the lock, so the uncheck handler sees it consistently
            // on any thread.
            _isAdjustingIsChecked = true;
            foreach (var media in this.PrinterMediasWrapper.Items)
            {
                media.AdjustIsChecked(mediaInfoSubset);
            }
            _isAdjustingIsChecked = false;
        }
    }


    /// <summary>
    /// Called when a <see cref="LantavoCheckablePrinterMedia"/> is added
    /// <br/> -> register PropertyChangedEvent handler
    /// </summary>
    private LantavoCheckablePrinterMedia ConvertFromMediaInfoSubset(LantavoMediaInfoSubset printerMedia)
    {
        // A new media starts checked or unchecked according to the current selection.
        var media = new LantavoCheckablePrinterMedia(printerMedia, this.PrinterMediasWrapper?.SelectedItem?.Value);
        media.PropertyChanged += CheckablePrinterMedia_PropertyChanged;
        return media;
    }

    /// <summary>
    /// Called when a <see cref="LantavoCheckablePrinterMedia"/> is removed
    /// <br/> -> unregister PropertyChangedEvent handler
    /// </summary>
    private void CleanMediaInfoSubset(LantavoMediaInfoSubset printerMedia, LantavoCheckablePrinterMedia checkablePrinterMedia)
    {
        // Unhooked so a removed media no longer drives the selection.
        checkablePrinterMedia.PropertyChanged -= CheckablePrinterMedia_PropertyChanged;
    }

    #endregion (re)calculating of needed data

    /// <summary>
    /// The controllers and the holder may outlive this view model, so every subscription made in
    /// the constructor is removed here.
    /// </summary>
    public override void Cleanup()
    {
        // unhook events
        SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;

        _targetController.PropertyChanged -= TargetController_PropertyChanged;
        _mediaInfoController.MediaInfoSubsetsForTargetChanged -= MediaInfoController_MediaInfoSubsetsForTargetChanged;

        PrinterMediasWrapper.Cleanup();
        PrinterMediasWrapper.PropertyChanged -= PrinterMediasWrapper_PropertyChanged;
        base.Cleanup();
    }
}
