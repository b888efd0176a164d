/*
 * Extends TreeView so that setting SelectedParentAwareObject scrolls the matching node into view,
 * even when virtualization has not yet created its container. On a change, an existing
 * LantavoTreeViewItem whose DataContext is that object is brought into view directly; otherwise
 * BringParentIntoView follows GetParent up to the root and then, from the root down, has each
 * level's LantavoVirtualizingStackPanel realize the child's container, pumping the dispatcher
 * until it appears. The same walk runs on Loaded. Both container overrides return
 * LantavoTreeViewItem, so nested levels share that type.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(LantavoTreeViewItem))]
    public class LantavoTreeView : TreeView
    {
        /// <summary>
        /// Selects the given object in the internal tree structure if the object is a <see cref="ILantavoParentAwareObject"/>
        /// </summary>
        public static readonly DependencyProperty SelectedParentAwareObjectProperty = DependencyProperty.Register(nameof(SelectedParentAwareObject), typeof(ILantavoParentAwareObject), typeof(LantavoTreeView), new PropertyMetadata(null, OnSelectedParentAwareObjectChanged));

        public ILantavoParentAwareObject? SelectedParentAwareObject
        {
            get => (ILantavoParentAwareObject?)GetValue(SelectedParentAwareObjectProperty);
            set => SetValue(SelectedParentAwareObjectProperty, value);
        }

        /// <summary>
        /// Unloaded detaches both handlers, so once the control has been unloaded a later Loaded
        /// does not repeat the walk.
        /// </summary>
        public LantavoTreeView()
        {
            Loaded += LantavoTreeView_Loaded;
            Unloaded += LantavoTreeView_Unloaded;
        }

        private void LantavoTreeView_Unloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= LantavoTreeView_Loaded;
            Unloaded -= LantavoTreeView_Unloaded;
        }

        private void LantavoTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            BringParentIntoView(SelectedParentAwareObject);
        }

        private static void OnSelectedParentAwareObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LantavoTreeView treeView = (LantavoTreeView)d;

            // The match is reference equality on DataContext and only sees containers that already
            // exist; if none exists, the virtualization walk is used instead.
            var treeViewItem = VelbeNia.FindVisualTreeItem<LantavoTreeViewItem>(treeView, x => x.DataContext == treeView.SelectedParentAwareObject);
            if (treeViewItem != null)
            {
                treeViewItem.BringIntoView();
            }
            else
            {
                treeView.BringParentIntoView(treeView.SelectedParentAwareObject);
            }
        }

        /// <summary>
        /// Returns the container of item, or null. Example: B at index 0 under root item A at index
        /// 2. The call for A uses this with index 2, brings it into view and returns A's container;
        /// B's call then finds index 0 in that container's Items and realizes it through the panel
        /// inside A's container.
        /// </summary>
        private ItemsControl? BringParentIntoView(ILantavoParentAwareObject? item)
        {
            ItemsControl? result = null;
            if (item != null)
            {
                ItemsControl? nextItemsControl;
                int index = -1;
                bool foundVirtualizingStackPanel = false;
                ItemsControl? itemsControl = null;
                if (item.GetParent != null)
                {
                    itemsControl = BringParentIntoView(item.GetParent);
                    if (itemsControl != null)
                    {
                        index = itemsControl.Items.IndexOf(item);
                    }
                }
                else
                {
                    itemsControl = this;
                    index = Items.IndexOf(item);
                }

                if (itemsControl != null)
                {
                    // Only the first LantavoVirtualizingStackPanel below this level is used, so
                    // the items panel must be of that type for the walk to go deeper.
                    var virtualizingStackPanel = VelbeNia.FindFirstVisualChild<LantavoVirtualizingStackPanel>(itemsControl);
                    if (virtualizingStackPanel != null)
                    {
                        if (index >= 0 && index < itemsControl.Items.Count)
                        {
                            nextItemsControl = null;
                            // The container is only generated after layout runs. Dispatcher.Invoke
                            // at Background priority lets layout run, and the loop retries until
                            // ContainerFromIndex returns it or the panel is no longer visible.
                            while (nextItemsControl is null)
                            {
                                foundVirtualizingStackPanel = true;
                                try
                                {
                                    // BringIndexIntoView throws for an index outside the panel's
                                    // children, and that ends the walk with null.
                                    virtualizingStackPanel.BringIntoView(index);
                                }
                                catch (System.ArgumentOutOfRangeException)
                                {
                                    return null;
                                }

                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (System.Windows.Threading.DispatcherOperationCallback)delegate
                                {
                                    // ContainerFromIndex returns null until layout has generated
                                    // the container; the cast works because TreeViewItem is an
                                    // ItemsControl.
                                    nextItemsControl = (ItemsControl)itemsControl.ItemContainerGenerator.ContainerFromIndex(index);
                                    return null;
                                }, null);

                                // A panel that is not visible gets no layout, so its container is never generated.
                                if (nextItemsControl is null && !virtualizingStackPanel.IsVisible)
                                {
                                    return null;
                                }
                            }
                            result = nextItemsControl;
                        }
                    }

                    // This is also reached when the panel exists but index is -1 or too large, so
                    // a missing panel, an item missing from its parent, or an unrealized parent
                    // all give null.
                    if (!foundVirtualizingStackPanel)
                    {
                        return null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Without this override the tree would create plain TreeViewItem containers, and
        /// FindVisualTreeItem&lt;LantavoTreeViewItem&gt; would not match them.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new LantavoTreeViewItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }
    }

    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(LantavoTreeViewItem))]
    public class LantavoTreeViewItem : TreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new LantavoTreeViewItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }
    }

    public class LantavoVirtualizingStackPanel : VirtualizingStackPanel
    {
        /// <summary>
        /// Makes the protected BringIndexIntoView public so BringParentIntoView can realize a child
        /// by its index.
        /// </summary>
        public void BringIntoView(int index) => this.BringIndexIntoView(index);
    }
}
