// Stand-in for the Infragistics WPF ribbon (commercial, not served): plain WPF controls with only the
// members the client uses (ribbon window, ribbon with tabs and quick access toolbar, tools, gallery items);
// the ribbon and its groups get the plainest templates that show their content (Themes/Generic.xaml).
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Ribbon.Events;

namespace Infragistics.Windows.Ribbon
{
    public enum QuickAccessToolbarLocation { AboveRibbon, BelowRibbon }

    public enum QatPlaceholderToolType { Tool, RibbonGroup }

    /// <summary>Window that hosts a ribbon.</summary>
    public class XamRibbonWindow : Window
    {
    }

    /// <summary>Content of a ribbon window: the ribbon above the window's own content.</summary>
    public class RibbonWindowContentHost : ContentControl
    {
        public static readonly DependencyProperty RibbonProperty = DependencyProperty.Register(
            nameof(Ribbon), typeof(XamRibbon), typeof(RibbonWindowContentHost));

        public XamRibbon Ribbon { get => (XamRibbon)GetValue(RibbonProperty); set => SetValue(RibbonProperty, value); }
    }

    /// <summary>
    /// The ribbon: tabs, contextual tab groups, the selected tab and the quick access toolbar. Its
    /// template (Themes/Generic.xaml) shows the tabs and the content of the selected tab.
    /// </summary>
    public class XamRibbon : Control
    {
        static XamRibbon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XamRibbon), new FrameworkPropertyMetadata(typeof(XamRibbon)));
        }

        public static readonly DependencyProperty SelectedTabProperty = DependencyProperty.Register(
            nameof(SelectedTab), typeof(RibbonTabItem), typeof(XamRibbon), new PropertyMetadata(null, OnSelectedTabChanged));

        public static readonly DependencyProperty QuickAccessToolbarLocationProperty = DependencyProperty.Register(
            nameof(QuickAccessToolbarLocation), typeof(QuickAccessToolbarLocation), typeof(XamRibbon), new PropertyMetadata(QuickAccessToolbarLocation.AboveRibbon));

        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
            nameof(IsMinimized), typeof(bool), typeof(XamRibbon), new PropertyMetadata(false));

        public static readonly RoutedEvent RibbonTabItemSelectedEvent = EventManager.RegisterRoutedEvent(
            nameof(RibbonTabItemSelected), RoutingStrategy.Bubble, typeof(EventHandler<RibbonTabItemSelectedEventArgs>), typeof(XamRibbon));

        public XamRibbon()
        {
            Tabs = new ObservableCollection<RibbonTabItem>();
            ContextualTabGroups = new ObservableCollection<ContextualTabGroup>();
            QuickAccessToolbar = new QuickAccessToolbar(this);
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; }
        public ObservableCollection<ContextualTabGroup> ContextualTabGroups { get; }
        public QuickAccessToolbar QuickAccessToolbar { get; }

        public RibbonTabItem SelectedTab { get => (RibbonTabItem)GetValue(SelectedTabProperty); set => SetValue(SelectedTabProperty, value); }
        public QuickAccessToolbarLocation QuickAccessToolbarLocation { get => (QuickAccessToolbarLocation)GetValue(QuickAccessToolbarLocationProperty); set => SetValue(QuickAccessToolbarLocationProperty, value); }
        public bool IsMinimized { get => (bool)GetValue(IsMinimizedProperty); set => SetValue(IsMinimizedProperty, value); }

        public event EventHandler<RibbonTabItemSelectedEventArgs> RibbonTabItemSelected
        {
            add => AddHandler(RibbonTabItemSelectedEvent, value);
            remove => RemoveHandler(RibbonTabItemSelectedEvent, value);
        }

        private static void OnSelectedTabChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ribbon = (XamRibbon)d;
            foreach (RibbonTabItem tab in ribbon.Tabs.Concat(ribbon.ContextualTabGroups.SelectMany(g => g.Tabs)))
                tab.IsSelected = ReferenceEquals(tab, e.NewValue);
            ribbon.RaiseEvent(new RibbonTabItemSelectedEventArgs(RibbonTabItemSelectedEvent, ribbon,
                (RibbonTabItem)e.OldValue, (RibbonTabItem)e.NewValue));
        }
    }

    /// <summary>A group of contextual tabs that is shown only in some situations.</summary>
    public class ContextualTabGroup : DependencyObject
    {
        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();
    }

    public class RibbonTabItem : TabItem
    {
    }

    /// <summary>A group of tools on a ribbon tab; its template (Themes/Generic.xaml) shows the header above the tools.</summary>
    public class RibbonGroup : HeaderedItemsControl
    {
        static RibbonGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonGroup), new FrameworkPropertyMetadata(typeof(RibbonGroup)));
        }
    }

    public class ButtonTool : Button
    {
    }

    public class ToggleButtonTool : ToggleButton
    {
    }

    public class RadioButtonTool : RadioButton
    {
    }

    public class MenuTool : MenuItem
    {
    }

    /// <summary>A masked editor that can be placed on the ribbon.</summary>
    public class MaskedEditorTool : XamMaskedEditor
    {
    }

    /// <summary>An entry of a ribbon gallery.</summary>
    public class GalleryItem : DependencyObject
    {
        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register(nameof(Key), typeof(string), typeof(GalleryItem));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(GalleryItem));
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(nameof(Image), typeof(ImageSource), typeof(GalleryItem));

        public string Key { get => (string)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ImageSource Image { get => (ImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
    }

    /// <summary>Identifies tools and groups of a ribbon by their Id.</summary>
    public static class RibbonToolHelper
    {
        public static readonly DependencyProperty IdProperty = DependencyProperty.RegisterAttached(
            "Id", typeof(string), typeof(RibbonToolHelper));

        public static string GetId(DependencyObject d) => (string)d.GetValue(IdProperty);

        public static void SetId(DependencyObject d, string value) => d.SetValue(IdProperty, value);
    }

    /// <summary>The toolbar above or below the ribbon; its items are placeholders for tools and groups.</summary>
    public class QuickAccessToolbar : ItemsControl
    {
        internal QuickAccessToolbar(XamRibbon ribbon)
        {
            Ribbon = ribbon;
        }

        public XamRibbon Ribbon { get; }

        /// <summary>Placeholders added here are bound to the ribbon object that carries their target id.</summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.NewItems == null)
                return;
            foreach (QatPlaceholderTool placeholder in e.NewItems.OfType<QatPlaceholderTool>())
                placeholder.Target = FindTarget(placeholder.TargetId);
        }

        private FrameworkElement FindTarget(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            return Ribbon.Tabs.Concat(Ribbon.ContextualTabGroups.SelectMany(g => g.Tabs))
                .SelectMany(Descendants)
                .OfType<FrameworkElement>()
                .FirstOrDefault(x => RibbonToolHelper.GetId(x) == id);
        }

        private static System.Collections.Generic.IEnumerable<DependencyObject> Descendants(DependencyObject root)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                if (child is DependencyObject d)
                {
                    yield return d;
                    foreach (DependencyObject x in Descendants(d))
                        yield return x;
                }
            }
        }
    }

    /// <summary>Quick access toolbar entry standing for a tool or group of the ribbon.</summary>
    public class QatPlaceholderTool : Control
    {
        public QatPlaceholderTool(string targetId, QatPlaceholderToolType targetType)
        {
            TargetId = targetId;
            TargetType = targetType;
        }

        public string TargetId { get; }
        public QatPlaceholderToolType TargetType { get; }
        public FrameworkElement Target { get; internal set; }
    }
}

namespace Infragistics.Windows.Ribbon.Events
{
    public class RibbonTabItemSelectedEventArgs : RoutedEventArgs
    {
        public RibbonTabItemSelectedEventArgs(RoutedEvent routedEvent, object source, RibbonTabItem previousSelectedRibbonTabItem, RibbonTabItem newSelectedRibbonTabItem)
            : base(routedEvent, source)
        {
            PreviousSelectedRibbonTabItem = previousSelectedRibbonTabItem;
            NewSelectedRibbonTabItem = newSelectedRibbonTabItem;
        }

        public RibbonTabItem PreviousSelectedRibbonTabItem { get; }
        public RibbonTabItem NewSelectedRibbonTabItem { get; }
    }
}
