using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Base of the nodes of the job tree as it is created: job item, file, page, area, panel and object.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoUnitaryJobPropertiesBase : LantavoParentChildrenBase<ILantavoJobCreationListItem, ILantavoJobCreationListItem>, ILantavoJobCreationListItem
    {
        private long _id;
        private string _displayName;
        private int _displayNumber;
        private bool _isSelected;

        protected LantavoUnitaryJobPropertiesBase() : base(true)
        {
        }

        /// <summary>The providers (presets, targets, media) the node resolves its settings with.</summary>
        public ILantavoProviders Providers { get; set; }

        [DataMember] public long Id { get => _id; set => SetField(ref _id, value); }
        [DataMember] public string DisplayName { get => _displayName; set => SetField(ref _displayName, value); }
        [DataMember] public int DisplayNumber { get => _displayNumber; set => SetField(ref _displayNumber, value); }

        public bool IsSelected { get => _isSelected; set => SetField(ref _isSelected, value); }

        /// <summary>Sets the providers on this node and all below it.</summary>
        public void SetProvidersRecursively(ILantavoProviders providers) => LantavoJobDefinitionExtensions.SetProvidersRecursively(this, providers);

        /// <summary>Initialization that needs the providers; runs on this node and all below it.</summary>
        public void InitializeManuallyRecursively()
        {
            InitializeManually();
            foreach (var child in Children.OfType<LantavoUnitaryJobPropertiesBase>())
            {
                child.InitializeManuallyRecursively();
            }
        }

        protected virtual void InitializeManually()
        {
        }

        protected override string ActualParentPropertyName => nameof(Parent);
        protected override string ActualChildrenPropertyName => nameof(Children);

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Creates a child collection that sets the parent of each element added to it.
        /// </summary>
        protected LantavoTrackableCollection<T> CreateChildren<T>(Action<T> setParent)
        {
            var collection = new LantavoTrackableCollection<T>();
            ((INotifyCollectionChanged)collection).CollectionChanged += (sender, e) =>
            {
                if (e.NewItems == null) return;
                foreach (var item in e.NewItems.OfType<T>())
                {
                    setParent(item);
                }
            };
            return collection;
        }

        public override string ToString() => DisplayName ?? GetType().Name;
    }
}
