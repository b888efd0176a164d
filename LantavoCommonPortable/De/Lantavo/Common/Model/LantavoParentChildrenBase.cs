using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Keeps ChildrenCount, HasChildren, HasSingleChild and the per-child subscriptions in step
    /// with Children, with its replacement and with its changes.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoParentChildrenBase<TParent, TChild> : LantavoUnitaryPropertiesHelpers, ILantavoParentChildren<TParent,TChild>
    {
        // backup of children collection reference to register event handler (necessary to process new instances)
        private IEnumerable<TChild> _backupChildrenCollectionReference;

        /// <summary>
        /// Backup of children to unregister event handler (necessary because Children might be out of reference when instance is released).
        /// </summary>
        private IEnumerable<TChild> _backupChildrenReferences;

        private int _childrenCount;
        private bool _hasChildren;
        private bool _hasSingleChild;

        /// <summary>
        /// Get the parent (lazy initialization).
        /// </summary>
        public abstract TParent Parent { get; }

        // string to be used to determine whether the Parent property has been changed
        protected abstract string ActualParentPropertyName { get; }

        /// <summary>
        /// Get all children (lazy initialization).
        /// </summary>
        public abstract IEnumerable<TChild> Children { get; }

        // string to be used to determine whether the Children property has been changed.
        protected abstract string ActualChildrenPropertyName { get; }

        protected abstract void OnPropertyChanged(string propertyName);

        /// <summary>
        /// Get the number of children (shortcut for Children.Length).
        /// </summary>
        public int ChildrenCount
        {
            get { return _childrenCount; }
            private set
            {
                if (_childrenCount != value)
                {
                    _childrenCount = value;
                    OnPropertyChanged(nameof(ChildrenCount));
                }
            }
        }

        /// <summary>
        /// Get a value indicating whether children exist (shortcut for ChildrenCount >= 1).
        /// </summary>
        public bool HasChildren
        {
            get { return _hasChildren; }
            private set
            {
                if (_hasChildren != value)
                {
                    _hasChildren = value;
                    OnPropertyChanged(nameof(HasChildren));
                }
            }
        }

        /// <summary>
        /// Get a value indicating whether exactly one child exists (shortcut for ChildrenCount = 1).
        /// </summary>
        public bool HasSingleChild
        {
            get { return _hasSingleChild; }
            private set
            {
                if (_hasSingleChild != value)
                {
                    _hasSingleChild = value;
                    OnPropertyChanged(nameof(HasSingleChild));
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <remarks>
        /// By default, <see cref="LantavoParentChildrenBase{TParent,TChild}.InitializePropertiesAndFields"/> is called. No child related events are subscribed.
        /// </remarks>
        protected LantavoParentChildrenBase()
            : this(false)
        {
            // delegation: no further function body required
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="subscribeChildrenRelatedEvents">Determine whether child related events also are susbcribed.</param>
        /// <remarks>
        /// By default, <see cref="LantavoParentChildrenBase{TParent,TChild}.InitializePropertiesAndFields"/> is called.
        /// </remarks>
        protected LantavoParentChildrenBase(bool subscribeChildrenRelatedEvents)
        {
            // setup common properties and fields
            InitializePropertiesAndFields(subscribeChildrenRelatedEvents);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="subscribeChildrenRelatedEvents">Determine whether child related events also are susbcribed.</param>
        /// <param name="doNotInitializePropertiesAndFields">Determine whether <see cref="LantavoParentChildrenBase{TParent,TChild}.InitializePropertiesAndFields"/> is to be called.</param>
        protected LantavoParentChildrenBase(bool subscribeChildrenRelatedEvents, bool doNotInitializePropertiesAndFields)
        {
            // When true, nothing is initialized or subscribed; the derived class must call
            // InitializePropertiesAndFields itself.
            if (doNotInitializePropertiesAndFields) return;

            // setup common properties and fields
            InitializePropertiesAndFields(subscribeChildrenRelatedEvents);
        }

        /// <summary>
        /// Function to be called from all supported constructors to and that does the rest of the initialization.
        /// </summary>
        /// <param name="subscribeChildrenRelatedEvents">Determine whether child related events also are susbcribed.</param>
        /// <remarks>
        /// Call <see cref="InitializeAdditionalPropertiesAndFields"/> to provide additional settings where required.
        /// </remarks>
        protected void InitializePropertiesAndFields(bool subscribeChildrenRelatedEvents)
        {
            // On the server and for LantavoUnitaryJobSubsetPropertiesBase instances nothing is
            // set up. The counts then stay at their defaults and no child-related events come from
            // here.
            if (LantavoServerSetting.ApplicationIsServer || this is LantavoUnitaryJobSubsetPropertiesBase) return;

            try
            {
                // This runs from the base constructor, so an override executes before the derived
                // constructor body has set its own fields.
                InitializeAdditionalPropertiesAndFields();

                _childrenCount = 0;
                _hasChildren = false;
                _hasSingleChild = false;

                _backupChildrenCollectionReference = null;
                _backupChildrenReferences = null;

                // Subscribing requires the instance to implement INotifyPropertyChanged. Otherwise
                // the cast throws, and the exception is traced and rethrown below.
                if (subscribeChildrenRelatedEvents)
                {
                    SubscribeAdditionalChildrenRelatedEvents();

                    // subscribe children related events
                    ((INotifyPropertyChanged)this).PropertyChanged += ParentOrChildren_PropertyChanged;

                    // Reads Children now, so existing children are counted and subscribed without
                    // waiting for a change.
                    RenewChildrenCollectionSubscription();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
                // Rethrown after tracing, so construction fails.
                throw;
            }
        }

        protected virtual void InitializeAdditionalPropertiesAndFields()
        {
            // no further action required
        }

        protected virtual void SubscribeAdditionalChildrenRelatedEvents()
        {
            // no further action required
        }

        protected virtual void SubscribeAdditionalChildEvents(TChild child)
        {
            // no further action required
        }

        protected virtual void UnsubscribeAdditionalChildEvents(TChild child)
        {
            // no further action required
        }

        protected virtual void UpdateAdditionalChildrenRelatedProperties()
        {
            // no further action required
        }

        /// <summary>
        /// Subscribe and unsubscribe children collection.
        /// </summary>
        private void RenewChildrenCollectionSubscription()
        {
            // The previous collection is unhooked first, so that re-reading the same instance does
            // not leave two handlers on it.
            if (_backupChildrenCollectionReference is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= ChildrenCollection_CollectionChanged;

            if (Children is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += ChildrenCollection_CollectionChanged;
            }

            // The stored reference is still the previous collection here, so its children are
            // unsubscribed before it is replaced.
            RenewChildrenEventsSubscription(Children, _backupChildrenCollectionReference);

            _backupChildrenCollectionReference = Children;
        }

        /// <summary>
        /// Subscribe and unsubscribe to children events.
        /// </summary>
        private void RenewChildrenEventsSubscription(IEnumerable<TChild> newChildren, IEnumerable<TChild> oldChildren)
        {
            //unsubscribe from existing children events if any
            if (oldChildren != null)
            {
                // A collection modified during enumeration is traced and skipped; the counts below
                // are still refreshed.
                try
                {
                    foreach (var child in oldChildren)
                    {
                        UnsubscribeAdditionalChildEvents(child);
                    }
                }
                catch (InvalidOperationException exception)
                {
                    LantavoTracer.TraceException(exception);
                }
            }

            // subscribe new children events if any
            if (newChildren != null)
            {
                try
                {
                    foreach (var child in newChildren)
                    {
                        SubscribeAdditionalChildEvents(child);
                    }
                }
                catch (InvalidOperationException exception)
                {
                    LantavoTracer.TraceException(exception);
                }
            }

            // Counts from the full Children collection rather than from the arguments, so partial
            // Add or Remove lists still give correct totals. Each setter raises a change only when
            // its value differs.
            var newCount = Children != null ? Children.Count() : 0;

            // data is ready to read. Really!
            ChildrenCount = newCount;
            HasChildren = newCount >= 1;
            HasSingleChild = newCount == 1;

            UpdateAdditionalChildrenRelatedProperties();

            // A snapshot list is kept because a Reset notification carries no old items; these are
            // the children unsubscribed then.
            _backupChildrenReferences = Children?.ToList();
        }

        /// <summary>
        /// Exceptions are traced and swallowed, so they do not propagate into the code that raised
        /// the collection event.
        /// </summary>
        private void ChildrenCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                IEnumerable<TChild> newChildren, oldChildren;

                // Move is not handled, because membership does not change.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        // OfType drops items that are not TChild. A missing list becomes null and
                        // is skipped.
                        newChildren = e.NewItems?.OfType<TChild>();

                        // Add, Remove & Replace: if you remove an item, e.OldItems holds the item that has been removed;
                        // if you add an item, e.NewItems hold the item that is added; if you replace an item,
                        // e.NewItems holds the new item and e.OldItems holds the old item.
                        oldChildren = e.OldItems?.OfType<TChild>();

                        RenewChildrenEventsSubscription(newChildren, oldChildren);
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        // Children already has the new content; the snapshot from the previous
                        // renewal supplies the children to unsubscribe.
                        RenewChildrenEventsSubscription(Children, _backupChildrenReferences);
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void ParentOrChildren_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Derived classes report their own property names; these are mapped onto Parent
                // and Children notifications.
                if (e.PropertyName == ActualParentPropertyName)
                {
                    OnPropertyChanged(nameof(Parent));
                }
                else if (e.PropertyName == ActualChildrenPropertyName)
                {
                    // A replaced Children collection is re-hooked before listeners are told about
                    // it.
                    RenewChildrenCollectionSubscription();
                    OnPropertyChanged(nameof(Children));
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
    }
}
