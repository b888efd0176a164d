/*
 * Shows a job page, job area or job panel as an image preview by wrapping a single
 * LantavoEnhancedImageControl and feeding it bindings, local values and settings. DataSource is
 * resolved into the JobPage, JobArea and JobPanel properties. Their setters subscribe to change
 * events on the page, its page detail, inked area, area rectangle and panel setting, and those
 * events rebuild the crop, border, stamp and source bindings of the inner control. Setting changes
 * go through TriggerPreviewInvalidation, which either marks PreviewUpdateRequired or restarts a
 * delay timer; when the timer fires, a dispatcher action starts a new tile preview session and
 * refreshes the content. Tile requests from the inner control come back through
 * RequestTilePreviewCommand and are dropped while requests are blocked or the control is hidden.
 */
namespace De.Lantavo.Client.Common.Views
{
    using De.Lantavo.Client.Common.Converters;
    using De.Lantavo.Client.XamlTools;
    using De.Lantavo.Client.XamlTools.Views.DeepZoom;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Localization;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using JetBrains.Annotations;
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// A control to preview the job page.
    /// </summary>
    public class LantavoJobPagePreviewControl : UserControl, INotifyPropertyChanged
    {
        #region static brushes
        /// <summary>
        /// These three brushes are created once and shared by all instances.
        /// AssignPropertiesAndSetBindings hands them to the inner control as its frame brush,
        /// border background and offset background, as plain values rather than bindings.
        /// </summary>
        private static readonly Brush _previewFrameBrush = VelbeNia.NewSolidColorBrush("#FFFEFEFE");
        private static readonly Brush _previewBorderBackground = VelbeNia.NewSolidColorBrush("#FFFFFFFF");
        private static readonly Brush _previewOffsetBackground = VelbeNia.NewSolidColorBrush("#070000FF");
        #endregion

        #region private constants
        /// <summary>
        /// Fallback size for the SourceWidth and SourceHeight bindings, used whenever
        /// JobPage.PageDetail.Size cannot be resolved, for example while no job page is set. The
        /// inner control therefore always has a non-zero source size to lay out against.
        /// </summary>
        private const double _defaultImageWidth = 768.0;
        private const double _defaultImageHeight = 576.0;
        /// <summary>
        /// Delay handed to the settings timer. TriggerPreviewInvalidation restarts the timer on
        /// each triggering change instead of refreshing directly, and TimerElapsed starts the
        /// refresh once the timer fires.
        /// </summary>
        private const int _settingsUpdateDelay = 1000;
        #endregion

        #region private properties
        #region internal custom properties
        /// <summary>
        /// The only child of this control and its Content. Most public properties of this class are
        /// bound onto it, and all preview rendering, zooming and AOI editing happen inside it.
        /// </summary>
        private readonly LantavoEnhancedImageControl _eicPreview;

        /// <summary>
        /// Lock taken in TriggerPreviewInvalidation so that clearing _previewRequestsAllowed and
        /// restarting the timer happen as one step. TriggerPreviewInvalidation is reached from
        /// property callbacks, event handlers and command handlers.
        /// </summary>
        private readonly object _settingsUpdateDelayTimerLock = new object();
        /// <summary>
        /// The elapsed callback of this timer, TimerElapsed, is what finally starts a delayed
        /// preview refresh. It is created in the constructor with a name that includes this
        /// instance's hash code.
        /// </summary>
        private readonly LantavoTimer _settingsUpdateDelayTimer;
        #endregion

        #region private variables
        /// <summary>
        /// Last source choice applied by SetBindingForSource: true means the inner Source is bound
        /// to the page's thumbnail path, false to its simple preview path. It is compared with the
        /// newly computed choice so that the binding is replaced only when the choice changes or a
        /// rebind is forced.
        /// </summary>
        private bool _useThumbnail;
        #endregion

        #region private objects
        /// <summary>
        /// _pageDetail, _inkedArea, _inkedAreasSize and _rectangle hold the objects whose change
        /// events are currently subscribed. The matching Set methods need them to detach the old
        /// handler before attaching to a new object, so that a replaced object no longer drives
        /// this control.
        /// </summary>
        private LantavoPageDetail _pageDetail;
        private LantavoMillimeterRectangle _inkedArea;
        private LantavoMillimeterSize _inkedAreasSize;
        private LantavoRelativeRectangle _rectangle;
        /// <summary>
        /// Identifies the current tile preview session with TilePreviewRequestManager.
        /// UpdateCustomId invalidates requests made under the old value, replaces it with a fresh
        /// Guid, passes it to the inner control and initializes the manager for it; every tile
        /// request sends it along.
        /// </summary>
        private Guid _customId;
        /// <summary>
        /// Lock for UpdateCustomId, so that invalidating the old id, creating the new one and
        /// initializing the manager run as one sequence even if the method is entered again.
        /// </summary>
        private readonly object _updateCustomIdObject = new object();
        /// <summary>
        /// Set once an InitializeManagerFor call reports false for the current page.
        /// HandleDataSourceChanged clears it whenever a new job page is loaded, so each page starts
        /// with the flag cleared.
        /// </summary>
        private bool _unsupportedFileFormatMessageDone;
        /// <summary>
        /// Gate for RequestTilePreviewCommand. It is cleared when a delayed refresh is scheduled
        /// and set again at the end of UpdateCustomId, so tiles the inner control asks for between
        /// those two points are not sent to the manager under the outdated id.
        /// </summary>
        private bool _previewRequestsAllowed = true;
        #endregion

        #region aoi selection
        /// <summary>
        /// Set by AoiPropertyChangedCallback whenever one of the four AOI values changes.
        /// ShowAoiPropertyChangedCallback reads and clears it when AOI mode is switched off, to
        /// decide whether the stamp preview needs a refresh.
        /// </summary>
        private bool _aoiHasChanged;
        #endregion

        #region viewport fulfillment
        /// <summary>
        /// Created lazily by UpdatePanelAdorner through the inner control's image decorator
        /// factory. After creation only its Visibility is changed.
        /// </summary>
        private LantavoPanelAdorner _panelAdorner;
        #endregion
        #endregion

        public LantavoJobPagePreviewControl()
        {
            // Appending the hash code gives each instance's timer its own name.
            _settingsUpdateDelayTimer = new LantavoTimer("settingsUpdateDelayTimer" + GetHashCode(), _settingsUpdateDelay, -1, false, TimerElapsed);

            // This runs before _eicPreview exists. That works because TilePreviewRequestManager
            // still has its null default at this point, so UpdateCustomId returns at its first
            // check without touching the inner control.
            UpdateCustomId();

            // _eicPreview has to exist and be the Content before AssignPropertiesAndSetBindings,
            // which sets brushes and many bindings on it.
            _eicPreview = new LantavoEnhancedImageControl();
            Content = _eicPreview;

            // Visibility drives both the broadcast message registration and the deferred source
            // binding; see This_IsVisibleChanged.
            IsVisibleChanged += This_IsVisibleChanged;

            AssignPropertiesAndSetBindings();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called only by the setters of the plain CLR properties JobPage, JobArea and JobPanel.
        /// Bindings built by OwnBinding with paths such as JobPage.PageDetail.Size.Width rely on
        /// this notification to re-resolve when one of those objects is replaced.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        #region event handling.
        /// <summary>
        /// Attached in the JobPage setter to the page's UnitaryPanelSetting. Any property change
        /// there may switch the horizontal panel mode, so the adorner's visibility is recomputed
        /// every time.
        /// </summary>
        private void UnitaryPanelSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                UpdatePanelAdorner();
            }
            catch (Exception exception)
            {
                // Exceptions raised in event handlers are traced and swallowed throughout this
                // class, so a failing rebind or refresh does not propagate back into the object
                // that raised the event.
                LantavoTracer.TraceException(exception);
            }
        }
        #endregion

        #region private methods.
        /// <summary>
        /// Becoming visible refreshes the inner content, forces the source binding and subscribes
        /// to the refresh and zoom-to-fit broadcasts. Becoming hidden unsubscribes from both, so
        /// hidden previews ignore those messages and do no work for them.
        /// </summary>
        private void This_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (IsVisible)
                {
                    // Updates content as soon as this page becomes visible.
                    _eicPreview.UpdateContent();
                    // Forced because SetBindingForSource skips rebinding while the control is
                    // hidden, so a change that arrived meanwhile, or the initial binding from the
                    // constructor, may not have been applied yet.
                    SetBindingForSource(true);

                    Messenger.Default.Register<LantavoPreviewRefreshMessageObject>(this, HandleMessageObject);
                    Messenger.Default.Register<LantavoPreviewZoomToFitMessageObject>(this, HandleMessageObject);
                }
                else
                {
                    Messenger.Default.Unregister<LantavoPreviewRefreshMessageObject>(this, HandleMessageObject);
                    Messenger.Default.Unregister<LantavoPreviewZoomToFitMessageObject>(this, HandleMessageObject);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// A refresh broadcast goes through InvalidatePreviewCommand, which calls
        /// TriggerPreviewInvalidation with forceUpdate true, so it schedules a refresh even when
        /// UseAutoUpdate is off. A null message is ignored.
        /// </summary>
        private void HandleMessageObject(LantavoPreviewRefreshMessageObject messageObject)
        {
            try
            {
                if (messageObject == null)
                {
                    return;
                }

                if (InvalidatePreviewCommand != null)
                {
                    InvalidatePreviewCommand.Execute(null);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void HandleMessageObject(LantavoPreviewZoomToFitMessageObject messageObject)
        {
            try
            {
                if (messageObject == null)
                {
                    return;
                }

                // Fits the image into the available space with BothByMinimum, the same value
                // StretchWhenSizeChanged has as its default.
                _eicPreview.StretchUniform(LantavoStretchBy.BothByMinimum);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
        #endregion

        #region property changed
        #region aoi selection
        /// <summary>
        /// Registered for all four AOI values. It only records that something changed; the new
        /// rectangle is written to the job area later, when ShowAoi goes false.
        /// </summary>
        private static void AoiPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null)
            {
                spe._aoiHasChanged = true;
            }
        }

        /// <summary>
        /// Runs when AOI mode toggles. The adorner is recomputed first because it is hidden while
        /// ShowAoi is true. Turning AOI on copies the job area's rectangle into the four AOI
        /// properties and switches the crop bindings to the inked-area mode. Turning it off writes
        /// the AOI values back to the job area as a new rectangle. Nothing beyond the adorner
        /// update happens without a job area.
        /// </summary>
        private static void ShowAoiPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            spe?.UpdatePanelAdorner();

            if (spe?.JobArea != null)
            {
                if (spe.ShowAoi)
                {
                    spe.SetAoiValuesFromJobArea();
                    spe.SetBindingsForViewport();
                }
                else
                {
                    // Example: AoiOffsetX 0.1, AoiOffsetY 0.2, AoiWidth 0.5 and AoiHeight 0.6
                    // become a rectangle at position 0.1, 0.2 with size 0.5 by 0.6, the same four
                    // values SetAoiValuesFromJobArea reads back from Rectangle.Position and
                    // Rectangle.Size.
                    spe.JobArea.Rectangle = new LantavoRelativeRectangle(spe.AoiOffsetX, spe.AoiOffsetY, spe.AoiWidth, spe.AoiHeight);

                    // A refresh is scheduled only when a stamp setting is in use, has content and
                    // the AOI actually changed. Clearing the flag means switching AOI on and off
                    // again without edits does not refresh a second time.
                    if (spe.UseStampSetting && spe.StampSetting != null && spe.StampSetting.HasContent && spe._aoiHasChanged)
                    {
                        spe._aoiHasChanged = false;
                        spe.TriggerPreviewInvalidation(false);
                    }
                }
            }
        }
        #endregion

        #region color management
        /// <summary>
        /// Gamut warning, soft proof and the printer profile are all read by
        /// RequestTilePreviewCommand when it builds the tile options, so each change schedules a
        /// refresh, subject to the auto-update rule in TriggerPreviewInvalidation.
        /// </summary>
        private static void ShowGamutWarningChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            if (spe != null)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void ShowSoftProofChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            if (spe != null)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void CurrentPrinterIccChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            if (spe != null)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }
        #endregion

        #region helpful settings
        /// <summary>
        /// Each Use flag decides in CreateFilterContainer whether the job setting or its Default
        /// counterpart is used, so flipping one changes the filter container and schedules a
        /// refresh. The inner control binds these flags two-way, so toggles made inside it arrive
        /// here as well.
        /// </summary>
        private static void UsePrintQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void UseScanQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void UsePsSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void UseHpglSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void UseStampSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        /// <summary>
        /// A changed job setting only matters when CreateFilterContainer would pick it, that is
        /// while UsePrintQualitySetting is true. While it is false the default setting is in effect
        /// and the change is ignored. The callbacks for the other job settings below follow the
        /// same rule with their own Use flag.
        /// </summary>
        private static void PrintQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null && spe.UsePrintQualitySetting)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void StampSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null && spe.UseStampSetting)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void HpglSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            if (spe != null && spe.UseHpglSetting)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void PsSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            if (spe != null && spe.UsePsSetting)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void ScanQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null && spe.UseScanQualitySetting)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        /// <summary>
        /// ScannerIcc is handed to the filter container only while UseScannerIcc is true, and an
        /// empty string is passed otherwise, so changes of the profile name are ignored while the
        /// flag is off.
        /// </summary>
        private static void ScannerIccPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null && spe.UseScannerIcc)
            {
                spe.TriggerPreviewInvalidation(false);
            }
        }

        /// <summary>
        /// A default setting is watched only while the matching job-specific setting is null. The
        /// other Default callbacks below apply the same test to their own job setting.
        /// </summary>
        private static void DefaultPrintQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null && spe.PrintQualitySetting == null)
            {
                // If the settings does not exist, the default settings belongs to this job.
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void DefaultStampSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            if (spe != null && spe.StampSetting == null)
            {
                // If the settings does not exist, the default settings belongs to this job.
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void DefaultHpglSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            if (spe != null && spe.HpglSetting == null)
            {
                // If the settings does not exist, the default settings belongs to this job.
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void DefaultPsSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null && spe.PsSetting == null)
            {
                // If the settings does not exist, the default settings belongs to this job.
                spe.TriggerPreviewInvalidation(false);
            }
        }

        private static void DefaultScanQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            if (spe != null && spe.ScanQualitySetting == null)
            {
                // If the settings does not exist, the default settings belongs to this job.
                spe.TriggerPreviewInvalidation(false);
            }
        }
        #endregion

        /// <summary>
        /// Hiding borders and changing the rotation both alter which placement values feed the four
        /// border bindings, so both callbacks rebuild them through SetBindingsForBordersAndOffsets.
        /// </summary>
        private static void HideBordersPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            spe?.SetBindingsForBordersAndOffsets();
        }

        /// <summary>
        /// DataSource is typed as object; HandleDataSourceChanged works out which page, area and
        /// panel it refers to.
        /// </summary>
        private static void DataSourcePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            spe?.HandleDataSourceChanged();
        }

        /// <summary>
        /// Not forced: the source binding is replaced only if the computed thumbnail choice differs
        /// from _useThumbnail.
        /// </summary>
        private static void UseThumbnailPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;

            spe?.SetBindingForSource(false);
        }

        private static void RotationAnglePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            spe?.SetBindingsForBordersAndOffsets();
        }

        /// <summary>
        /// Registered for both HideStamp and Stamp, since either one changes which of the three
        /// stamp modes SetBindingsForStamp applies.
        /// </summary>
        private static void StampPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spe = d as LantavoJobPagePreviewControl;
            spe?.SetBindingsForStamp();
        }

        #region viewport fulfillment
        /// <summary>
        /// Updates the panel adorner, so that it is positioned/doesn't pollute the rest of the application.
        /// </summary>
        private void UpdatePanelAdorner()
        {
            // The adorner shows only when the job area's panel setting has a horizontal panel mode
            // other than None and Off, deep zoom is enabled and AOI mode is off. A missing job
            // area or panel setting hides it.
            var showPanelAdorner = false;

            if (JobArea?.UnitaryPanelSetting != null)
            {
                showPanelAdorner = JobArea.UnitaryPanelSetting.HorizontalPanelMode != LantavoPanelMode.None && JobArea.UnitaryPanelSetting.HorizontalPanelMode != LantavoPanelMode.Off && EnableDeepZoom && !ShowAoi;
            }

            if (showPanelAdorner)
            {
                if (_panelAdorner == null)
                {
                    // The factory receives the element to decorate. The adorner gets a single
                    // binding, JobArea, sourced from this control, so it follows later area
                    // changes without being recreated.
                    _eicPreview.SetImageDecorator(x =>
                    {
                        _panelAdorner = new LantavoPanelAdorner(x);

                        //Bind all properties that are needed by the panel adorner.
                        _panelAdorner.SetBinding(LantavoPanelAdorner.JobAreaProperty, OwnBinding("JobArea"));

                        return _panelAdorner;
                    });
                }
                else
                {
                    _panelAdorner.Visibility = Visibility.Visible;
                }
            }
            else if (_panelAdorner != null)
            {
                // Collapsed rather than removed, so showing it again only needs a Visibility
                // change.
                _panelAdorner.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Resolves DataSource into a page, an area and a panel. A job page and a job area both end
        /// up showing the page's first area, even when the given area is a different one; a job
        /// panel keeps its own area and panel; anything else, including null, clears all three.
        /// </summary>
        private void HandleDataSourceChanged()
        {
            if (DataSource is LantavoJobPage)
            {
                var jobPage = (LantavoJobPage)DataSource;
                HandleDataSourceChanged(jobPage, jobPage.JobAreas.FirstOrDefault(), null);
            }
            else if (DataSource is LantavoJobArea)
            {
                var jobArea = (LantavoJobArea)DataSource;
                var jobPage = jobArea.JobPage;
                HandleDataSourceChanged(jobPage, jobPage.JobAreas.FirstOrDefault(), null);
            }
            else if (DataSource is LantavoJobPanel)
            {
                var jobPanel = (LantavoJobPanel)DataSource;
                HandleDataSourceChanged(jobPanel.JobArea.JobPage, jobPanel.JobArea, jobPanel);
            }
            else
            {
                // This also clears the job page data.
                HandleDataSourceChanged(null, null, null);
            }
        }

        /// <summary>
        /// Order matters here. ShowAoi is cleared first so that, if AOI mode was on, its callback
        /// writes the AOI values back into the outgoing job area before JobArea changes. JobPanel
        /// and JobPage are assigned before JobArea because the JobArea setter calls
        /// SetBindingsForViewport, which tests JobPanel and reads JobPage.
        /// </summary>
        private void HandleDataSourceChanged(LantavoJobPage jobPage, LantavoJobArea jobArea, LantavoJobPanel jobPanel)
        {
            ShowAoi = false;
            JobPanel = jobPanel;
            JobPage = jobPage;
            JobArea = jobArea;

            // Forced, so a newly loaded page is always refreshed even with UseAutoUpdate off. With
            // no page nothing is scheduled.
            if (JobPage != null)
            {
                // trigger the initial preview invalidation
                TriggerPreviewInvalidation(true);
                // A new page starts with the unsupported-format flag cleared.
                _unsupportedFileFormatMessageDone = false;
            }

            // Not forced: the existing source binding already follows the new page through
            // JobPage's change notification, and only a different thumbnail choice needs a new
            // binding.
            SetBindingForSource(false);
            SetBindingsForStamp();
        }

        /// <summary>
        /// Copies the job area's rectangle position and size into the four AOI properties. Each
        /// assignment that changes a value also fires AoiPropertyChangedCallback and so sets
        /// _aoiHasChanged. Without a job area the AOI values stay as they are.
        /// </summary>
        private void SetAoiValuesFromJobArea()
        {
            if (JobArea != null)
            {
                AoiOffsetX = JobArea.Rectangle.Position.Left;
                AoiOffsetY = JobArea.Rectangle.Position.Top;
                AoiWidth = JobArea.Rectangle.Size.Width;
                AoiHeight = JobArea.Rectangle.Size.Height;
            }
        }

        #region preview invalidation
        /// <summary>
        /// Timer callback. It only queues the refresh on the dispatcher and returns a completed
        /// task at once, so the timer does not wait for the refresh itself; exceptions while
        /// queueing are traced.
        /// </summary>
        private Task TimerElapsed(CancellationToken cancellationToken)
        {
            try
            {
                StartPreviewInvalidation();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }

            return LantavoTaskExtensions.CreateCompletedTask();
        }

        private void StartPreviewInvalidation()
        {
            // This must be executed with dispatcher priority, to ensure that
            // (a) all dependent command properties are current and
            //     e.g. the commands are updated when settings are changed else where
            // (b) the filter chains are evaluated again (bind to detection of
            //     the command value change)
            //     e.g. if the scan quality setting needs to be changed or the property
            //     changes to null, the eic needs to reevaluate its properties.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // UpdateCustomId comes first: it discards tile requests under the old id, rebuilds
                // the filter container from the current settings and reopens
                // _previewRequestsAllowed. Borders and offsets are then rebuilt for the current
                // rotation, the inner flags refreshed, and UpdateContent redraws under the new id.
                UpdateCustomId();
                SetBindingsForBordersAndOffsets();
                UpdateEicProperties();

                _eicPreview.UpdateContent();
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Central entry point for every change that affects the preview. With forceUpdate or
        /// UseAutoUpdate the delay timer is restarted and tile requests are blocked until the
        /// queued UpdateCustomId reopens them. Otherwise only PreviewUpdateRequired is set; the
        /// inner control binds it two-way and UpdateCustomId clears it on the next refresh.
        /// Example: with UseAutoUpdate false, toggling ShowSoftProof only sets
        /// PreviewUpdateRequired; a later InvalidatePreviewCommand passes forceUpdate true and
        /// refreshes.
        /// </summary>
        private void TriggerPreviewInvalidation(bool forceUpdate)
        {
            if (forceUpdate || UseAutoUpdate)
            {
                lock (_settingsUpdateDelayTimerLock)
                {
                    // This flag is set back to true only at the end of UpdateCustomId, after that
                    // method's check for deep zoom and a request manager.
                    _previewRequestsAllowed = false;
                    _settingsUpdateDelayTimer.Restart();
                }
            }
            else
            {
                PreviewUpdateRequired = true;
            }
        }

        /// <summary>
        /// Skips the timer: the inner flags are updated at once and the refresh is queued on the
        /// dispatcher directly.
        /// </summary>
        private void TriggerPreviewInvalidationWithoutDelay()
        {
            UpdateEicProperties();
            StartPreviewInvalidation();
        }

        /// <summary>
        /// Tells the inner control which job-specific settings exist; each flag is a null test on
        /// the job setting, and a null or empty ScannerIcc counts as not set.
        /// </summary>
        private void UpdateEicProperties()
        {
            _eicPreview.IsSetPrintQualitySetting = PrintQualitySetting != null;
            _eicPreview.IsSetStampSetting = StampSetting != null;
            _eicPreview.IsSetHpglSetting = HpglSetting != null;
            _eicPreview.IsSetPsSetting = PsSetting != null;
            _eicPreview.IsSetScanQualitySetting = ScanQualitySetting != null;
            _eicPreview.IsSetScannerIcc = !string.IsNullOrEmpty(ScannerIcc);
        }

        /// <summary>
        /// Starts a new tile preview session. With deep zoom off or no manager it does nothing.
        /// Otherwise, under the lock, previews for the old id are invalidated,
        /// PreviewUpdateRequired is cleared, a fresh Guid goes to the inner control, and a filter
        /// container built from the current settings initializes the manager for that id. A failed
        /// or skipped initialization is only traced; requests are reopened and the content
        /// refreshed in every case past the early return.
        /// </summary>
        private void UpdateCustomId()
        {
            if (!EnableDeepZoom || TilePreviewRequestManager == null)
            {
                return;
            }

            lock (_updateCustomIdObject)
            {
                // remove previous custom id and requests
                TilePreviewRequestManager.InvalidatePreviewsFor(_customId);

                PreviewUpdateRequired = false;

                _customId = Guid.NewGuid();
                _eicPreview.UpdateCustomId(_customId);

                var filterContainer = CreateFilterContainer();

                // Initialization needs the job file's file detail inside the container. Without it
                // only a warning is traced, and the new id stays uninitialized with the manager.
                if (filterContainer?.JobFile?.FileDetail != null)
                {
                    try
                    {
                        var managerInitialized = TilePreviewRequestManager.InitializeManagerFor(_customId, filterContainer);

                        // A false result from InitializeManagerFor only sets the flag; this method
                        // shows no message.
                        if (!managerInitialized && !_unsupportedFileFormatMessageDone)
                        {
                            // don't show it again, so we don't disrupt the user, because this message rarely adds value.
                            _unsupportedFileFormatMessageDone = true;
                        }
                    }
                    catch (InvalidOperationException exception)
                    {
                        // This should NOT happen. But better safe than crash!
                        LantavoTracer.TraceException(exception, "The current custom id is already in use. This shouldn't happen. Lets try it again.");

                        // An InvalidOperationException here means the manager already knows this
                        // id. The attempt is repeated once with another fresh Guid and a rebuilt
                        // container, and a second failure is only traced.
                        _customId = Guid.NewGuid();
                        _eicPreview.UpdateCustomId(_customId);
                        filterContainer = CreateFilterContainer();

                        if (filterContainer != null)
                        {
                            try
                            {
                                var managerInitialized = TilePreviewRequestManager.InitializeManagerFor(_customId, filterContainer);

                                if (!managerInitialized && !_unsupportedFileFormatMessageDone)
                                {
                                    // don't show it again, so we don't disrupt the user, because this message rarely adds value.
                                    _unsupportedFileFormatMessageDone = true;
                                }
                            }
                            catch (InvalidOperationException exceptionAgain)
                            {
                                // This should NOT happen. But better safe than crash!
                                LantavoTracer.TraceException(exceptionAgain, "Again. The current custom id is already in use.");
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Creating filter container for the tile previews failed.");
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Creating filter container for the tile previews failed.");
                }

                // Requests are reopened whatever the outcome of initialization, then the inner
                // control's content is refreshed under the current _customId.
                _previewRequestsAllowed = true;
                _eicPreview.UpdateContent();
            }
        }

        /// <summary>
        /// Looks up a localized warning by key in the current culture and shows it in a message box
        /// owned by the window that contains this control.
        /// </summary>
        private void ShowUnsupportedFileFormatForHighResolutionPreviewWarning()
        {
            var parent = Window.GetWindow(this);

            var warning = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_UnsupportedFileFormatForHighResolutionPreview");
            MessageBox.Show(parent, warning);
        }

        /// <summary>
        /// Gathers everything the tile renderer needs for the current job area into one
        /// LantavoTilePreviewFilterContainer. Each setting pair is resolved by its Use flag: true
        /// takes the job setting, false the Default one, and the chosen value may still be null.
        /// Returns null when there is no job area or when any step throws; the exception is traced.
        /// </summary>
        private LantavoTilePreviewFilterContainer CreateFilterContainer()
        {
            LantavoTilePreviewFilterContainer result = null;

            try
            {
                if (JobArea != null)
                {
                    LantavoPrintQualitySetting printQualitySetting;

                    if (UsePrintQualitySetting)
                    {
                        printQualitySetting = PrintQualitySetting;
                    }
                    else
                    {
                        printQualitySetting = DefaultPrintQualitySetting;
                    }

                    LantavoStampSetting stampSetting;

                    if (UseStampSetting)
                    {
                        stampSetting = StampSetting;
                    }
                    else
                    {
                        stampSetting = DefaultStampSetting;
                    }

                    LantavoHpglSetting hpglSetting;

                    if (UseHpglSetting)
                    {
                        hpglSetting = HpglSetting;
                    }
                    else
                    {
                        hpglSetting = DefaultHpglSetting;
                    }

                    LantavoPsSetting psSetting;

                    if (UsePsSetting)
                    {
                        psSetting = PsSetting;
                    }
                    else
                    {
                        psSetting = DefaultPsSetting;
                    }

                    LantavoScanQualitySetting scanQualitySetting;

                    if (UseScanQualitySetting)
                    {
                        scanQualitySetting = ScanQualitySetting;
                    }
                    else
                    {
                        scanQualitySetting = DefaultScanQualitySetting;
                    }

                    // The scanner profile becomes an empty string while UseScannerIcc is false,
                    // which is the same value UpdateEicProperties treats as not set.
                    var scannerIcc = UseScannerIcc ? ScannerIcc : string.Empty;

                    // The color mode comes from the chosen print quality setting, else from the
                    // chosen scan quality setting, else from the job area's own calculation. A
                    // result of UserDefined or None is then replaced by the page-wide calculation.
                    // Example: no print setting and a scan setting with UserDefined first give
                    // UserDefined, which is then replaced by
                    // LantavoJobArea.CalculateEffectiveColorMode for the area's page.
                    LantavoColorMode? colorModeProfileSetting = LantavoColorMode.UserDefined;

                    if (printQualitySetting != null)
                    {
                        colorModeProfileSetting = printQualitySetting.ColorMode;
                    }
                    else if (scanQualitySetting != null)
                    {
                        colorModeProfileSetting = scanQualitySetting.ColorMode;
                    }
                    else
                    {
                        colorModeProfileSetting = JobArea.CalculateEffectiveColorMode();
                    }

                    // in history user defined profiles bypassed the color mode setting.
                    // reason: don't complicate things, because the usefulness is not clearly defined.
                    if (colorModeProfileSetting == LantavoColorMode.UserDefined || colorModeProfileSetting == LantavoColorMode.None)
                    {
                        colorModeProfileSetting = LantavoJobArea.CalculateEffectiveColorMode(JobArea.JobPage);
                    }

                    try
                    {
                        // Any missing link in the chain from job area to job item yields None,
                        // which only traces a warning before the method continues.
                        var jobType = JobArea?.JobPage?.JobFile?.JobItem?.JobType ?? LantavoJobTypes.None;

                        if (jobType == LantavoJobTypes.None)
                        {
                            LantavoTracer.TraceWarning("JobType could not be determined");
                        }

                        LantavoRotation rotation;
                        // Scan jobs take the rotation from the job file's scan setting; all other
                        // job types use the area's effective rotation.
                        if (jobType.HasAny(LantavoJobTypes.Scan))
                        {
                            rotation = JobArea.JobPage.JobFile.ScanSetting.Rotation;
                        }
                        else
                        {
                            rotation = JobArea.UnitaryEffectiveRotation;
                        }

                        LantavoMillimeterRectangle printMilllimeterRectangle;

                        // With a positive scaling factor the print rectangle is the scaled
                        // absolute rectangle of the current panel, or of the area's first panel
                        // when no panel is set, and it stays null when the area has no panels.
                        // Otherwise it is the area's unscaled absolute rectangle.
                        if (JobArea.EffectiveScalingPlacement.ScalingFactor > 0)
                        {
                            var jobPanel = JobPanel ?? JobArea.JobPanels.FirstOrDefault();
                            printMilllimeterRectangle = jobPanel?.ScaledAbsoluteRectangle;
                        }
                        else
                        {
                            printMilllimeterRectangle = JobArea.AbsoluteRectangle;
                        }

                        result = new LantavoTilePreviewFilterContainer(printQualitySetting,
                            scanQualitySetting,
                            scannerIcc,
                            stampSetting,
                            hpglSetting,
                            psSetting,
                            JobArea.EffectiveScalingPlacement.ScalingFactor,
                            rotation,
                            printMilllimeterRectangle,
                            colorModeProfileSetting.Value,
                            JobPage.JobFile);
                    }
                    catch (ArgumentNullException exception)
                    {
                        LantavoTracer.TraceException(exception);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Can't create the filter container for the tile previews, because the job area object isn't set.");
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }

            return result;
        }
        #endregion

        #region bindings
        /// <summary>
        /// Runs once from the constructor. Plain values are assigned first, then the bindings.
        /// OwnBinding reads this control's properties; JobPageBinding and JobPanelBinding prefix
        /// the path with JobPage or JobPanel, so they resolve through those CLR properties and
        /// follow replacements via PropertyChanged. TwoWay bindings let the inner control write
        /// toggles, zoom, AOI values and the viewport back to this control, where the property
        /// callbacks react.
        /// </summary>
        private void AssignPropertiesAndSetBindings()
        {
            // simple assignments
            _eicPreview.FrameBrush = _previewFrameBrush;
            _eicPreview.BorderBackground = _previewBorderBackground;
            _eicPreview.OffsetBackground = _previewOffsetBackground;

            SetBindingForSource(true);
            // While PageDetail cannot be resolved the fallback size of 768 by 576 is used.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.SourceWidthProperty, JobPageBinding("PageDetail.Size.Width", null, null, _defaultImageWidth));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.SourceHeightProperty, JobPageBinding("PageDetail.Size.Height", null, null, _defaultImageHeight));
            SetBindingsForViewport();
            SetBindingsForBordersAndOffsets();
            // The scaling percentage reaches ScalingFactor through PercentageToFactorExtension.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ScalingFactorProperty, JobPageBinding("UnitaryScalingPercentage", LantavoGenericConverterMarkupExtension<PercentageToFactorExtension, double, object, double>.Converter, null));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ScaleHorizontalProperty, JobPageBinding("UnitaryMirroring", LantavoGenericConverterMarkupExtension<MirroringToScaleExtension, LantavoMirroring, LantavoMirroring, int>.Converter, LantavoMirroring.Horizontal));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.RotationAngleProperty, OwnBinding("RotationAngle"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ColorModeProperty, JobPageBinding("UnitaryPrintQualitySetting.EffectiveColorMode"));
            // The highlighted corner depends on two inputs, the page's legend location and the
            // first job area's folding flag, combined by LegendLocationToCornerExtension.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.HighlightedCornerProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<LegendLocationToCornerExtension, object, LantavoCorner>.Converter, null, "PageDetail.LegendLocation", "JobAreas[0].Finishing.Folding.UseLegendPosition"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.RulerVisibleProperty, OwnBinding("RulerVisible"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UnitLengthProperty, OwnBinding("UnitLength"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UnitIsImperialProperty, OwnBinding("UnitIsImperial"));

            // The stamp mode depends on HideStamp, Stamp and JobPage; it is applied here with the
            // initial values and reapplied by the stamp callbacks and by JobPage_PropertyChanged.
            SetBindingsForStamp();
            _eicPreview.SetBinding(LantavoEnhancedImageControl.EnableManipulationsProperty, OwnBinding("EnableManipulations"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.EnableDeepZoomProperty, OwnBinding("EnableDeepZoom"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.EnablePlacementOffsetProperty, OwnBinding("EnablePlacementOffset"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.StretchWhenSizeChangedProperty, OwnBinding("StretchWhenSizeChanged"));
            // Two-way, so zoom changes made inside the inner control become visible through this
            // control's ZoomLevel.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ZoomLevelProperty, OwnBinding("ZoomLevel", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.RequestTilePreviewProperty, OwnBinding("RequestTilePreviewCommand"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UsePrintQualitySettingProperty, OwnBinding("UsePrintQualitySetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedPrintQualitySettingProperty, OwnBinding("ToggleAllowedPrintQualitySetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseStampSettingProperty, OwnBinding("UseStampSetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedStampSettingProperty, OwnBinding("ToggleAllowedStampSetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseHpglSettingProperty, OwnBinding("UseHpglSetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedHpglSettingProperty, OwnBinding("ToggleAllowedHpglSetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UsePsSettingProperty, OwnBinding("UsePsSetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedPsSettingProperty, OwnBinding("ToggleAllowedPsSetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseScanQualitySettingProperty, OwnBinding("UseScanQualitySetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedScanQualitySettingProperty, OwnBinding("ToggleAllowedScanQualitySetting", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseScannerIccProperty, OwnBinding("UseScannerIcc", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedScannerIccProperty, OwnBinding("ToggleAllowedScannerIcc", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.InvalidatePreviewCommandProperty, OwnBinding("InvalidatePreviewCommand"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseAutoUpdateProperty, OwnBinding("UseAutoUpdate", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.PreviewUpdateRequiredProperty, OwnBinding("PreviewUpdateRequired", BindingMode.TwoWay));
            SetBindingsForAoiSelection();

            // The inner control receives the same manager that UpdateCustomId initializes and that
            // RequestTilePreviewCommand sends requests to.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.TilePreviewRequestManagerProperty, OwnBinding("TilePreviewRequestManager"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ColorPickerResultCommandProperty, OwnBinding("ColorPickerResultCommand"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.EnableColorPickerProperty, OwnBinding("EnableColorPicker", BindingMode.TwoWay));

            // Offsets are bound two-way into the job page's placement setting, so offset edits
            // made in the inner control are written into the job data.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.OffsetHorizontalProperty, JobPageBinding("UnitaryPlacementSetting.OffsetHorizontal", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.OffsetVerticalProperty, JobPageBinding("UnitaryPlacementSetting.OffsetVertical", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.PrintSizeWidthProperty, JobPageBinding("UnitaryPrintSize.Width"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.PrintSizeHeightProperty, JobPageBinding("UnitaryPrintSize.Height"));

            _eicPreview.SetBinding(LantavoEnhancedImageControl.InheritSizeFromParentProperty, OwnBinding("InheritSizeFromParent", BindingMode.OneWay));

            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowGamutWarningProperty, OwnBinding("ShowGamutWarning", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowSoftProofProperty, OwnBinding("ShowSoftProof", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowGamutWarningIsEnabledProperty, OwnBinding("ShowGamutWarningIsEnabled", BindingMode.OneWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowAoiIsAvailableProperty, OwnBinding("ShowAoiIsAvailable", BindingMode.OneWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.CurrentPrinterIccProperty, OwnBinding("CurrentPrinterIcc", BindingMode.OneWay));

            _eicPreview.SetBinding(LantavoEnhancedImageControl.ViewportProperty, OwnBinding("Viewport", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowNavigationWindowProperty, OwnBinding("ShowNavigationWindow", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowNavigationWindowIsEnabledProperty, OwnBinding("ShowNavigationWindowIsEnabled", BindingMode.TwoWay));
        }

        /// <summary>
        /// Queued at normal dispatcher priority. When UseThumbnail is null the choice is automatic:
        /// thumbnail when there is no page or the page has no simple preview. The binding is
        /// replaced only when the choice changed or forceSetBinding is set, and only while visible;
        /// a skipped call leaves _useThumbnail unchanged for the next comparison. Example:
        /// UseThumbnail null and a page with a simple preview give false, and Source is bound to
        /// JobPage.SimplePreviewPath.
        /// </summary>
        private void SetBindingForSource(bool forceSetBinding)
        {
            LantavoTaskExtensions.WaitNot(LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                bool useThumbnail = UseThumbnail ?? (JobPage == null || !JobPage.IsSimplePreviewAvailable);

                if (((_useThumbnail != useThumbnail) || forceSetBinding) && IsVisible)
                {
                    _useThumbnail = useThumbnail;
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.SourceProperty, JobPageBinding(_useThumbnail ? "ThumbnailPath" : "SimplePreviewPath"));
                }
            }), "SetBindingForSource");
        }

        /// <summary>
        /// Picks the crop bindings for one of three modes. AOI mode crops to the inked area when
        /// the page uses it and its area is positive, and otherwise clears all four crop bindings
        /// so the whole page shows. With a JobPanel the crops follow the panel's place within its
        /// area. Otherwise they follow the first job area's effective rectangle. Left and top pass
        /// converter parameter false; right and bottom pass true and add the size path.
        /// </summary>
        private void SetBindingsForViewport()
        {
            if (ShowAoi)
            {
                if (JobPage?.IsInkedArea == true && JobPage?.PageDetail?.InkedArea?.Area > 0)
                {
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropLeftProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, double>.Converter, false, "PageDetail.Size.Width", "PageDetail.InkedAreaRelative.Position.Left"));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropTopProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, double>.Converter, false, "PageDetail.Size.Height", "PageDetail.InkedAreaRelative.Position.Top"));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropRightProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, double>.Converter, true, "PageDetail.Size.Width", "PageDetail.InkedAreaRelative.Position.Left", "PageDetail.InkedAreaRelative.Size.Width"));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropBottomProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, double>.Converter, true, "PageDetail.Size.Height", "PageDetail.InkedAreaRelative.Position.Top", "PageDetail.InkedAreaRelative.Size.Height"));
                }
                else
                {
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropLeftProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropTopProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropRightProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropBottomProperty);
                }
            }
            else if (JobPanel != null)
            {
                // Panel crops use PanelToCropValuesExtension. Left and top get four inputs; right
                // and bottom add the panel size as a fifth, which selects the far-edge formula.
                // The page size and area bindings are shared between the two sides of each axis.
                var widthBinding = JobPageBinding("PageDetail.Size.Width");
                var effectiveAreaLeftBinding = JobPanelBinding("JobArea.EffectiveRectangle.Position.Left");
                var effectiveAreaWidthBinding = JobPanelBinding("JobArea.EffectiveRectangle.Size.Width");
                var panelLeftBinding = JobPanelBinding("Rectangle.Position.Left");
                var panelWidthBinding = JobPanelBinding("Rectangle.Size.Width");

                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropLeftProperty, MultiBinding(LantavoGenericMultiConverterMarkupExtension<PanelToCropValuesExtension, bool, double>.Converter, false, widthBinding, effectiveAreaLeftBinding, effectiveAreaWidthBinding, panelLeftBinding));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropRightProperty, MultiBinding(LantavoGenericMultiConverterMarkupExtension<PanelToCropValuesExtension, bool, double>.Converter, false, widthBinding, effectiveAreaLeftBinding, effectiveAreaWidthBinding, panelLeftBinding, panelWidthBinding));

                var heightBinding = JobPageBinding("PageDetail.Size.Height");
                var effectiveAreaTopBinding = JobPanelBinding("JobArea.EffectiveRectangle.Position.Top");
                var effectiveAreaHeightBinding = JobPanelBinding("JobArea.EffectiveRectangle.Size.Height");
                var panelTopBinding = JobPanelBinding("Rectangle.Position.Top");
                var panelHeightBinding = JobPanelBinding("Rectangle.Size.Height");

                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropTopProperty, MultiBinding(LantavoGenericMultiConverterMarkupExtension<PanelToCropValuesExtension, bool, double>.Converter, false, heightBinding, effectiveAreaTopBinding, effectiveAreaHeightBinding, panelTopBinding));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropBottomProperty, MultiBinding(LantavoGenericMultiConverterMarkupExtension<PanelToCropValuesExtension, bool, double>.Converter, false, heightBinding, effectiveAreaTopBinding, effectiveAreaHeightBinding, panelTopBinding, panelHeightBinding));
            }
            else
            {
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropLeftProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, double>.Converter, false, "PageDetail.Size.Width", "JobAreas[0].EffectiveRectangle.Position.Left"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropTopProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, double>.Converter, false, "PageDetail.Size.Height", "JobAreas[0].EffectiveRectangle.Position.Top"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropRightProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, double>.Converter, true, "PageDetail.Size.Width", "JobAreas[0].EffectiveRectangle.Position.Left", "JobAreas[0].EffectiveRectangle.Size.Width"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropBottomProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, double>.Converter, true, "PageDetail.Size.Height", "JobAreas[0].EffectiveRectangle.Position.Top", "JobAreas[0].EffectiveRectangle.Size.Height"));
            }
        }

        /// <summary>
        /// All five AOI values are two-way, so AOI editing inside the inner control writes here,
        /// where AoiPropertyChangedCallback and ShowAoiPropertyChangedCallback react.
        /// </summary>
        private void SetBindingsForAoiSelection()
        {
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowAoiProperty, OwnBinding("ShowAoi", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.AoiOffsetXProperty, OwnBinding("AoiOffsetX", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.AoiOffsetYProperty, OwnBinding("AoiOffsetY", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.AoiWidthProperty, OwnBinding("AoiWidth", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.AoiHeightProperty, OwnBinding("AoiHeight", BindingMode.TwoWay));
        }

        /// <summary>
        /// Maps the job's placement borders onto the inner control's four sides according to the
        /// area's effective rotation. For any other rotation value, or with no job area, no border
        /// binding is changed and earlier bindings stay in place. With HideBorders each side
        /// combines its border with a placement offset and frame and offset are zeroed; otherwise
        /// borders bind directly, frames bind to this control's Frame properties and offsets to the
        /// placement offsets.
        /// </summary>
        private void SetBindingsForBordersAndOffsets()
        {
            if (HideBorders)
            {
                switch (JobArea?.UnitaryEffectiveRotation)
                {
                    case LantavoRotation.Rotation90:
                        // Left and top add the horizontal and vertical offset; right and bottom
                        // take the offset through DoubleToOppositeExtension before
                        // DoublesToSumExtension combines it with the border.
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderLeft"), PathTuple("UnitaryPlacementSetting.OffsetHorizontal")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderTop"), PathTuple("UnitaryPlacementSetting.OffsetVertical")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderRight"), PathTuple("UnitaryPlacementSetting.OffsetHorizontal", LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>.Converter)));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderBottom"), PathTuple("UnitaryPlacementSetting.OffsetVertical", LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>.Converter)));
                        break;

                    // Example of the mapping: at Rotation180 the inner left side uses
                    // BorderBottom, top uses BorderLeft, right uses BorderTop and bottom uses
                    // BorderRight.
                    case LantavoRotation.Rotation180:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderBottom"), PathTuple("UnitaryPlacementSetting.OffsetHorizontal")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderLeft"), PathTuple("UnitaryPlacementSetting.OffsetVertical")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderTop"), PathTuple("UnitaryPlacementSetting.OffsetHorizontal", LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>.Converter)));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderRight"), PathTuple("UnitaryPlacementSetting.OffsetVertical", LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>.Converter)));
                        break;

                    case LantavoRotation.Rotation270:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderRight"), PathTuple("UnitaryPlacementSetting.OffsetHorizontal")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderBottom"), PathTuple("UnitaryPlacementSetting.OffsetVertical")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderLeft"), PathTuple("UnitaryPlacementSetting.OffsetHorizontal", LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>.Converter)));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderTop"), PathTuple("UnitaryPlacementSetting.OffsetVertical", LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>.Converter)));
                        break;

                    case LantavoRotation.Rotation0:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderTop"), PathTuple("UnitaryPlacementSetting.OffsetHorizontal")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderRight"), PathTuple("UnitaryPlacementSetting.OffsetVertical")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderBottom"), PathTuple("UnitaryPlacementSetting.OffsetHorizontal", LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>.Converter)));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, JobPageMultiBinding(LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>.Converter, 0d, PathTuple("UnitaryPlacementSetting.BorderLeft"), PathTuple("UnitaryPlacementSetting.OffsetVertical", LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>.Converter)));
                        break;
                }

                // The placement offset is already part of the border sums above, and frames and
                // offsets are set to zero in this mode.
                _eicPreview.FrameLeft = 0d;
                _eicPreview.FrameTop = 0d;
                _eicPreview.FrameRight = 0d;
                _eicPreview.FrameBottom = 0d;
                _eicPreview.OffsetLeft = 0d;
                _eicPreview.OffsetTop = 0d;
            }
            else
            {
                switch (JobArea?.UnitaryEffectiveRotation)
                {
                    case LantavoRotation.Rotation90:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, JobPageBinding("UnitaryPlacementSetting.BorderLeft"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, JobPageBinding("UnitaryPlacementSetting.BorderTop"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, JobPageBinding("UnitaryPlacementSetting.BorderRight"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, JobPageBinding("UnitaryPlacementSetting.BorderBottom"));
                        break;

                    case LantavoRotation.Rotation180:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, JobPageBinding("UnitaryPlacementSetting.BorderBottom"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, JobPageBinding("UnitaryPlacementSetting.BorderLeft"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, JobPageBinding("UnitaryPlacementSetting.BorderTop"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, JobPageBinding("UnitaryPlacementSetting.BorderRight"));
                        break;

                    case LantavoRotation.Rotation270:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, JobPageBinding("UnitaryPlacementSetting.BorderRight"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, JobPageBinding("UnitaryPlacementSetting.BorderBottom"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, JobPageBinding("UnitaryPlacementSetting.BorderLeft"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, JobPageBinding("UnitaryPlacementSetting.BorderTop"));
                        break;

                    case LantavoRotation.Rotation0:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, JobPageBinding("UnitaryPlacementSetting.BorderTop"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, JobPageBinding("UnitaryPlacementSetting.BorderRight"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, JobPageBinding("UnitaryPlacementSetting.BorderBottom"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, JobPageBinding("UnitaryPlacementSetting.BorderLeft"));
                        break;
                }

                _eicPreview.SetBinding(LantavoEnhancedImageControl.FrameLeftProperty, OwnBinding("FrameLeft"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.FrameTopProperty, OwnBinding("FrameTop"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.FrameRightProperty, OwnBinding("FrameRight"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.FrameBottomProperty, OwnBinding("FrameBottom"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.OffsetLeftProperty, JobPageBinding("UnitaryPlacementSetting.OffsetHorizontal"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.OffsetTopProperty, JobPageBinding("UnitaryPlacementSetting.OffsetVertical"));
            }

            _eicPreview.CutOffset = false;
        }

        /// <summary>
        /// Applies one of three stamp modes. HideStamp clears all nine stamp values and their
        /// bindings. An explicit Stamp image binds the inner stamp and its geometry to this
        /// control's Stamp properties, taking the size from the image. Otherwise the stamp is
        /// rendered from the job page's unitary stamp setting, with size and border positions
        /// computed once as local values and only anchor and angle bound to the job page.
        /// </summary>
        private void SetBindingsForStamp()
        {
            if (HideStamp)
            {
                _eicPreview.Stamp = null;
                _eicPreview.StampWidth = null;
                _eicPreview.StampHeight = null;
                _eicPreview.StampLeft = null;
                _eicPreview.StampTop = null;
                _eicPreview.StampRight = null;
                _eicPreview.StampBottom = null;
                _eicPreview.StampAnchor = null;
                _eicPreview.StampAngle = null;

                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampWidthProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampHeightProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampLeftProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampTopProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampRightProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampBottomProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampAnchorProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampAngleProperty);
            }
            else if (Stamp != null)
            {
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampProperty, OwnBinding("Stamp"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampWidthProperty, OwnBinding("Stamp.Width"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampHeightProperty, OwnBinding("Stamp.Height"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampLeftProperty, OwnBinding("StampLeft"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampTopProperty, OwnBinding("StampTop"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampRightProperty, OwnBinding("StampRight"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampBottomProperty, OwnBinding("StampBottom"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampAnchorProperty, OwnBinding("StampAnchor"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampAngleProperty, OwnBinding("StampAngle"));
            }
            else
            {
                var stamp = JobPage?.UnitaryStamp;
                // MakeStampImage receives the setting, which may be null, and this control; a null
                // image gives a stamp size of zero below.
                var stampImage = VelbeNia.MakeStampImage(JobPage?.UnitaryStamp?.Setting, this);

                double scaleFactorFont = 1d;
                double scaleFactorPosition = 1d;

                // A scaling percentage of -1 leaves both factors at 1. Otherwise ScaleWithImage
                // scales the stamp size and ScalePositionWithImage scales its border offsets.
                // Example: at 150 percent a 200 by 80 stamp with ScaleWithImage becomes 300 by
                // 120, and a Border.Left of 10 with ScalePositionWithImage becomes 15.
                if (stamp != null && JobPage.UnitaryScalingPercentage != -1d)
                {
                    if (stamp.Setting.ScaleWithImage)
                    {
                        scaleFactorFont = JobPage.UnitaryScalingPercentage * 0.01;
                    }

                    if (stamp.Setting.ScalePositionWithImage)
                    {
                        scaleFactorPosition = JobPage.UnitaryScalingPercentage * 0.01;
                    }
                }

                _eicPreview.Stamp = stampImage;
                _eicPreview.StampWidth = stampImage != null ? stampImage.Width * scaleFactorFont : 0;
                _eicPreview.StampHeight = stampImage != null ? stampImage.Height * scaleFactorFont : 0;

                // These values are not bound, so they change only when this method runs again, for
                // example when the job page reports a new UnitaryStamp.
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampWidthProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampHeightProperty);

                _eicPreview.StampLeft = stamp != null ? stamp.Setting.Border.Left * scaleFactorPosition : 0;
                _eicPreview.StampTop = stamp != null ? stamp.Setting.Border.Top * scaleFactorPosition : 0;
                _eicPreview.StampRight = stamp != null ? stamp.Setting.Border.Right * scaleFactorPosition : 0;
                _eicPreview.StampBottom = stamp != null ? stamp.Setting.Border.Bottom * scaleFactorPosition : 0;

                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampLeftProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampTopProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampRightProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampBottomProperty);

                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampAnchorProperty, JobPageBinding("UnitaryStamp.Setting.Anchor"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.StampAngleProperty, JobPageBinding("UnitaryStamp.Setting.Angle"));
            }
        }

        /// <summary>
        /// First of a chain of three trackers: page detail, its inked area, and the inked area's
        /// size. Each one detaches from the old object, attaches to the new one and hands the next
        /// level on, so the chain ends in SetBindingsForViewport. Passing the instance already
        /// tracked returns at once.
        /// </summary>
        private void SetJobPageDetails(LantavoPageDetail pageDetail)
        {
            if (_pageDetail == pageDetail)
            {
                return;
            }

            if (_pageDetail != null)
            {
                _pageDetail.PropertyChanged -= PageDetail_PropertyChanged;
            }

            _pageDetail = pageDetail;

            if (_pageDetail != null)
            {
                _pageDetail.PropertyChanged += PageDetail_PropertyChanged;
            }

            SetInkedArea(_pageDetail?.InkedArea);
        }

        /// <summary>
        /// Only a replaced InkedArea matters here; it moves the tracking to the new rectangle.
        /// </summary>
        private void PageDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "InkedArea")
                {
                    SetInkedArea(_pageDetail?.InkedArea);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void SetInkedArea(LantavoMillimeterRectangle inkedArea)
        {
            if (_inkedArea == inkedArea)
            {
                return;
            }

            if (_inkedArea != null)
            {
                _inkedArea.PropertyChanged -= InkedArea_PropertyChanged;
            }

            _inkedArea = inkedArea;

            if (_inkedArea != null)
            {
                _inkedArea.PropertyChanged += InkedArea_PropertyChanged;
            }

            SetInkedAreasSize(_inkedArea?.Size);
        }

        /// <summary>
        /// A replaced Size moves the size tracking; Left or Top changes rebuild the crop bindings
        /// directly.
        /// </summary>
        private void InkedArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Size")
                {
                    SetInkedAreasSize(_inkedArea?.Size);
                }

                if (e.PropertyName == "Left" || e.PropertyName == "Top")
                {
                    SetBindingsForViewport();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void SetInkedAreasSize(LantavoMillimeterSize size)
        {
            if (_inkedAreasSize == size)
            {
                return;
            }

            if (_inkedAreasSize != null)
            {
                _inkedAreasSize.PropertyChanged -= InkedAreasSize_PropertyChanged;
            }

            _inkedAreasSize = size;

            if (_inkedAreasSize != null)
            {
                _inkedAreasSize.PropertyChanged += InkedAreasSize_PropertyChanged;
            }

            SetBindingsForViewport();
        }

        private void InkedAreasSize_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Width or Height changes matter because the AOI branch of SetBindingsForViewport
                // tests the inked area's Area before binding the crops.
                if (e.PropertyName == "Width" || e.PropertyName == "Height")
                {
                    SetBindingsForViewport();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void JobAreas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Both page and area data sources keep JobArea on the page's first area when the
                // collection changes; a panel data source keeps its area.
                if (DataSource is LantavoJobPage)
                {
                    JobArea = JobPage?.JobAreas.FirstOrDefault();
                }
                else if (DataSource is LantavoJobArea)
                {
                    // React to changes at "JobAreas[0].EffectiveRectangle.Position.Left" 
                    JobArea = JobPage?.JobAreas.FirstOrDefault();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void JobArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A replaced Rectangle moves the ComplexPropertyChanging subscription to the new
                // instance and rebuilds the crop bindings.
                if (e.PropertyName == "Rectangle")
                {
                    SetRectangle(JobArea.Rectangle);
                    SetBindingsForViewport();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Same tracking pattern as the page detail chain: detach from the old rectangle, attach to
        /// the new one, and return at once for the same instance.
        /// </summary>
        private void SetRectangle(LantavoRelativeRectangle rectangle)
        {
            if (_rectangle == rectangle)
            {
                return;
            }

            if (_rectangle != null)
            {
                _rectangle.ComplexPropertyChanging -= Rectangle_ComplexPropertyChanging;
            }

            _rectangle = rectangle;

            if (_rectangle != null)
            {
                _rectangle.ComplexPropertyChanging += Rectangle_ComplexPropertyChanging;
            }
        }

        /// <summary>
        /// SRS_CS_Lantavo_336.7. 
        /// </summary>
        private void Rectangle_ComplexPropertyChanging(object sender, EventArgs e)
        {
            try
            {
                // Changes inside the tracked rectangle rebuild the crop bindings.
                SetBindingsForViewport();
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Reacts to changes of the current page: a new simple preview path may need a different
        /// source binding, a new unitary stamp reapplies the stamp mode, inked-area or dimension
        /// changes rebuild the crops, a new PageDetail restarts the tracking chain, and a scaling
        /// change forces a refresh regardless of UseAutoUpdate.
        /// </summary>
        private void JobPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "SimplePreviewPath":
                        // Data source is updated in another thread every time the property changes.
                        SetBindingForSource(false);
                        break;

                    case "UnitaryStamp":
                        SetBindingsForStamp();
                        break;

                    case "IsInkedArea":
                    case "Dimension":
                        SetBindingsForViewport();
                        break;

                    case "PageDetail":
                        SetJobPageDetails(JobPage?.PageDetail);
                        break;

                    case "UnitaryScalingPercentage":
                        TriggerPreviewInvalidation(true);
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void UnitaryPrintQualitySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only the listed color-related properties schedule a refresh; other changes of
                // the print quality setting are ignored here.
                switch (e.PropertyName)
                {
                    case "ColorManagementColorSpace":
                    case "FilterChainBlack":
                    case "FilterChainCmyk":
                    case "FilterChainGray":
                    case "FilterChainLab":
                    case "FilterChainRgb":
                    case "EffectiveColorMode":
                        TriggerPreviewInvalidation(false);
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Every property change of the ICC setting schedules a refresh, subject to
                // UseAutoUpdate.
                TriggerPreviewInvalidation(false);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// All bindings in this class come from this overload chain: the source is this control,
        /// the default mode is OneWay, and there is no converter unless one is given.
        /// </summary>
        private Binding OwnBinding(string path)
        {
            return OwnBinding(path, BindingMode.OneWay, null, (object)null);
        }

        private Binding OwnBinding(string path, BindingMode mode)
        {
            return OwnBinding(path, mode, null, (object)null);
        }

        private Binding OwnBinding(string path, IValueConverter converter, [CanBeNull] object parameter)
        {
            return OwnBinding(path, BindingMode.OneWay, converter, parameter);
        }

        private Binding OwnBinding(string path, BindingMode mode, IValueConverter converter, [CanBeNull] object parameter)
        {
            var binding = new Binding(path)
            {
                Source = this,
                Mode = mode,
                Converter = converter,
                ConverterParameter = parameter
            };

            return binding;
        }

        private Binding JobPanelBinding(string path)
        {
            return JobPanelBinding(path, BindingMode.OneWay, null, (object) null);
        }

        private Binding JobPanelBinding(string path, BindingMode mode)
        {
            return JobPanelBinding(path, mode, null, (object) null);
        }

        private Binding JobPanelBinding(string path, IValueConverter converter, [CanBeNull] object parameter)
        {
            return JobPanelBinding(path, BindingMode.OneWay, converter, parameter);
        }

        /// <summary>
        /// Prefixing JobPanel routes the path through this control's JobPanel property; while the
        /// panel is null the binding has no value, and the FallbackValue overload below supplies
        /// one.
        /// </summary>
        private Binding JobPanelBinding(string path, BindingMode mode, IValueConverter converter, [CanBeNull] object parameter)
        {
            string bindingPath = "JobPanel." + path;
            return OwnBinding(bindingPath, mode, converter, parameter);
        }

        private Binding JobPanelBinding(string path, IValueConverter converter, [CanBeNull] object parameter, [CanBeNull] object fallbackValue)
        {
            var binding = JobPanelBinding(path, converter, parameter);
            binding.FallbackValue = fallbackValue;
            return binding;
        }

        private Binding JobPageBinding(string path)
        {
            return JobPageBinding(path, BindingMode.OneWay, null, (object)null);
        }

        private Binding JobPageBinding(string path, BindingMode mode)
        {
            return JobPageBinding(path, mode, null, (object)null);
        }

        private Binding JobPageBinding(string path, IValueConverter converter, [CanBeNull] object parameter)
        {
            return JobPageBinding(path, BindingMode.OneWay, converter, parameter);
        }

        private Binding JobPageBinding(string path, BindingMode mode, IValueConverter converter, [CanBeNull] object parameter)
        {
            // Prefixing JobPage routes the path through this control's JobPage property, so every
            // job page binding follows page replacements via PropertyChanged.
            string bindingPath = "JobPage." + path;
            return OwnBinding(bindingPath, mode, converter, parameter);
        }

        private Binding JobPageBinding(string path, IValueConverter converter, [CanBeNull] object parameter, [CanBeNull] object fallbackValue)
        {
            var binding = JobPageBinding(path, converter, parameter);
            binding.FallbackValue = fallbackValue;
            return binding;
        }

        /// <summary>
        /// Builds a OneWay MultiBinding from the given children; each child keeps its own source,
        /// path and converter.
        /// </summary>
        private static MultiBinding MultiBinding(IMultiValueConverter converter, [CanBeNull] object parameter, params BindingBase[] bindings)
        {
            var result = new MultiBinding
            {
                Mode = BindingMode.OneWay,
                Converter = converter,
                ConverterParameter = parameter
            };

            foreach (var binding in bindings)
            {
                result.Bindings.Add(binding);
            }

            return result;
        }

        private MultiBinding JobPageMultiBinding(IMultiValueConverter converter, [CanBeNull] object parameter, params string[] paths)
        {
            return MultiBinding(converter, parameter, paths.Select(path => JobPageBinding(path)).ToArray());
        }

        /// <summary>
        /// Each tuple carries the path, converter and parameter of one child binding, so a single
        /// input, such as an offset passed through DoubleToOppositeExtension, is converted before
        /// the multi converter sees it.
        /// </summary>
        private MultiBinding JobPageMultiBinding(IMultiValueConverter converter, [CanBeNull] object parameter, params Tuple<string, IValueConverter, object>[] pathTuples)
        {
            return MultiBinding(converter, parameter, pathTuples.Select(pathTuple => JobPageBinding(pathTuple.Item1, pathTuple.Item2, pathTuple.Item3)).ToArray());
        }

        private static Tuple<string, IValueConverter, object> PathTuple(string path)
        {
            return PathTuple(path, null);
        }

        private static Tuple<string, IValueConverter, object> PathTuple(string path, IValueConverter converter)
        {
            return PathTuple(path, converter, null);
        }

        private static Tuple<string, IValueConverter, object> PathTuple(string path, IValueConverter converter, object parameter)
        {
            return new Tuple<string, IValueConverter, object>(path, converter, parameter);
        }
        #endregion
        #endregion

        #region public dependency properties.
        /// <summary>
        /// DataSource is the only input for the shown content; its callback resolves it into
        /// JobPage, JobArea and JobPanel.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, object>(x => x.DataSource, null, false, DataSourcePropertyChangedCallback);

        public static readonly DependencyProperty RulerVisibleProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, bool>(x => x.RulerVisible);
        public static readonly DependencyProperty UnitLengthProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.UnitLength);
        public static readonly DependencyProperty UnitIsImperialProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, bool>(x => x.UnitIsImperial);

        public static readonly DependencyProperty RotationAngleProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.RotationAngle, null, false, RotationAnglePropertyChangedCallback);
        /// <summary>
        /// Null means the automatic choice in SetBindingForSource; true or false forces the
        /// thumbnail or the simple preview.
        /// </summary>
        public static readonly DependencyProperty UseThumbnailProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, bool?>(x => x.UseThumbnail, null, false, UseThumbnailPropertyChangedCallback);

        #region border/frame properties.
        public static readonly DependencyProperty FrameLeftProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.FrameLeft);
        public static readonly DependencyProperty FrameTopProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.FrameTop);
        public static readonly DependencyProperty FrameRightProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.FrameRight);
        public static readonly DependencyProperty FrameBottomProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.FrameBottom);

        public static readonly DependencyProperty HideBordersProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, bool>(x => x.HideBorders, false, false, HideBordersPropertyChangedCallback);
        #endregion

        #region stamp properties.
        public static readonly DependencyProperty HideStampProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, bool>(x => x.HideStamp, false, false, StampPropertyChangedCallback);
        public static readonly DependencyProperty StampProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, ImageSource>(x => x.Stamp, null, false, StampPropertyChangedCallback);
        public static readonly DependencyProperty StampLeftProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.StampLeft);
        public static readonly DependencyProperty StampTopProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.StampTop);
        public static readonly DependencyProperty StampRightProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.StampRight);
        public static readonly DependencyProperty StampBottomProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.StampBottom);
        public static readonly DependencyProperty StampAnchorProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, LantavoAnchorPage?>(x => x.StampAnchor);
        public static readonly DependencyProperty StampAngleProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, double?>(x => x.StampAngle);
        #endregion

        #region miscellaneous.
        public static readonly DependencyProperty EnableManipulationsProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, bool>(x => x.EnableManipulations);

        public static readonly DependencyProperty EnableDeepZoomProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, bool>(x => x.EnableDeepZoom);

        public static readonly DependencyProperty EnablePlacementOffsetProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, bool>(x => x.EnablePlacementOffset);

        public static readonly DependencyProperty StretchWhenSizeChangedProperty = VelbeNia.RegisterDependencyProperty<LantavoJobPagePreviewControl, LantavoStretchBy>(x => x.StretchWhenSizeChanged, LantavoStretchBy.BothByMinimum);
        #endregion

        #region settings
        /// <summary>
        /// Settings come in pairs of a job-specific value and a Default value, each with a Use flag
        /// that defaults to true. CreateFilterContainer picks between them, and each callback
        /// schedules a refresh only when the change can affect that pick.
        /// </summary>
        public static readonly DependencyProperty PrintQualitySettingProperty = DependencyProperty.Register("PrintQualitySetting", typeof(LantavoPrintQualitySetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, PrintQualitySettingPropertyChangedCallback));
        public static readonly DependencyProperty DefaultPrintQualitySettingProperty = DependencyProperty.Register("DefaultPrintQualitySetting", typeof(LantavoPrintQualitySetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, DefaultPrintQualitySettingPropertyChangedCallback));
        public static readonly DependencyProperty StampSettingProperty = DependencyProperty.Register("StampSetting", typeof(LantavoStampSetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, StampSettingPropertyChangedCallback));
        public static readonly DependencyProperty DefaultStampSettingProperty = DependencyProperty.Register("DefaultStampSetting", typeof(LantavoStampSetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, DefaultStampSettingPropertyChangedCallback));
        public static readonly DependencyProperty HpglSettingProperty = DependencyProperty.Register("HpglSetting", typeof(LantavoHpglSetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, HpglSettingPropertyChangedCallback));
        public static readonly DependencyProperty DefaultHpglSettingProperty = DependencyProperty.Register("DefaultHpglSetting", typeof(LantavoHpglSetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, DefaultHpglSettingPropertyChangedCallback));
        public static readonly DependencyProperty PsSettingProperty = DependencyProperty.Register("PsSetting", typeof(LantavoPsSetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, PsSettingPropertyChangedCallback));
        public static readonly DependencyProperty DefaultPsSettingProperty = DependencyProperty.Register("DefaultPsSetting", typeof(LantavoPsSetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, DefaultPsSettingPropertyChangedCallback));
        public static readonly DependencyProperty ScanQualitySettingProperty = DependencyProperty.Register("ScanQualitySetting", typeof(LantavoScanQualitySetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, ScanQualitySettingPropertyChangedCallback));
        public static readonly DependencyProperty ScannerIccProperty = DependencyProperty.Register("ScannerIcc", typeof(string), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, ScannerIccPropertyChangedCallback));
        public static readonly DependencyProperty DefaultScanQualitySettingProperty = DependencyProperty.Register("DefaultScanQualitySetting", typeof(LantavoScanQualitySetting), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, DefaultScanQualitySettingPropertyChangedCallback));
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(1d, null));
        public static readonly DependencyProperty UsePrintQualitySettingProperty = DependencyProperty.Register("UsePrintQualitySetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true, UsePrintQualitySettingPropertyChangedCallback));
        public static readonly DependencyProperty ToggleAllowedPrintQualitySettingProperty = DependencyProperty.Register("ToggleAllowedPrintQualitySetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        public static readonly DependencyProperty UseStampSettingProperty = DependencyProperty.Register("UseStampSetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true, UseStampSettingPropertyChangedCallback));
        public static readonly DependencyProperty ToggleAllowedStampSettingProperty = DependencyProperty.Register("ToggleAllowedStampSetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        public static readonly DependencyProperty UseHpglSettingProperty = DependencyProperty.Register("UseHpglSetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true, UseHpglSettingPropertyChangedCallback));
        public static readonly DependencyProperty ToggleAllowedHpglSettingProperty = DependencyProperty.Register("ToggleAllowedHpglSetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        public static readonly DependencyProperty UsePsSettingProperty = DependencyProperty.Register("UsePsSetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true, UsePsSettingPropertyChangedCallback));
        public static readonly DependencyProperty ToggleAllowedPsSettingProperty = DependencyProperty.Register("ToggleAllowedPsSetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        public static readonly DependencyProperty UseScanQualitySettingProperty = DependencyProperty.Register("UseScanQualitySetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true, UseScanQualitySettingPropertyChangedCallback));
        public static readonly DependencyProperty ToggleAllowedScanQualitySettingProperty = DependencyProperty.Register("ToggleAllowedScanQualitySetting", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        public static readonly DependencyProperty UseScannerIccProperty = DependencyProperty.Register("UseScannerIcc", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true, UseScanQualitySettingPropertyChangedCallback));
        public static readonly DependencyProperty ToggleAllowedScannerIccProperty = DependencyProperty.Register("ToggleAllowedScannerIcc", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        /// <summary>
        /// True sends setting changes through the delay timer; false only sets
        /// PreviewUpdateRequired.
        /// </summary>
        public static readonly DependencyProperty UseAutoUpdateProperty = DependencyProperty.Register("UseAutoUpdate", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        public static readonly DependencyProperty PreviewUpdateRequiredProperty = DependencyProperty.Register("PreviewUpdateRequired", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(false));
        #endregion

        #region aoi selection
        /// <summary>
        /// Offsets default to 0 and sizes to 1; SetAoiValuesFromJobArea overwrites them from the
        /// job area's rectangle.
        /// </summary>
        public static readonly DependencyProperty ShowAoiProperty = DependencyProperty.Register("ShowAoi", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(false, ShowAoiPropertyChangedCallback));
        public static readonly DependencyProperty AoiOffsetXProperty = DependencyProperty.Register("AoiOffsetX", typeof(double), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(0d, AoiPropertyChangedCallback));
        public static readonly DependencyProperty AoiOffsetYProperty = DependencyProperty.Register("AoiOffsetY", typeof(double), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(0d, AoiPropertyChangedCallback));
        public static readonly DependencyProperty AoiWidthProperty = DependencyProperty.Register("AoiWidth", typeof(double), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(1d, AoiPropertyChangedCallback));
        public static readonly DependencyProperty AoiHeightProperty = DependencyProperty.Register("AoiHeight", typeof(double), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(1d, AoiPropertyChangedCallback));
        public static readonly DependencyProperty ShowAoiIsAvailableProperty = DependencyProperty.Register("ShowAoiIsAvailable", typeof(bool), typeof(LantavoJobPagePreviewControl));
        #endregion

        #region preview manager and manipulation.
        /// <summary>
        /// No callback: a new manager takes effect on the next UpdateCustomId run.
        /// </summary>
        public static readonly DependencyProperty TilePreviewRequestManagerProperty = DependencyProperty.Register("TilePreviewRequestManager", typeof(ILantavoTilePreviewRequestManager), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null));
        #endregion

        #region color picker
        public static readonly DependencyProperty ColorPickerResultCommandProperty = DependencyProperty.Register("ColorPickerResultCommand", typeof(ICommand), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null));
        public static readonly DependencyProperty EnableColorPickerProperty = DependencyProperty.Register("EnableColorPicker", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(false));
        #endregion

        #region panel support
        public static readonly DependencyProperty InheritSizeFromParentProperty = DependencyProperty.Register("InheritSizeFromParent", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        #endregion

        #region color management
        public static readonly DependencyProperty ShowGamutWarningProperty = DependencyProperty.Register("ShowGamutWarning", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(false, ShowGamutWarningChangedCallback));

        public static readonly DependencyProperty ShowSoftProofProperty = DependencyProperty.Register("ShowSoftProof", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(false, ShowSoftProofChangedCallback));

        public static readonly DependencyProperty ShowGamutWarningIsEnabledProperty = DependencyProperty.Register("ShowGamutWarningIsEnabled", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));

        public static readonly DependencyProperty CurrentPrinterIccProperty = DependencyProperty.Register("CurrentPrinterIcc", typeof(string), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(null, CurrentPrinterIccChangedCallback));
        #endregion

        #region Viewport support
        /// <summary>
        /// Defaults to the rectangle at 0,0 with size 1 by 1 and is bound two-way with the inner
        /// control.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register("Viewport", typeof(Rect), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(new Rect(0,0,1,1)));
        public static readonly DependencyProperty ShowNavigationWindowProperty = DependencyProperty.Register("ShowNavigationWindow", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowNavigationWindowIsEnabledProperty = DependencyProperty.Register("ShowNavigationWindowIsEnabled", typeof(bool), typeof(LantavoJobPagePreviewControl), new PropertyMetadata(true));
        #endregion
        #endregion


        #region public binding properties

        #region input stuff
        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
        #endregion

        #region ruler
        public bool RulerVisible
        {
            get { return (bool)GetValue(RulerVisibleProperty); }
            set { SetValue(RulerVisibleProperty, value); }
        }

        public double? UnitLength
        {
            get { return (double?)GetValue(UnitLengthProperty); }
            set { SetValue(UnitLengthProperty, value); }
        }

        public bool UnitIsImperial
        {
            get { return (bool)GetValue(UnitIsImperialProperty); }
            set { SetValue(UnitIsImperialProperty, value); }
        }
        #endregion

        #region rotation
        public double? RotationAngle
        {
            get { return (double?)GetValue(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }

        public bool? UseThumbnail
        {
            get { return (bool?)GetValue(UseThumbnailProperty); }
            set { SetValue(UseThumbnailProperty, value); }
        }
        #endregion

        #region border/frame
        public double? FrameLeft
        {
            get { return (double?)GetValue(FrameLeftProperty); }
            set { SetValue(FrameLeftProperty, value); }
        }

        public double? FrameTop
        {
            get { return (double?)GetValue(FrameTopProperty); }
            set { SetValue(FrameTopProperty, value); }
        }

        public double? FrameRight
        {
            get { return (double?)GetValue(FrameRightProperty); }
            set { SetValue(FrameRightProperty, value); }
        }

        public double? FrameBottom
        {
            get { return (double?)GetValue(FrameBottomProperty); }
            set { SetValue(FrameBottomProperty, value); }
        }

        public bool HideBorders
        {
            get { return (bool)GetValue(HideBordersProperty); }
            set { SetValue(HideBordersProperty, value); }
        }
        #endregion

        #region stamp
        public bool HideStamp
        {
            get { return (bool)GetValue(HideStampProperty); }
            set { SetValue(HideStampProperty, value); }
        }

        public ImageSource Stamp
        {
            get { return (ImageSource)GetValue(StampProperty); }
            set { SetValue(StampProperty, value); }
        }

        public double? StampLeft
        {
            get { return (double?)GetValue(StampLeftProperty); }
            set { SetValue(StampLeftProperty, value); }
        }

        public double? StampTop
        {
            get { return (double?)GetValue(StampTopProperty); }
            set { SetValue(StampTopProperty, value); }
        }

        public double? StampRight
        {
            get { return (double?)GetValue(StampRightProperty); }
            set { SetValue(StampRightProperty, value); }
        }

        public double? StampBottom
        {
            get { return (double?)GetValue(StampBottomProperty); }
            set { SetValue(StampBottomProperty, value); }
        }

        public LantavoAnchorPage? StampAnchor
        {
            get { return (LantavoAnchorPage?)GetValue(StampAnchorProperty); }
            set { SetValue(StampAnchorProperty, value); }
        }

        public double? StampAngle
        {
            get { return (double?)GetValue(StampAngleProperty); }
            set { SetValue(StampAngleProperty, value); }
        }
        #endregion

        #region miscellaneous
        public bool EnableManipulations
        {
            get { return (bool)GetValue(EnableManipulationsProperty); }
            set { SetValue(EnableManipulationsProperty, value); }
        }

        public bool EnableDeepZoom
        {
            get { return (bool)GetValue(EnableDeepZoomProperty); }
            set { SetValue(EnableDeepZoomProperty, value); }
        }

        public bool EnablePlacementOffset
        {
            get { return (bool)GetValue(EnablePlacementOffsetProperty); }
            set { SetValue(EnablePlacementOffsetProperty, value); }
        }

        public LantavoStretchBy StretchWhenSizeChanged
        {
            get { return (LantavoStretchBy)GetValue(StretchWhenSizeChangedProperty); }
            set { SetValue(StretchWhenSizeChangedProperty, value); }
        }
        #endregion

        #region settings
        public LantavoPrintQualitySetting PrintQualitySetting
        {
            get { return (LantavoPrintQualitySetting)GetValue(PrintQualitySettingProperty); }
            set { SetValue(PrintQualitySettingProperty, value); }
        }

        public LantavoPrintQualitySetting DefaultPrintQualitySetting
        {
            get { return (LantavoPrintQualitySetting)GetValue(DefaultPrintQualitySettingProperty); }
            set { SetValue(DefaultPrintQualitySettingProperty, value); }
        }

        public bool UsePrintQualitySetting
        {
            get { return (bool)GetValue(UsePrintQualitySettingProperty); }
            set { SetValue(UsePrintQualitySettingProperty, value); }
        }

        public bool ToggleAllowedPrintQualitySetting
        {
            get { return (bool)GetValue(ToggleAllowedPrintQualitySettingProperty); }
            set { SetValue(ToggleAllowedPrintQualitySettingProperty, value); }
        }

        public LantavoStampSetting StampSetting
        {
            get { return (LantavoStampSetting)GetValue(StampSettingProperty); }
            set { SetValue(StampSettingProperty, value); }
        }

        public LantavoStampSetting DefaultStampSetting
        {
            get { return (LantavoStampSetting)GetValue(DefaultStampSettingProperty); }
            set { SetValue(DefaultStampSettingProperty, value); }
        }

        public bool UseStampSetting
        {
            get { return (bool)GetValue(UseStampSettingProperty); }
            set { SetValue(UseStampSettingProperty, value); }
        }

        public bool ToggleAllowedStampSetting
        {
            get { return (bool)GetValue(ToggleAllowedStampSettingProperty); }
            set { SetValue(ToggleAllowedStampSettingProperty, value); }
        }

        public LantavoHpglSetting HpglSetting
        {
            get { return (LantavoHpglSetting)GetValue(HpglSettingProperty); }
            set { SetValue(HpglSettingProperty, value); }
        }

        public LantavoHpglSetting DefaultHpglSetting
        {
            get { return (LantavoHpglSetting)GetValue(DefaultHpglSettingProperty); }
            set { SetValue(DefaultHpglSettingProperty, value); }
        }

        public bool UseHpglSetting
        {
            get { return (bool)GetValue(UseHpglSettingProperty); }
            set { SetValue(UseHpglSettingProperty, value); }
        }

        public bool ToggleAllowedHpglSetting
        {
            get { return (bool)GetValue(ToggleAllowedHpglSettingProperty); }
            set { SetValue(ToggleAllowedHpglSettingProperty, value); }
        }

        public LantavoPsSetting PsSetting
        {
            get { return (LantavoPsSetting)GetValue(PsSettingProperty); }
            set { SetValue(PsSettingProperty, value); }
        }

        public LantavoPsSetting DefaultPsSetting
        {
            get { return (LantavoPsSetting)GetValue(DefaultPsSettingProperty); }
            set { SetValue(DefaultPsSettingProperty, value); }
        }

        public bool UsePsSetting
        {
            get { return (bool)GetValue(UsePsSettingProperty); }
            set { SetValue(UsePsSettingProperty, value); }
        }

        public bool ToggleAllowedPsSetting
        {
            get { return (bool)GetValue(ToggleAllowedPsSettingProperty); }
            set { SetValue(ToggleAllowedPsSettingProperty, value); }
        }

        public LantavoScanQualitySetting ScanQualitySetting
        {
            get { return (LantavoScanQualitySetting)GetValue(ScanQualitySettingProperty); }
            set { SetValue(ScanQualitySettingProperty, value); }
        }

        public string ScannerIcc
        {
            get { return (string)GetValue(ScannerIccProperty); }
            set { SetValue(ScannerIccProperty, value); }
        }

        public bool UseScannerIcc
        {
            get { return (bool)GetValue(UseScannerIccProperty); }
            set { SetValue(UseScannerIccProperty, value); }
        }

        public bool ToggleAllowedScannerIcc
        {
            get { return (bool)GetValue(ToggleAllowedScannerIccProperty); }
            set { SetValue(ToggleAllowedScannerIccProperty, value); }
        }

        public LantavoScanQualitySetting DefaultScanQualitySetting
        {
            get { return (LantavoScanQualitySetting)GetValue(DefaultScanQualitySettingProperty); }
            set { SetValue(DefaultScanQualitySettingProperty, value); }
        }

        public bool UseScanQualitySetting
        {
            get { return (bool)GetValue(UseScanQualitySettingProperty); }
            set { SetValue(UseScanQualitySettingProperty, value); }
        }

        public bool ToggleAllowedScanQualitySetting
        {
            get { return (bool)GetValue(ToggleAllowedScanQualitySettingProperty); }
            set { SetValue(ToggleAllowedScanQualitySettingProperty, value); }
        }

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        public bool UseAutoUpdate
        {
            get { return (bool)GetValue(UseAutoUpdateProperty); }
            set { SetValue(UseAutoUpdateProperty, value); }
        }

        public bool PreviewUpdateRequired
        {
            get { return (bool)GetValue(PreviewUpdateRequiredProperty); }
            set { SetValue(PreviewUpdateRequiredProperty, value); }
        }
        #endregion

        #region aoi selection
        public bool ShowAoi
        {
            get { return (bool)GetValue(ShowAoiProperty); }
            set { SetValue(ShowAoiProperty, value); }
        }

        public double AoiOffsetX
        {
            get { return (double)GetValue(AoiOffsetXProperty); }
            set { SetValue(AoiOffsetXProperty, value); }
        }

        public double AoiOffsetY
        {
            get { return (double)GetValue(AoiOffsetYProperty); }
            set { SetValue(AoiOffsetYProperty, value); }
        }

        public double AoiWidth
        {
            get { return (double)GetValue(AoiWidthProperty); }
            set { SetValue(AoiWidthProperty, value); }
        }

        public double AoiHeight
        {
            get { return (double)GetValue(AoiHeightProperty); }
            set { SetValue(AoiHeightProperty, value); }
        }

        public bool ShowAoiIsAvailable
        {
            get { return (bool)GetValue(ShowAoiIsAvailableProperty); }
            set { SetValue(ShowAoiIsAvailableProperty, value); }
        }
        #endregion

        #region preview manager and manipulation
        public ILantavoTilePreviewRequestManager TilePreviewRequestManager
        {
            get { return (ILantavoTilePreviewRequestManager)GetValue(TilePreviewRequestManagerProperty); }
            set { SetValue(TilePreviewRequestManagerProperty, value); }
        }
        #endregion

        #region color picker
        public ICommand ColorPickerResultCommand
        {
            get { return (ICommand)GetValue(ColorPickerResultCommandProperty); }
            set { SetValue(ColorPickerResultCommandProperty, value); }
        }

        public bool EnableColorPicker
        {
            get { return (bool)GetValue(EnableColorPickerProperty); }
            set { SetValue(EnableColorPickerProperty, value); }
        }
        #endregion

        #region panel support
        public bool InheritSizeFromParent
        {
            get { return (bool)GetValue(InheritSizeFromParentProperty); }
            set { SetValue(InheritSizeFromParentProperty, value); }
        }
        #endregion

        #region color management
        public bool ShowGamutWarning
        {
            get { return (bool)GetValue(ShowGamutWarningProperty); }
            set { SetValue(ShowGamutWarningProperty, value); }
        }

        public bool ShowSoftProof
        {
            get { return (bool)GetValue(ShowSoftProofProperty); }
            set { SetValue(ShowSoftProofProperty, value); }
        }

        public bool ShowGamutWarningIsEnabled
        {
            get { return (bool)GetValue(ShowGamutWarningIsEnabledProperty); }
            set { SetValue(ShowGamutWarningIsEnabledProperty, value); }
        }

        public string CurrentPrinterIcc
        {
            get { return (string)GetValue(CurrentPrinterIccProperty); }
            set { SetValue(CurrentPrinterIccProperty, value); }
        }
        #endregion

        #region Viewport support
        public Rect Viewport
        {
            get { return (Rect)GetValue(ViewportProperty); }
            set { SetValue(ViewportProperty, value); }
        }

        public bool ShowNavigationWindow
        {
            get { return (bool) GetValue(ShowNavigationWindowProperty); }
            set { SetValue(ShowNavigationWindowProperty, value); }
        }

        public bool ShowNavigationWindowIsEnabled
        {
            get { return (bool) GetValue(ShowNavigationWindowIsEnabledProperty); }
            set { SetValue(ShowNavigationWindowIsEnabledProperty, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// Command which is executed when a new tile should be requested.
        /// </summary>
        public RelayCommand<VisualTile> RequestTilePreviewCommand
        {
            get
            {
                // Created on first access and reused. For each tile the inner control asks for, it
                // builds render options from the current AOI and color settings, converts the
                // tile's scaled position to unscaled pixels and sends a request under _customId.
                // The request is skipped while requests are blocked, while the control is hidden,
                // or without a file detail or manager.
                return _requestTilePreviewCommand ?? (_requestTilePreviewCommand = new RelayCommand<VisualTile>(x =>
                {
                    try
                    {
                        // Gamut warning and soft proof are each passed only when
                        // ShowGamutWarningIsEnabled is true as well.
                        var adjustedSize = new LantavoPixelSizeWithScaling(new LantavoPixelSize((long)x.ImageSize.Width, (long)x.ImageSize.Height), x.Scale, new LantavoRelativeRectangle(AoiOffsetX, AoiOffsetY, AoiWidth, AoiHeight), ShowGamutWarning && ShowGamutWarningIsEnabled, ShowSoftProof && ShowGamutWarningIsEnabled, CurrentPrinterIcc);

                        // Example: a tile at Left 512 with Scale 0.5 gives positionX 1024; the
                        // cast to long drops any fraction.
                        long positionX = (long)(x.Left / x.Scale);
                        long positionY = (long)(x.Top / x.Scale);

                        // Execute the condition again, because the start
                        // may be delayed until _previewRequestsAllowed is
                        // true. This condition ensures that a deleted
                        // preview request (e.g. due to a setting change)
                        // will never be called.
                        if (!_previewRequestsAllowed || !IsVisible)
                        {
                            return;
                        }

                        if (JobPage?.JobFile?.FileDetail != null && TilePreviewRequestManager != null)
                        {
                            // The requested rectangle is the tile size plus the overlap, so a tile
                            // 256 wide with an overlap of 2 asks for 258 pixels; the callback
                            // stores the produced image path on the tile.
                            TilePreviewRequestManager.RequestTilePreview(JobPage.JobFile.FileDetail, JobPage.PageIndex, _customId,
                                new LantavoGffPreviewTileWithCallback(new LantavoGffPreviewTile(
                                        new LantavoPixelRectangle(
                                            positionX,
                                            positionY,
                                            (long)(x.TileWidth + x.TileOverlap), (long)(x.TileHeight + x.TileOverlap)),
                                        1, x.DisplayString, "jpg"),
                                    (y, z) => { x.SetImagePath(y); }), adjustedSize);
                        }
                    }
                    catch (Exception exception)
                    {
                        LantavoTracer.TraceException(LantavoTraceLevels.Fatal, exception);
                    }
                }));
            }
        }

        public RelayCommand InvalidatePreviewCommand
        {
            get
            {
                // Created on first access; each execution forces a delayed refresh. This is the
                // path taken by refresh broadcasts and by the inner control through its
                // InvalidatePreviewCommand binding.
                return _invalidatePreviewCommand ?? (_invalidatePreviewCommand = new RelayCommand(() =>
                {
                    try
                    {
                        TriggerPreviewInvalidation(true);
                    }
                    catch (Exception exception)
                    {
                        LantavoTracer.TraceException(LantavoTraceLevels.Fatal, exception);
                    }
                }));
            }
        }

        #region JobArea
        /// <summary>
        /// Page being previewed, set only from HandleDataSourceChanged. Replacing it moves the
        /// subscriptions for the page, its area collection, its print quality setting together with
        /// that setting's ICC setting, and its panel setting. PropertyChanged then lets the JobPage
        /// bindings re-resolve, and the page detail tracking restarts.
        /// </summary>
        public LantavoJobPage JobPage
        {
            get { return _jobPage; }
            private set
            {
                if (_jobPage == value)
                {
                    return;
                }

                if (_jobPage != null)
                {
                    _jobPage.PropertyChanged -= JobPage_PropertyChanged;
                    _jobPage.JobAreas.CollectionChanged -= JobAreas_CollectionChanged;

                    if (_jobPage.UnitaryPrintQualitySetting != null)
                    {
                        _jobPage.UnitaryPrintQualitySetting.PropertyChanged -= UnitaryPrintQualitySetting_PropertyChanged;
                        _jobPage.UnitaryPrintQualitySetting.UnitaryIccSetting.PropertyChanged -= UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged;
                    }

                    if (_jobPage.UnitaryPanelSetting != null)
                        _jobPage.UnitaryPanelSetting.PropertyChanged -= UnitaryPanelSetting_PropertyChanged;
                }

                _jobPage = value;

                if (_jobPage != null)
                {
                    _jobPage.PropertyChanged += JobPage_PropertyChanged;
                    _jobPage.JobAreas.CollectionChanged += JobAreas_CollectionChanged;

                    if (_jobPage.UnitaryPrintQualitySetting != null)
                    {
                        _jobPage.UnitaryPrintQualitySetting.PropertyChanged += UnitaryPrintQualitySetting_PropertyChanged;
                        _jobPage.UnitaryPrintQualitySetting.UnitaryIccSetting.PropertyChanged += UnitaryPrintQualitySettingUnitaryIccSetting_PropertyChanged;
                    }

                    if (_jobPage.UnitaryPanelSetting != null)
                        _jobPage.UnitaryPanelSetting.PropertyChanged += UnitaryPanelSetting_PropertyChanged;
                }

                OnPropertyChanged();
                SetJobPageDetails(_jobPage?.PageDetail);
            }
        }

        /// <summary>
        /// Replacing the area moves its Rectangle subscription, reloads the AOI values from it,
        /// rebuilds the crop bindings for the new area and rechecks the panel adorner.
        /// </summary>
        public LantavoJobArea JobArea
        {
            get { return _jobArea; }
            private set
            {
                if (_jobArea == value)
                {
                    return;
                }

                if (_jobArea != null)
                {
                    _jobArea.PropertyChanged -= JobArea_PropertyChanged;
                }

                _jobArea = value;

                if (_jobArea != null)
                {
                    _jobArea.PropertyChanged += JobArea_PropertyChanged;
                }

                OnPropertyChanged();
                SetRectangle(_jobArea?.Rectangle);

                SetAoiValuesFromJobArea();
                // Toggle between normal view and panel/aoi view.
                SetBindingsForViewport();
                UpdatePanelAdorner();
            }
        }

        /// <summary>
        /// No subscriptions are made; PropertyChanged is enough for the JobPanel bindings used by
        /// the panel crop mode.
        /// </summary>
        public LantavoJobPanel JobPanel
        {
            get { return _jobPanel; }
            private set
            {
                if (_jobPanel == value)
                {
                    return;
                }

                _jobPanel = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region private variables
        /// <summary>
        /// Backing fields; the two commands are created lazily by their getters.
        /// </summary>
        private RelayCommand<VisualTile> _requestTilePreviewCommand;
        private RelayCommand _invalidatePreviewCommand;
        private LantavoJobPage _jobPage;
        private LantavoJobArea _jobArea;
        private LantavoJobPanel _jobPanel;
        #endregion

        /// <summary>
        /// Multi converter for the panel crop bindings in SetBindingsForViewport.
        /// </summary>
        private sealed class PanelToCropValuesExtension : LantavoGenericMultiConverterMarkupExtension<PanelToCropValuesExtension, bool, double>
        {
            public PanelToCropValuesExtension()
                : base(new Func<object[], bool, double>(PanelToCropValues), (Func<double, bool, object[]>)null)
            {
            }

            /// <summary>
            /// With four inputs (size, area position, area size, panel position) the result is size
            /// * (areaPosition + areaSize * panelPosition), the near-edge crop. With a fifth input,
            /// the panel size, it is size * (1 - (areaPosition + areaSize * (panelPosition +
            /// panelSize))), the far-edge crop. Any other count returns 0.
            /// </summary>
            private static double PanelToCropValues(object[] values, bool invertPercentage)
            {
                double result = 0d;
                var size = (double)values[0];
                var areaPosition = (double)values[1];
                var areaSize = (double)values[2];
                var panelPosition = (double)values[3];

                // Example: size 1000, area position 0.1, area size 0.8 and panel position 0.25
                // give 1000 * (0.1 + 0.2) = 300; with a panel size of 0.5 the far edge gives 1000
                // * (1 - (0.1 + 0.8 * 0.75)) = 300.
                if (values.Length == 4)
                {
                    result = size * (areaPosition + areaSize * panelPosition);
                }
                else if (values.Length == 5)
                {
                    var panelSize = (double)values[4];
                    result = size * (1d - (areaPosition + areaSize * (panelPosition + panelSize)));
                }

                return result;
            }
        }
    }
}
