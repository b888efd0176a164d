/*
 * Holds one named rule for redirecting ribbon tab selection: a predicate over the previously and
 * newly selected tabs, and an ordered list of candidate tabs to switch to. The rule only holds
 * data; LantavoRibbonTabSelectionRuleHelper evaluates it and uses the order of Candidates to pick
 * the first visible one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.Ribbon;
using static De.Lantavo.Common.LantavoNewToolsPortable;

namespace De.Lantavo.Client.XamlTools
{
    public class LantavoRibbonTabSelectionRule
    {
        #region Fields

        /// <summary>
        /// Shared default used when no predicate is given, so Predicate is never null.
        /// </summary>
        private static readonly Func<RibbonTabItem, RibbonTabItem, bool> _alwaysMatchingPredicate =
            (oldTab, newTab) => true;

        #endregion Fields

        #region Constructors

        public LantavoRibbonTabSelectionRule(string name, Func<RibbonTabItem, RibbonTabItem, bool> predicate,
            IEnumerable<RibbonTabItem> candidates)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("The name of the rule is null or whitespace.",
                    nameof(name));

            Name = name;
            Predicate = predicate ?? _alwaysMatchingPredicate;
            // Nulls are filtered out and a null sequence becomes an empty array, so Candidates is
            // never null and holds no null entries.
            Candidates = candidates?.RemoveDuplicatesKeepOrder().Where(x => x != null).ToArray() ??
                         Array.Empty<RibbonTabItem>();
        }

        public LantavoRibbonTabSelectionRule(string name, Func<RibbonTabItem, RibbonTabItem, bool> predicate,
            params RibbonTabItem[] candidates)
            : this(name, predicate, candidates.AsEnumerable())
        { }

        public LantavoRibbonTabSelectionRule(string name, RibbonTabItem tab, params RibbonTabItem[] candidates)
            : this(name, _alwaysMatchingPredicate, candidates.AsEnumerable())
        {
            // Replaces the always-true predicate set by the chained constructor. The rule fires
            // only when the new tab is tab and the old tab has become hidden and is one of this
            // rule's candidates.
            Predicate = (oldTab, newTab) => newTab == tab && !oldTab.IsVisible && Candidates.Contains(oldTab);
        }

        #endregion Constructors

        #region Properties

        public string Name { get; }
        public Func<RibbonTabItem, RibbonTabItem, bool> Predicate { get; }
        public IReadOnlyList<RibbonTabItem> Candidates { get; }

        #endregion Properties
    }
}
