/*
 * Keeps one execution helper per registrable change key in a concurrent dictionary, and when
 * DoWork gets a set of changes it starts the helpers of the keys that set includes. Two delegates
 * from the subclass decide which keys may register and what inclusion means.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public abstract class LantavoChangesManagerBase<T> : ILantavoChangesManagerBase<T>
    {
        private readonly ConcurrentDictionary<T, LantavoTaskExecutionHelper> _changesDictionary;
        private readonly Func<T, bool> _isRegistrable;
        private readonly Func<T, T, bool> _isIncludedIn;

        protected LantavoChangesManagerBase(Func<T, bool> isRegistrable, Func<T, T, bool> isIncludedIn)
        {
            _isRegistrable = isRegistrable ?? throw new ArgumentNullException(nameof(isRegistrable));
            _isIncludedIn = isIncludedIn ?? throw new ArgumentNullException(nameof(isIncludedIn));
            _changesDictionary = new ConcurrentDictionary<T, LantavoTaskExecutionHelper>();
        }

        public void Register(T change, LantavoTaskExecutionHelper executionHelper)
        {
            if (change == null)
            {
                throw new ArgumentNullException(nameof(change));
            }
            if (!_isRegistrable(change))
            {
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The change '{0}' is not allowed to be registered.", change), nameof(change));
            }
            // GetOrAdd returns the stored helper, so a different helper for an existing key
            // throws, while registering the very same helper again is accepted silently.
            if (_changesDictionary.GetOrAdd(change, executionHelper) != executionHelper)
            {
                LantavoTracer.TraceError("'{0}' already registered.", change);
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("The change '{0}' is already registered.", change));
            }
        }

        public bool Unregister(T change)
        {
            try
            {
                // Returns false only when the key is still present after a failed removal; an
                // absent key, or a null key caught below, counts as unregistered.
                return _changesDictionary.TryRemove(change, out LantavoTaskExecutionHelper _) || !_changesDictionary.ContainsKey(change);
            }
            catch (ArgumentNullException)
            {
                return true;
            }
        }

        public void DoWork(T changes)
        {
            foreach (KeyValuePair<T, LantavoTaskExecutionHelper> entry in _changesDictionary)
            {
                if (entry.Value != null && _isIncludedIn(changes, entry.Key))
                {
                    // Entries with a null helper are skipped; each match's RunAsync task goes to
                    // WaitNot together with the helper's Name.
                    LantavoTaskExtensions.WaitNot(entry.Value.RunAsync("DoWork"), entry.Value.Name);
                }
            }
        }
    }
}
