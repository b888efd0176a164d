/*
 * Shows one job page through a single LantavoEnhancedImageControl and keeps that control in step
 * with the job model and the many settings properties. A DataSource change runs
 * HandleDataSourceChanged, which sets UnitaryJobPage, JobPanel, JobPage and JobArea. Their setters
 * move model event subscriptions and rebuild the crop, border, stamp and source bindings that
 * depend on the current state. Settings changes go through TriggerPreviewInvalidation, which
 * restarts a one-second DispatcherTimer. When it fires, UpdateCustomId retires the old preview id
 * and registers a new filter container with the TilePreviewRequestManager;
 * RequestTilePreviewCommand sends tile requests under that id. Visibility decides whether
 * messenger registrations, model subscriptions and an owned unitary page exist at all.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common.Converters;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Client.XamlTools.Views.DeepZoom;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Shows one job page in a LantavoEnhancedImageControl. It translates page, area, panel and
    /// unitary settings into that control's bindings and drives debounced tile-preview refreshes
    /// keyed by a per-refresh id. It raises PropertyChanged for its plain JobPage, JobArea,
    /// JobPanel and UnitaryJobPage properties, so path bindings through them follow replacements.
    /// </summary>
    public class LantavoUnitaryJobPagePreviewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Fallback width for the SourceWidth binding, used when the JobPage.PageDetail.Size.Width
        /// path cannot be resolved, for example while JobPage is null; the height below plays the
        /// same role for SourceHeight.
        /// </summary>
        private const double _defaultImageWidth = 768d;
        private const double _defaultImageHeight = 576d;
        /// <summary>
        /// Debounce interval in milliseconds for the settings timer. Because every trigger stops
        /// and restarts the timer, a burst of changes produces one refresh this long after the last
        /// change.
        /// </summary>
        private const int _settingsUpdateDelay = 1000;

        /// <summary>
        /// Static brushes shared by every instance; AssignPropertiesAndSetBindings assigns them to
        /// the image control's FrameBrush, BorderBackground and OffsetBackground.
        /// </summary>
        private static readonly Brush _previewFrameBrush = VelbeNia.NewSolidColorBrush("#FFFEFEFE");
        private static readonly Brush _previewBorderBackground = VelbeNia.NewSolidColorBrush("#FFFFFFFF");
        private static readonly Brush _previewOffsetBackground = VelbeNia.NewSolidColorBrush("#070000FF");

        /// <summary>
        /// The control's only visual content, created in the constructor. Every public setting
        /// reaches the preview through bindings on this instance, so all binding targets in this
        /// class are its dependency properties.
        /// </summary>
        private readonly LantavoEnhancedImageControl _eicPreview;
        /// <summary>
        /// Holds the same text as nameof(UnitaryJobPage), which is the property name that
        /// OnPropertyChanged raises when the unitary page is replaced.
        /// </summary>
        public static readonly string UnitaryJobPagePropertyName = "UnitaryJobPage";
        /// <summary>
        /// One-shot debounce timer. The constructor creates it on the constructing thread's
        /// dispatcher, so its Tick handler runs on that thread, where touching dependency
        /// properties is allowed.
        /// </summary>
        private readonly DispatcherTimer _settingsUpdateDelayTimer;
        /// <summary>
        /// Guards the pair of steps in TriggerPreviewInvalidation (blocking requests, then stop and
        /// restart of the timer), so the two are not interleaved with another trigger.
        /// </summary>
        private readonly object _settingsUpdateDelayTimerLock = new object();
        /// <summary>
        /// Serializes the whole retire-id, create-id and initialize-manager sequence in
        /// UpdateCustomId, so two refreshes cannot mix their ids.
        /// </summary>
        private readonly object _updateCustomIdObject = new object();

        /// <summary>
        /// Id of the current preview generation. It is sent with every tile request and used to
        /// initialize the request manager with the matching filter container. UpdateCustomId
        /// replaces it and first calls InvalidatePreviewsFor on the previous value.
        /// </summary>
        private Guid _customId;
        private bool _unsupportedFileFormatMessageDone;
        /// <summary>
        /// Set by any change to the four AOI values. It is read and reset only when ShowAoi is
        /// switched off, so a refresh happens there only if the area was edited in between.
        /// </summary>
        private bool _aoiHasChanged;
        /// <summary>
        /// Created lazily by the decorator factory passed to the image control. After that,
        /// UpdatePanelAdorner only switches its Visibility.
        /// </summary>
        private LantavoPanelAdorner _panelAdorner;
        /// <summary>
        /// True only while UnitaryJobPage was created by CreateAndSetOwnUnitaryJobPage. Only such a
        /// page gets CleanUp before it is replaced or when the control is hidden; it also gates the
        /// UpdateAsync call on colour-mode changes.
        /// </summary>
        private bool _usingOwnUnitaryJobPage;

        #region "Dependecy property registration"

        /// <summary>
        /// Accepts a LantavoUnitaryJobPage, LantavoJobPage, LantavoJobArea or LantavoJobPanel;
        /// other values clear the preview.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, object>(x => x.DataSource, null, false, DataSourcePropertyChangedCallback);
        public object DataSource
        {
            get => GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        /// <summary>
        /// Forwarded one way to the image control's RulerVisible. Like UnitLength and
        /// UnitIsImperial, it has no change callback and does not cause a preview refresh.
        /// </summary>
        public static readonly DependencyProperty RulerVisibleProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, bool>(x => x.RulerVisible, false, false);
        public bool RulerVisible
        {
            get => (bool)GetValue(RulerVisibleProperty);
            set => SetValue(RulerVisibleProperty, value);
        }

        public static readonly DependencyProperty UnitLengthProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.UnitLength);
        public double? UnitLength
        {
            get => (double?)GetValue(UnitLengthProperty);
            set => SetValue(UnitLengthProperty, value);
        }

        public static readonly DependencyProperty UnitIsImperialProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, bool>(x => x.UnitIsImperial, false, false);
        public bool UnitIsImperial
        {
            get => (bool)GetValue(UnitIsImperialProperty);
            set => SetValue(UnitIsImperialProperty, value);
        }

        /// <summary>
        /// Bound one way to the image control's rotation. Its callback also rebuilds the border and
        /// offset bindings, but those read UnitaryJobPage.UnitaryEffectiveRotation, not this value.
        /// </summary>
        public static readonly DependencyProperty RotationAngleProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.RotationAngle, null, false, RotationAnglePropertyChangedCallback);
        public double? RotationAngle
        {
            get => (double?)GetValue(RotationAngleProperty);
            set => SetValue(RotationAngleProperty, value);
        }

        /// <summary>
        /// A null value means automatic: SetBindingForSource then uses the thumbnail when there is
        /// no job page or the page has no simple preview. True or false forces the thumbnail or the
        /// simple preview.
        /// </summary>
        public static readonly DependencyProperty UseThumbnailProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, bool?>(x => x.UseThumbnail, null, false, UseThumbnailPropertyChangedCallback);
        public bool? UseThumbnail
        {
            get => (bool?)GetValue(UseThumbnailProperty);
            set => SetValue(UseThumbnailProperty, value);
        }

        /// <summary>
        /// The four Frame values are bound into the image control only while HideBorders is false.
        /// With HideBorders true, the image control's frames are set to 0 directly, so these values
        /// are ignored.
        /// </summary>
        public static readonly DependencyProperty FrameLeftProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.FrameLeft);
        public double? FrameLeft
        {
            get => (double?)GetValue(FrameLeftProperty);
            set => SetValue(FrameLeftProperty, value);
        }

        public static readonly DependencyProperty FrameTopProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.FrameTop);
        public double? FrameTop
        {
            get => (double?)GetValue(FrameTopProperty);
            set => SetValue(FrameTopProperty, value);
        }

        public static readonly DependencyProperty FrameRightProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.FrameRight);
        public double? FrameRight
        {
            get => (double?)GetValue(FrameRightProperty);
            set => SetValue(FrameRightProperty, value);
        }

        public static readonly DependencyProperty FrameBottomProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.FrameBottom);
        public double? FrameBottom
        {
            get => (double?)GetValue(FrameBottomProperty);
            set => SetValue(FrameBottomProperty, value);
        }

        /// <summary>
        /// Switches SetBindingsForBordersAndOffsets between plain border bindings and
        /// border-plus-offset combinations with zeroed frames and offsets.
        /// </summary>
        public static readonly DependencyProperty HideBordersProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, bool>(x => x.HideBorders, false, false, HideBordersPropertyChangedCallback);
        public bool HideBorders
        {
            get => (bool)GetValue(HideBordersProperty);
            set => SetValue(HideBordersProperty, value);
        }

        /// <summary>
        /// Shares its callback with Stamp. Setting it true clears every stamp value on the image
        /// control, whatever Stamp or the unitary stamp hold.
        /// </summary>
        public static readonly DependencyProperty HideStampProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, bool>(x => x.HideStamp, false, false, StampPropertyChangedCallback);
        public bool HideStamp
        {
            get => (bool)GetValue(HideStampProperty);
            set => SetValue(HideStampProperty, value);
        }

        /// <summary>
        /// When non-null, this image and the StampLeft to StampAngle properties below take priority
        /// over the stamp built from UnitaryJobPage.UnitaryStamp. Changing it reruns
        /// SetBindingsForStamp.
        /// </summary>
        public static readonly DependencyProperty StampProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, ImageSource>(x => x.Stamp, null, false, StampPropertyChangedCallback);
        public ImageSource Stamp
        {
            get => (ImageSource)GetValue(StampProperty);
            set => SetValue(StampProperty, value);
        }

        /// <summary>
        /// StampLeft, StampTop, StampRight, StampBottom, StampAnchor and StampAngle reach the image
        /// control only while Stamp is non-null and HideStamp is false. They have no callbacks of
        /// their own.
        /// </summary>
        public static readonly DependencyProperty StampLeftProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.StampLeft);
        public double? StampLeft
        {
            get => (double?)GetValue(StampLeftProperty);
            set => SetValue(StampLeftProperty, value);
        }

        public static readonly DependencyProperty StampTopProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.StampTop);
        public double? StampTop
        {
            get => (double?)GetValue(StampTopProperty);
            set => SetValue(StampTopProperty, value);
        }

        public static readonly DependencyProperty StampRightProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.StampRight);
        public double? StampRight
        {
            get => (double?)GetValue(StampRightProperty);
            set => SetValue(StampRightProperty, value);
        }

        public static readonly DependencyProperty StampBottomProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.StampBottom);
        public double? StampBottom
        {
            get => (double?)GetValue(StampBottomProperty);
            set => SetValue(StampBottomProperty, value);
        }

        public static readonly DependencyProperty StampAnchorProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, LantavoAnchorPage?>(x => x.StampAnchor);
        public LantavoAnchorPage? StampAnchor
        {
            get => (LantavoAnchorPage?)GetValue(StampAnchorProperty);
            set => SetValue(StampAnchorProperty, value);
        }

        public static readonly DependencyProperty StampAngleProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, double?>(x => x.StampAngle);
        public double? StampAngle
        {
            get => (double?)GetValue(StampAngleProperty);
            set => SetValue(StampAngleProperty, value);
        }

        public static readonly DependencyProperty EnableManipulationsProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, bool>(x => x.EnableManipulations, false, false);
        public bool EnableManipulations
        {
            get => (bool)GetValue(EnableManipulationsProperty);
            set => SetValue(EnableManipulationsProperty, value);
        }

        /// <summary>
        /// Besides being forwarded, this gates UpdateCustomId: while false, no new preview id is
        /// created, the request manager is not initialized, and _previewRequestsAllowed is not set
        /// back to true. It is also one of the conditions for showing the panel adorner.
        /// </summary>
        public static readonly DependencyProperty EnableDeepZoomProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, bool>(x => x.EnableDeepZoom, false, false);
        public bool EnableDeepZoom
        {
            get => (bool)GetValue(EnableDeepZoomProperty);
            set => SetValue(EnableDeepZoomProperty, value);
        }

        public static readonly DependencyProperty EnablePlacementOffsetProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, bool>(x => x.EnablePlacementOffset, false, false);
        public bool EnablePlacementOffset
        {
            get => (bool)GetValue(EnablePlacementOffsetProperty);
            set => SetValue(EnablePlacementOffsetProperty, value);
        }

        /// <summary>
        /// Defaults to LantavoStretchBy.Uniform and is forwarded one way to the image control.
        /// </summary>
        public static readonly DependencyProperty StretchWhenSizeChangedProperty = VelbeNia.RegisterDependencyProperty<LantavoUnitaryJobPagePreviewControl, LantavoStretchBy>(x => x.StretchWhenSizeChanged, LantavoStretchBy.Uniform, false);
        public LantavoStretchBy StretchWhenSizeChanged
        {
            get => (LantavoStretchBy)GetValue(StretchWhenSizeChangedProperty);
            set => SetValue(StretchWhenSizeChangedProperty, value);
        }

        /// <summary>
        /// Explicit print quality setting. CreateFilterContainer uses it when
        /// UsePrintQualitySetting is true and DefaultPrintQualitySetting otherwise, and its
        /// callback only refreshes while it is the one in use.
        /// </summary>
        public static readonly DependencyProperty PrintQualitySettingProperty =
            DependencyProperty.Register("PrintQualitySetting", typeof(LantavoPrintQualitySetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, PrintQualitySettingPropertyChangedCallback));

        public LantavoPrintQualitySetting PrintQualitySetting
        {
            get => (LantavoPrintQualitySetting)GetValue(PrintQualitySettingProperty);
            set => SetValue(PrintQualitySettingProperty, value);
        }

        /// <summary>
        /// Its callback refreshes only while PrintQualitySetting is null; it does not look at
        /// UsePrintQualitySetting.
        /// </summary>
        public static readonly DependencyProperty DefaultPrintQualitySettingProperty =
            DependencyProperty.Register("DefaultPrintQualitySetting", typeof(LantavoPrintQualitySetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, DefaultPrintQualitySettingPropertyChangedCallback));

        /// <summary>
        /// Haupt-Druckqualitäts-Einstellung, die verwendet wird, wenn die PrintQualitySetting nicht gesetzt wurde.
        /// </summary>
        public LantavoPrintQualitySetting DefaultPrintQualitySetting
        {
            get => (LantavoPrintQualitySetting)GetValue(DefaultPrintQualitySettingProperty);
            set => SetValue(DefaultPrintQualitySettingProperty, value);
        }

        /// <summary>
        /// Defaults to true and is bound two way to the image control, so a toggle made there
        /// writes back here and its callback starts a debounced refresh.
        /// </summary>
        public static readonly DependencyProperty UsePrintQualitySettingProperty =
            DependencyProperty.Register("UsePrintQualitySetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true, UsePrintQualitySettingPropertyChangedCallback));
        public bool UsePrintQualitySetting
        {
            get => (bool)GetValue(UsePrintQualitySettingProperty);
            set => SetValue(UsePrintQualitySettingProperty, value);
        }

        /// <summary>
        /// Has no callback and no effect in this class; it is only exchanged two way with the image
        /// control, like the other ToggleAllowed properties.
        /// </summary>
        public static readonly DependencyProperty ToggleAllowedPrintQualitySettingProperty =
            DependencyProperty.Register("ToggleAllowedPrintQualitySetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ToggleAllowedPrintQualitySetting
        {
            get => (bool)GetValue(ToggleAllowedPrintQualitySettingProperty);
            set => SetValue(ToggleAllowedPrintQualitySettingProperty, value);
        }

        /// <summary>
        /// Besides the usual explicit-or-default choice, ShowAoiPropertyChangedCallback reads this
        /// value: leaving AOI mode refreshes only if it is in use, non-null and HasContent.
        /// </summary>
        public static readonly DependencyProperty StampSettingProperty =
            DependencyProperty.Register("StampSetting", typeof(LantavoStampSetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, StampSettingPropertyChangedCallback));

        public LantavoStampSetting StampSetting
        {
            get => (LantavoStampSetting)GetValue(StampSettingProperty);
            set => SetValue(StampSettingProperty, value);
        }

        public static readonly DependencyProperty DefaultStampSettingProperty =
            DependencyProperty.Register("DefaultStampSetting", typeof(LantavoStampSetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, DefaultStampSettingPropertyChangedCallback));

        /// <summary>
        /// Haupt-Stempel-Einstellung, die verwendet wird, wenn die StampSetting nicht gesetzt wurde.
        /// </summary>
        public LantavoStampSetting DefaultStampSetting
        {
            get => (LantavoStampSetting)GetValue(DefaultStampSettingProperty);
            set => SetValue(DefaultStampSettingProperty, value);
        }

        public static readonly DependencyProperty UseStampSettingProperty =
            DependencyProperty.Register("UseStampSetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true, UseStampSettingPropertyChangedCallback));
        public bool UseStampSetting
        {
            get => (bool)GetValue(UseStampSettingProperty);
            set => SetValue(UseStampSettingProperty, value);
        }

        public static readonly DependencyProperty ToggleAllowedStampSettingProperty =
            DependencyProperty.Register("ToggleAllowedStampSetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ToggleAllowedStampSetting
        {
            get => (bool)GetValue(ToggleAllowedStampSettingProperty);
            set => SetValue(ToggleAllowedStampSettingProperty, value);
        }

        /// <summary>
        /// HPGL counterpart of the print quality trio. It follows the same rule: the explicit
        /// setting refreshes only while UseHpglSetting is true, and the default only while
        /// HpglSetting is null.
        /// </summary>
        public static readonly DependencyProperty HpglSettingProperty =
            DependencyProperty.Register("HpglSetting", typeof(LantavoHpglSetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, HpglSettingPropertyChangedCallback));

        public LantavoHpglSetting HpglSetting
        {
            get => (LantavoHpglSetting)GetValue(HpglSettingProperty);
            set => SetValue(HpglSettingProperty, value);
        }

        public static readonly DependencyProperty DefaultHpglSettingProperty =
            DependencyProperty.Register("DefaultHpglSetting", typeof(LantavoHpglSetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, DefaultHpglSettingPropertyChangedCallback));

        /// <summary>
        /// Haupt HPGL-Einstellung, die verwendet wird, wenn die HpglSetting nicht gesetzt wurde.
        /// </summary>
        public LantavoHpglSetting DefaultHpglSetting
        {
            get => (LantavoHpglSetting)GetValue(DefaultHpglSettingProperty);
            set => SetValue(DefaultHpglSettingProperty, value);
        }

        public static readonly DependencyProperty UseHpglSettingProperty =
            DependencyProperty.Register("UseHpglSetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true, UseHpglSettingPropertyChangedCallback));
        public bool UseHpglSetting
        {
            get => (bool)GetValue(UseHpglSettingProperty);
            set => SetValue(UseHpglSettingProperty, value);
        }

        public static readonly DependencyProperty ToggleAllowedHpglSettingProperty =
            DependencyProperty.Register("ToggleAllowedHpglSetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ToggleAllowedHpglSetting
        {
            get => (bool)GetValue(ToggleAllowedHpglSettingProperty);
            set => SetValue(ToggleAllowedHpglSettingProperty, value);
        }

        /// <summary>
        /// PostScript counterpart with the same explicit, default and Use rules as the HPGL and
        /// print quality settings.
        /// </summary>
        public static readonly DependencyProperty PsSettingProperty =
            DependencyProperty.Register("PsSetting", typeof(LantavoPsSetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, PsSettingPropertyChangedCallback));

        public LantavoPsSetting PsSetting
        {
            get => (LantavoPsSetting)GetValue(PsSettingProperty);
            set => SetValue(PsSettingProperty, value);
        }

        public static readonly DependencyProperty DefaultPsSettingProperty =
            DependencyProperty.Register("DefaultPsSetting", typeof(LantavoPsSetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, DefaultPsSettingPropertyChangedCallback));

        /// <summary>
        /// Haupt PS-Einstellung, die verwendet wird, wenn die PsSetting nicht gesetzt wurde.
        /// </summary>
        public LantavoPsSetting DefaultPsSetting
        {
            get => (LantavoPsSetting)GetValue(DefaultPsSettingProperty);
            set => SetValue(DefaultPsSettingProperty, value);
        }

        public static readonly DependencyProperty UsePsSettingProperty =
            DependencyProperty.Register("UsePsSetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true, UsePsSettingPropertyChangedCallback));
        public bool UsePsSetting
        {
            get => (bool)GetValue(UsePsSettingProperty);
            set => SetValue(UsePsSettingProperty, value);
        }

        public static readonly DependencyProperty ToggleAllowedPsSettingProperty =
            DependencyProperty.Register("ToggleAllowedPsSetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ToggleAllowedPsSetting
        {
            get => (bool)GetValue(ToggleAllowedPsSettingProperty);
            set => SetValue(ToggleAllowedPsSettingProperty, value);
        }

        /// <summary>
        /// Apart from being passed to the filter container, the chosen scan setting supplies the
        /// colour mode when the chosen print setting is null.
        /// </summary>
        public static readonly DependencyProperty ScanQualitySettingProperty =
            DependencyProperty.Register("ScanQualitySetting", typeof(LantavoScanQualitySetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, ScanQualitySettingPropertyChangedCallback));

        public LantavoScanQualitySetting ScanQualitySetting
        {
            get => (LantavoScanQualitySetting)GetValue(ScanQualitySettingProperty);
            set => SetValue(ScanQualitySettingProperty, value);
        }

        /// <summary>
        /// CreateFilterContainer passes this value only while UseScannerIcc is true and passes an
        /// empty string otherwise. UpdateEicProperties reports it as set when it is neither null
        /// nor empty.
        /// </summary>
        public static readonly DependencyProperty ScannerIccProperty =
            DependencyProperty.Register("ScannerIcc", typeof(string), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, ScannerIccPropertyChangedCallback));

        public string ScannerIcc
        {
            get => (string)GetValue(ScannerIccProperty);
            set => SetValue(ScannerIccProperty, value);
        }

        public static readonly DependencyProperty DefaultScanQualitySettingProperty =
            DependencyProperty.Register("DefaultScanQualitySetting", typeof(LantavoScanQualitySetting), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, DefaultScanQualitySettingPropertyChangedCallback));

        /// <summary>
        /// Haupt ScanQualitys-Einstellung, die verwendet wird, wenn die ScanQualitySetting nicht gesetzt wurde.
        /// </summary>
        public LantavoScanQualitySetting DefaultScanQualitySetting
        {
            get => (LantavoScanQualitySetting)GetValue(DefaultScanQualitySettingProperty);
            set => SetValue(DefaultScanQualitySettingProperty, value);
        }

        public static readonly DependencyProperty UseScanQualitySettingProperty =
            DependencyProperty.Register("UseScanQualitySetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true, UseScanQualitySettingPropertyChangedCallback));
        public bool UseScanQualitySetting
        {
            get => (bool)GetValue(UseScanQualitySettingProperty);
            set => SetValue(UseScanQualitySettingProperty, value);
        }

        public static readonly DependencyProperty ToggleAllowedScanQualitySettingProperty =
            DependencyProperty.Register("ToggleAllowedScanQualitySetting", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ToggleAllowedScanQualitySetting
        {
            get => (bool)GetValue(ToggleAllowedScanQualitySettingProperty);
            set => SetValue(ToggleAllowedScanQualitySettingProperty, value);
        }

        /// <summary>
        /// Its change callback is the same method that UseScanQualitySetting uses, and that method
        /// just triggers a debounced refresh.
        /// </summary>
        public static readonly DependencyProperty UseScannerIccProperty =
            DependencyProperty.Register("UseScannerIcc", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true, UseScanQualitySettingPropertyChangedCallback));
        public bool UseScannerIcc
        {
            get => (bool)GetValue(UseScannerIccProperty);
            set => SetValue(UseScannerIccProperty, value);
        }

        public static readonly DependencyProperty ToggleAllowedScannerIccProperty =
            DependencyProperty.Register("ToggleAllowedScannerIcc", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ToggleAllowedScannerIcc
        {
            get => (bool)GetValue(ToggleAllowedScannerIccProperty);
            set => SetValue(ToggleAllowedScannerIccProperty, value);
        }

        /// <summary>
        /// Defaults to 1 and is bound two way, so zooming inside the image control is visible to
        /// bindings on this property.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(LantavoUnitaryJobPagePreviewControl),
            new PropertyMetadata((double)1));
        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        /// <summary>
        /// When false, a non-forced TriggerPreviewInvalidation only sets PreviewUpdateRequired.
        /// Forced triggers (data source change, scaling change, InvalidatePreviewCommand) still
        /// refresh.
        /// </summary>
        public static readonly DependencyProperty UseAutoUpdateProperty =
            DependencyProperty.Register("UseAutoUpdate", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool UseAutoUpdate
        {
            get => (bool)GetValue(UseAutoUpdateProperty);
            set => SetValue(UseAutoUpdateProperty, value);
        }

        /// <summary>
        /// Set to true by suppressed triggers and cleared inside UpdateCustomId. It is bound two
        /// way with the image control, which can show that a manual refresh is pending.
        /// </summary>
        public static readonly DependencyProperty PreviewUpdateRequiredProperty =
            DependencyProperty.Register("PreviewUpdateRequired", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(false));
        public bool PreviewUpdateRequired
        {
            get => (bool)GetValue(PreviewUpdateRequiredProperty);
            set => SetValue(PreviewUpdateRequiredProperty, value);
        }

        // AOI
        public static readonly DependencyProperty ShowAoiProperty =
            DependencyProperty.Register("ShowAoi", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(false, ShowAoiPropertyChangedCallback));
        /// <summary>
        /// Turning this on copies the job area rectangle into the AOI values and changes the crop
        /// to the inked area or none. Turning it off applies the AOI to the unitary page. The panel
        /// adorner is hidden while it is on.
        /// </summary>
        public bool ShowAoi
        {
            get => (bool)GetValue(ShowAoiProperty);
            set => SetValue(ShowAoiProperty, value);
        }

        /// <summary>
        /// The AOI values are relative to the page: the defaults of offset 0 and size 1 cover
        /// everything. They are passed as a LantavoRelativeRectangle in every tile request and in
        /// ApplyAoi, and each change only sets _aoiHasChanged.
        /// </summary>
        public static readonly DependencyProperty AoiOffsetXProperty =
            DependencyProperty.Register("AoiOffsetX", typeof(double), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(0d, AoiPropertyChangedCallback));
        public double AoiOffsetX
        {
            get => (double)GetValue(AoiOffsetXProperty);
            set => SetValue(AoiOffsetXProperty, value);
        }

        public static readonly DependencyProperty AoiOffsetYProperty =
            DependencyProperty.Register("AoiOffsetY", typeof(double), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(0d, AoiPropertyChangedCallback));
        public double AoiOffsetY
        {
            get => (double)GetValue(AoiOffsetYProperty);
            set => SetValue(AoiOffsetYProperty, value);
        }

        public static readonly DependencyProperty AoiWidthProperty =
            DependencyProperty.Register("AoiWidth", typeof(double), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(1d, AoiPropertyChangedCallback));
        public double AoiWidth
        {
            get => (double)GetValue(AoiWidthProperty);
            set => SetValue(AoiWidthProperty, value);
        }

        public static readonly DependencyProperty AoiHeightProperty =
            DependencyProperty.Register("AoiHeight", typeof(double), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(1d, AoiPropertyChangedCallback));
        public double AoiHeight
        {
            get => (double)GetValue(AoiHeightProperty);
            set => SetValue(AoiHeightProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so it defaults to false. It is only forwarded one way to
        /// the image control.
        /// </summary>
        public static readonly DependencyProperty ShowAoiIsAvailableProperty =
            DependencyProperty.Register("ShowAoiIsAvailable", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl));
        public bool ShowAoiIsAvailable
        {
            get => (bool)GetValue(ShowAoiIsAvailableProperty);
            set => SetValue(ShowAoiIsAvailableProperty, value);
        }

        /// <summary>
        /// While null, tile requests are not sent and UpdateCustomId does nothing. Assigning it
        /// does not start a refresh by itself.
        /// </summary>
        public static readonly DependencyProperty TilePreviewRequestManagerProperty =
            DependencyProperty.Register("TilePreviewRequestManager", typeof(ILantavoTilePreviewRequestManager), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null));
        public ILantavoTilePreviewRequestManager TilePreviewRequestManager
        {
            get => (ILantavoTilePreviewRequestManager)GetValue(TilePreviewRequestManagerProperty);
            set => SetValue(TilePreviewRequestManagerProperty, value);
        }

        public static readonly DependencyProperty ColorPickerResultCommandProperty =
            DependencyProperty.Register("ColorPickerResultCommand", typeof(ICommand), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null));
        public ICommand ColorPickerResultCommand
        {
            get => (ICommand)GetValue(ColorPickerResultCommandProperty);
            set => SetValue(ColorPickerResultCommandProperty, value);
        }

        public static readonly DependencyProperty EnableColorPickerProperty =
            DependencyProperty.Register("EnableColorPicker", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(false));
        public bool EnableColorPicker
        {
            get => (bool)GetValue(EnableColorPickerProperty);
            set => SetValue(EnableColorPickerProperty, value);
        }

        public static readonly DependencyProperty InheritSizeFromParentProperty =
            DependencyProperty.Register("InheritSizeFromParent", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool InheritSizeFromParent
        {
            get => (bool)GetValue(InheritSizeFromParentProperty);
            set => SetValue(InheritSizeFromParentProperty, value);
        }

        /// <summary>
        /// Takes effect only together with ShowGamutWarningIsEnabled: tile requests carry
        /// ShowGamutWarning &amp;&amp; ShowGamutWarningIsEnabled. Any change triggers a debounced
        /// refresh.
        /// </summary>
        public static readonly DependencyProperty ShowGamutWarningProperty =
            DependencyProperty.Register("ShowGamutWarning", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(false, ShowGamutWarningChangedCallback));
        public bool ShowGamutWarning
        {
            get => (bool)GetValue(ShowGamutWarningProperty);
            set => SetValue(ShowGamutWarningProperty, value);
        }

        /// <summary>
        /// Tile requests carry ShowSoftProof &amp;&amp; ShowGamutWarningIsEnabled, so the
        /// gamut-warning enable flag also gates soft proofing.
        /// </summary>
        public static readonly DependencyProperty ShowSoftProofProperty =
            DependencyProperty.Register("ShowSoftProof", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(false, ShowSoftProofChangedCallback));
        public bool ShowSoftProof
        {
            get => (bool)GetValue(ShowSoftProofProperty);
            set => SetValue(ShowSoftProofProperty, value);
        }

        public static readonly DependencyProperty ShowGamutWarningIsEnabledProperty =
            DependencyProperty.Register("ShowGamutWarningIsEnabled", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ShowGamutWarningIsEnabled
        {
            get => (bool)GetValue(ShowGamutWarningIsEnabledProperty);
            set => SetValue(ShowGamutWarningIsEnabledProperty, value);
        }

        /// <summary>
        /// Passed with every tile request. A change triggers a debounced refresh so tiles are
        /// requested again with the new value.
        /// </summary>
        public static readonly DependencyProperty CurrentPrinterIccProperty =
            DependencyProperty.Register("CurrentPrinterIcc", typeof(string), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(null, CurrentPrinterIccChangedCallback));
        public string CurrentPrinterIcc
        {
            get => (string)GetValue(CurrentPrinterIccProperty);
            set => SetValue(CurrentPrinterIccProperty, value);
        }

        /// <summary>
        /// Defaults to the unit rectangle (0,0,1,1) and is bound two way, so panning or zooming in
        /// the image control updates it here.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register("Viewport", typeof(Rect), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(new Rect(0, 0, 1, 1)));
        public Rect Viewport
        {
            get => (Rect)GetValue(ViewportProperty);
            set => SetValue(ViewportProperty, value);
        }

        public static readonly DependencyProperty ShowNavigationWindowProperty =
            DependencyProperty.Register("ShowNavigationWindow", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ShowNavigationWindow
        {
            get => (bool)GetValue(ShowNavigationWindowProperty);
            set => SetValue(ShowNavigationWindowProperty, value);
        }

        public static readonly DependencyProperty ShowNavigationWindowIsEnabledProperty =
            DependencyProperty.Register("ShowNavigationWindowIsEnabled", typeof(bool), typeof(LantavoUnitaryJobPagePreviewControl),
                new PropertyMetadata(true));
        public bool ShowNavigationWindowIsEnabled
        {
            get => (bool)GetValue(ShowNavigationWindowIsEnabledProperty);
            set => SetValue(ShowNavigationWindowIsEnabledProperty, value);
        }

        #endregion

        #region "Read-only properties"

        /// <summary>
        /// Backing field of JobPage. The setter keeps exactly one set of JobPage and JobAreas
        /// subscriptions attached to whatever this field holds.
        /// </summary>
        private LantavoJobPage _jobPage;
        public LantavoJobPage JobPage
        {
            get => _jobPage;
            // Unsubscribes from the old page before storing the new one; skipping that would leave
            // handlers firing for a page no longer shown. Both old and new pages must have a
            // non-null JobAreas.
            private set
            {
                if (_jobPage != value)
                {
                    if (_jobPage != null)
                    {
                        _jobPage.PropertyChanged -= JobPage_PropertyChanged;
                        _jobPage.JobAreas.CollectionChanged -= JobAreas_CollectionChanged;
                    }

                    _jobPage = value;

                    if (_jobPage != null)
                    {
                        _jobPage.PropertyChanged += JobPage_PropertyChanged;
                        _jobPage.JobAreas.CollectionChanged += JobAreas_CollectionChanged;
                    }

                    // Raised before the follow-up step, so every binding path starting with
                    // JobPage resolves against the new page before the page-detail chain rebuilds
                    // crop bindings.
                    OnPropertyChanged();

                    // Starts the chain of page detail, then inked area, then inked-area size. Each
                    // step swaps its own subscription, and the chain ends in
                    // SetBindingsForViewport.
                    SetJobPageDetails(_jobPage?.PageDetail);
                }
            }
        }

        private LantavoJobArea _jobArea;
        public LantavoJobArea JobArea
        {
            get => _jobArea;
            // Also subscribes to the PrintQualitySetting instance the area holds at this moment;
            // both old and new areas need a non-null PrintQualitySetting.
            private set
            {
                if (_jobArea != value)
                {
                    if (_jobArea != null)
                    {
                        _jobArea.PropertyChanged -= JobArea_PropertyChanged;
                        _jobArea.PrintQualitySetting.PropertyChanged -= PrintQualitySetting_PropertyChanged;
                    }

                    _jobArea = value;

                    if (_jobArea != null)
                    {
                        _jobArea.PropertyChanged += JobArea_PropertyChanged;
                        _jobArea.PrintQualitySetting.PropertyChanged += PrintQualitySetting_PropertyChanged;
                    }

                    // The order after notification matters: the rectangle is tracked first, the
                    // AOI is copied from it, then crop bindings and the adorner are rebuilt
                    // against the new area.
                    OnPropertyChanged();

                    SetRectangle(_jobArea?.Rectangle);
                    SetAoiValuesFromJobArea();
                    SetBindingsForViewport();
                    UpdatePanelAdorner();
                }
            }
        }

        /// <summary>
        /// Has no model subscriptions. The three-argument HandleDataSourceChanged sets it before
        /// JobPage and JobArea, so the crop rebuild in the JobArea setter already sees the new
        /// panel.
        /// </summary>
        private LantavoJobPanel _jobPanel;
        public LantavoJobPanel JobPanel
        {
            get => _jobPanel;
            private set
            {
                if (_jobPanel != value)
                {
                    _jobPanel = value;

                    OnPropertyChanged();
                }
            }
        }

        private LantavoUnitaryJobPage _unitaryJobPage;
        /// <summary>
        /// The setter only moves the PropertyChanged subscription. Calling CleanUp on an owned
        /// predecessor is left to the callers, which do it before assigning.
        /// </summary>
        public LantavoUnitaryJobPage UnitaryJobPage
        {
            get => _unitaryJobPage;
            private set
            {
                if (_unitaryJobPage != value)
                {
                    if (_unitaryJobPage != null)
                    {
                        _unitaryJobPage.PropertyChanged -= UnitaryJobPage_PropertyChanged;
                    }

                    _unitaryJobPage = value;

                    if (_unitaryJobPage != null)
                    {
                        _unitaryJobPage.PropertyChanged += UnitaryJobPage_PropertyChanged;
                    }

                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region "Commands"

        private RelayCommand<VisualTile> _requestTilePreviewCommand;
        /// <summary>
        /// Created lazily and bound to the image control's RequestTilePreviewProperty, which runs
        /// it for each VisualTile it needs. The tile receives its image path through the callback
        /// passed with the request.
        /// </summary>
        public RelayCommand<VisualTile> RequestTilePreviewCommand => _requestTilePreviewCommand ?? (_requestTilePreviewCommand = new RelayCommand<VisualTile>(
                                                                         x =>
                                                                         {
                                                                             try
                                                                             {
                                                                                 // Carries the tile image size in pixels, the tile
                                                                                 // scale, the current AOI, the gamut and soft-proof
                                                                                 // flags and the printer ICC to the request manager.
                                                                                 var filterSize = new LantavoPixelSizeWithScaling(new LantavoPixelSize((long)x.ImageSize.Width, (long)x.ImageSize.Height),
                                                                                     x.Scale, new LantavoRelativeRectangle(AoiOffsetX, AoiOffsetY, AoiWidth, AoiHeight),
                                                                                     ShowGamutWarning && ShowGamutWarningIsEnabled, ShowSoftProof && ShowGamutWarningIsEnabled, CurrentPrinterIcc);
                                                                                 // Converts the tile origin from scaled to unscaled
                                                                                 // pixels, truncating toward zero. Example: Left 1024
                                                                                 // at Scale 0.5 gives 2048.
                                                                                 var left = (long)(x.Left / x.Scale);
                                                                                 var top = (long)(x.Top / x.Scale);

                                                                                 // All four guards must pass or the tile is silently
                                                                                 // not requested. Requests stay blocked from the
                                                                                 // first debounced trigger until UpdateCustomId has
                                                                                 // initialized the manager for the new id.
                                                                                 if (_previewRequestsAllowed)
                                                                                     if (IsVisible)
                                                                                         if (JobPage?.JobFile?.FileDetail != null)
                                                                                             if (TilePreviewRequestManager != null)
                                                                                                 TilePreviewRequestManager.RequestTilePreview(JobPage.JobFile.FileDetail,
                                                                                                     JobPage.PageIndex, _customId,
                                                                                                     new LantavoGffPreviewTileWithCallback(
                                                                                                         new LantavoGffPreviewTile(
                                                                                                             new LantavoPixelRectangle(left, top, (long)(x.TileWidth + x.TileOverlap), (long)(x.TileHeight + x.TileOverlap)), 1,
                                                                                                             x.DisplayString, "jpg"), (y, z) => x.SetImagePath(y)),
                                                                                                     filterSize);
                                                             }
                                                             catch (Exception xSc)
                                                             {
                                                                 // Exceptions are traced and not rethrown, because
                                                                 // the command is run by the image control during
                                                                 // tile loading.
                                                                 LantavoTracer.TraceException(LantavoTraceLevels.Error, xSc);
                                                             }
                                                         }));

        private RelayCommand _invalidatePreviewCommand;
        /// <summary>
        /// Always forces a refresh, ignoring UseAutoUpdate. It is run by the image control through
        /// its binding, by the refresh message, and by some JobPage property changes.
        /// </summary>
        public RelayCommand InvalidatePreviewCommand => _invalidatePreviewCommand ?? (_invalidatePreviewCommand = new RelayCommand(
                                                            () =>
                                                            {
                                                                try
                                                                {
                                                                    TriggerPreviewInvalidation(true);
                                                                }
                                                                catch (Exception xSc)
                                                                {
                                                                    LantavoTracer.TraceException(LantavoTraceLevels.Error, xSc);
                                                                }
                                                            }));

        #endregion

        /// <summary>
        /// Cleared by TriggerPreviewInvalidation and set back to true only inside UpdateCustomId's
        /// guarded block. This prevents tiles being requested under an id that is about to be
        /// retired.
        /// </summary>
        private bool _previewRequestsAllowed = true;

        #region "Constructor and assigning properties"

        public LantavoUnitaryJobPagePreviewControl()
        {
            // The timer calls SettingsUpdateDelay_TimerElapsed at normal dispatcher priority after
            // _settingsUpdateDelay milliseconds on the constructing thread's dispatcher.
            _settingsUpdateDelayTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, _settingsUpdateDelay),
                DispatcherPriority.Normal, SettingsUpdateDelay_TimerElapsed, Dispatcher.CurrentDispatcher);
            // Runs before _eicPreview exists. With default property values (EnableDeepZoom false,
            // TilePreviewRequestManager null) the guarded body is skipped, so nothing dereferences
            // the image control yet.
            UpdateCustomId();

            // HandleLayoutRefresh is kept off while the many bindings are attached below and
            // switched on only after AssignPropertiesAndSetBindings.
            _eicPreview = new LantavoEnhancedImageControl
            {
                HandleLayoutRefresh = false
            };
            Content = _eicPreview;
            // All lifetime work (messenger registration, building and tearing down model state) is
            // driven from visibility changes rather than from Loaded and Unloaded.
            IsVisibleChanged += This_IsVisibleChanged;

            AssignPropertiesAndSetBindings();

            _eicPreview.HandleLayoutRefresh = true;
        }

        /// <summary>
        /// Stamp changes only rebind the stamp. A scaling change also rebinds it, because the
        /// scaled stamp sizes and borders are copied values, and forces a refresh. A preset change
        /// refreshes subject to UseAutoUpdate, and a panel setting change updates the adorner.
        /// </summary>
        private void UnitaryJobPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoUnitaryJobPage.UnitaryStamp):
                        SetBindingsForStamp();
                        break;
                    case nameof(LantavoUnitaryJobPage.UnitaryScalingPercentage):
                        SetBindingsForStamp();
                        TriggerPreviewInvalidation(true);
                        break;
                    case nameof(LantavoUnitaryJobPage.UnitaryPrintQualityPreset):
                        TriggerPreviewInvalidation();
                        break;
                    case nameof(LantavoUnitaryJobPage.UnitaryPanelSetting):
                        UpdatePanelAdorner();
                        break;
                }
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        private void UnitaryPanelSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                UpdatePanelAdorner();
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// On show, the content is refreshed, the source binding is forced (it was skipped while
        /// hidden), the messages are registered and the page state is rebuilt from DataSource. On
        /// hide, everything is undone, so a hidden control holds no model subscriptions.
        /// </summary>
        private void This_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (IsVisible)
                {
                    _eicPreview.UpdateContent();
                    SetBindingForSource(true);

                    // The hide branch unregisters both message types. That keeps registration and
                    // unregistration alternating, since the messenger rejects a second
                    // registration of the same message type for one recipient.
                    WeakReferenceMessenger.Default.Register<LantavoPreviewRefreshMessageObject>(this, (r, m) => HandleMessageObject(m));
                    WeakReferenceMessenger.Default.Register<LantavoPreviewZoomToFitMessageObject>(this, (r, m) => HandleMessageObject(m));

                    // Rebuilds JobPage, JobArea and the unitary page from the current DataSource;
                    // for page, area and panel sources this creates a fresh owned unitary page.
                    HandleDataSourceChanged();
                }
                else
                {
                    WeakReferenceMessenger.Default.Unregister<LantavoPreviewRefreshMessageObject>(this);
                    WeakReferenceMessenger.Default.Unregister<LantavoPreviewZoomToFitMessageObject>(this);

                    // Only a page this control created is cleaned; a page that came in as
                    // DataSource belongs to the caller.
                    if (_usingOwnUnitaryJobPage && UnitaryJobPage != null)
                    {
                        UnitaryJobPage.CleanUp();
                    }

                    _usingOwnUnitaryJobPage = false;
                    // The null overload clears panel, page and area, which detaches all model
                    // handlers. UnitaryJobPage is cleared only afterwards, so the JobArea setter
                    // can still use it for the adorner.
                    HandleDataSourceChanged(null, null, null);
                    UnitaryJobPage = null;
                }
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// A null message is ignored. Otherwise the forced invalidation runs through the command,
        /// so the same exception tracing applies.
        /// </summary>
        private void HandleMessageObject(LantavoPreviewRefreshMessageObject messageObject)
        {
            try
            {
                if (messageObject == null)
                    return;

                InvalidatePreviewCommand?.Execute(null);
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// Fits the image uniformly into the control, independent of the StretchWhenSizeChanged
        /// setting.
        /// </summary>
        private void HandleMessageObject(LantavoPreviewZoomToFitMessageObject messageObject)
        {
            try
            {
                if (messageObject == null)
                    return;

                _eicPreview.StretchUniform(LantavoStretchBy.Uniform);
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        #endregion

        #region "Coercions and PropertyChangedCallbacks"

        /// <summary>
        /// Only marks the AOI as edited. No refresh is started here, so dragging the AOI in the
        /// image control does not flood the debounce timer.
        /// </summary>
        private static void AoiPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl._aoiHasChanged = true;
        }

        private static void ShowAoiPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uJobPageControl = d as LantavoUnitaryJobPagePreviewControl;
            // Runs before either branch so the adorner hides when AOI mode starts and can reappear
            // when it ends.
            uJobPageControl?.UpdatePanelAdorner();

            if (uJobPageControl?.JobArea != null)
            {
                if (uJobPageControl.ShowAoi)
                {
                    // Copying the area into the AOI values sets _aoiHasChanged whenever a value
                    // differs. The crop rebuild then shows the inked area or the whole page for
                    // selection.
                    uJobPageControl.SetAoiValuesFromJobArea();
                    uJobPageControl.SetBindingsForViewport();
                }
                else
                {
                    // Writes the edited AOI into the unitary page when AOI mode ends.
                    // UnitaryJobPage is dereferenced here without a null check.
                    uJobPageControl.UnitaryJobPage.ApplyAoi(new LantavoRelativeRectangle(uJobPageControl.AoiOffsetX, uJobPageControl.AoiOffsetY, uJobPageControl.AoiWidth, uJobPageControl.AoiHeight));

                    // The refresh runs only when a stamp setting is in use, has content, and the
                    // AOI was edited. The flag is reset first, so toggling ShowAoi again without
                    // edits starts no further refresh.
                    if (uJobPageControl.UseStampSetting && uJobPageControl.StampSetting != null && uJobPageControl.StampSetting.HasContent && uJobPageControl._aoiHasChanged)
                    {
                        uJobPageControl._aoiHasChanged = false;
                        uJobPageControl.TriggerPreviewInvalidation();
                    }
                }
            }
        }

        /// <summary>
        /// This and the following Show, Icc and Use callbacks all feed the same debounced,
        /// auto-update-aware refresh; none of them rebuilds bindings.
        /// </summary>
        private static void ShowGamutWarningChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.TriggerPreviewInvalidation();
        }

        private static void ShowSoftProofChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.TriggerPreviewInvalidation();
        }

        private static void CurrentPrinterIccChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.TriggerPreviewInvalidation();
        }

        private static void UsePrintQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.TriggerPreviewInvalidation();
        }

        private static void UseScanQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.TriggerPreviewInvalidation();
        }

        private static void UsePsSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.TriggerPreviewInvalidation();
        }

        private static void UseHpglSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.TriggerPreviewInvalidation();
        }

        private static void UseStampSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.TriggerPreviewInvalidation();
        }

        /// <summary>
        /// The explicit-setting callbacks refresh only when their Use flag selects the explicit
        /// value, because otherwise CreateFilterContainer would build the same container as before.
        /// </summary>
        private static void PrintQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.UsePrintQualitySetting)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void StampSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.UseStampSetting)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void HpglSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.UseHpglSetting)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void PsSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.UsePsSetting)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void ScanQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.UseScanQualitySetting)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void ScannerIccPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.UseScannerIcc)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        /// <summary>
        /// The default-setting callbacks check only whether the explicit value is null. Example:
        /// with UsePrintQualitySetting true and PrintQualitySetting null, the container gets a null
        /// print setting, yet a change of the default still starts a refresh.
        /// </summary>
        private static void DefaultPrintQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.PrintQualitySetting == null)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void DefaultStampSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.StampSetting == null)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void DefaultHpglSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.HpglSetting == null)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void DefaultPsSettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.PsSetting == null)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        private static void DefaultScanQualitySettingPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
            {
                if (uJobPageControl.ScanQualitySetting == null)
                    uJobPageControl.TriggerPreviewInvalidation();
            }
        }

        /// <summary>
        /// Rebuilds the border, frame and offset bindings in the mode HideBorders now selects; no
        /// preview refresh is started.
        /// </summary>
        private static void HideBordersPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.SetBindingsForBordersAndOffsets();
        }

        /// <summary>
        /// Runs even while the control is hidden; the next show calls HandleDataSourceChanged
        /// again.
        /// </summary>
        private static void DataSourcePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.HandleDataSourceChanged();
        }

        /// <summary>
        /// Not forced: the source binding changes only when the resolved thumbnail choice differs
        /// from the last one applied.
        /// </summary>
        private static void UseThumbnailPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.SetBindingForSource();
        }

        /// <summary>
        /// The rebuild reads UnitaryJobPage.UnitaryEffectiveRotation at this moment, so a rotation
        /// change picks up the current unitary rotation mapping.
        /// </summary>
        private static void RotationAnglePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.SetBindingsForBordersAndOffsets();
        }

        /// <summary>
        /// Shared by Stamp and HideStamp, since both decide which of the three stamp modes applies.
        /// </summary>
        private static void StampPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LantavoUnitaryJobPagePreviewControl uJobPageControl)
                uJobPageControl.SetBindingsForStamp();
        }

        #endregion

        #region "Private helper methods"

        /// <summary>
        /// Panels are drawn only for a horizontal panel mode other than Single and Off, with deep
        /// zoom on and AOI off. The first time, a decorator factory is given to the image control;
        /// the adorner it creates binds to this control's UnitaryJobPage, so later page
        /// replacements reach it without re-creation.
        /// </summary>
        private void UpdatePanelAdorner()
        {
            var hasMultiHorizontalPanels = false;
            if (UnitaryJobPage?.UnitaryPanelSetting != null)
                hasMultiHorizontalPanels = UnitaryJobPage.UnitaryPanelSetting.HorizontalPanelMode != LantavoPanelMode.Single &&
                    UnitaryJobPage.UnitaryPanelSetting.HorizontalPanelMode != LantavoPanelMode.Off &&
                    EnableDeepZoom && !ShowAoi;

            if (hasMultiHorizontalPanels)
            {
                if (_panelAdorner == null)
                {
                    _eicPreview.SetImageDecorator(x =>
                    {
                        _panelAdorner = new LantavoPanelAdorner(x);
                        _panelAdorner.SetBinding(LantavoPanelAdorner.UnitaryJobPageProperty, OwnBinding(nameof(UnitaryJobPage)));
                        return _panelAdorner;
                    });
                }
                else
                {
                    _panelAdorner.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (_panelAdorner != null)
                    _panelAdorner.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Accepts four source kinds. A LantavoUnitaryJobPage is used as given and never cleaned
        /// up here. A job page, job area or job panel gets a unitary page that this control creates
        /// and owns; a panel also fixes which area and panel are shown. Anything else, including
        /// null, clears all page state.
        /// </summary>
        private void HandleDataSourceChanged()
        {
            // Gemeinsames DataSource PropertyChanged Event Handling
            if (DataSource is LantavoUnitaryJobPage unitaryJobPage)
            {
                // An owned predecessor is cleaned before adopting the external page. The flag is
                // cleared so the external page is not cleaned when it is replaced or hidden.
                if (_usingOwnUnitaryJobPage && UnitaryJobPage != null)
                    UnitaryJobPage.CleanUp();
                _usingOwnUnitaryJobPage = false;
                UnitaryJobPage = unitaryJobPage;
                // Shows the model page's first job area and no panel. ModelJobPage and its
                // JobAreas must not be null here.
                HandleDataSourceChanged(unitaryJobPage.ModelJobPage, unitaryJobPage.ModelJobPage.JobAreas.FirstOrDefault(), null);
            }
            else if (DataSource is LantavoJobPage jobPage)
            {
                // A new owned unitary page is created on every call, even when the same job page
                // is set again.
                CreateAndSetOwnUnitaryJobPage(jobPage);
                HandleDataSourceChanged(jobPage, jobPage.JobAreas.FirstOrDefault(), null);
            }
            else if (DataSource is LantavoJobArea jobArea)
            {
                // For an area source, the page's first area is shown, which is not necessarily the
                // area that was passed.
                jobPage = jobArea.JobPage;
                CreateAndSetOwnUnitaryJobPage(jobPage);
                HandleDataSourceChanged(jobPage, jobPage.JobAreas.FirstOrDefault(), null);
            }
            else if (DataSource is LantavoJobPanel jobPanel)
            {
                // A panel source fixes both area and panel, so cropping follows that panel inside
                // its area.
                CreateAndSetOwnUnitaryJobPage(jobPanel.JobArea.JobPage);
                HandleDataSourceChanged(jobPanel.JobArea.JobPage, jobPanel.JobArea, jobPanel);
            }
            else
            {
                // Any other value, including null, releases an owned page and clears all state.
                // JobArea is cleared before UnitaryJobPage, as in the hide path.
                if (_usingOwnUnitaryJobPage && UnitaryJobPage != null)
                    UnitaryJobPage.CleanUp();
                _usingOwnUnitaryJobPage = false;
                HandleDataSourceChanged(null, null, null);
                UnitaryJobPage = null;
            }
        }

        /// <summary>
        /// Cleans the previous owned page, wraps the job page in a new unitary page and gives its
        /// UpdateAsync task to LantavoTaskExtensions.WaitNot with a label for tracing. The flag is
        /// set before the assignment so the page counts as owned from the start.
        /// </summary>
        private void CreateAndSetOwnUnitaryJobPage(LantavoJobPage jobPage)
        {
            if (_usingOwnUnitaryJobPage && UnitaryJobPage != null)
                UnitaryJobPage.CleanUp();
            _usingOwnUnitaryJobPage = true;
            UnitaryJobPage = new LantavoUnitaryJobPage(jobPage);
            LantavoTaskExtensions.WaitNot(UnitaryJobPage.UpdateAsync(), "UnitaryJobPage.UpdateAsync");
        }

        /// <summary>
        /// AOI mode is switched off first, both here and on the image control, so the crop rebuild
        /// in the JobArea setter takes the non-AOI branch. Source and stamp are rebound last,
        /// because they depend on the new page and unitary page.
        /// </summary>
        private void HandleDataSourceChanged(LantavoJobPage jobPage, LantavoJobArea jobArea, LantavoJobPanel jobPanel)
        {
            ShowAoi = false;
            _eicPreview.ShowAoi = false;

            JobPanel = jobPanel;

            JobPage = jobPage;
            JobArea = jobArea;
            // A forced refresh is started only when a page exists. Resetting the
            // unsupported-format flag ties it to the newly shown page.
            if (JobPage != null)
            {
                TriggerPreviewInvalidation(true);

                _unsupportedFileFormatMessageDone = false;
            }

            SetBindingForSource();
            SetBindingsForStamp();
        }

        /// <summary>
        /// Copies the area's relative rectangle into the four AOI properties. With no JobArea, the
        /// previous AOI values remain.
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

        /// <summary>
        /// Stopping first turns the repeating DispatcherTimer into a one-shot; without it,
        /// refreshes would repeat every interval.
        /// </summary>
        private void SettingsUpdateDelay_TimerElapsed(object sender, EventArgs e)
        {
            try
            {
                _settingsUpdateDelayTimer.Stop();
                StartPreviewInvalidation();
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// The new id comes first, so the content reload and later tile requests use it. Borders
        /// are rebuilt to pick up the current rotation, then the image control is told which
        /// explicit settings exist and reloads.
        /// </summary>
        private void StartPreviewInvalidation()
        {
            UpdateCustomId();

            SetBindingsForBordersAndOffsets();
            UpdateEicProperties();

            _eicPreview.UpdateContent();
        }

        /// <summary>
        /// Stop followed by Start restarts the countdown. Example: triggers at 0, 400 and 900 ms
        /// give one tick at 1900 ms, and tile requests stay blocked from 0 ms until UpdateCustomId
        /// finishes.
        /// </summary>
        private void TriggerPreviewInvalidation(bool forceUpdate = false)
        {
            if (forceUpdate || UseAutoUpdate)
            {
                lock (_settingsUpdateDelayTimerLock)
                {
                    _previewRequestsAllowed = false;
                    _settingsUpdateDelayTimer.Stop();
                    _settingsUpdateDelayTimer.Start();
                }
            }
            else
            {
                // Manual mode only records that the preview is stale. The image control sees this
                // flag through its two-way binding, and InvalidatePreviewCommand forces the
                // refresh.
                PreviewUpdateRequired = true;
            }
        }

        /// <summary>
        /// These flags state only whether an explicit value exists, regardless of the Use flags.
        /// UseScannerIcc's empty-string rule is applied in CreateFilterContainer instead.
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
        /// Needs deep zoom and a request manager. It retires the old id, clears
        /// PreviewUpdateRequired, creates and publishes a new Guid, builds the filter container and
        /// initializes the manager for it. Requests are reopened and the content reloaded even when
        /// the container could not be built.
        /// </summary>
        private void UpdateCustomId()
        {
            if (EnableDeepZoom && TilePreviewRequestManager != null)
            {
                lock (_updateCustomIdObject)
                {
                    TilePreviewRequestManager.InvalidatePreviewsFor(_customId);
                    PreviewUpdateRequired = false;
                    _customId = Guid.NewGuid();
                    _eicPreview.UpdateCustomId(_customId);
                    var container = CreateFilterContainer();
                    if (container?.JobFile?.FileDetail != null)
                    {
                        try
                        {
                            // A false result (no manager initialization for this container) only
                            // updates the flag below and does not stop the refresh.
                            if (!TilePreviewRequestManager.InitializeManagerFor(_customId, container))
                                if (!_unsupportedFileFormatMessageDone)
                                    _unsupportedFileFormatMessageDone = true;
                        }
                        catch (InvalidOperationException xSo)
                        {
                            // An InvalidOperationException is taken to mean the id is already
                            // taken. One retry is made with another fresh Guid and a rebuilt
                            // container; a second failure is only traced.
                            LantavoTracer.TraceException(xSo, "The current custom id is already in use. This shouldn't happen. Lets try it again.");

                            _customId = Guid.NewGuid();
                            _eicPreview.UpdateCustomId(_customId);
                            container = CreateFilterContainer();
                            // This retry checks only that the container exists, not that it has
                            // file details, unlike the first attempt.
                            if (container != null)
                            {
                                try
                                {
                                    if (!TilePreviewRequestManager.InitializeManagerFor(_customId, container))
                                        if (!_unsupportedFileFormatMessageDone)
                                            _unsupportedFileFormatMessageDone = true;
                                }
                                catch (InvalidOperationException xSo2)
                                {
                                    LantavoTracer.TraceException(xSo2, "Again. The current custom id is already in use.");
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

                    // Reopened inside the lock after initialization, so RequestTilePreviewCommand
                    // never sends tiles for an id the manager has not yet seen during this
                    // sequence.
                    _previewRequestsAllowed = true;
                    _eicPreview.UpdateContent();
                }
            }
        }

        /// <summary>
        /// Returns null when there is no JobArea or an argument exception occurs. Each setting kind
        /// is taken from the explicit property when its Use flag is true and from the default
        /// otherwise.
        /// </summary>
        private LantavoTilePreviewFilterContainer CreateFilterContainer()
        {
            LantavoTilePreviewFilterContainer retval = null;
            try
            {
                if (JobArea != null)
                {
                    var printSetting = UsePrintQualitySetting ? PrintQualitySetting : DefaultPrintQualitySetting;
                    var stampSetting = UseStampSetting ? StampSetting : DefaultStampSetting;
                    var hpglSetting = UseHpglSetting ? HpglSetting : DefaultHpglSetting;
                    var psSetting = UsePsSetting ? PsSetting : DefaultPsSetting;
                    var scanSetting = UseScanQualitySetting ? ScanQualitySetting : DefaultScanQualitySetting;
                    var scannerIcc = UseScannerIcc ? ScannerIcc : "";

                    // GrayScale applies only when neither the chosen print setting nor the chosen
                    // scan setting exists; the print setting takes priority.
                    var colorMode = LantavoColorMode.GrayScale;
                    if (printSetting != null)
                        colorMode = printSetting.ColorMode;
                    else if (scanSetting != null)
                        colorMode = scanSetting.ColorMode;

                    // This range test depends on the declaration order of LantavoColorMode. Any
                    // mode from BlackWhite up to MonoLine, inclusive, is replaced by the mode
                    // calculated for the job area.
                    if (colorMode >= LantavoColorMode.BlackWhite && colorMode <= LantavoColorMode.MonoLine)
                        colorMode = LantavoJobItemHelperStatic.CalculateEffectiveColorMode(JobArea);

                    try
                    {
                        // A missing job type is only traced. LantavoJobTypes.None has no Scan
                        // flag, so such pages take the unitary effective rotation.
                        var jobType = (JobArea?.JobPage?.JobFile?.JobItem?.JobType).GetValueOrDefault();
                        if (jobType == LantavoJobTypes.None)
                            LantavoTracer.TraceWarning("JobType could not be determined");
                        // Scan jobs take the rotation from the job file's ScanSetting; every other
                        // type takes the unitary page's effective rotation. Example: a job whose
                        // type has the Scan flag uses JobFile.ScanSetting.Rotation even if the
                        // unitary page is rotated.
                        var rotation = jobType.HasAny(LantavoJobTypes.Scan)
                                           ? JobArea.JobPage.JobFile.ScanSetting.Rotation
                                           : UnitaryJobPage.UnitaryEffectiveRotation;

                        // With a positive scaling factor, the scaled rectangle of the given panel,
                        // or else the area's first panel, is used; with no panels, the rectangle
                        // is null. A factor of 0 or less uses the area's absolute rectangle.
                        var areaRectangle = JobArea.EffectiveScalingPlacement.ScalingFactor > 0 ? (JobPanel ?? JobArea.JobPanels.FirstOrDefault())?.ScaledAbsoluteRectangle : JobArea.AbsoluteRectangle;

                        // JobPage.JobFile is passed as the container's file; UpdateCustomId needs
                        // its FileDetail before initializing the manager.
                        retval = new LantavoTilePreviewFilterContainer(printSetting, scanSetting, scannerIcc, stampSetting, hpglSetting, psSetting, JobArea.EffectiveScalingPlacement.ScalingFactor,
                                                                     rotation, areaRectangle, colorMode, JobPage.JobFile);
                    }
                    catch (ArgumentNullException xAn)
                    {
                        // ArgumentNullException derives from ArgumentException, so this inner
                        // handler takes null-argument failures of the container, while the outer
                        // handler takes every other argument exception; both leave retval null.
                        LantavoTracer.TraceException(xAn);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Can't create the filter container for the tile previews, because the job area object isn't set.");
                }
            }
            catch (ArgumentException xA)
            {
                LantavoTracer.TraceException(xA);
            }

            return retval;
        }

        /// <summary>
        /// Every binding uses this control as Source, with paths through JobPage, JobArea, JobPanel
        /// or UnitaryJobPage. Replacing those properties therefore re-resolves the bindings without
        /// rebinding. Only source, crop, border and stamp bindings are rebuilt later, because their
        /// shape depends on state.
        /// </summary>
        private void AssignPropertiesAndSetBindings()
        {
            _eicPreview.FrameBrush = _previewFrameBrush;
            _eicPreview.BorderBackground = _previewBorderBackground;
            _eicPreview.OffsetBackground = _previewOffsetBackground;

            // Allgemein
            SetBindingForSource(true);

            // Width and height use the fallback overload, so a missing page still gives the image
            // control a usable size.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.SourceWidthProperty, JobPageBinding($"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Width)}", null, null, _defaultImageWidth));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.SourceHeightProperty, JobPageBinding($"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Height)}", null, null, _defaultImageHeight));

            SetBindingsForViewport();
            SetBindingsForBordersAndOffsets();

            // The unitary scaling percentage goes through PercentageToFactorExtension before it
            // reaches ScalingFactor.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ScalingFactorProperty, UnitaryJobPageBinding(nameof(LantavoUnitaryJobPage.UnitaryScalingPercentage), PercentageToFactorExtension.Converter, null));
            // ScaleHorizontal comes from the area's Mirroring through MirroringToScaleExtension,
            // with LantavoMirroring.Both as converter parameter.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ScaleHorizontalProperty, JobAreaBinding(nameof(LantavoJobArea.Mirroring), MirroringToScaleExtension.Converter, LantavoMirroring.Both));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.RotationAngleProperty, OwnBinding(nameof(RotationAngle)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ColorModeProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPrintQualitySetting)}.{nameof(LantavoUnitaryPrintQualitySetting.EffectiveColorMode)}"));
            // The second path segment ".Folding.UseLegendPosition" is written as literal text
            // rather than with nameof, so renaming those members is not caught by the compiler.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.HighlightedCornerProperty, JobAreaMultiBinding(LegendLocationToCornerExtension.Converter, null,
                $"{nameof(LantavoJobArea.JobPage)}.{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.LegendLocation)}",
                $"{nameof(LantavoJobArea.Finishing)}.Folding.UseLegendPosition"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.RulerVisibleProperty, OwnBinding(nameof(RulerVisible)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UnitLengthProperty, OwnBinding(nameof(UnitLength)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UnitIsImperialProperty, OwnBinding(nameof(UnitIsImperial)));
            SetBindingsForStamp();
            _eicPreview.SetBinding(LantavoEnhancedImageControl.EnableManipulationsProperty, OwnBinding(nameof(EnableManipulations)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.EnableDeepZoomProperty, OwnBinding(nameof(EnableDeepZoom)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.EnablePlacementOffsetProperty, OwnBinding(nameof(EnablePlacementOffset)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.StretchWhenSizeChangedProperty, OwnBinding(nameof(StretchWhenSizeChanged)));
            // Two way, so zoom changes in the image control are reflected in ZoomLevel.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ZoomLevelProperty, OwnBinding(nameof(ZoomLevel), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.RequestTilePreviewProperty, OwnBinding(nameof(RequestTilePreviewCommand)));

            // These Use and ToggleAllowed bindings are two way. A toggle in the image control
            // writes back here, and the Use properties' callbacks then start a debounced refresh.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UsePrintQualitySettingProperty, OwnBinding(nameof(UsePrintQualitySetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedPrintQualitySettingProperty, OwnBinding(nameof(ToggleAllowedPrintQualitySetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseStampSettingProperty, OwnBinding(nameof(UseStampSetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedStampSettingProperty, OwnBinding(nameof(ToggleAllowedStampSetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseHpglSettingProperty, OwnBinding(nameof(UseHpglSetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedHpglSettingProperty, OwnBinding(nameof(ToggleAllowedHpglSetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UsePsSettingProperty, OwnBinding(nameof(UsePsSetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedPsSettingProperty, OwnBinding(nameof(ToggleAllowedPsSetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseScanQualitySettingProperty, OwnBinding(nameof(UseScanQualitySetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedScanQualitySettingProperty, OwnBinding(nameof(ToggleAllowedScanQualitySetting), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseScannerIccProperty, OwnBinding(nameof(UseScannerIcc), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ToggleAllowedScannerIccProperty, OwnBinding(nameof(ToggleAllowedScannerIcc), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.InvalidatePreviewCommandProperty, OwnBinding(nameof(InvalidatePreviewCommand)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.UseAutoUpdateProperty, OwnBinding(nameof(UseAutoUpdate), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.PreviewUpdateRequiredProperty, OwnBinding(nameof(PreviewUpdateRequired), BindingMode.TwoWay));

            SetBindingsForAoiSelection();

            _eicPreview.SetBinding(LantavoEnhancedImageControl.TilePreviewRequestManagerProperty, OwnBinding(nameof(TilePreviewRequestManager)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ColorPickerResultCommandProperty, OwnBinding(nameof(ColorPickerResultCommand)));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.EnableColorPickerProperty, OwnBinding(nameof(EnableColorPicker), BindingMode.TwoWay));

            // Two way into the unitary placement setting, so moving the image in the image control
            // changes the placement offsets of the model.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.OffsetHorizontalProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}", BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.OffsetVerticalProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}", BindingMode.TwoWay));

            _eicPreview.SetBinding(LantavoEnhancedImageControl.PrintSizeWidthProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPrintSize)}.{nameof(LantavoMillimeterSize.Width)}"));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.PrintSizeHeightProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPrintSize)}.{nameof(LantavoMillimeterSize.Height)}"));

            _eicPreview.SetBinding(LantavoEnhancedImageControl.InheritSizeFromParentProperty, OwnBinding(nameof(InheritSizeFromParent)));

            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowGamutWarningProperty, OwnBinding(nameof(ShowGamutWarning), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowSoftProofProperty, OwnBinding(nameof(ShowSoftProof), BindingMode.TwoWay));
            // These three are one way only: the image control reads them but cannot change them
            // here.
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowGamutWarningIsEnabledProperty, OwnBinding(nameof(ShowGamutWarningIsEnabled), BindingMode.OneWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowAoiIsAvailableProperty, OwnBinding(nameof(ShowAoiIsAvailable), BindingMode.OneWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.CurrentPrinterIccProperty, OwnBinding(nameof(CurrentPrinterIcc), BindingMode.OneWay));

            _eicPreview.SetBinding(LantavoEnhancedImageControl.ViewportProperty, OwnBinding(nameof(Viewport), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowNavigationWindowProperty, OwnBinding(nameof(ShowNavigationWindow), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowNavigationWindowIsEnabledProperty, OwnBinding(nameof(ShowNavigationWindowIsEnabled), BindingMode.TwoWay));
        }

        /// <summary>
        /// Last thumbnail choice applied to the Source binding. It lets SetBindingForSource skip
        /// rebinding when the choice has not changed.
        /// </summary>
        private bool _useThumbnail;
        /// <summary>
        /// The work is queued through LantavoDispatcherHelper.RunNormalPriorityAsync and its task
        /// handed to WaitNot. Nothing happens while hidden, which is why the show path forces this
        /// call.
        /// </summary>
        private void SetBindingForSource(bool forceSetBinding = false)
        {
            LantavoTaskExtensions.WaitNot(LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                {
                                    // Example: UseThumbnail null and a page with
                                    // IsSimplePreviewAvailable true give false, so the source
                                    // binds to SimplePreviewPath; with no page the result is true
                                    // and ThumbnailPath is used.
                                    var useThumbnail = UseThumbnail ?? (JobPage == null || !JobPage.IsSimplePreviewAvailable);

                                    if ((_useThumbnail != useThumbnail || forceSetBinding) && IsVisible)
                                    {
                                        _useThumbnail = useThumbnail;
                                        _eicPreview.SetBinding(LantavoEnhancedImageControl.SourceProperty,
                                            // use thumbnail or simple preview
                                            JobPageBinding(_useThumbnail ? nameof(LantavoJobPage.ThumbnailPath) : nameof(LantavoJobPage.SimplePreviewPath)));
                                    }
                                }), "SetBindingForSource");
        }

        /// <summary>
        /// Outside AOI mode, a panel crop, an area crop or no crop is chosen. In AOI mode, the
        /// inked area is cropped if the page reports one with positive area, otherwise the whole
        /// page is shown for selection.
        /// </summary>
        private void SetBindingsForViewport()
        {
            if (!ShowAoi)
            {
                // Croppen
                if (JobPanel != null)
                {
                    // Panel crop values are computed by PanelToCropValuesExtension from page size
                    // plus the area's and panel's relative positions; the order of bindings is the
                    // order of converter values.
                    var pageWidth = JobPageBinding($"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Width)}");
                    var jobAreaLeft = JobPanelBinding($"{nameof(LantavoJobPanel.JobArea)}.{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Left)}");
                    var jobAreaWidth = JobPanelBinding($"{nameof(LantavoJobPanel.JobArea)}.{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Size)}.{nameof(LantavoRelativeSize.Width)}");
                    var panelLeft = JobPanelBinding($"{nameof(LantavoJobPanel.Rectangle)}.{nameof(LantavoJobPanelRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Left)}");
                    var panelWidth = JobPanelBinding($"{nameof(LantavoJobPanel.Rectangle)}.{nameof(LantavoRelativeRectangle.Size)}.{nameof(LantavoRelativeSize.Width)}");

                    // Left and top pass four values and use the left/top formula; right and bottom
                    // add the panel size as a fifth value.
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropLeftProperty, MultiBinding(new PanelToCropValuesExtension(), false, pageWidth, jobAreaLeft, jobAreaWidth, panelLeft));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropRightProperty, MultiBinding(new PanelToCropValuesExtension(), false, pageWidth, jobAreaLeft, jobAreaWidth, panelLeft, panelWidth));

                    var pageHeight = JobPageBinding($"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Height)}");
                    var jobAreaTop = JobPanelBinding($"{nameof(LantavoJobPanel.JobArea)}.{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Top)}");
                    var jobAreaHeight = JobPanelBinding($"{nameof(LantavoJobPanel.JobArea)}.{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Size)}.{nameof(LantavoRelativeSize.Height)}");
                    var panelTop = JobPanelBinding($"{nameof(LantavoJobPanel.Rectangle)}.{nameof(LantavoJobPanelRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Top)}");
                    var panelHeight = JobPanelBinding($"{nameof(LantavoJobPanel.Rectangle)}.{nameof(LantavoRelativeRectangle.Size)}.{nameof(LantavoRelativeSize.Height)}");

                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropTopProperty, MultiBinding(new PanelToCropValuesExtension(), false, pageHeight, jobAreaTop, jobAreaHeight, panelTop));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropBottomProperty, MultiBinding(new PanelToCropValuesExtension(), false, pageHeight, jobAreaTop, jobAreaHeight, panelTop, panelHeight));
                }
                else if (JobPage != null)
                {
                    // The area crop converts relative area positions into page units through
                    // PercentagesToValueExtension. Right and bottom pass three paths with
                    // parameter true; left and top pass two with parameter false.
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropLeftProperty,
                        JobAreaMultiBinding(new PercentagesToValueExtension(), false,
                            $"{nameof(LantavoJobArea.JobPage)}.{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Width)}",
                            $"{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Left)}"));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropTopProperty,
                        JobAreaMultiBinding(new PercentagesToValueExtension(), false,
                            $"{nameof(LantavoJobArea.JobPage)}.{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Height)}",
                            $"{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Top)}"));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropRightProperty,
                        JobAreaMultiBinding(new PercentagesToValueExtension(), true,
                            $"{nameof(LantavoJobArea.JobPage)}.{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Width)}",
                            $"{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Left)}",
                            $"{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Size)}.{nameof(LantavoRelativeSize.Width)}"));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.CropBottomProperty,
                        JobAreaMultiBinding(new PercentagesToValueExtension(), true,
                            $"{nameof(LantavoJobArea.JobPage)}.{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Height)}",
                            $"{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Top)}",
                            $"{nameof(LantavoJobArea.EffectiveRectangle)}.{nameof(LantavoRelativeRectangle.Size)}.{nameof(LantavoRelativeSize.Height)}"));
                }
                else
                {
                    // Without a page, the crop bindings are removed so stale values from a
                    // previous page are not kept alive by bindings.
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropLeftProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropTopProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropRightProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropBottomProperty);
                }
            }
            else if (JobPage?.IsInkedArea == true && JobPage?.PageDetail?.InkedArea?.Area > 0)
            {
                // Bereich ohne weisrand hervorheben
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropLeftProperty,
                    JobPageMultiBinding(new PercentagesToValueExtension(), false,
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Width)}",
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.InkedAreaRelative)}.{nameof(LantavoMillimeterRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Left)}"));
                // All four inked-area crops read PageDetail.InkedAreaRelative against the page
                // size. The branch condition requires InkedArea.Area > 0, so an empty inked area
                // falls through to clearing the crop.
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropTopProperty,
                    JobPageMultiBinding(new PercentagesToValueExtension(), false,
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Height)}",
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.InkedAreaRelative)}.{nameof(LantavoMillimeterRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Top)}"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropRightProperty,
                    JobPageMultiBinding(new PercentagesToValueExtension(), true,
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Width)}",
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.InkedAreaRelative)}.{nameof(LantavoMillimeterRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Left)}",
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.InkedAreaRelative)}.{nameof(LantavoMillimeterRectangle.Size)}.{nameof(LantavoRelativeSize.Width)}"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.CropBottomProperty,
                    JobPageMultiBinding(new PercentagesToValueExtension(), true,
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.Size)}.{nameof(LantavoMillimeterSize.Height)}",
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.InkedAreaRelative)}.{nameof(LantavoMillimeterRectangle.Position)}.{nameof(LantavoRelativeCoordinate.Top)}",
                        $"{nameof(LantavoJobPage.PageDetail)}.{nameof(LantavoPageDetail.InkedAreaRelative)}.{nameof(LantavoMillimeterRectangle.Size)}.{nameof(LantavoRelativeSize.Height)}"));
            }
            else
            {
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropLeftProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropTopProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropRightProperty);
                BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.CropBottomProperty);
            }
        }

        /// <summary>
        /// Two way, so dragging the AOI in the image control writes the new values here and fires
        /// AoiPropertyChangedCallback.
        /// </summary>
        private void SetBindingsForAoiSelection()
        {
            _eicPreview.SetBinding(LantavoEnhancedImageControl.ShowAoiProperty, OwnBinding(nameof(ShowAoi), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.AoiOffsetXProperty, OwnBinding(nameof(AoiOffsetX), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.AoiOffsetYProperty, OwnBinding(nameof(AoiOffsetY), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.AoiWidthProperty, OwnBinding(nameof(AoiWidth), BindingMode.TwoWay));
            _eicPreview.SetBinding(LantavoEnhancedImageControl.AoiHeightProperty, OwnBinding(nameof(AoiHeight), BindingMode.TwoWay));
        }

        /// <summary>
        /// The rotation decides which placement border feeds each displayed side. For example, at
        /// Rotate90 the left side shows BorderBottom and the top shows BorderLeft. A null or
        /// unlisted rotation matches no case, so the previous border bindings stay.
        /// </summary>
        private void SetBindingsForBordersAndOffsets()
        {
            if (HideBorders)
            {
                // With hidden borders, each side combines its border with the matching offset
                // through DoublesToSumExtension. The right and bottom offsets first pass
                // DoubleToOppositeExtension.
                switch (UnitaryJobPage?.UnitaryEffectiveRotation)
                {
                    case LantavoRotation.Rotate0:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderLeft)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderTop)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderRight)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}", new DoubleToOppositeExtension())));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderBottom)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}", new DoubleToOppositeExtension())));
                        break;
                    case LantavoRotation.Rotate90:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderBottom)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderLeft)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderTop)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}", new DoubleToOppositeExtension())));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderRight)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}", new DoubleToOppositeExtension())));
                        break;
                    case LantavoRotation.Rotate180:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderRight)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderBottom)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderLeft)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}", new DoubleToOppositeExtension())));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderTop)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}", new DoubleToOppositeExtension())));
                        break;
                    case LantavoRotation.Rotate270:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderTop)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderRight)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}")));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderBottom)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}", new DoubleToOppositeExtension())));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty,
                            UnitaryJobPageMultiBinding(new DoublesToSumExtension(), 0d, PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderLeft)}"),
                                PathTuple($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}", new DoubleToOppositeExtension())));
                        break;
                }

                // Assigning local values replaces the frame and offset bindings; the other branch
                // creates them again when HideBorders becomes false.
                _eicPreview.FrameLeft = 0;
                _eicPreview.FrameTop = 0;
                _eicPreview.FrameRight = 0;
                _eicPreview.FrameBottom = 0;

                _eicPreview.OffsetLeft = 0;
                _eicPreview.OffsetTop = 0;
            }
            else
            {
                switch (UnitaryJobPage?.UnitaryEffectiveRotation)
                {
                    case LantavoRotation.Rotate0:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderLeft)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderTop)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderRight)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderBottom)}"));
                        break;
                    case LantavoRotation.Rotate90:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderBottom)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderLeft)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderTop)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderRight)}"));
                        break;
                    case LantavoRotation.Rotate180:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderRight)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderBottom)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderLeft)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderTop)}"));
                        break;
                    case LantavoRotation.Rotate270:
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderLeftProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderTop)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderTopProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderRight)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderRightProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderBottom)}"));
                        _eicPreview.SetBinding(LantavoEnhancedImageControl.BorderBottomProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.BorderLeft)}"));
                        break;
                }

                // Frames come from this control's own properties and offsets from the unitary
                // placement setting, only in this branch.
                _eicPreview.SetBinding(LantavoEnhancedImageControl.FrameLeftProperty, OwnBinding(nameof(FrameLeft)));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.FrameTopProperty, OwnBinding(nameof(FrameTop)));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.FrameRightProperty, OwnBinding(nameof(FrameRight)));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.FrameBottomProperty, OwnBinding(nameof(FrameBottom)));

                _eicPreview.SetBinding(LantavoEnhancedImageControl.OffsetLeftProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetHorizontal)}"));
                _eicPreview.SetBinding(LantavoEnhancedImageControl.OffsetTopProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryPlacementSetting)}.{nameof(LantavoPlacementSetting.OffsetVertical)}"));
            }

            // Set in both branches, each time the border bindings are rebuilt.
            _eicPreview.CutOffset = false;
        }

        /// <summary>
        /// HideStamp clears the stamp; a non-null Stamp binds to this control's stamp properties;
        /// otherwise the stamp is built from UnitaryJobPage.UnitaryStamp, with sizes and borders
        /// copied and scaled, and only anchor and angle bound.
        /// </summary>
        private void SetBindingsForStamp()
        {
            if (HideStamp)
            {
                // Stempel Werte auf null setzen
                _eicPreview.Stamp = null;
                _eicPreview.StampWidth = null;
                _eicPreview.StampHeight = null;

                _eicPreview.StampLeft = null;
                _eicPreview.StampTop = null;
                _eicPreview.StampRight = null;
                _eicPreview.StampBottom = null;

                _eicPreview.StampAnchor = null;
                _eicPreview.StampAngle = null;

                // StampProperties binding löschen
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
            else
            {
                if (Stamp != null)
                {
                    // Width and height follow the supplied ImageSource itself, so replacing the
                    // image updates its size without calling this method again.
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampProperty, OwnBinding(nameof(Stamp)));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampWidthProperty, OwnBinding($"{nameof(Stamp)}.{nameof(Stamp.Width)}"));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampHeightProperty, OwnBinding($"{nameof(Stamp)}.{nameof(Stamp.Height)}"));

                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampLeftProperty, OwnBinding(nameof(StampLeft)));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampTopProperty, OwnBinding(nameof(StampTop)));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampRightProperty, OwnBinding(nameof(StampRight)));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampBottomProperty, OwnBinding(nameof(StampBottom)));

                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampAnchorProperty, OwnBinding(nameof(StampAnchor)));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampAngleProperty, OwnBinding(nameof(StampAngle)));
                }
                else
                {
                    var uStamp = UnitaryJobPage?.UnitaryStamp;
                    // MakeStampImage receives the unitary stamp's setting, or null when there is
                    // no unitary stamp, together with this control.
                    var image = VelbeNia.MakeStampImage(uStamp?.Setting, this);

                    double borderScale = 1;
                    double positionScale = 1;

                    // The scales stay 1 when there is no unitary stamp or the scaling percentage
                    // is -1. Example: 50 % with ScaleWithImage gives borderScale 0.5, so a
                    // 200-wide image gets StampWidth 100.
                    if (uStamp != null && UnitaryJobPage.UnitaryScalingPercentage != -1d)
                    {
                        if (uStamp.Setting.ScaleWithImage)
                            borderScale = UnitaryJobPage.UnitaryScalingPercentage * 0.01;

                        if (uStamp.Setting.ScalePositionWithImage)
                            positionScale = UnitaryJobPage.UnitaryScalingPercentage * 0.01;
                    }

                    _eicPreview.Stamp = image;
                    // With no image, width and height become 0 rather than null.
                    _eicPreview.StampWidth = image != null ? image.Width * borderScale : 0;
                    _eicPreview.StampHeight = image != null ? image.Height * borderScale : 0;

                    // These values are plain copies, which is why UnitaryJobPage_PropertyChanged
                    // calls this method again when the scaling percentage changes.
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampWidthProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampHeightProperty);

                    // Border distances use the position scale. Example: Border.Left 20 with
                    // ScalePositionWithImage at 50 % gives StampLeft 10; without that flag it
                    // stays 20.
                    _eicPreview.StampLeft = uStamp != null ? uStamp.Setting.Border.Left * positionScale : 0;
                    _eicPreview.StampTop = uStamp != null ? uStamp.Setting.Border.Top * positionScale : 0;
                    _eicPreview.StampRight = uStamp != null ? uStamp.Setting.Border.Right * positionScale : 0;
                    _eicPreview.StampBottom = uStamp != null ? uStamp.Setting.Border.Bottom * positionScale : 0;

                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampLeftProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampTopProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampRightProperty);
                    BindingOperations.ClearBinding(_eicPreview, LantavoEnhancedImageControl.StampBottomProperty);

                    // Anchor and angle stay bound through UnitaryStamp.Setting, so they follow
                    // edits without a rebuild.
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampAnchorProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryStamp)}.{nameof(LantavoStampPreset.Setting)}.{nameof(LantavoStampSetting.Anchor)}"));
                    _eicPreview.SetBinding(LantavoEnhancedImageControl.StampAngleProperty, UnitaryJobPageBinding($"{nameof(LantavoUnitaryJobPage.UnitaryStamp)}.{nameof(LantavoStampPreset.Setting)}.{nameof(LantavoStampSetting.Angle)}"));
                }
            }
        }

        /// <summary>
        /// The page detail that currently holds the PageDetail_PropertyChanged handler, kept so the
        /// handler can be detached when the detail is replaced.
        /// </summary>
        private LantavoPageDetail _pageDetail;
        /// <summary>
        /// Returns early on the same instance, so repeated calls do not add duplicate handlers.
        /// </summary>
        private void SetJobPageDetails(LantavoPageDetail pageDetail)
        {
            if (_pageDetail == pageDetail)
                return;

            if (_pageDetail != null)
                _pageDetail.PropertyChanged -= PageDetail_PropertyChanged;
            _pageDetail = pageDetail;
            if (_pageDetail != null)
                _pageDetail.PropertyChanged += PageDetail_PropertyChanged;

            SetInkedArea(_pageDetail?.InkedArea);
        }

        /// <summary>
        /// Only a replaced InkedArea matters here; it moves the next step of the subscription
        /// chain.
        /// </summary>
        private void PageDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoPageDetail.InkedArea))
                    SetInkedArea(_pageDetail?.InkedArea);
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// The inked-area rectangle currently observed; replaced through SetInkedArea.
        /// </summary>
        private LantavoMillimeterRectangle _inkedArea;
        private void SetInkedArea(LantavoMillimeterRectangle inkedArea)
        {
            if (_inkedArea == inkedArea)
                return;

            if (_inkedArea != null)
                _inkedArea.PropertyChanged -= InkedArea_PropertyChanged;
            _inkedArea = inkedArea;
            if (_inkedArea != null)
                _inkedArea.PropertyChanged += InkedArea_PropertyChanged;

            SetInkedAreasSize(_inkedArea?.Size);
        }

        /// <summary>
        /// A replaced Size moves the size subscription; a moved Left or Top rebuilds the crop
        /// directly.
        /// </summary>
        private void InkedArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoMillimeterRectangle.Size))
                    SetInkedAreasSize(_inkedArea?.Size);
                else if (e.PropertyName == nameof(LantavoMillimeterRectangle.Left) || e.PropertyName == nameof(LantavoMillimeterRectangle.Top))
                    SetBindingsForViewport();
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// The inked-area size currently observed; its Width or Height changes rebuild the crop.
        /// </summary>
        private LantavoMillimeterSize _inkedAreasSize;
        /// <summary>
        /// The final link of the chain. Setting a new size always ends in SetBindingsForViewport,
        /// even when the size is null.
        /// </summary>
        private void SetInkedAreasSize(LantavoMillimeterSize size)
        {
            if (_inkedAreasSize == size)
                return;

            if (_inkedAreasSize != null)
                _inkedAreasSize.PropertyChanged -= InkedAreasSize_PropertyChanged;
            _inkedAreasSize = size;
            if (_inkedAreasSize != null)
                _inkedAreasSize.PropertyChanged += InkedAreasSize_PropertyChanged;

            SetBindingsForViewport();
        }

        private void InkedAreasSize_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoMillimeterSize.Width) || e.PropertyName == nameof(LantavoMillimeterSize.Height))
                    SetBindingsForViewport();
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// Only page and area sources re-pick the first area; panel and unitary-page sources keep
        /// their area. The JobArea setter ignores the same instance, so unrelated collection
        /// changes cost nothing.
        /// </summary>
        private void JobAreas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (DataSource is LantavoJobPage)
                    JobArea = JobPage?.JobAreas.FirstOrDefault();
                else if (DataSource is LantavoJobArea)
                    JobArea = JobPage?.JobAreas.FirstOrDefault();
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// A replaced rectangle is tracked again and the crop rebuilt. Unlike
        /// Rectangle_ComplexPropertyChanging, the AOI values are not recopied here.
        /// </summary>
        private void JobArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoJobArea.Rectangle))
                {
                    SetRectangle(JobArea.Rectangle);
                    SetBindingsForViewport();
                }
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        /// <summary>
        /// async void, so the try block is what keeps exceptions from escaping. Only owned unitary
        /// pages are updated, and ConfigureAwait(false) lets the continuation run off the UI
        /// thread.
        /// </summary>
        private async void PrintQualitySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(LantavoPrintQualitySetting.ColorMode))
                    if (_usingOwnUnitaryJobPage)
                        await UnitaryJobPage.UpdateAsync().ConfigureAwait(false);
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        private LantavoRelativeRectangle _rectangle;
        /// <summary>
        /// Tracks ComplexPropertyChanging on the area's current rectangle, with the same
        /// swap-and-skip-same pattern as the page-detail chain.
        /// </summary>
        private void SetRectangle(LantavoRelativeRectangle rectangle)
        {
            if (_rectangle == rectangle)
                return;

            if (_rectangle != null)
                _rectangle.ComplexPropertyChanging -= Rectangle_ComplexPropertyChanging;
            _rectangle = rectangle;
            if (_rectangle != null)
                _rectangle.ComplexPropertyChanging += Rectangle_ComplexPropertyChanging;
        }

        /// <summary>
        /// Edits inside the rectangle recopy the AOI, which sets _aoiHasChanged whenever values
        /// differ, and rebuild the crop.
        /// </summary>
        private void Rectangle_ComplexPropertyChanging(object sender, EventArgs e)
        {
            try
            {
                SetAoiValuesFromJobArea();
                SetBindingsForViewport();
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        private void JobPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The switch runs in a lambda queued through
                // LantavoDispatcherHelper.RunNormalPriorityAsync; the returned task is not awaited
                // here.
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    switch (e.PropertyName)
                    {
                        case nameof(LantavoJobPage.SimplePreviewPath):
                            // Not forced, so the source binding changes only if the automatic
                            // thumbnail choice changes.
                            SetBindingForSource();
                            break;
                        case nameof(LantavoJobPage.IsInkedArea):
                        case nameof(LantavoJobPage.Dimension):
                            SetBindingsForViewport();
                            if (UseStampSetting)
                                InvalidatePreviewCommand?.Execute(null); // PrintableArea Information of StampSetting are included
                            break;
                        case nameof(LantavoJobPage.PageDetail):
                            // The crop is rebuilt for the new detail and then the inked-area
                            // subscription chain is moved to it.
                            SetBindingsForViewport();
                            SetJobPageDetails(JobPage?.PageDetail);
                            break;
                    }
                });
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        private void UnitaryPrintQualitySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(LantavoUnitaryPrintQualitySetting.ColorManagementColorSpace):
                    case nameof(LantavoUnitaryPrintQualitySetting.FilterChainBlack):
                    case nameof(LantavoUnitaryPrintQualitySetting.FilterChainCmyk):
                    case nameof(LantavoUnitaryPrintQualitySetting.FilterChainGray):
                    case nameof(LantavoUnitaryPrintQualitySetting.FilterChainLab):
                    case nameof(LantavoUnitaryPrintQualitySetting.FilterChainRgb):
                    case nameof(LantavoUnitaryPrintQualitySetting.EffectiveColorMode):
                        TriggerPreviewInvalidation();
                        break;
                }
            }
            catch (Exception xSc)
            {
                LantavoTracer.TraceException(xSc);
            }
        }

        #region "Binding helpers"

        /// <summary>
        /// Values arrive as page size, area position, area size, panel position and, for right or
        /// bottom, panel size, each as a relative fraction except the page size. Every value is
        /// unboxed as double, so a non-double input throws here.
        /// </summary>
        private sealed class PanelToCropValuesExtension : LantavoGenericMultiConverterMarkupExtension<PanelToCropValuesExtension, bool, double>
        {
            public PanelToCropValuesExtension()
            : base(PanelToCropValues)
            {
            }

            private static double PanelToCropValues(object[] values, bool invertPercentage)
            {
                double retval = 0;

                var pageSize = (double)values[0];
                var jobAreaPosition = (double)values[1];
                var jobAreaSize = (double)values[2];
                var panelPosition = (double)values[3];

                // Example for the left edge: page 1000, area left 0.1, area width 0.5, panel left
                // 0.2 give 1000 × (0.1 + 0.5 × 0.2) = 200.
                if (values.Length == 4)
                {
                    // Left, Top
                    retval = pageSize * (jobAreaPosition + (jobAreaSize * panelPosition));
                }
                else if (values.Length == 5)
                {
                    // Right, Bottom
                    var panelSize = (double)values[4];

                    // Example for the right edge with the same values and panel width 0.4: 1000 ×
                    // (1 − (0.1 + 0.5 × 0.6)) = 600. Any other number of values returns 0.
                    retval = pageSize * (1 - (jobAreaPosition + (jobAreaSize * (panelPosition + panelSize))));
                }

                return retval;
            }
        }

        /// <summary>
        /// Every binding built by these helpers uses this control as Source; paths into the model
        /// are prefixed with one of the tracked properties.
        /// </summary>
        private Binding OwnBinding(string path)
        {
            return OwnBinding(path, BindingMode.OneWay);
        }

        private Binding OwnBinding(string path, BindingMode mode)
        {
            return OwnBinding(path, mode, null, null);
        }

        private Binding OwnBinding(string path, BindingMode mode, IValueConverter converter, object parameter)
        {
            return new Binding(path)
            {
                Source = this,
                Mode = mode,
                Converter = converter,
                ConverterParameter = parameter
            };
        }

        private Binding JobPanelBinding(string path)
        {
            return JobPanelBinding(path, BindingMode.OneWay, null, null);
        }

        private Binding JobPanelBinding(string path, BindingMode mode, IValueConverter converter, object parameter)
        {
            // The prefix is literal text and must stay equal to the JobPanel property name, which
            // OnPropertyChanged raises when the panel is replaced.
            return OwnBinding($"JobPanel.{path}", mode, converter, parameter);
        }

        private Binding JobAreaBinding(string path)
        {
            return JobAreaBinding(path, BindingMode.OneWay, null, null);
        }

        private Binding JobAreaBinding(string path, IValueConverter converter, object parameter)
        {
            return JobAreaBinding(path, BindingMode.OneWay, converter, parameter);
        }

        private Binding JobAreaBinding(string path, BindingMode mode, IValueConverter converter, object parameter)
        {
            return OwnBinding($"JobArea.{path}", mode, converter, parameter);
        }

        private Binding JobPageBinding(string path)
        {
            return JobPageBinding(path, BindingMode.OneWay, null, null);
        }

        private Binding JobPageBinding(string path, IValueConverter converter, object parameter)
        {
            return JobPageBinding(path, BindingMode.OneWay, converter, parameter);
        }

        private Binding JobPageBinding(string path, BindingMode mode, IValueConverter converter, object parameter)
        {
            return OwnBinding($"JobPage.{path}", mode, converter, parameter);
        }

        /// <summary>
        /// Used for the source width and height, where the fallback keeps a size while the page
        /// path cannot be resolved.
        /// </summary>
        private Binding JobPageBinding(string path, IValueConverter converter, object parameter, object fallbackValue)
        {
            var retval = JobPageBinding(path, converter, parameter);
            retval.FallbackValue = fallbackValue;
            return retval;
        }

        private Binding UnitaryJobPageBinding(string path)
        {
            return UnitaryJobPageBinding(path, BindingMode.OneWay, null, null);
        }

        private Binding UnitaryJobPageBinding(string path, BindingMode mode)
        {
            return UnitaryJobPageBinding(path, mode, null, null);
        }

        private Binding UnitaryJobPageBinding(string path, IValueConverter converter, object parameter)
        {
            return UnitaryJobPageBinding(path, BindingMode.OneWay, converter, parameter);
        }

        /// <summary>
        /// Every unitary binding starts at UnitaryJobPage, so replacing the unitary page updates
        /// all of them through the PropertyChanged raised by its setter.
        /// </summary>
        private Binding UnitaryJobPageBinding(string path, BindingMode mode, IValueConverter converter, object parameter)
        {
            return OwnBinding($"{nameof(UnitaryJobPage)}.{path}", mode, converter, parameter);
        }

        /// <summary>
        /// Each path tuple becomes one child binding with its own converter and parameter, so a
        /// single input such as an offset can be converted before the multi-converter sees it.
        /// </summary>
        private MultiBinding UnitaryJobPageMultiBinding(IMultiValueConverter converter, object parameter, params Tuple<string, IValueConverter, object>[] pathTuples)
        {
            return MultiBinding(converter, parameter, pathTuples.Select(pathTuple => UnitaryJobPageBinding(pathTuple.Item1, pathTuple.Item2, pathTuple.Item3)).ToArray());
        }

        /// <summary>
        /// Always one way, so none of the crop or border multi-bindings write back. Child bindings
        /// are added in the order given, and the converters rely on that order.
        /// </summary>
        private static MultiBinding MultiBinding(IMultiValueConverter converter, object parameter, params BindingBase[] bindings)
        {
            var retval = new MultiBinding
            {
                Mode = BindingMode.OneWay,
                Converter = converter,
                ConverterParameter = parameter
            };
            foreach (var binding in bindings)
                retval.Bindings.Add(binding);

            return retval;
        }

        private MultiBinding JobAreaMultiBinding(IMultiValueConverter converter, object parameter, params string[] paths)
        {
            return MultiBinding(converter, parameter, paths.Select(JobAreaBinding).ToArray());
        }

        private MultiBinding JobPageMultiBinding(IMultiValueConverter converter, object parameter, params string[] paths)
        {
            return MultiBinding(converter, parameter, paths.Select(JobPageBinding).ToArray());
        }

        /// <summary>
        /// Overloads default the converter and parameter to null for paths that need no per-value
        /// conversion.
        /// </summary>
        private static Tuple<string, IValueConverter, object> PathTuple(string path)
        {
            return PathTuple(path, null, null);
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
        #region "Implementation of INotifyPropertyChanged"

        /// <summary>
        /// Raised for JobPage, JobArea, JobPanel and UnitaryJobPage; the bindings built above
        /// depend on it to follow replaced objects.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the name of the calling property setter; for example, the
        /// JobArea setter raises "JobArea".
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
