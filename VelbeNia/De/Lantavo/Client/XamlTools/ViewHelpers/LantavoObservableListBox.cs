using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// Defines an ItemsControl in which items can be selected.
    /// Extends the ListBox so that the selection can be bound to a collection.
    /// </summary>
    /// <remarks>
    /// An <see cref="LantavoObservableListBox"/> is a <see cref="ListBox"/>, that allow an observable
    /// collection to control the item selection in the <see cref="ListBox"/>. So if you add and/or
    /// remove items to/from the observable collection, these changes will be directly reflected in
    /// the <see cref="ListBox"/>. But this is also valid the other way around, thus if you add the
    /// observable collection is updated accordingly.
    /// </remarks>
    public class LantavoObservableListBox : ListBox
    {
        public LantavoObservableListBox()
        {
            SelectionChanged += This_SelectionChanged;
        }

        /// <summary>
        /// Select all items of the <see cref="LantavoObservableListBox"/>.
        /// </summary>
        /// <remarks>
        /// This is convenient because
        /// <code>ListBox.SelectAll()</code>
        /// only works in <code>MultiSelectionMode.Extended</code>
        /// </remarks>
        public void SelectAllItems()
        {
            DoSelectItems(Items);
        }

        /// <summary>
        /// Select none of the items of the <see cref="LantavoObservableListBox"/>.
        /// </summary>
        /// <remarks>
        /// This is convenient because <code>ListBox.UnselectAll()</code> only works in <code>MultiSelectionMode.Extended</code>.
        /// </remarks>
        public void SelectNoItems()
        {
            DoSelectItems(null);
        }

        /// <summary>
        /// Selcect a list of items in the <see cref="LantavoObservableListBox"/>.
        /// </summary>
        /// <param name="items">
        /// A list of items to be selected in the <see cref="LantavoObservableListBox"/>.
        /// If an item is not an item of the <see cref="LantavoObservableListBox"/> it will not be selected.
        /// </param>
        public void SelectItems(IList items)
        {
            DoSelectItems(items);
        }

        /// <summary>
        /// Internal method, used to select a list of items in the ListBox
        /// </summary>
        /// <param name="items">list of items to be selected</param>
        /// <remarks>
        /// Do not change this unless you are completely sure you know what you are doing.
        /// <para />
        /// Testet cases:
        /// - Multiselection of n items
        /// - Single Item selection with multiple item selection
        /// <para />
        /// <see cref="ListBox.SelectedItems.Add"/> is not used because that raises a "Collection Changed" event for each
        /// selected item.
        /// <para />
        /// And <see cref="ListBox.SelectedItem"/> can only set the selection of a single item and not
        /// resetting the previous selections, which would result in a multiselection of the previous and the new items.
        /// </remarks>
        private void DoSelectItems(IList items)
        {
            // Only items present in Items are kept, and each item is kept once, so duplicates or
            // foreign objects in the source list never reach SetSelectedItems. A null list leaves
            // this empty, which clears the selection.
            var itemsToSelect = new ArrayList();
            if (items != null)
            {
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (Items.Contains(item))
                    {
                        if (itemsToSelect.Contains(item) == false)
                        {
                            itemsToSelect.Add(item);
                        }
                    }
                }
            }

            // SetSelectedItems replaces the whole selection in one call and raises
            // SelectionChanged once rather than once per item.
            if (SetSelectedItems(itemsToSelect) == false)
                LantavoTracer.TraceThisCannotHappen("SetSelectedItems failed when selecting {0} out of {1} items!", itemsToSelect.Count, Items.Count);
        }


        /// <summary>
        /// Internal method, called when ObservableProperty changed
        /// </summary>
        private void HandleObservableSelectedItemsChanged()
        {
            // Unhooked while the bound collection is swapped so that selecting its items does not
            // write back into that same collection.
            SelectionChanged -= This_SelectionChanged;
            try
            {
                // The handler on the previous collection is removed first; otherwise changes to an
                // old, no longer bound collection would keep driving the selection.
                if (_observableSelectedItemsNotifier != null)
                    _observableSelectedItemsNotifier.CollectionChanged -= ObservableSelectedItems_CollectionChanged;

                // A plain IList without change notification still sets the selection once, but
                // later edits to it are not seen.
                _observableSelectedItemsNotifier = ObservableSelectedItems as INotifyCollectionChanged;
                if (_observableSelectedItemsNotifier != null)
                    _observableSelectedItemsNotifier.CollectionChanged += ObservableSelectedItems_CollectionChanged;

                DoSelectItems(ObservableSelectedItems);
            }
            finally
            {
                // Re-hooked in finally so that a failure while selecting does not leave the list
                // box permanently detached from the bound collection.
                SelectionChanged += This_SelectionChanged;
            }
        }

        private INotifyCollectionChanged? _observableSelectedItemsNotifier;

        /// <summary>
        /// Dependency property, bind to any collection.
        /// Contains the selected items from this control. 
        /// </summary>
        public static readonly DependencyProperty ObservableSelectedItemsProperty =
            VelbeNia.RegisterDependencyProperty<LantavoObservableListBox, IList>(
                x => x.ObservableSelectedItems
                , null
                , true
                , (d, e) => (d as LantavoObservableListBox)?.HandleObservableSelectedItemsChanged()
            );

        /// <summary>
        /// The selected items in a this control. Bindable.
        /// </summary>
        public IList? ObservableSelectedItems
        {
            get => (IList?)GetValue(ObservableSelectedItemsProperty);
            set => SetValue(ObservableSelectedItemsProperty, value);
        }

        /// <summary>
        /// Exceptions are traced rather than rethrown because this runs inside the collection's own
        /// change notification.
        /// </summary>
        private void ObservableSelectedItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // The whole collection is reapplied on every change, whatever the change action
                // was, so Reset, Move and Replace are all handled the same way.
                DoSelectItems(ObservableSelectedItems);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void This_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no bound collection there is nothing to mirror, and the built-in selection
            // stands alone.
            if (ObservableSelectedItems != null)
            {
                // no need to adapt ObservableSelectedItems while we are changing it
                if (_observableSelectedItemsNotifier != null)
                    _observableSelectedItemsNotifier.CollectionChanged -= ObservableSelectedItems_CollectionChanged;
                // The bound collection is rebuilt from the current selection: entries that are
                // items of this list box are removed and the selected ones are added again.
                // Entries that are not in Items are left untouched, so one collection can be
                // shared with other controls.
                try
                {
                    // remove all removed items from ObservableSelectedItems
                    for (var i = ObservableSelectedItems.Count - 1; i >= 0; i--)
                        if (Items.Contains(ObservableSelectedItems[i]))
                            ObservableSelectedItems.RemoveAt(i);

                    // add all newly selected items to ObservableSelectedItems
                    if (SelectedItems != null && Items != null)
                    {
                        // Adding in Items order keeps the bound collection in display order rather
                        // than in click order.
                        for (var i = 0; i < Items.Count; i++)
                        {
                            var item = Items[i];
                            if (SelectedItems.Contains(item) && ObservableSelectedItems.Contains(item) == false)
                                ObservableSelectedItems.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                finally
                {
                    // Restored in finally so that an exception while editing the collection does
                    // not stop later external changes from reaching the selection.
                    if (_observableSelectedItemsNotifier != null)
                        _observableSelectedItemsNotifier.CollectionChanged += ObservableSelectedItems_CollectionChanged;
                }
            }
        }
    }
}
