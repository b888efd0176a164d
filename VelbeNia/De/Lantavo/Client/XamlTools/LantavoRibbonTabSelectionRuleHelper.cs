/*
 * Applies tab selection rules to a XamRibbon. The constructor checks that each rule candidate is a
 * tab of the ribbon, counting contextual group tabs. It then subscribes to tab selection and to
 * each candidate's visibility changes. When a selection matches a rule, the first visible
 * candidate is selected at once. If none is visible, the rule name is kept in _pendingRuleName,
 * and the first of that rule's candidates to become visible is selected later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using De.Lantavo.Common;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.Ribbon.Events;
using static De.Lantavo.Common.LantavoNewToolsPortable;

namespace De.Lantavo.Client.XamlTools
{
    public class LantavoRibbonTabSelectionRuleHelper
    {
        #region Fields

        private readonly XamRibbon _ribbon;
        private readonly IReadOnlyList<LantavoRibbonTabSelectionRule> _rulesList;
        private readonly IReadOnlyDictionary<string, LantavoRibbonTabSelectionRule> _rulesDictionary;

        /// <summary>
        /// Name of a rule that matched but had no visible candidate yet; null when nothing is
        /// waiting.
        /// </summary>
        private string _pendingRuleName;

        #endregion Fields

        #region Constructors

        public LantavoRibbonTabSelectionRuleHelper(XamRibbon ribbon, params LantavoRibbonTabSelectionRule[] rules)
        {
            _ribbon = ribbon ?? throw new ArgumentNullException(nameof(ribbon));
            _rulesList = rules ?? Array.Empty<LantavoRibbonTabSelectionRule>();
            // ToDictionary throws on duplicate keys, so rule names must be unique.
            _rulesDictionary = _rulesList.ToDictionary(rule => rule.Name);

            _pendingRuleName = null;

            var ruleCandidates = _rulesList.SelectMany(rule => rule.Candidates).Distinct().ToList();
            var tabs = _ribbon.Tabs.Union(_ribbon.ContextualTabGroups.SelectMany(x => x.Tabs)).ToList();

            var matchingItems = ruleCandidates.Intersect(tabs).ToList();
            // Example: three distinct candidates of which two are ribbon tabs gives 2 against 3,
            // and the message reports 1.
            if (matchingItems.Count != ruleCandidates.Count)
                throw new ArgumentException(
                    LantavoNewToolsPortable.ExceptionFormat("There are {0} candidates in the tab selection rules that are not a tab of the ribbon.",
                        ruleCandidates.Count - matchingItems.Count), nameof(rules));

            foreach (var ruleCandidate in matchingItems)
                ruleCandidate.IsVisibleChanged += RibbonTabItem_IsVisibleChanged;

            _ribbon.RibbonTabItemSelected += XamRibbon_RibbonTabItemSelected;
        }

        #endregion Constructors

        #region Methods

        private void HandleRibbonTabItemSelectionChanged(RibbonTabItem oldTab, RibbonTabItem newTab)
        {
            // Any selection change clears a waiting rule, so only the latest selection can trigger
            // a deferred switch.
            _pendingRuleName = null;

            if (oldTab != null && newTab != null)
            {
                // Rules are tried in the given order, and only the first match is used.
                var rule = _rulesList.FirstOrDefault(x => x.Predicate(oldTab, newTab));
                var visibleItem = rule?.Candidates.FirstOrDefault(x => x.IsVisible);

                if (visibleItem != null)
                    _ribbon.SelectedTab = visibleItem;
                else if (rule != null)
                    _pendingRuleName = rule.Name;
            }
        }

        private void HandleRibbonTabItemIsVisibleChanged(RibbonTabItem currentTab)
        {
            // The indexer lookup holds because _pendingRuleName is only ever set from a rule in
            // _rulesList, and every such rule is in the dictionary.
            if (_pendingRuleName != null && currentTab.IsVisible &&
                _rulesDictionary[_pendingRuleName].Candidates.Contains(currentTab))
            {
                _ribbon.SelectedTab = currentTab;
                _pendingRuleName = null;
            }
        }

        /// <summary>
        /// Both event handlers trace exceptions rather than let them escape from ribbon events.
        /// </summary>
        private void XamRibbon_RibbonTabItemSelected(object sender, RibbonTabItemSelectedEventArgs e)
        {
            try
            {
                HandleRibbonTabItemSelectionChanged(e.PreviousSelectedRibbonTabItem, e.NewSelectedRibbonTabItem);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void RibbonTabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                HandleRibbonTabItemIsVisibleChanged(sender as RibbonTabItem);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion Methods
    }
}
