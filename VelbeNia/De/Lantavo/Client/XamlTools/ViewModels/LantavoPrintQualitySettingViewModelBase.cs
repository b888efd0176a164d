/*
 * Keeps a ribbon gallery of active print quality presets in two-way sync with the preset shared by
 * the selected job areas. When the selection in SelectedItemsHolder2 changes,
 * UpdateCurrentPrintQualityPreset computes the common preset and assigns it on the dispatcher with
 * _updatingPrintQualityPreset raised, so the class's own PropertyChanged handler only moves the
 * gallery selection to match. When the user picks a gallery item, the preset with the same key is
 * assigned with the flag down, so the handler passes it with the selected job areas to
 * PropagateUnitaryPrintQualityPreset on the thread pool and sends a quality change message. The
 * gallery is rebuilt from the provider's active list when that list or the current culture
 * changes, and Cleanup must be called to detach the four event subscriptions, one of them on a
 * static event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.Messaging;
using Infragistics.Windows.Ribbon;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
namespace De.Lantavo.Client.XamlTools.ViewModels;

public abstract class LantavoPrintQualitySettingViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
{
    #region Fields

    /// <summary>
    /// Source of the active presets; its ActiveListEntries must implement INotifyCollectionChanged,
    /// because the constructor casts it to subscribe.
    /// </summary>
    private readonly ILantavoPrintQualityPresetProvider _printQualityPresetProvider;
    private LantavoPrintQualityPreset? _selectedPrintQualityPreset;
    /// <summary>
    /// True only while UpdateCurrentPrintQualityPreset assigns SelectedPrintQualityPreset; it tells
    /// the PropertyChanged handler that the value came from the job selection rather than from the
    /// user, so it is not written back to the job areas.
    /// </summary>
    private bool _updatingPrintQualityPreset;

    #endregion Fields


    #region Properties

    public LantavoPrintQualityPreset? SelectedPrintQualityPreset
    {
        get
        {
            return _selectedPrintQualityPreset;
        }
        set
        {
            if (this._selectedPrintQualityPreset != value)
            {
                this._selectedPrintQualityPreset = value;
                this.OnPropertyChanged(SelectedPrintQualityPresetPropertyName);
            }
        }
    }
    public const string SelectedPrintQualityPresetPropertyName = nameof(SelectedPrintQualityPreset);

    private ObservableCollection<GalleryItem> _colorGalleryItems;
    public ObservableCollection<GalleryItem> ColorGalleryItems
    {
        get
        {
            return _colorGalleryItems;
        }
        private set
        {
            if (this._colorGalleryItems != value)
            {
                this._colorGalleryItems = value;
                this.OnPropertyChanged(ColorGalleryItemsPropertyName);
            }
        }
    }
    public const string ColorGalleryItemsPropertyName = nameof(ColorGalleryItems);

    private GalleryItem? _selectedColorGalleryItem;
    public GalleryItem? SelectedColorGalleryItem
    {
        get
        {
            return _selectedColorGalleryItem;
        }
        set
        {
            if (this._selectedColorGalleryItem != value)
            {
                this._selectedColorGalleryItem = value;
                this.OnPropertyChanged(SelectedColorGalleryItemPropertyName);
            }
        }
    }
    public const string SelectedColorGalleryItemPropertyName = nameof(SelectedColorGalleryItem);

    #endregion Properties


    #region constructing

    protected LantavoPrintQualitySettingViewModelBase(ILantavoProviders providers) : base(providers)
    {
        if (providers.PrintQualityPresetProvider == null)
        {
            // A missing preset provider is rejected up front because the handlers and the gallery
            // rebuild all read it.
            throw new ArgumentException(nameof(providers.PrintQualityPresetProvider) + " not set correctly", nameof(providers));
        }

        _printQualityPresetProvider = providers.PrintQualityPresetProvider;
        ((INotifyCollectionChanged)_printQualityPresetProvider.ActiveListEntries).CollectionChanged += ActivePrintQualityPresets_CollectionChanged;

        // Starts empty; it is replaced by UpdateColorGalleryItems, which runs when the active
        // preset list or the current culture changes.
        _colorGalleryItems = new ObservableCollection<GalleryItem>();

        this.SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
        // Listening to its own PropertyChanged routes both selection properties through one
        // handler, which is where the gallery item and the preset are kept in step.
        this.PropertyChanged += LantavoPrintQualitySettingViewModelBase_PropertyChanged;
        LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
    }

    #endregion constructing


    #region EventHandling

    private void LantavoPrintQualitySettingViewModelBase_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            if (e.PropertyName == SelectedPrintQualityPresetPropertyName)
            {
                // A null preset, as left by clearing the gallery, is never written to the job
                // areas.
                if (!_updatingPrintQualityPreset && SelectedPrintQualityPreset != null)
                {
                    // Fire and forget on the thread pool, so the UI thread does not wait while the
                    // job areas are written; the message afterwards tells listeners that the job's
                    // quality settings changed.
                    _ = Task.Run(() =>
                    {
                        LantavoJobItemHelperStatic.PropagateUnitaryPrintQualityPreset(this.SelectedItemsHolder2.SelectedJobAreas.ToList(), SelectedPrintQualityPreset);
                        WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Quality));
                    });
                }
                else if (_updatingPrintQualityPreset)
                {
                    // With the flag set, the preset came from the job selection, so only the
                    // gallery selection is moved to the item with the same key.
                    UpdateSelectedPrintQualityGalleryItemFromSelectedPrintQualityPreset();
                }
            }
            else if (e.PropertyName == SelectedColorGalleryItemPropertyName)
            {
                // A gallery pick maps back to a preset; that assignment re-enters this handler in
                // the first branch.
                UpdateSelectedPrintQualityPresetFromSelectedPrintQualityGalleryItem();
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    private void SelectedItemsHolder2_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            if (e.PropertyName == nameof(SelectedItemsHolder2.SelectedItems))
            {
                UpdateCurrentPrintQualityPreset();
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    private void ActivePrintQualityPresets_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        try
        {
            // The gallery is rebuilt before recomputing, so its keys are current when the
            // recomputed preset later selects its gallery item on the dispatcher.
            UpdateColorGalleryItems();
            UpdateCurrentPrintQualityPreset();

            // Send Update Message
            WeakReferenceMessenger.Default.Send(new LantavoUpdateViewModelJobMessageObject(SelectedItemsHolder2.JobId, LantavoJobChangeCategory.Quality, LantavoJobChangeRange.Environment));
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    private void Localization_StaticPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e == null)
        {
            LantavoTracer.TraceError("Unexpected error: PropertyChangedEventArgs is null.");
            return;
        }

        try
        {
            if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture))
            {
                // Only the culture matters here because gallery texts are localized when the items
                // are created; the rebuild keeps the selected key.
                UpdateColorGalleryItems();
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    #endregion EventHandling


    /// <summary>
    /// Detaches every handler attached in the constructor, including the static LantavoLocalization
    /// event, which would otherwise keep this instance reachable.
    /// </summary>
    public override void Cleanup()
    {
        ((INotifyCollectionChanged)this._printQualityPresetProvider.ActiveListEntries).CollectionChanged -= ActivePrintQualityPresets_CollectionChanged;
        SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
        base.PropertyChanged -= LantavoPrintQualitySettingViewModelBase_PropertyChanged;
        LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
        base.Cleanup();
    }


    #region update Print Quality Presets

    protected void UpdateCurrentPrintQualityPreset()
    {
        LantavoPrintQualityPreset? resultPrintQualityPreset = null;
        // A null SelectedJobAreas leaves the result null, which clears both the preset and the
        // gallery selection.
        var jobAreas = this.SelectedItemsHolder2.SelectedJobAreas?.ToList();
        if (jobAreas != null)
        {
            resultPrintQualityPreset = LantavoJobItemHelperStatic.CalculateUnitaryPrintQualityPreset(jobAreas, this.Providers.MediaInfoSubsetProvider, this.Providers.PrintQualityPresetProvider);
        }
        // The preset is computed on the calling thread; only the assignment goes to the
        // dispatcher, and the flag is raised and lowered around it so the synchronous
        // PropertyChanged handler sees it set.
        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
            this._updatingPrintQualityPreset = true;
            this.SelectedPrintQualityPreset = resultPrintQualityPreset;
            this._updatingPrintQualityPreset = false;
        });
    }

    private void UpdateColorGalleryItems()
    {
        // The selection is remembered by key because the rebuild creates new GalleryItem objects;
        // for example a selected key "7" is reselected if a preset with Id 7 is still active,
        // otherwise the selection becomes null.
        var selectedKey = SelectedColorGalleryItem?.Key;
        // Assigning a new collection raises the ColorGalleryItems change notification, so bindings
        // pick up the new set.
        ColorGalleryItems = GenerateColorGalleryItems(_printQualityPresetProvider.ActiveListEntries);
        SelectedColorGalleryItem = selectedKey == null ? null : ColorGalleryItems.FirstOrDefault(item => item.Key == selectedKey);
    }

    private static ObservableCollection<GalleryItem>? GenerateColorGalleryItems(IEnumerable<LantavoPrintQualityPreset>? printQualityPresets)
    {
        if (printQualityPresets == null)
        {
            return null;
        }
        return new ObservableCollection<GalleryItem>(printQualityPresets.Select(CreateColorGalleryItem));
    }

    private static GalleryItem CreateColorGalleryItem(LantavoPrintQualityPreset preset)
    {
        return new GalleryItem
        {
            Key = ConvertPresetToKey(preset),
            Text = String.IsNullOrWhiteSpace(preset.LocalizationKey) ? preset.DisplayName : LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey(preset.LocalizationKey),
            Image = new BitmapImage(new Uri("pack://application:,,,/VelbeNia;component/Views/Images/16/preset_color_16.png")),
        };
    }

    private static string? ConvertPresetToKey(LantavoPrintQualityPreset? preset)
    {
        // The key is the preset Id formatted with the invariant culture, so keys compare equal
        // under any UI culture; it links gallery items and presets in both directions.
        return preset == null ? null : preset.Id.ToString(CultureInfo.InvariantCulture);
    }

    private void UpdateSelectedPrintQualityGalleryItemFromSelectedPrintQualityPreset()
    {
        if (SelectedPrintQualityPreset == null)
        {
            SelectedColorGalleryItem = null;
            return;
        }
        // If no gallery item carries the preset's key, the selection becomes null, which through
        // the handler also sets SelectedPrintQualityPreset to null.
        this.SelectedColorGalleryItem = this._colorGalleryItems.FirstOrDefault(g => ConvertPresetToKey(SelectedPrintQualityPreset) == g.Key);
    }

    private void UpdateSelectedPrintQualityPresetFromSelectedPrintQualityGalleryItem()
    {
        if (SelectedColorGalleryItem == null)
        {
            SelectedPrintQualityPreset = null;
            return;
        }

        try
        {
            // Single throws InvalidOperationException when no active preset, or more than one, has
            // the key; that is traced below and the current preset stays as it was.
            this.SelectedPrintQualityPreset = this._printQualityPresetProvider.ActiveListEntries.Single(p => ConvertPresetToKey(p) == SelectedColorGalleryItem.Key);
        }
        catch (InvalidOperationException ioe)
        {
            LantavoTracer.TraceExceptionMessageAndType(ioe);
            LantavoTracer.TraceThisCannotHappen("Cannot determine PrintQualityPreset for GalleryItem with key '{0}'.", SelectedColorGalleryItem.Key);
        }
    }

    #endregion update Print Quality Presets
}
