/*
 * Holds preference objects keyed by their ReferenceType and keeps a combined text summary of them,
 * one line per preference. Add and Remove change the dictionary, hook or unhook the item's
 * PropertyChanged, and raise CollectionChanged. The collection's own handler for that event, and
 * the item handler for Enabled changes, either rebuild the summary at once or clear it so the
 * ResultString getter rebuilds it on the next read. All item property changes are forwarded to
 * ItemPropertyChanged listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using De.Lantavo.Common;

namespace De.Lantavo.Common.Model
{
    [DebuggerDisplay("Count = {_dictionary.Count}")]
	public class LantavoPreferenceCollection : IEnumerable<KeyValuePair<Type, LantavoPreferenceBase>>, INotifyCollectionChanged, INotifyPropertyChanged
	{
        #region fields

        /// <summary>
        /// Default for the parameterless constructor; false selects lazy mode, where changes only
        /// clear the summary and it is built on first read.
        /// </summary>
        private const bool UPDATE_RESULTSTRING_AUTO_ON = false;

		/// <summary>
		/// Reused buffer for the summary; every rebuild clears it first.
		/// </summary>
		readonly StringBuilder _stringBuilder = new StringBuilder();
		/// <summary>
		/// Keyed by each item's ReferenceType, so at most one preference per type.
		/// </summary>
		readonly Dictionary<Type, LantavoPreferenceBase> _dictionary = new Dictionary<Type, LantavoPreferenceBase>();

        /// <summary>
        /// When true, every collection change or Enabled change rebuilds the summary immediately;
        /// when false it is only cleared.
        /// </summary>
        readonly bool _updateResultStringAutoOn;
        /// <summary>
        /// Null means not built or stale; the getter treats null as the signal to rebuild.
        /// </summary>
        private string _resultString;
        #endregion

        #region properties

        /// <summary>
        /// False for an empty collection.
        /// </summary>
        public bool AnyActive { get { return _dictionary.Any(x => x.Value.Enabled); } }

        public String ResultString
        {
            get
            {
                // A null cache forces a rebuild whatever the auto setting is.
                if (_resultString == null)
                {
                    UpdateResultString(true);
                }
                return _resultString;
            }
            set
            {
                // Also raises PropertyChanged when the value is cleared to null in lazy mode, and
                // when a rebuild runs inside the getter.
                if (_resultString != value)
                {
                    _resultString = value;
                    OnPropertyChanged("ResultString");
                }
            }
        }

        #endregion

        #region events

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionAdd(LantavoPreferenceBase item)
        {
            // raise event
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
        }

        protected virtual void OnCollectionRemove(LantavoPreferenceBase item)
        {
            // raise event
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            }
        }

        protected virtual void OnCollectionAdd(IList<LantavoPreferenceBase> items)
        {
            // raise event
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items));
            }
        }

        protected virtual void OnCollectionRemove(IList<LantavoPreferenceBase> items)
        {
            // raise event
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler ItemPropertyChanged;

        /// <summary>
        /// Passes on the item's own sender, so listeners see which preference changed rather than
        /// the collection.
        /// </summary>
        protected virtual void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // raise event
            if (ItemPropertyChanged != null)
            {
                ItemPropertyChanged(sender, e);
            }
        }

        #endregion

        #region constructor
        
        /// <summary>
        /// Creates a new LantavoPreferenceCollection instance. Unless <paramref name="updateResultStringAutoOn"/> is set,
        /// the result string (<see cref="ResultString"/> and <see cref="ToString()"/>) will only be calculated if it is actually accessed.
        /// </summary>
        public LantavoPreferenceCollection(bool updateResultStringAutoOn)
        {
            _updateResultStringAutoOn = updateResultStringAutoOn;
            // Subscribed before any outside handler can be added, so the summary is rebuilt or
            // cleared before other CollectionChanged listeners run.
            CollectionChanged += This_CollectionChanged;
        }

        /// <summary>
        /// Creates a new LantavoPreferenceCollection instance with default value <see cref="UPDATE_RESULTSTRING_AUTO_ON"/> for updateResultStringAutoOn. 
        /// </summary>
        public LantavoPreferenceCollection()
            : this(UPDATE_RESULTSTRING_AUTO_ON)
        {
        }

        #endregion

        #region methods
        
        public LantavoPreferenceBase GetValue(Type type)
		{
			if (type == null) { throw new ArgumentNullException("type"); }

			LantavoPreferenceBase result;
			// Exact key lookup; returns null when nothing is stored for the type.
			return _dictionary.TryGetValue(type, out result) ? result : null;
		}

        /// <summary>
        /// Scans all values comparing each ReferenceType with ==, unlike the key lookup in
        /// GetValue.
        /// </summary>
        public bool Exist(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            // ReferenceType compare (not Type compare because of subtypes)
            return _dictionary.Values.FirstOrDefault(x => x.ReferenceType == type) != null;
        }

		public void Add(LantavoPreferenceBase item)
		{
			if (item == null) { throw new ArgumentNullException("item"); }
			// Dictionary.Add throws ArgumentException for a second item with the same
			// ReferenceType; this happens before the handler is attached, so a rejected item stays
			// unsubscribed and no event is raised.
			_dictionary.Add(item.ReferenceType, item);
			item.PropertyChanged += Item_PropertyChanged;

			OnCollectionAdd(item);
		}

		public bool Remove(LantavoPreferenceBase item)
		{
			if (item == null) { throw new ArgumentNullException("item"); }
			// Unsubscribes before checking membership; an item that is not stored just yields
			// false and no event.
			item.PropertyChanged -= Item_PropertyChanged;

			// Removal goes by ReferenceType key, so any item sharing a stored item's ReferenceType
			// removes the stored entry.
			if (_dictionary.Remove(item.ReferenceType))
			{
				OnCollectionRemove(item);
				return true;
			}

			return false;
		}

		public IEnumerator<KeyValuePair<Type, LantavoPreferenceBase>> GetEnumerator()
		{
			// Yields the live dictionary pairs; changing the collection during a loop makes the
			// dictionary enumerator throw InvalidOperationException.
			foreach (var reference in _dictionary)
			{
				yield return reference;
			}
		}

        IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
            // Joins the summary lines with " / ", e.g. items "A" and "B" give "A / B"; reading
            // ResultString may trigger a rebuild.
            return ResultString?.Replace(Environment.NewLine, " / ");
        }
		
		void This_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
                UpdateResultString(false);
            }
			catch (Exception exc)
			{
				// Swallowed after tracing so a failing item ToString cannot break Add or Remove
				// after the dictionary has already changed.
				LantavoTracer.TraceException(exc);
			}
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only Enabled affects the summary; other changes are just forwarded.
                if (e.PropertyName == nameof(LantavoPreferenceBase.Enabled))
                {
                    UpdateResultString(false);
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
            // Outside the try, so forwarding happens even when the rebuild fails.
            OnItemPropertyChanged(sender, e);
        }

        void UpdateResultString(bool enforceUpdate)
        {
            // enforceUpdate is true only when called from the getter.
            if (_updateResultStringAutoOn | enforceUpdate)
            {
                _stringBuilder.Clear();

                foreach (var reference in _dictionary)
                {
                    _stringBuilder.AppendLine(reference.Value.ToString());
                }

                var tmp = _stringBuilder.ToString();
                // Strips the final newline: items "A" and "B" give "A", newline, "B". An empty
                // collection, or all-whitespace lines, yields the empty string, which stays cached
                // because it is not null.
                ResultString = String.IsNullOrWhiteSpace(tmp) ? String.Empty : tmp.Substring(0, tmp.Length - Environment.NewLine.Length);
            }
            else
            {
                // Lazy mode: clearing makes the next read of ResultString rebuild.
                ResultString = null;
            }
        }

        #endregion
    }
}
