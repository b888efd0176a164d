// Stand-in for the Infragistics WPF data grid (commercial, not served): a plain WPF ItemsControl that shows
// one record per item of its DataSource, with field layouts, field settings, sorting, record selection, the active (clicked) data item,
// the delete command and saving/loading of the sort customizations; only the members the client uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Linq;
using Infragistics.Windows.DataPresenter.Events;

namespace Infragistics.Windows.DataPresenter
{
    public enum CellClickAction { Default, EnterEditModeIfAllowed, SelectCell, SelectRecord }

    public enum BindingRetentionMode { Auto, Retain }

    public enum GroupByAreaLocation { Default, AboveDataArea, BelowDataArea, None }

    public enum HeaderPlacement { Default, OnTopOnly, OnRecordBreak }

    public enum SupportDataErrorInfo { None, RecordsOnly, CellsOnly, RecordsAndCells }

    public enum AllowFieldFixing { Default, No, Near, Far, NearOrFar }

    /// <summary>Customizations of a grid that LoadCustomizations can skip.</summary>
    [Flags]
    public enum CustomizationType { None = 0, GroupingAndSorting = 1, All = GroupingAndSorting }

    /// <summary>Width or height of a field: a fixed size in pixels or automatic.</summary>
    public struct FieldLength
    {
        public FieldLength(double value)
        {
            Value = value;
            IsAuto = false;
        }

        public static FieldLength Auto => new FieldLength { IsAuto = true };

        public double Value { get; private set; }
        public bool IsAuto { get; private set; }
    }

    public class FieldSettings : DependencyObject
    {
        /// <summary>
        /// These settings are only stored and nothing in this stub reads them, whereas the real
        /// grid applies them to editing, cell clicks, widths, filtering, grouping, fixing and cell
        /// styles.
        /// </summary>
        public static readonly DependencyProperty AllowEditProperty = DependencyProperty.Register(nameof(AllowEdit), typeof(bool?), typeof(FieldSettings));
        public static readonly DependencyProperty CellClickActionProperty = DependencyProperty.Register(nameof(CellClickAction), typeof(CellClickAction), typeof(FieldSettings));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(nameof(Width), typeof(FieldLength?), typeof(FieldSettings));
        public static readonly DependencyProperty CellVisibilityWhenGroupedProperty = DependencyProperty.Register(nameof(CellVisibilityWhenGrouped), typeof(Visibility?), typeof(FieldSettings));
        public static readonly DependencyProperty AllowRecordFilteringProperty = DependencyProperty.Register(nameof(AllowRecordFiltering), typeof(bool?), typeof(FieldSettings));
        public static readonly DependencyProperty AllowGroupByProperty = DependencyProperty.Register(nameof(AllowGroupBy), typeof(bool?), typeof(FieldSettings));
        public static readonly DependencyProperty AllowFixingProperty = DependencyProperty.Register(nameof(AllowFixing), typeof(AllowFieldFixing), typeof(FieldSettings));
        public static readonly DependencyProperty EditorStyleProperty = DependencyProperty.Register(nameof(EditorStyle), typeof(Style), typeof(FieldSettings));
        public static readonly DependencyProperty CellMaxWidthProperty = DependencyProperty.Register(nameof(CellMaxWidth), typeof(double), typeof(FieldSettings), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty CellValuePresenterStyleProperty = DependencyProperty.Register(nameof(CellValuePresenterStyle), typeof(Style), typeof(FieldSettings));

        public bool? AllowEdit { get => (bool?)GetValue(AllowEditProperty); set => SetValue(AllowEditProperty, value); }
        public CellClickAction CellClickAction { get => (CellClickAction)GetValue(CellClickActionProperty); set => SetValue(CellClickActionProperty, value); }
        public FieldLength? Width { get => (FieldLength?)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public Visibility? CellVisibilityWhenGrouped { get => (Visibility?)GetValue(CellVisibilityWhenGroupedProperty); set => SetValue(CellVisibilityWhenGroupedProperty, value); }
        public bool? AllowRecordFiltering { get => (bool?)GetValue(AllowRecordFilteringProperty); set => SetValue(AllowRecordFilteringProperty, value); }
        public bool? AllowGroupBy { get => (bool?)GetValue(AllowGroupByProperty); set => SetValue(AllowGroupByProperty, value); }
        public AllowFieldFixing AllowFixing { get => (AllowFieldFixing)GetValue(AllowFixingProperty); set => SetValue(AllowFixingProperty, value); }
        public Style EditorStyle { get => (Style)GetValue(EditorStyleProperty); set => SetValue(EditorStyleProperty, value); }
        public double CellMaxWidth { get => (double)GetValue(CellMaxWidthProperty); set => SetValue(CellMaxWidthProperty, value); }
        public Style CellValuePresenterStyle { get => (Style)GetValue(CellValuePresenterStyleProperty); set => SetValue(CellValuePresenterStyleProperty, value); }
    }

    public class FieldLayoutSettings : DependencyObject
    {
        /// <summary>
        /// Only DataRecordPresenterStyle is read, when a record container is prepared;
        /// AutoGenerateFields, HeaderPlacement and SupportDataErrorInfo are stored and ignored,
        /// whereas the real grid acts on them.
        /// </summary>
        public static readonly DependencyProperty AutoGenerateFieldsProperty = DependencyProperty.Register(nameof(AutoGenerateFields), typeof(bool?), typeof(FieldLayoutSettings));
        public static readonly DependencyProperty DataRecordPresenterStyleProperty = DependencyProperty.Register(nameof(DataRecordPresenterStyle), typeof(Style), typeof(FieldLayoutSettings));
        public static readonly DependencyProperty HeaderPlacementProperty = DependencyProperty.Register(nameof(HeaderPlacement), typeof(HeaderPlacement), typeof(FieldLayoutSettings));
        public static readonly DependencyProperty SupportDataErrorInfoProperty = DependencyProperty.Register(nameof(SupportDataErrorInfo), typeof(SupportDataErrorInfo), typeof(FieldLayoutSettings));

        public bool? AutoGenerateFields { get => (bool?)GetValue(AutoGenerateFieldsProperty); set => SetValue(AutoGenerateFieldsProperty, value); }
        public Style DataRecordPresenterStyle { get => (Style)GetValue(DataRecordPresenterStyleProperty); set => SetValue(DataRecordPresenterStyleProperty, value); }
        public HeaderPlacement HeaderPlacement { get => (HeaderPlacement)GetValue(HeaderPlacementProperty); set => SetValue(HeaderPlacementProperty, value); }
        public SupportDataErrorInfo SupportDataErrorInfo { get => (SupportDataErrorInfo)GetValue(SupportDataErrorInfoProperty); set => SetValue(SupportDataErrorInfoProperty, value); }
    }

    /// <summary>A column of a field layout: its name (the data item property), label and settings.</summary>
    public class FieldItem : DependencyObject
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(object), typeof(FieldItem));
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(nameof(Settings), typeof(FieldSettings), typeof(FieldItem));

        public string Name { get; set; }
        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public FieldSettings Settings { get => (FieldSettings)GetValue(SettingsProperty); set => SetValue(SettingsProperty, value); }
    }

    public class Field : FieldItem
    {
        /// <summary>
        /// DataType, Height and AlternateBinding are stored but never used to show a value, whereas
        /// the real grid takes a field's cell value through its AlternateBinding.
        /// </summary>
        public static readonly DependencyProperty DataTypeProperty = DependencyProperty.Register(nameof(DataType), typeof(Type), typeof(Field));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(nameof(Height), typeof(double), typeof(Field), new PropertyMetadata(double.NaN));

        public BindingBase AlternateBinding { get; set; }
        public BindingRetentionMode AlternateBindingRetentionMode { get; set; }
        public Type DataType { get => (Type)GetValue(DataTypeProperty); set => SetValue(DataTypeProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public class TextField : Field
    {
    }

    /// <summary>A field that is not bound to a property of the data item.</summary>
    public class UnboundField : Field
    {
    }

    public class FieldSortDescription
    {
        public FieldSortDescription()
        {
        }

        public FieldSortDescription(string fieldName, ListSortDirection direction, bool isGroupBy)
        {
            FieldName = fieldName;
            Direction = direction;
            IsGroupBy = isGroupBy;
        }

        public string FieldName { get; set; }
        public ListSortDirection Direction { get; set; }
        public bool IsGroupBy { get; set; }
    }

    [ContentProperty(nameof(Fields))]
    public class FieldLayout : DependencyObject
    {
        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register(nameof(Key), typeof(object), typeof(FieldLayout));

        public object Key { get => GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
        public FieldLayoutSettings Settings { get; } = new FieldLayoutSettings();
        public FieldSettings FieldSettings { get; } = new FieldSettings();
        public ObservableCollection<Field> Fields { get; } = new ObservableCollection<Field>();
        public ObservableCollection<FieldSortDescription> SortedFields { get; } = new ObservableCollection<FieldSortDescription>();
    }

    /// <summary>A row of the grid.</summary>
    public abstract class Record : INotifyPropertyChanged
    {
        private bool _isSelected;

        internal Record(DataPresenterBase dataPresenter)
        {
            DataPresenter = dataPresenter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataPresenterBase DataPresenter { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>Moves this record to the place the current sort order gives it.</summary>
        public void RefreshSortPosition() => DataPresenter.RefreshSortPosition(this);
    }

    public class DataRecord : Record
    {
        internal DataRecord(DataPresenterBase dataPresenter, object dataItem)
            : base(dataPresenter)
        {
            DataItem = dataItem;
        }

        public object DataItem { get; }
    }

    /// <summary>The element that shows one data record; its content is the data item.</summary>
    public class DataRecordPresenter : ContentControl
    {
        public static readonly DependencyProperty RecordProperty = DependencyProperty.Register(nameof(Record), typeof(Record), typeof(DataRecordPresenter));

        public Record Record { get => (Record)GetValue(RecordProperty); set => SetValue(RecordProperty, value); }
        public DataRecord DataRecord => Record as DataRecord;
    }

    /// <summary>The element that shows the value of one cell.</summary>
    public class CellValuePresenter : ContentControl
    {
    }

    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand DeleteSelectedDataRecords = new RoutedCommand(nameof(DeleteSelectedDataRecords), typeof(DataPresenterCommands));
    }

    /// <summary>The selected records of a grid.</summary>
    public class SelectedRecordCollection
    {
        private readonly IEnumerable<Record> _records;

        internal SelectedRecordCollection(IEnumerable<Record> records)
        {
            _records = records;
        }

        /// <summary>Deselects every record.</summary>
        public void Clear()
        {
            foreach (Record record in _records)
                record.IsSelected = false;
        }
    }

    /// <summary>Base of the grid: records built from DataSource, shown in the sort order of the first field layout.</summary>
    public abstract class DataPresenterBase : ItemsControl
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            nameof(DataSource), typeof(IEnumerable), typeof(DataPresenterBase), new PropertyMetadata(null, OnDataSourceChanged));
        public static readonly DependencyProperty FieldLayoutSettingsProperty = DependencyProperty.Register(
            nameof(FieldLayoutSettings), typeof(FieldLayoutSettings), typeof(DataPresenterBase));
        public static readonly DependencyProperty FieldSettingsProperty = DependencyProperty.Register(
            nameof(FieldSettings), typeof(FieldSettings), typeof(DataPresenterBase));
        public static readonly DependencyProperty ActiveDataItemProperty = DependencyProperty.Register(
            nameof(ActiveDataItem), typeof(object), typeof(DataPresenterBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent InitializeRecordEvent = EventManager.RegisterRoutedEvent(
            nameof(InitializeRecord), RoutingStrategy.Direct, typeof(EventHandler<InitializeRecordEventArgs>), typeof(DataPresenterBase));

        private readonly List<DataRecord> _records = new List<DataRecord>();
        private readonly ObservableCollection<Record> _viewableRecords = new ObservableCollection<Record>();

        protected DataPresenterBase()
        {
            ViewableRecords = new ReadOnlyObservableCollection<Record>(_viewableRecords);
            SelectedItems = new SelectedItemHolder(this);
            ItemsSource = ViewableRecords;
            FieldLayouts.CollectionChanged += (s, e) => SubscribeSortedFields(e);
            CommandBindings.Add(new CommandBinding(DataPresenterCommands.DeleteSelectedDataRecords,
                (s, e) => DeleteSelectedDataRecords(), (s, e) => e.CanExecute = CanDeleteSelectedDataRecords()));
            // A click on a record makes its data item the active one.
            AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler((s, e) =>
            {
                // The active data item changes only on a left-button click here, whereas the real
                // grid also moves its active record with keyboard navigation.
                if (ContainerFromElement(this, e.OriginalSource as DependencyObject) is DataRecordPresenter presenter && presenter.DataRecord != null)
                    ActiveDataItem = presenter.DataRecord.DataItem;
            }));
        }

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public FieldLayoutSettings FieldLayoutSettings { get => (FieldLayoutSettings)GetValue(FieldLayoutSettingsProperty); set => SetValue(FieldLayoutSettingsProperty, value); }
        public FieldSettings FieldSettings { get => (FieldSettings)GetValue(FieldSettingsProperty); set => SetValue(FieldSettingsProperty, value); }
        /// <summary>The data item of the record last clicked.</summary>
        public object ActiveDataItem { get => GetValue(ActiveDataItemProperty); set => SetValue(ActiveDataItemProperty, value); }
        public ObservableCollection<FieldLayout> FieldLayouts { get; } = new ObservableCollection<FieldLayout>();
        public ReadOnlyObservableCollection<Record> ViewableRecords { get; }
        /// <summary>What is selected; here only the records.</summary>
        public SelectedItemHolder SelectedItems { get; }

        public event EventHandler<InitializeRecordEventArgs> InitializeRecord
        {
            add => AddHandler(InitializeRecordEvent, value);
            remove => RemoveHandler(InitializeRecordEvent, value);
        }

        /// <summary>Runs one of the DataPresenterCommands; false when it cannot run now.</summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            // Only DeleteSelectedDataRecords is handled, and every other command throws
            // NotSupportedException, whereas the real grid executes many more of its
            // DataPresenterCommands.
            if (command != DataPresenterCommands.DeleteSelectedDataRecords)
                throw new NotSupportedException("Command not supported: " + command.Name);
            if (!CanDeleteSelectedDataRecords())
                return false;
            DeleteSelectedDataRecords();
            return true;
        }

        /// <summary>Returns the sort and group-by fields of every field layout as XML.</summary>
        public string SaveCustomizations(bool indent)
        {
            // Only the sort and group-by fields are written, in an XML layout of this stub's own,
            // whereas the real grid's customizations also cover things such as field widths and
            // positions.
            var root = new XElement("customizations",
                FieldLayouts.Select((layout, index) => new XElement("fieldLayout",
                    new XAttribute("index", index),
                    layout.SortedFields.Select(sd => new XElement("sortedField",
                        new XAttribute("name", sd.FieldName ?? string.Empty),
                        new XAttribute("direction", sd.Direction),
                        new XAttribute("isGroupBy", sd.IsGroupBy))))));
            return root.ToString(indent ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        /// <summary>Restores what SaveCustomizations wrote, except the customizations named to skip.</summary>
        public void LoadCustomizations(string customizations, CustomizationType customizationsToSkip)
        {
            if (customizations == null)
                throw new ArgumentNullException(nameof(customizations));
            XElement root = XElement.Parse(customizations);
            // Any skip value that includes GroupingAndSorting returns before anything is applied,
            // because sorting is all this stub restores; the real CustomizationType has further
            // flags for the other customizations.
            if ((customizationsToSkip & CustomizationType.GroupingAndSorting) != 0)
                return;
            foreach (XElement layoutElement in root.Elements("fieldLayout"))
            {
                int index = (int)layoutElement.Attribute("index");
                if (index < 0 || index >= FieldLayouts.Count)
                    continue;
                ObservableCollection<FieldSortDescription> sortedFields = FieldLayouts[index].SortedFields;
                sortedFields.Clear();
                foreach (XElement sortElement in layoutElement.Elements("sortedField"))
                    sortedFields.Add(new FieldSortDescription(
                        (string)sortElement.Attribute("name"),
                        (ListSortDirection)Enum.Parse(typeof(ListSortDirection), (string)sortElement.Attribute("direction")),
                        (bool)sortElement.Attribute("isGroupBy")));
            }
        }

        protected override DependencyObject GetContainerForItemOverride() => new DataRecordPresenter();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is DataRecordPresenter;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var presenter = (DataRecordPresenter)element;
            presenter.Record = item as Record;
            // The record shows its whole data item as content, with no cell for each field,
            // whereas the real grid builds a cell per field of the layout.
            presenter.Content = (item as DataRecord)?.DataItem;
            Style style = FieldLayouts.FirstOrDefault()?.Settings.DataRecordPresenterStyle ?? FieldLayoutSettings?.DataRecordPresenterStyle;
            if (style != null)
                presenter.Style = style;
        }

        internal void RefreshSortPosition(Record record)
        {
            int oldIndex = _viewableRecords.IndexOf(record);
            if (oldIndex < 0)
                return;
            _viewableRecords.RemoveAt(oldIndex);
            List<Record> sorted = Sort(_viewableRecords.Append(record)).ToList();
            _viewableRecords.Insert(sorted.IndexOf(record), record);
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (DataPresenterBase)d;
            if (e.OldValue is INotifyCollectionChanged oldSource)
                oldSource.CollectionChanged -= presenter.DataSource_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newSource)
                newSource.CollectionChanged += presenter.DataSource_CollectionChanged;
            presenter.RebuildRecords();
        }

        private void DataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RebuildRecords();

        /// <summary>Keeps the records of items still in the source (and their selection); new items get new records.</summary>
        private void RebuildRecords()
        {
            var oldRecords = new Dictionary<object, DataRecord>(ReferenceEqualityComparer.Instance);
            foreach (DataRecord record in _records)
                if (record.DataItem != null)
                    oldRecords[record.DataItem] = record;
            _records.Clear();
            var created = new List<DataRecord>();
            if (DataSource != null)
            {
                foreach (object item in DataSource)
                {
                    if (item == null || !oldRecords.TryGetValue(item, out DataRecord record))
                    {
                        record = new DataRecord(this, item);
                        created.Add(record);
                    }
                    _records.Add(record);
                }
            }
            ApplySort();
            foreach (DataRecord record in created)
                RaiseEvent(new InitializeRecordEventArgs(InitializeRecordEvent, this, record));
        }

        private void ApplySort()
        {
            _viewableRecords.Clear();
            foreach (Record record in Sort(_records))
                _viewableRecords.Add(record);
        }

        private IEnumerable<Record> Sort(IEnumerable<Record> records)
        {
            List<FieldSortDescription> sortedFields = FieldLayouts.FirstOrDefault()?.SortedFields.ToList();
            IEnumerable<Record> result = records.ToList();
            if (sortedFields == null || sortedFields.Count == 0)
                return result;
            IOrderedEnumerable<Record> ordered = null;
            // A description with IsGroupBy set is sorted on like any other field, so no group rows
            // appear, whereas the real grid groups records under such fields; only the first field
            // layout's descriptions count here.
            foreach (FieldSortDescription sd in sortedFields)
            {
                Func<Record, object> key = r => FieldValue(r, sd.FieldName);
                bool descending = sd.Direction == ListSortDirection.Descending;
                ordered = ordered == null
                    ? (descending ? result.OrderByDescending(key, Comparer<object>.Default) : result.OrderBy(key, Comparer<object>.Default))
                    : (descending ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default));
            }
            return ordered;
        }

        private static object FieldValue(Record record, string fieldName)
        {
            object item = (record as DataRecord)?.DataItem;
            if (item == null || string.IsNullOrEmpty(fieldName))
                return null;
            return TypeDescriptor.GetProperties(item).Find(fieldName, false)?.GetValue(item);
        }

        private void SubscribeSortedFields(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (FieldLayout layout in e.OldItems)
                    layout.SortedFields.CollectionChanged -= SortedFields_CollectionChanged;
            if (e.NewItems != null)
                foreach (FieldLayout layout in e.NewItems)
                    layout.SortedFields.CollectionChanged += SortedFields_CollectionChanged;
            ApplySort();
        }

        private void SortedFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ApplySort();

        public class SelectedItemHolder
        {
            /// <summary>
            /// This collection can only deselect; records become selected here only when code sets
            /// IsSelected, since clicks do not select them, unlike the real grid.
            /// </summary>
            internal SelectedItemHolder(DataPresenterBase dataPresenter) => Records = new SelectedRecordCollection(dataPresenter._records);

            public SelectedRecordCollection Records { get; }
        }

        private bool CanDeleteSelectedDataRecords() =>
            DataSource is IList list && !list.IsReadOnly && !list.IsFixedSize && _records.Any(r => r.IsSelected);

        private void DeleteSelectedDataRecords()
        {
            var list = (IList)DataSource;
            foreach (DataRecord record in _records.Where(r => r.IsSelected).ToList())
                list.Remove(record.DataItem);
            if (!(DataSource is INotifyCollectionChanged))
                RebuildRecords();
        }
    }

    /// <summary>The grid.</summary>
    public class XamDataGrid : DataPresenterBase
    {
        /// <summary>
        /// These grid properties are stored and never read by this stub, whereas the real grid uses
        /// them for clipboard copies, the group-by area, column fitting and current-item syncing.
        /// </summary>
        public static readonly DependencyProperty ClipboardCellDelimiterProperty = DependencyProperty.Register(nameof(ClipboardCellDelimiter), typeof(string), typeof(XamDataGrid), new PropertyMetadata("\t"));
        public static readonly DependencyProperty GroupByAreaLocationProperty = DependencyProperty.Register(nameof(GroupByAreaLocation), typeof(GroupByAreaLocation), typeof(XamDataGrid));
        public static readonly DependencyProperty AutoFitProperty = DependencyProperty.Register(nameof(AutoFit), typeof(bool?), typeof(XamDataGrid));
        public static readonly DependencyProperty IsSynchronizedWithCurrentItemProperty = DependencyProperty.Register(nameof(IsSynchronizedWithCurrentItem), typeof(bool?), typeof(XamDataGrid));

        public string ClipboardCellDelimiter { get => (string)GetValue(ClipboardCellDelimiterProperty); set => SetValue(ClipboardCellDelimiterProperty, value); }
        public GroupByAreaLocation GroupByAreaLocation { get => (GroupByAreaLocation)GetValue(GroupByAreaLocationProperty); set => SetValue(GroupByAreaLocationProperty, value); }
        public bool? AutoFit { get => (bool?)GetValue(AutoFitProperty); set => SetValue(AutoFitProperty, value); }
        public bool? IsSynchronizedWithCurrentItem { get => (bool?)GetValue(IsSynchronizedWithCurrentItemProperty); set => SetValue(IsSynchronizedWithCurrentItemProperty, value); }
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    public class InitializeRecordEventArgs : RoutedEventArgs
    {
        public InitializeRecordEventArgs(RoutedEvent routedEvent, object source, Record record)
            : base(routedEvent, source)
        {
            Record = record;
        }

        public Record Record { get; }
    }
}
