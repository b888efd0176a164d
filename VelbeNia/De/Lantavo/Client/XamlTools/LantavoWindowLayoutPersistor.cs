/*
 * Persists the layout of a LantavoWindow to an XML file and restores it. The layout covers the
 * window's size, its position relative to a screen, its state and theme, the ribbon quick access
 * toolbar, the saved layouts of the XamDockManager and XamDataGrid controls found under the
 * window, and strings supplied by callers. The constructor hooks three window events: Loaded
 * records the starting geometry and minimizes the window, ContentRendered loads the file and falls
 * back to a standard layout, and BeforeClosing saves. Saving builds one root element through the
 * Compose methods and loading walks the parsed root through the Analyze methods, while the typed
 * SetAttributeValue/GetAttributeValue helpers skip null values on write and fall back to defaults
 * on read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DockManager;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Window, Ribbon, RibbonGroups and the quick access toolbar helpers used below are inherited
    /// from the base class, which receives the window in the constructor; PropertyChanged is raised
    /// only for ThemeIdentifier.
    /// </summary>
    public class LantavoWindowLayoutPersistor : LantavoWindowQuickAccessToolbarHelper, INotifyPropertyChanged
    {
        /// <summary>
        /// Snapshot of a window's state, size and top-left position, where the position is kept as
        /// an offset from the bounds of the screen holding the top-left corner, so loading can
        /// re-add it to that screen's bounds as they are at load time.
        /// </summary>
        private sealed class LantavoWindowLayoutPersistorWindowInfo
        {
            public WindowState State { get; }
            public double Width { get; }
            public double Height { get; }
            public double OffsetLeft { get; }
            public double OffsetTop { get; }
            public Screen Screen { get; }

            public LantavoWindowLayoutPersistorWindowInfo(Window window, bool usePrimaryScreen)
            {
                if (window == null)
                {
                    throw new ArgumentNullException(_windowElementName);
                }

                // The screen is picked by the top-left corner alone, with coordinates truncated to
                // whole numbers, so a window lying mostly on another screen still belongs to the
                // screen holding that corner.
                Screen = Screen.FromPoint(new System.Drawing.Point((int)window.Left, (int)window.Top));
                OffsetLeft = window.Left - Screen.Bounds.Left;
                OffsetTop = window.Top - Screen.Bounds.Top;
                Width = window.Width;
                Height = window.Height;
                State = window.WindowState;

                // Worked example: with primary bounds 0..1920 and a window on a second screen
                // starting at 1920 with left 3800, OffsetLeft is 1880; moved to the primary
                // screen, left becomes clamp(1880, 0, 1820) = 1820, so the left edge stays 100
                // inside the primary screen's right border.
                if (usePrimaryScreen && !Screen.PrimaryScreen.Equals(Screen))
                {
                    // Hotfix: There might be an issue with the Screen handling while switching between the primary and the second screen
                    // --> use the primary screen if the second screen is not the primary
                    Screen = Screen.PrimaryScreen;
                    var left = AdjustValue(OffsetLeft + Screen.Bounds.Left, Screen.Bounds.Left, Screen.Bounds.Right - _minDistanceRight);
                    var top = AdjustValue(OffsetTop + Screen.Bounds.Top, Screen.Bounds.Top, Screen.Bounds.Bottom - _minDistanceBottom);
                    OffsetLeft = left - Screen.Bounds.Left;
                    OffsetTop = top - Screen.Bounds.Top;
                }
            }
        }

        /// <summary>
        /// Appended to the client settings file path by GetSettingFilePathSibling when the
        /// constructor gets no explicit path.
        /// </summary>
        private const String _fileLayoutPersistorSuffix = "_LayoutPersistor2.xml";

        /// <summary>
        /// Minimum gap kept between a restored window's left edge and its screen's right border, so
        /// a restored window cannot sit entirely beyond the right edge; _minDistanceBottom does the
        /// same for the top edge against the bottom border.
        /// </summary>
        private const int _minDistanceRight = 100;

        private const int _minDistanceBottom = 100;

        // Themes
        public const String DefaultThemeIdentifier = "KIP";
        /// <summary>
        /// Starts as InvalidThemeIdentifier, written straight to the field with no notification; it
        /// is restored from the window element's theme attribute on load and written back on save.
        /// </summary>
        private String _themeIdentifier;
        public String ThemeIdentifier
        {
            get { return _themeIdentifier; }
            // Notifies only on a real change, so loading the same theme again raises nothing.
            set { if (_themeIdentifier != value) { _themeIdentifier = value; OnPropertyChanged(nameof(ThemeIdentifier)); } }
        }
        public const String InvalidThemeIdentifier = "";

        // root element 'LayoutSettings'
        private const String _rootElementName = "layoutSettings";
        /// <summary>
        /// Every save writes false here; a file lacking the attribute reads as true, which makes
        /// AnalyzeRootElement skip restoring XamDataGrid customizations.
        /// </summary>
        private const String _xdgWorkaroundAttributeName = "workaround";

        // window element 'Window'
        private const String _windowElementName = "window";
        private const String _windowStateAttributeName = "state";
        private const String _windowSizeWidthAttributeName = "width";
        private const String _windowSizeHeightAttributeName = "height";
        private const String _windowOffsetLeftAttributeName = "left";
        private const String _windowOffsetTopAttributeName = "top";
        private const String _windowScreenAttributeName = "screen";
        private const String _windowThemeAttributeName = "theme";

        // quick access toolbar element 'QuickAccessToolbar'
        private const String _quickAccessToolbarElementName = "quickAccessToolbar";
        private const String _quickAccessToolbarLocationAttributeName = "location";
        private const String _quickAccessToolbarMinimizedAttributeName = "minimized";

        // quick access toolbar target element 'QuickAccessToolbarTarget'
        private const String _quickAccessToolbarTargetElementName = "quickAccessToolbarTarget";
        private const String _quickAccessToolbarTargetIdentifierAttributeName = "identifier";

        // xam dock manager element 'XamDockManager'
        private const String _xamDockManagerElementName = "xamDockManager";
        private const String _xamDockManagerNameAttributeName = "name";

        // xam data grid element 'XamDataGrid'
        private const String _xamDataGridElementName = "xamDataPresenter";
        /// <summary>
        /// Dock manager and grid elements both carry their control's Name in an attribute called
        /// "name", which AnalyzeElements uses to pair saved elements with live controls. The grid
        /// element name above must equal the root name produced by SaveCustomizations, because
        /// loading selects grid elements by it and VerifyElementName only traces a mismatch at save
        /// time.
        /// </summary>
        private const String _xamDataGridNameAttributeName = "name";

        // additional content element 'AdditionalContent'
        private const String _additionalContentElementName = "additionalContent";

        // additional content callbacks as KeyValuePairs of element name (key) and compose/analyze callbacks (tuple)
        private readonly IDictionary<String, Tuple<Func<String>, Action<String>>> _additionalContent;

        // member variables
        private readonly ILantavoFileAndMemoryPersistor _fileAndMemoryPersistor;

        /// <summary>
        /// Raised after every load and save attempt, successful or not; the first constructor
        /// argument is true for loads and false for saves.
        /// </summary>
        public event EventHandler<LantavoWindowLayoutPersistorOperationEventArgs> OperationExecuted;
        private void OnOperationExecuted(LantavoWindowLayoutPersistorOperationEventArgs e)
        {
            OperationExecuted.Raise(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propertyName)
        {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the layout in the default file next to the client settings.
        /// </summary>
        public LantavoWindowLayoutPersistor(
            LantavoWindow window, IDictionary<String, Tuple<Func<String>, Action<String>>> additionalContent)
            : this(window, additionalContent, null)
        {
        }

        /// <summary>
        /// additionalContent may be null, in which case no additionalContent element is written or
        /// read.
        /// </summary>
        public LantavoWindowLayoutPersistor(
            LantavoWindow window, IDictionary<String, Tuple<Func<String>, Action<String>>> additionalContent, String path)
            : base(window)
        {
            //
            // initialise member variables
            //
            _additionalContent = additionalContent;
            if (path == null)
            {
                path = LantavoClientSetting.GetSettingFilePathSibling(_fileLayoutPersistorSuffix);
            }
            _fileAndMemoryPersistor = new LantavoFileAndMemoryPersistor(path);

            //
            // initialise member variables
            //
            _themeIdentifier = InvalidThemeIdentifier;

            //
            // register for window events
            //
            LantavoWindowLayoutPersistorWindowInfo backupWindowInfo = null;
            // Captures the geometry at load, pulled onto the primary screen if needed, as a
            // fallback, then minimizes the window so it stays minimized until a layout has been
            // applied.
            Window.Loaded += (sender, e) =>
            {
                backupWindowInfo = new LantavoWindowLayoutPersistorWindowInfo(Window, true);
                Window.WindowState = WindowState.Minimized;
            };
            // The first attempt restores the saved file on its stored screen. If it fails, the
            // standard layout is loaded onto the current screen and then the state recorded at
            // Loaded, or Normal if none was recorded, is set, overriding whatever state that load
            // applied.
            Window.ContentRendered += (sender, e) =>
            {
                if (!LoadFromFile(false, null))
                {
                    LantavoTracer.TraceWarning("Loading layout from file failed, hence using standard layout.");
                    if (!LoadFromFile(true, LantavoUserInterfaceMode.Standard))
                    {
                        LantavoTracer.TraceThisCannotHappen("Loading standard layout failed!");
                    }
                    Window.WindowState = backupWindowInfo?.State ?? WindowState.Normal;
                }
                else
                {
                    LantavoTracer.TraceInfo("Loading layout from file succeeded.");
                }
            };
            // Saves with no precomputed snapshot, so the window's current screen and offset are
            // recorded without the primary-screen adjustment.
            Window.BeforeClosing += (sender, e) =>
            {
                SaveToFile(null);
            };
        }

        /// <summary>
        /// Passing a user-interface mode makes the OperationExecuted event report the load as
        /// mode-triggered; useCurrentScreen keeps the window on its present screen and offset while
        /// the rest of the layout is restored.
        /// </summary>
        public Boolean ResetLayout(Boolean useCurrentScreen, LantavoUserInterfaceMode userInterfaceMode)
        {
            return LoadFromFile(useCurrentScreen, userInterfaceMode);
        }

        /// <summary>
        /// A null windowInfo makes ComposeWindowElement read the live window. The root is always
        /// composed with workaround false, so a file written here restores grid customizations on
        /// its next load.
        /// </summary>
        private Boolean SaveToFile(LantavoWindowLayoutPersistorWindowInfo windowInfo)
        {
            var success = _fileAndMemoryPersistor.TrySaveToFile(stream => ComposeRootElement(windowInfo, false).Save(stream));
            OnOperationExecuted(new LantavoWindowLayoutPersistorOperationEventArgs(false, success, false, _fileAndMemoryPersistor.FilePath));
            return success;
        }

        /// <summary>
        /// AnalyzeRootElement runs inside the persistor's load callback and applies values directly
        /// to the window and its controls; both items of the returned tuple are forwarded unchanged
        /// in the event.
        /// </summary>
        private Boolean LoadFromFile(Boolean useCurrentScreen, LantavoUserInterfaceMode? userInterfaceMode)
        {
            var result = _fileAndMemoryPersistor.TryLoadFromFile(
                stream => AnalyzeRootElement(XElement.Load(stream), useCurrentScreen), userInterfaceMode);
            var success = result.Item1;
            var analysis = result.Item2;
            var uiModeTriggered = userInterfaceMode != null;
            OnOperationExecuted(new LantavoWindowLayoutPersistorOperationEventArgs(true, success, uiModeTriggered, analysis));
            return success;
        }

        /// <summary>
        /// The Boolean, Int32 and Double overloads format with the invariant culture so the file
        /// reads back the same under any locale; overload resolution prefers them over the generic
        /// overload for their exact types.
        /// </summary>
        private static void SetAttributeValue(XElement element, String name, Boolean value)
        {
            SetAttributeValue(element, name, value, v => v.ToString(CultureInfo.InvariantCulture));
        }

        private static void SetAttributeValue(XElement element, String name, Int32 value)
        {
            SetAttributeValue(element, name, value, v => v.ToString(CultureInfo.InvariantCulture));
        }

        private static void SetAttributeValue(XElement element, String name, Double value)
        {
            SetAttributeValue(element, name, value, v => v.ToString(CultureInfo.InvariantCulture));
        }

        private static void SetAttributeValue(XElement element, String name, String value)
        {
            SetAttributeValue(element, name, value, v => v);
        }

        /// <summary>
        /// Used for enums such as WindowState, whose ToString gives the member name that
        /// GetAttributeValue&lt;TEnum&gt; parses back case-insensitively.
        /// </summary>
        private static void SetAttributeValue<TEnum>(XElement element, String name, TEnum value)
        {
            SetAttributeValue(element, name, value, v => v.ToString());
        }

        /// <summary>
        /// A null value writes no attribute at all, so the matching read later falls back to its
        /// default; a null element is ignored.
        /// </summary>
        private static void SetAttributeValue<TValue>(XElement element, String name, TValue value, Func<TValue, String> toString)
        {
            if (value == null)
            {
                return;
            }

            element?.SetAttributeValue(name, toString(value));
        }

        /// <summary>
        /// Boolean.Parse accepts the "True"/"False" text that Boolean.ToString writes.
        /// </summary>
        private static Boolean GetAttributeValue(XElement element, String name, Boolean fallback)
        {
            return GetAttributeValue(element, name, fallback, Boolean.Parse);
        }

        private static Int32 GetAttributeValue(XElement element, String name, Int32 fallback)
        {
            return GetAttributeValue(element, name, fallback, s => Int32.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture));
        }

        private static Double GetAttributeValue(XElement element, String name, Double fallback)
        {
            return GetAttributeValue(element, name, fallback, s => Double.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture));
        }

        private static String GetAttributeValue(XElement element, String name, String fallback)
        {
            return GetAttributeValue(element, name, fallback, s => s);
        }

        /// <summary>
        /// Returns null when the attribute is absent, after tracing a warning.
        /// </summary>
        private static String GetAttributeValue(XElement element, String name)
        {
            return GetAttributeValue(element, name, null, s => s);
        }

        private static TEnum GetAttributeValue<TEnum>(XElement element, String name, TEnum fallback)
        {
            return GetAttributeValue(element, name, fallback, s => (TEnum)Enum.Parse(typeof(TEnum), s, true));
        }

        /// <summary>
        /// Bad content does not throw here: a null element returns the fallback silently, a missing
        /// attribute traces a warning, and a value the parser rejects traces the exception, all
        /// returning the fallback. Example: width="abc" yields the current window width that
        /// AnalyzeWindowElement passes in as fallback.
        /// </summary>
        private static TValue GetAttributeValue<TValue>(XElement element, String name, TValue fallback, Func<String, TValue> fromString)
        {
            if (element == null)
            {
                return fallback;
            }

            var attribute = element.Attribute(name);
            if (attribute != null)
            {
                try
                {
                    return fromString(attribute.Value);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex, "Element='{0}' Attribute='{1}' Value='{2}' Fallback='{3}'", element.Name, attribute.Name, attribute.Value, fallback);
                    return fallback;
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Element='{0}' Attribute='{1}' Name='{2}' Fallback='{3}' (missing attribute)", element.Name, "null", name, fallback);
                return fallback;
            }
        }

        /// <summary>
        /// XContainer.Add ignores null, so sections that compose to null (no ribbon, no additional
        /// content, controls whose save failed) are left out of the file.
        /// </summary>
        private XElement ComposeRootElement(LantavoWindowLayoutPersistorWindowInfo windowInfo, Boolean workaround)
        {
            var root = new XElement(_rootElementName);
            SetAttributeValue(root, _xdgWorkaroundAttributeName, workaround);
            root.Add(ComposeWindowElement(windowInfo));
            root.Add(ComposeQuickAccessToolbarElement());
            root.Add(ComposeXamDockManagerElements());
            root.Add(ComposeXamDataGridElements());
            root.Add(ComposeAdditionalContentElement());
            return root;
        }

        /// <summary>
        /// With a null windowInfo the snapshot comes from the live window without the
        /// primary-screen adjustment applied at Loaded.
        /// </summary>
        private XElement ComposeWindowElement(LantavoWindowLayoutPersistorWindowInfo windowInfo)
        {
            if (windowInfo == null)
            {
                // create compose window layout persistor from current screen
                windowInfo = new LantavoWindowLayoutPersistorWindowInfo(Window, false);
            }

            // index is -1 if the windows position is out of screen
            var index = Screen.AllScreens.ToList().IndexOf(windowInfo.Screen);

            var element = new XElement(_windowElementName);
            SetAttributeValue(element, _windowStateAttributeName, windowInfo.State);
            SetAttributeValue(element, _windowSizeWidthAttributeName, windowInfo.Width);
            SetAttributeValue(element, _windowSizeHeightAttributeName, windowInfo.Height);
            SetAttributeValue(element, _windowOffsetLeftAttributeName, windowInfo.OffsetLeft);
            SetAttributeValue(element, _windowOffsetTopAttributeName, windowInfo.OffsetTop);
            // A -1 index is written as is; on load ElementAtOrDefault(-1) gives null and the
            // window's current screen is used instead.
            SetAttributeValue(element, _windowScreenAttributeName, index);
            SetAttributeValue(element, _windowThemeAttributeName, ThemeIdentifier);

            return element;
        }

        /// <summary>
        /// Without a ribbon no toolbar element is written, and on load
        /// AnalyzeQuickAccessToolbarElement returns early as well.
        /// </summary>
        private XElement ComposeQuickAccessToolbarElement()
        {
            if (Ribbon == null)
            {
                return null;
            }

            var element = new XElement(_quickAccessToolbarElementName);
            SetAttributeValue(element, _quickAccessToolbarLocationAttributeName, Ribbon.QuickAccessToolbarLocation);
            SetAttributeValue(element, _quickAccessToolbarMinimizedAttributeName, Ribbon.IsMinimized);
            element.Add(ComposeQuickAccessToolbarTargetElements());
            return element;
        }

        /// <summary>
        /// Null identifiers give a null sequence, which Add ignores, leaving a toolbar element with
        /// no target children.
        /// </summary>
        private IEnumerable<XElement> ComposeQuickAccessToolbarTargetElements()
        {
            var identifiers = FetchQuickAccessToolbarTargetIdentifiers(Ribbon?.QuickAccessToolbar);
            return identifiers?.Select(ComposeQuickAccessToolbarTargetElement);
        }

        private static XElement ComposeQuickAccessToolbarTargetElement(String identifier)
        {
            var element = new XElement(_quickAccessToolbarTargetElementName);
            SetAttributeValue(element, _quickAccessToolbarTargetIdentifierAttributeName, identifier);
            return element;
        }

        /// <summary>
        /// Each dock manager's SaveLayout XML becomes one element, tagged with the control's Name
        /// for matching on load.
        /// </summary>
        private IList<XElement> ComposeXamDockManagerElements()
        {
            return ComposeElements<XamDockManager>(
                _xamDockManagerElementName,
                dm => dm.SaveLayout(),
                _xamDockManagerNameAttributeName,
                dm => dm.Name,
                "XamDockManager Names");
        }

        /// <summary>
        /// SaveCustomizations(false) output is stored the same way; these elements are restored
        /// only when the file's workaround flag is false.
        /// </summary>
        private IList<XElement> ComposeXamDataGridElements()
        {
            return ComposeElements<XamDataGrid>(
                _xamDataGridElementName,
                dg => dg.SaveCustomizations(false),
                _xamDataGridNameAttributeName,
                dg => dg.Name,
                "XamDataGrid Names");
        }

        /// <summary>
        /// Each dictionary key becomes a child element name holding the string its compose function
        /// returns; a compose function that throws is traced and its key left out while the other
        /// keys are still written. A null result gives an empty element, which
        /// AnalyzeAdditionalContentElement hands back to the analyze action as null.
        /// </summary>
        private XElement ComposeAdditionalContentElement()
        {
            if (_additionalContent == null)
            {
                return null;
            }

            // all compose additional content functions
            var root = new XElement(_additionalContentElementName);
            foreach (var keyValue in _additionalContent)
            {
                var compose = keyValue.Value?.Item1;
                if (compose != null)
                {
                    string value;
                    try
                    {
                        value = compose();
                    }
                    catch (Exception e)
                    {
                        LantavoTracer.TraceException(e, "Thrown when invoking compose function for {0}.", keyValue.Key);
                        continue;
                    }

                    var element = new XElement(keyValue.Key, value);
                    root.Add(element);
                }
            }

            return root;
        }

        /// <summary>
        /// Collects the window's controls of type TInstance, passes them with their names through
        /// FetchInstancesByUniqueKeys, and composes one element per control; controls whose save
        /// fails yield null entries, which Add skips.
        /// </summary>
        private IList<XElement> ComposeElements<TInstance>(
            String elementName,
            Func<TInstance, String> saveCallback,
            String nameAttributeName,
            Func<TInstance, String> nameSelector,
            String nameTracePrefix) where TInstance : class
        {
            var instances = FetchInstancesByUniqueKeys(
                Window.GetDescendants<TInstance>(false).ToList(),
                nameSelector,
                nameTracePrefix);
            var elements = instances.Select(ti => ComposeElement(elementName, saveCallback, nameAttributeName, nameSelector, ti));
            return elements.ToList();
        }

        /// <summary>
        /// The control's own XML becomes the element and SetAttributeValue adds or replaces its
        /// name attribute; an exception from the save callback or the XML parse is traced and null
        /// returned, so one control cannot stop the save.
        /// </summary>
        private static XElement ComposeElement<TInstance>(
            String elementName,
            Func<TInstance, String> saveCallback,
            String nameAttributeName,
            Func<TInstance, String> nameSelector,
            TInstance instance)
        {
            try
            {
                var element = XElement.Parse(saveCallback(instance));
                SetAttributeValue(element, nameAttributeName, nameSelector(instance));
                VerifyElementName(element, elementName);
                return element;
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, "Thrown when saving {0} with name '{1}'.", typeof(TInstance), nameSelector(instance));
                return null;
            }
        }

        /// <summary>
        /// Only traces; the element is still written under its actual name, under which
        /// AnalyzeElements will not find it on load.
        /// </summary>
        private static void VerifyElementName(XElement element, String name)
        {
            if (element != null && element.Name != name)
            {
                LantavoTracer.TraceError("{0} name mismatch: expected='{1}', actual='{2}'.", nameof(XElement), name, element.Name);
            }
        }

        /// <summary>
        /// A null root applies nothing. Window geometry and theme are applied first, then the
        /// toolbar, dock managers, grids and additional content, and the stored window state only
        /// at the end, followed by UpdateLayout, so the window leaves the minimized state set at
        /// Loaded once everything else is in place.
        /// </summary>
        private void AnalyzeRootElement(XElement rootElement, Boolean useCurrentScreen)
        {
            if (rootElement == null)
            {
                return;
            }

            // Defaults to true, so a file without the attribute keeps the grids' current settings
            // instead of loading grid customizations.
            var workaround = GetAttributeValue(rootElement, _xdgWorkaroundAttributeName, true);

            WindowState windowState;
            AnalyzeWindowElement(rootElement, useCurrentScreen, out windowState);
            AnalyzeQuickAccessToolbarElement(rootElement);
            AnalyzeXamDockManagerElements(rootElement);
            if (workaround)
            {
                LantavoTracer.TraceDebug("Default settings are loaded but no XamDataGrid settings are restored. (See comments in {0}.{1} method.)", nameof(LantavoWindowLayoutPersistor), nameof(AnalyzeRootElement));
            }
            else
            {
                AnalyzeXamDataGridElements(rootElement);
            }

            AnalyzeAdditionalContentElement(rootElement);

            Window.WindowState = windowState;
            Window.UpdateLayout();
        }

        /// <summary>
        /// Without a window element the current state is returned and size, position and theme stay
        /// untouched. Every read falls back to the live window's own value, so a partly broken
        /// element changes only the values that parse.
        /// </summary>
        private void AnalyzeWindowElement(XElement rootElement, Boolean useCurrentScreen, out WindowState windowState)
        {
            var windowElement = rootElement.Element(_windowElementName);
            if (windowElement == null)
            {
                windowState = Window.WindowState;
                return;
            }
            var backup = new LantavoWindowLayoutPersistorWindowInfo(Window, false);

            // read values
            windowState = GetAttributeValue(windowElement, _windowStateAttributeName, backup.State);
            var width = GetAttributeValue(windowElement, _windowSizeWidthAttributeName, backup.Width);
            var height = GetAttributeValue(windowElement, _windowSizeHeightAttributeName, backup.Height);
            var left = GetAttributeValue(windowElement, _windowOffsetLeftAttributeName, backup.OffsetLeft);
            var top = GetAttributeValue(windowElement, _windowOffsetTopAttributeName, backup.OffsetTop);
            // The -1 fallback together with ElementAtOrDefault selects the window's current screen
            // when the attribute is missing, is -1 or names a screen that no longer exists.
            var index = GetAttributeValue(windowElement, _windowScreenAttributeName, -1);

            var themeIdentifier = GetAttributeValue(windowElement, _windowThemeAttributeName, ThemeIdentifier);

            // ensure sane values
            var screen = Screen.AllScreens.ElementAtOrDefault(index) ?? backup.Screen;
            // useCurrentScreen keeps the window's present screen and offsets but still applies the
            // stored width, height, state and theme.
            if (useCurrentScreen)
            {
                screen = backup.Screen;
                left = backup.OffsetLeft;
                top = backup.OffsetTop;
            }


            // assign adjusted values
            Window.Width = AdjustValue(width, Window.MinWidth, Window.MaxWidth);
            // Width and height are clamped to the window's own Min/Max limits before they are
            // assigned.
            Window.Height = AdjustValue(height, Window.MinHeight, Window.MaxHeight);
            // Example: for screen bounds 1920..3840 a stored left of 2500 gives 4420, clamped to
            // 3740 so the left edge stays 100 inside the right border; a negative stored offset is
            // clamped to the screen's left border.
            Window.Left = AdjustValue(left + screen.Bounds.Left, screen.Bounds.Left, screen.Bounds.Right - _minDistanceRight);
            Window.Top = AdjustValue(top + screen.Bounds.Top, screen.Bounds.Top, screen.Bounds.Bottom - _minDistanceBottom);

            // Assigned after the geometry; raises PropertyChanged only if the theme differs.
            ThemeIdentifier = themeIdentifier;
        }

        /// <summary>
        /// Location and minimized state fall back to the ribbon's current values, and the targets
        /// are replaced only when a toolbar element exists.
        /// </summary>
        private void AnalyzeQuickAccessToolbarElement(XElement rootElement)
        {
            if (Ribbon == null)
            {
                return;
            }

            var element = rootElement.Element(_quickAccessToolbarElementName);
            if (element == null)
            {
                return;
            }

            Ribbon.QuickAccessToolbarLocation = GetAttributeValue(element, _quickAccessToolbarLocationAttributeName, Ribbon.QuickAccessToolbarLocation);
            Ribbon.IsMinimized = GetAttributeValue(element, _quickAccessToolbarMinimizedAttributeName, Ribbon.IsMinimized);
            AnalyzeQuickAccessToolbarTargetElements(element);
        }

        /// <summary>
        /// Each target element yields its identifier, or null when the identifier attribute is
        /// missing, and the whole list, possibly empty, goes to ReplaceQuickAccessToolbarItems with
        /// the ribbon and its groups.
        /// </summary>
        private void AnalyzeQuickAccessToolbarTargetElements(XElement qatElement)
        {
            ReplaceQuickAccessToolbarItems(
                qatElement.Elements(_quickAccessToolbarTargetElementName).ToList().Select(AnalyzeQuickAccessToolbarTargetElement).ToList(),
                Ribbon,
                RibbonGroups);
        }

        private static String AnalyzeQuickAccessToolbarTargetElement(XElement qatTargetElement)
        {
            return GetAttributeValue(qatTargetElement, _quickAccessToolbarTargetIdentifierAttributeName);
        }

        /// <summary>
        /// A false return from LoadLayout is only traced as a warning; AnalyzeElements still counts
        /// the pair as matched.
        /// </summary>
        private void AnalyzeXamDockManagerElements(XElement rootElement)
        {
            void loadCallback(XamDockManager dm, String s)
            {
                if (!dm.LoadLayout(s, true))
                {
                    LantavoTracer.TraceWarning("XamDockManager '{0}' in operation that forbids layout loading; layout loaded asynchronously when the blocking operation completes." +
                        "", dm.Name);
                }
            }

            AnalyzeElements<XamDockManager>(
                rootElement,
                _xamDockManagerElementName,
                loadCallback,
                _xamDockManagerNameAttributeName,
                dm => dm.Name,
                "XamDockManager Names",
                "XamDockManagerElement Names");
        }

        /// <summary>
        /// Customizations are applied with CustomizationType.None; this runs only when
        /// AnalyzeRootElement reads workaround as false.
        /// </summary>
        private void AnalyzeXamDataGridElements(XElement rootElement)
        {
            void loadCallback(XamDataGrid dg, String s)
            {
                dg.LoadCustomizations(s, CustomizationType.None);
            }

            AnalyzeElements<XamDataGrid>(
                rootElement,
                _xamDataGridElementName,
                loadCallback,
                _xamDataGridNameAttributeName,
                dg => dg.Name,
                "XamDataGrid Names",
                "XamDataGridElement Names");
        }

        /// <summary>
        /// Only keys present in the dictionary are read, so extra elements in the file are ignored
        /// and keys without an element leave their analyze action uncalled. An exception in one
        /// action is traced and the loop goes on.
        /// </summary>
        private void AnalyzeAdditionalContentElement(XElement rootElement)
        {
            if (_additionalContent == null)
            {
                return;
            }

            // get additional content element if any
            var root = rootElement.Element(_additionalContentElementName);
            if (root == null)
            {
                // tolerable situation (i.e. upgrading a lantavo client from some provider version using defaults for additional content)
                return;
            }

            // all analyze additional content actions
            foreach (var keyValue in _additionalContent)
            {
                var analyze = keyValue.Value?.Item2;
                if (analyze != null)
                {
                    var element = root.Element(keyValue.Key);
                    if (element != null)
                    {
                        // A self-closing element becomes null, mirroring a compose function that
                        // returned null.
                        var value = element.IsEmpty ? null : element.Value;
                        try
                        {
                            analyze(value);
                        }
                        catch (Exception e)
                        {
                            LantavoTracer.TraceException(e, "Thrown when invoking analyze action for {0}.", keyValue.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs saved elements with live controls by name, taking element names from the name
        /// attribute and control names from nameSelector, after passing both lists through
        /// FetchInstancesByUniqueKeys. Each match is loaded once and removed from both remainder
        /// lists; leftovers on either side are traced, and unmatched controls keep their current
        /// layout.
        /// </summary>
        private void AnalyzeElements<TInstance>(
            XElement rootElement,
            String elementName,
            Action<TInstance, String> loadCallback,
            String nameAttributeName,
            Func<TInstance, String> nameSelector,
            String nameTracePrefix,
            String elementTracePrefix) where TInstance : class
        {
            // find elements and instances
            var elements = FetchInstancesByUniqueKeys(
                rootElement.Elements(elementName).ToList(),
                xe => GetAttributeValue(xe, nameAttributeName),
                elementTracePrefix);
            var instances = FetchInstancesByUniqueKeys(
                Window.GetDescendants<TInstance>(false).ToList(),
                nameSelector,
                nameTracePrefix);

            // init load remainings
            var eleRemainings = new List<XElement>(elements);
            var insRemainings = new List<TInstance>(instances);

            // load callback for all matches
            foreach (var element in elements)
            {
                var name = GetAttributeValue(element, nameAttributeName);
                // The second lambda only traces, reporting several controls sharing the name; a
                // null result means no control has this name.
                var instance = instances.SingleOrFirstOrDefault(
                    ti => nameSelector(ti) == name,
                    ti => LantavoTracer.TraceThisCannotHappen(
                        "More than one {1} has {0}.",
                        LantavoNewToolsPortable.GetMemberNameAndValue(ti, x => nameSelector(x)),
                        typeof(TInstance).Name));
                if (instance != null)
                {
                    AnalyzeElement(element, instance, loadCallback, nameSelector);
                    eleRemainings.Remove(element);
                    insRemainings.Remove(instance);
                }
            }

            // report remainings (if any)
            if (eleRemainings.Any())
            {
                // Reads the literal "name" attribute, which has the same value as both name
                // attribute constants.
                LantavoTracer.TraceWarning(
                    "{0} missing {1} for {2}: {3}.",
                    eleRemainings.Count,
                    typeof(TInstance).Name,
                    nameof(XElement),
                    String.Join(", ", eleRemainings.Select(xe => GetAttributeValue(xe, "name"))));
            }
            if (insRemainings.Any())
            {
                LantavoTracer.TraceWarning(
                    "{0} missing {1} for {2}: {3}.",
                    insRemainings.Count,
                    nameof(XElement),
                    typeof(TInstance).Name,
                    String.Join(", ", insRemainings.Select(nameSelector)));
            }
        }

        /// <summary>
        /// Hands the full element XML, including the added name attribute, to the load callback;
        /// exceptions are traced so the remaining controls still load.
        /// </summary>
        private static void AnalyzeElement<TInstance>(
            XElement element,
            TInstance instance,
            Action<TInstance, String> loadCallback,
            Func<TInstance, String> nameSelector)
        {
            try
            {
                var xml = element.ToString();
                loadCallback(instance, xml);
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, "Thrown when loading {0} with name '{1}'.", typeof(TInstance), nameSelector(instance));
            }

        }

        /// <summary>
        /// Clamps value into [lower, upper], returning lower when lower exceeds upper; for example
        /// AdjustValue(50, 0, 1820) = 50 and AdjustValue(5000, 0, 1820) = 1820.
        /// </summary>
        private static Double AdjustValue(Double value, Double lower, Double upper)
        {
            return Math.Max(lower, Math.Min(value, upper));
        }
    }
}
