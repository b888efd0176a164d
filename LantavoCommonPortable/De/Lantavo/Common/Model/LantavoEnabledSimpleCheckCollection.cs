/*
 * Keeps a filtered view of the checks in SimpleChecks, holding only those whose kind the
 * preferences enable. Setting SimpleChecks, any change to the preference collection and any change
 * of a preference's Enabled value all call Rebuild. Rebuild swaps in a new list under the lock,
 * moves the Result handlers from the old checks to the new ones, raises Reset when the order or
 * membership changed, and recomputes Result and ResultString. A Result change on a check updates
 * both again, and every property change of a check is forwarded through ItemPropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The checks of <see cref="SimpleChecks"/> whose kind the preferences enable (a kind without a
    /// preference counts as enabled). It follows the preferences, forwards the changes of its checks
    /// (<see cref="ItemPropertyChanged"/>) and gives their worst <see cref="Result"/>.
    /// </summary>
    public class LantavoEnabledSimpleCheckCollection : IEnumerable<LantavoSimpleCheckBase>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards only reading and replacing the _enabledChecks reference; a list is never changed
        /// after it is stored, so readers can use it outside the lock.
        /// </summary>
        private readonly object _lock = new object();
        private readonly LantavoPreferenceCollection _preferences;
        private readonly bool _updateResultStringAutoOn;
        private List<LantavoSimpleCheckBase> _enabledChecks = new List<LantavoSimpleCheckBase>();
        private LantavoSimpleCheckCollection _simpleChecks;
        private LantavoSimpleCheckResult _result;
        private string _resultString;

        /// <summary>
        /// Unless <paramref name="updateResultStringAutoOn"/> is set, <see cref="ResultString"/> is only
        /// built when it is read.
        /// </summary>
        public LantavoEnabledSimpleCheckCollection(LantavoPreferenceCollection preferences, bool updateResultStringAutoOn)
        {
            _preferences = preferences ?? throw new ArgumentNullException(nameof(preferences));
            _updateResultStringAutoOn = updateResultStringAutoOn;
            // Both preference events lead to Rebuild, so the view follows the preferences from
            // construction on.
            _preferences.CollectionChanged += Preferences_Changed;
            _preferences.ItemPropertyChanged += Preferences_ItemPropertyChanged;
        }

        /// <summary>The checks to filter; null for none.</summary>
        public LantavoSimpleCheckCollection SimpleChecks
        {
            get => _simpleChecks;
            set
            {
                if (_simpleChecks != value)
                {
                    _simpleChecks = value;
                    OnPropertyChanged(nameof(SimpleChecks));
                }
                // also on the same collection: checks may have been added to it since
                Rebuild();
            }
        }

        /// <summary>The worst result of the enabled checks; <see cref="LantavoSimpleCheckResult.NoCheckExecuted"/> without any.</summary>
        public LantavoSimpleCheckResult Result
        {
            get => _result;
            private set
            {
                if (_result != value)
                {
                    _result = value;
                    OnPropertyChanged(nameof(Result));
                }
            }
        }

        /// <summary>The result strings of the enabled checks, one per line.</summary>
        public string ResultString
        {
            get
            {
                // Null means the string has not been built. Without automatic updates, every
                // change resets it to null, and the next read builds it and raises
                // PropertyChanged.
                if (_resultString == null)
                {
                    UpdateResultString(true);
                }
                return _resultString;
            }
            private set
            {
                if (_resultString != value)
                {
                    _resultString = value;
                    OnPropertyChanged(nameof(ResultString));
                }
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>A property of an enabled check changed (sender: the check).</summary>
        public event PropertyChangedEventHandler ItemPropertyChanged;

        public IEnumerator<LantavoSimpleCheckBase> GetEnumerator()
        {
            List<LantavoSimpleCheckBase> snapshot;
            lock (_lock)
            {
                // Enumeration runs on this snapshot without the lock; a Rebuild during the loop
                // replaces the field, and the loop keeps going through the old list.
                snapshot = _enabledChecks;
            }
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private bool IsEnabled(LantavoSimpleCheckBase check)
        {
            // The first preference whose key type matches the check decides, so a preference keyed
            // on a base type also covers derived checks. With no match, the default pair has a
            // null Value, and the check counts as enabled.
            var preference = _preferences.FirstOrDefault(x => x.Key.IsInstanceOfType(check)).Value;
            return preference == null || preference.Enabled;
        }

        private void Rebuild()
        {
            List<LantavoSimpleCheckBase> oldChecks;
            List<LantavoSimpleCheckBase> newChecks;
            lock (_lock)
            {
                oldChecks = _enabledChecks;
                // A null SimpleChecks gives an empty list, so later code never meets a null list.
                newChecks = _simpleChecks?.Checks.Where(IsEnabled).ToList() ?? new List<LantavoSimpleCheckBase>();
                _enabledChecks = newChecks;
            }

            // Unsubscribing from the old checks before subscribing to the new ones leaves each
            // check that is in both lists with exactly one handler.
            foreach (var check in oldChecks)
            {
                check.PropertyChanged -= Check_PropertyChanged;
            }
            foreach (var check in newChecks)
            {
                check.PropertyChanged += Check_PropertyChanged;
            }

            // SequenceEqual compares in order. The same checks in a new order also raise Reset,
            // and an unchanged list raises nothing.
            if (!oldChecks.SequenceEqual(newChecks))
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            UpdateResult();
            UpdateResultString(false);
        }

        private void UpdateResult()
        {
            List<LantavoSimpleCheckBase> checks;
            lock (_lock)
            {
                checks = _enabledChecks;
            }
            // Max throws on an empty sequence, so the empty case is handled first. The worst
            // result is taken as the highest enum value.
            Result = checks.Count == 0 ? LantavoSimpleCheckResult.NoCheckExecuted : checks.Max(x => x.Result);
        }

        private void UpdateResultString(bool enforceUpdate)
        {
            if (_updateResultStringAutoOn || enforceUpdate)
            {
                // With two checks whose strings are "A" and "B" this builds "A", a newline, then
                // "B". With no checks it builds an empty string, which is not null, so the getter
                // does not build it again.
                var builder = new StringBuilder();
                foreach (var check in this)
                {
                    if (builder.Length > 0) builder.AppendLine();
                    builder.Append(check.ResultString);
                }
                ResultString = builder.ToString();
            }
            else
            {
                ResultString = null;
            }
        }

        private void Check_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An exception while recomputing is traced and not rethrown, so the change is still
            // forwarded below.
            try
            {
                if (e.PropertyName == nameof(LantavoSimpleCheckBase.Result))
                {
                    UpdateResult();
                    UpdateResultString(false);
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
            ItemPropertyChanged?.Invoke(sender, e);
        }

        private void Preferences_Changed(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Preferences_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other preference properties do not affect which checks are enabled, so only Enabled
            // causes a rebuild.
            if (e.PropertyName == nameof(LantavoPreferenceBase.Enabled))
            {
                Rebuild();
            }
        }

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
