/*
 * Defines an abstract base control that holds an entry's title localization key, a display name
 * and the data-grid field layout built for it. The static helpers return factories that turn a
 * property path into a binding; a path can first be cut to a number of its dot-separated segments.
 * A FieldInfo takes such a factory and runs it at once to build its cell binding.
 * CreateDataGridFieldLayout turns a FieldInfoDictionary of these into a read-only grid layout,
 * which a derived constructor can pass on to this base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools.Views
{
	public abstract class LantavoEntryEditorCore : LantavoControl
	{
		public String TitleLocalizationKey { get; private set; }

		public String EntryName { get; private set; }

		public FieldLayout DataGridFieldLayout { get; private set; }

		protected LantavoEntryEditorCore(String titleLocalizationKey, String name, FieldLayout layout)
		{
			TitleLocalizationKey = titleLocalizationKey;
			// A null name becomes empty, so the layout key built below is never null.
			EntryName = name ?? String.Empty;
			DataGridFieldLayout = layout ?? new FieldLayout();
			// A key already on the layout is kept; otherwise one is made from the name, e.g.
			// "Order List" becomes the layout prefix followed by "OrderList".
			DataGridFieldLayout.Key = DataGridFieldLayout.Key ?? LayoutKey(EntryName);
		}

		protected static Func<String, TBinding> PathBindingConstructor<TBinding>()
			where TBinding : LantavoPathBaseBinding, new()
		{
			return PathBindingConstructor<TBinding>(null);
		}

		protected static Func<String, TBinding> PathBindingConstructor<TBinding>(Func<String, String> pathCallback)
			where TBinding : LantavoPathBaseBinding, new()
		{
			return p =>
			{
				var result = new TBinding();
				// The callback, when given, rewrites the path each time the factory is called;
				// without one the path is used unchanged.
				result.Path = pathCallback != null ? pathCallback(p) : p;
				return result;
			};
		}

		/// <summary>
		/// A positive count keeps that many leading path segments, a negative one drops that many
		/// trailing segments (see GetPathCallback).
		/// </summary>
		protected static Func<String, TBinding> PathBindingConstructor<TBinding>(Int32 pathCount)
			where TBinding : LantavoPathBaseBinding, new()
		{
			return PathBindingConstructor<TBinding>(GetPathCallback(pathCount));
		}

		protected static Func<String, TBinding> BindingConstructor<TBinding>()
			where TBinding : Binding, new()
		{
			return BindingConstructor<TBinding>(null);
		}

		protected static Func<String, TBinding> BindingConstructor<TBinding>(Func<String, String> pathCallback)
			where TBinding : Binding, new()
		{
			return p =>
			{
				var result = new TBinding();
				// A WPF Binding takes its path as a PropertyPath rather than a plain string.
				result.Path = new PropertyPath(pathCallback != null ? pathCallback(p) : p);
				return result;
			};
		}

		protected static Func<String, TBinding> BindingConstructor<TBinding>(Int32 pathCount)
			where TBinding : Binding, new()
		{
			return BindingConstructor<TBinding>(GetPathCallback(pathCount));
		}

		/// <summary>
		/// Builds a layout whose columns come only from the dictionary, in its enumeration order; a
		/// null dictionary yields a layout with no fields.
		/// </summary>
		protected static FieldLayout CreateDataGridFieldLayout(Type rootType, FieldInfoDictionary fieldInfoDictionary)
		{
			var result = new FieldLayout();

			result.Settings.AutoGenerateFields = false;
			result.FieldSettings.AllowEdit = false;
			result.FieldSettings.CellClickAction = CellClickAction.SelectCell;
			result.FieldSettings.Width = FieldLength.Auto;
			// Cells are read-only, a click selects a single cell, widths fit the content, and the
			// cells of a grouped column are collapsed while it is grouped.
			result.FieldSettings.CellVisibilityWhenGrouped = Visibility.Collapsed;

			if (fieldInfoDictionary != null)
			{
				Field field;
				foreach (var nameAndFieldInfo in fieldInfoDictionary)
				{
					field = new Field
					{
						Name = FieldName(nameAndFieldInfo.Key),
						AlternateBinding = nameAndFieldInfo.Value.CellBinding,
						AlternateBindingRetentionMode = BindingRetentionMode.Retain,
					};
					// A resource key takes priority for the column header; otherwise the header is
					// taken from the binding path on the root type.
					if (nameAndFieldInfo.Value.ResourceKey != null)
						new ValueForExtension { Key = nameAndFieldInfo.Value.ResourceKey }.SetBinding(field, FieldItem.LabelProperty);
					else
						new HeaderForExtension { Path = nameAndFieldInfo.Value.BindingPath, Root = rootType }.SetBinding(field, FieldItem.LabelProperty);

					result.Fields.Add(field);
				}
				// Entries with a grouping number of 0 are not grouped; the rest become group-by
				// sorts in ascending order, e.g. numbers 2, 0 and 1 give grouping by the third
				// entry and then the first.
				foreach (var fieldName in fieldInfoDictionary
											.Where(nameAndFieldInfo => nameAndFieldInfo.Value.GroupingOrderNumber > 0)
											.OrderBy(nameAndFieldInfo => nameAndFieldInfo.Value.GroupingOrderNumber)
											.Select(nameAndFieldInfo => FieldName(nameAndFieldInfo.Key)))
				{
					result.SortedFields.Add(new FieldSortDescription
					{
						FieldName = fieldName,
						IsGroupBy = true,
					});
				}
			}

			return result;
		}

		private static Func<String, String> GetPathCallback(Int32 pathCount)
		{
			return p =>
			{
				// Worked example for the path "A.B.C": a count of 2 or -1 gives "A.B", and a count
				// of 5 keeps all three parts.
				var parts = p.Split('.');
				// A negative count larger than the number of parts gives a negative take, which
				// yields no parts and an empty path.
				Int32 partsToBeTaken = pathCount < 0 ? parts.Length + pathCount : pathCount;
				return String.Join(".", parts.Take(partsToBeTaken));
			};
		}

		private static String FieldName(String nameInfo)
		{
			return MakeName("ubf", nameInfo);
		}

		private static String LayoutKey(String nameInfo)
		{
			return MakeName("flo", nameInfo);
		}

		private static String MakeName(String prefix, String nameInfo)
		{
			if (nameInfo == null)
				return null;
			// Only letters and digits of the name are kept, so spaces and punctuation never reach
			// the field name or layout key.
			return prefix + String.Concat(nameInfo.Where(Char.IsLetterOrDigit));
		}

		protected class FieldInfoDictionary : Dictionary<String, FieldInfo> { }

		protected class FieldInfo
		{
			public Byte GroupingOrderNumber { get; private set; }

			public String ResourceKey { get; private set; }

			public BindingBase CellBinding { get; private set; }

			public String BindingPath { get; private set; }

			public FieldInfo(Byte groupingOrderNumber, String resourceKey, Func<String, BindingBase> bindingConstructor, String bindingPath)
			{
				GroupingOrderNumber = groupingOrderNumber;
				ResourceKey = resourceKey;
				BindingPath = bindingPath;
				// Without a factory the cell binding is a plain Binding on the path; the factory
				// is called once, here.
				CellBinding = bindingConstructor != null ? bindingConstructor(BindingPath) : new Binding(BindingPath);
			}
		}
	}
}
