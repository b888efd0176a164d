/*
 * Reads and rebuilds a ribbon's quick access toolbar by automation id. The constructor takes the
 * ribbon from the window's RibbonWindowContentHost and collects the RibbonGroups of its normal and
 * contextual tabs. FetchQuickAccessToolbarTargetIdentifiers turns toolbar placeholder targets into
 * ids. ReplaceQuickAccessToolbarItems takes such ids, resolves each one to exactly one ribbon
 * object, and refills the toolbar with placeholders for the results. FetchUniqueStrings drops
 * blank strings and traces blanks and duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

using Infragistics.Windows.Ribbon;

using De.Lantavo.Common;
using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.Client.XamlTools
{
	public class LantavoWindowQuickAccessToolbarHelper
	{
		#region Constants
		private const string _prefixQatId = "QAT-ID: ";
		#endregion

		#region Properties

		protected LantavoWindow Window { get; }
		protected XamRibbon Ribbon { get; }
		protected IReadOnlyList<RibbonGroup> RibbonGroups { get; }
		#endregion

		#region Constructors
		public LantavoWindowQuickAccessToolbarHelper(LantavoWindow window)
		{
			Window = window ?? throw new ArgumentNullException(nameof(window));
			// Ribbon is null when the content is not a RibbonWindowContentHost, and RibbonGroups
			// is then an empty list.
			Ribbon = (Window.Content as RibbonWindowContentHost)?.Ribbon;
			RibbonGroups = FetchRibbonGroups(Ribbon) ?? new List<RibbonGroup>();
		}
		#endregion

		#region Methods
		#region Static Methods
		public static IReadOnlyList<RibbonGroup> FetchRibbonGroups(XamRibbon ribbon)
		{
			if (ribbon != null)
			{
				return ribbon
				       .Tabs.Union(ribbon.ContextualTabGroups.SelectMany(x => x.Tabs))
				       .SelectMany(x => x.GetDescendants<RibbonGroup>(false))
				       .ToList();
			}
			return null;
		}

		public static IList<string> FetchQuickAccessToolbarTargetIdentifiers(ItemsControl quickAccessToolbar)
		{
			if (quickAccessToolbar == null) return null;
			// Items that are not QatPlaceholderTool are ignored. Null targets are counted in a
			// warning and then dropped.
			var targets = quickAccessToolbar.Items.OfType<QatPlaceholderTool>().Select(q => q.Target).ToList();
			var notNull = targets.Where(t => t != null).ToList();
			if (targets.Count > notNull.Count)
			{
				LantavoTracer.TraceWarning("{0}: The collection contains {1} items without target.", "QuickAccessToolbar Items", targets.Count - notNull.Count);
			}
			return FetchUniqueStrings(notNull.Select(RibbonObjectIdentifier).ToList(), "QuickAccessToolbar TargetIdentifiers");
		}

		public static void ReplaceQuickAccessToolbarItems(ICollection<string> targetIdentifiers, XamRibbon ribbon, IEnumerable<RibbonGroup> ribbonGroups)
		{
			if (ribbon?.QuickAccessToolbar == null || targetIdentifiers == null) return;
			ribbonGroups = ribbonGroups ?? FetchRibbonGroups(ribbon);
			// Ids that match no object, or more than one, resolve to null and are dropped here.
			// Objects whose GetId is blank are dropped too. Objects with duplicate ids are traced,
			// but all of them remain.
			var ribbonObjects = FetchInstancesByUniqueKeys(
				FetchUniqueStrings(targetIdentifiers, "RibbonObject TargetIdentifiers").Select(n => FindRibbonObjectByIdentifier(n, ribbonGroups)).ToList(),
				RibbonToolHelper.GetId,
				"RibbonObject TargetIds");
			// Groups get a RibbonGroup placeholder, and everything else gets a Tool placeholder.
			var qatPlaceholders = ribbonObjects.Select(ro => new QatPlaceholderTool(RibbonToolHelper.GetId(ro), ro is RibbonGroup ? QatPlaceholderToolType.RibbonGroup : QatPlaceholderToolType.Tool)).ToList();

			if (ribbon != null)
			{
				// The toolbar is cleared first, so it ends up holding only the resolved objects,
				// in identifier order.
				ribbon.QuickAccessToolbar.Items.Clear();
				foreach (QatPlaceholderTool qat in qatPlaceholders)
				{
					ribbon.QuickAccessToolbar.Items.Add(qat);
				}

				ribbon.QuickAccessToolbar.Items.Refresh();
				ribbon.UpdateLayout();
			}
			else
			{
				LantavoTracer.TraceWarning("{0} is null", nameof(ribbon));
			}
		}

		
		/// <summary>
		/// GetAutomationId returns an empty string when no id is set, and FetchUniqueStrings then
		/// drops it as blank.
		/// </summary>
		protected static string RibbonObjectIdentifier(DependencyObject ribbonObject)
		{
			if (ribbonObject == null) return null;
			return AutomationProperties.GetAutomationId(ribbonObject);
		}

		protected static DependencyObject FindRibbonObjectByIdentifier(string identifier, IEnumerable<RibbonGroup> ribbonGroups)
		{
			// An object found under several groups is counted once per group.
			var query = ribbonGroups?.SelectMany(g => g.GetDescendants<DependencyObject>(true).Where(x => RibbonObjectIdentifier(x) == identifier)) ??
			            Array.Empty<DependencyObject>();
			IEnumerable<DependencyObject> e = query;
			try
			{
				// Single throws on zero matches and on more than one. Either case returns null,
				// and the warning shows the count, such as "Found 2 instead of 1".
				DependencyObject temp = e.Single();
				LantavoTracer.TraceDebug(_prefixQatId + "Found 1 ribbon object with identifier '{0}'.", identifier);
				return temp;
			}
			catch (InvalidOperationException)
			{
				LantavoTracer.TraceWarning(_prefixQatId + "Found {1} instead of 1 ribbon object with identifier '{0}'.", identifier, query.Count());
				return null;
			}
		}
		
		protected static IList<TInstance> FetchInstancesByUniqueKeys<TInstance>(ICollection<TInstance> collection, Func<TInstance, string> keySelector, string tracePrefix)
		{
			if (collection == null) return null;
			var notNull = collection.Where(x => x != null).ToList();
			var keys = notNull.Select(x => keySelector(x)).ToList();
			var uniqueKeys = FetchUniqueStrings(keys, tracePrefix);
			// The unique set still contains every non-blank key, so this keeps each non-null
			// instance with a non-blank key.
			var result = notNull.Where(x => uniqueKeys.Contains(keySelector(x))).ToList();
			return result;
		}

		protected static IList<string> FetchUniqueStrings(ICollection<string> collection, string tracePrefix)
		{
			if (collection == null) return null;
			// For example, ["a"," ",null,"b"] traces 2 NullOrWhiteSpaces and keeps ["a","b"]. The
			// method returns null only for a null collection.
			var collection1 = collection.Where(s => !String.IsNullOrWhiteSpace(s)).ToList();
			if (collection.Count > collection1.Count)
			{
				LantavoTracer.TraceWarning("{0}: The collection contains {1} NullOrWhiteSpaces.", tracePrefix, collection.Count - collection1.Count);
			}
			var duplicates = collection1.GetDuplicatesKeepOrder().ToList();
			if (duplicates.Count > 0)
			{
				var groups = duplicates.GroupBy(s => s);
				LantavoTracer.TraceWarning("{0}: The collection contains {1} duplicates for {2} different strings: {3}.",
				                       tracePrefix, duplicates.Count, groups.Count(), String.Join(", ", groups.Select(g => g.Count() + " " + g.Key)));
			}
			return collection1.GetUniqueKeepOrder().ToList();
		}
		#endregion
		#endregion
	}
}
