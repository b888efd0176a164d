/*
 * Adapts an accounting field container for binding: Items is read through from the container,
 * while the chosen item and the free text live only here. The constructor subscribes to the
 * container's PropertyChanged and re-raises its Items change as this object's own, so bindings
 * pick up a replaced collection. Dispose must be called to detach that handler.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// An accounting field of the job as the ribbon shows it: its items to choose from, the chosen
    /// item and the free text. Tells when the field's items change.
    /// </summary>
    public sealed class LantavoAccountingFieldContainerHelper : INotifyPropertyChanged, IDisposable
    {
        private LantavoAccountingItem _selectedItem;
        private string _text;

        public LantavoAccountingFieldContainerHelper(LantavoAccountingFieldContainer container, ILantavoProviders providers)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
            Providers = providers ?? throw new ArgumentNullException(nameof(providers));
            // The container's event now holds a reference to this helper, so without Dispose the
            // helper lives as long as the container and keeps forwarding.
            Container.PropertyChanged += Container_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public LantavoAccountingFieldContainer Container { get; }

        public ILantavoProviders Providers { get; }

        public ObservableCollection<LantavoAccountingItem> Items => Container.Items;

        public LantavoAccountingItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Compared by reference: an item that is equal but a different instance still
                // counts as a change and raises the notification.
                if (ReferenceEquals(_selectedItem, value))
                    return;
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public void Dispose()
        {
            Container.PropertyChanged -= Container_PropertyChanged;
        }

        private void Container_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Items change is forwarded; other container properties are not relayed.
            if (e.PropertyName == nameof(LantavoAccountingFieldContainer.Items))
                OnPropertyChanged(nameof(Items));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
