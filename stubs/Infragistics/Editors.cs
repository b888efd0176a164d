// Stand-in for the Infragistics WPF editors (commercial, not served): plain WPF controls with only the
// members the client uses (value, edit mode, masked numeric editor, combo editor, value constraint).
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors.Events;

namespace Infragistics.Windows.Editors
{
    public enum InvalidValueBehavior { Default, DisplayErrorMessage, RetainValue, RevertValue }

    public enum SpinButtonDisplayMode { Never, Always, Focused, OnlyInEditMode, MouseOver }

    public enum DropDownButtonDisplayMode { Always, MouseOver, Focused, OnlyInEditMode, Never }

    /// <summary>Base of all editors: a value of a given type that is edited while in edit mode.</summary>
    public abstract class ValueEditor : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register(
            nameof(ValueType), typeof(Type), typeof(ValueEditor), new PropertyMetadata(typeof(string)));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
            nameof(IsInEditMode), typeof(bool), typeof(ValueEditor), new PropertyMetadata(false, OnIsInEditModeChanged));

        public static readonly DependencyProperty FormatProviderProperty = DependencyProperty.Register(
            nameof(FormatProvider), typeof(IFormatProvider), typeof(ValueEditor));

        public static readonly DependencyProperty InvalidValueBehaviorProperty = DependencyProperty.Register(
            nameof(InvalidValueBehavior), typeof(InvalidValueBehavior), typeof(ValueEditor), new PropertyMetadata(InvalidValueBehavior.Default));

        public static readonly DependencyProperty ValueConstraintProperty = DependencyProperty.Register(
            nameof(ValueConstraint), typeof(ValueConstraint), typeof(ValueEditor), new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ValueEditor));

        public static readonly RoutedEvent EditModeEndedEvent = EventManager.RegisterRoutedEvent(
            nameof(EditModeEnded), RoutingStrategy.Bubble, typeof(EventHandler<EditModeEndedEventArgs>), typeof(ValueEditor));

        private object _originalValue;
        private bool _acceptChanges = true;

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Type ValueType { get => (Type)GetValue(ValueTypeProperty); set => SetValue(ValueTypeProperty, value); }
        public bool IsInEditMode { get => (bool)GetValue(IsInEditModeProperty); set => SetValue(IsInEditModeProperty, value); }
        public IFormatProvider FormatProvider { get => (IFormatProvider)GetValue(FormatProviderProperty); set => SetValue(FormatProviderProperty, value); }
        public InvalidValueBehavior InvalidValueBehavior { get => (InvalidValueBehavior)GetValue(InvalidValueBehaviorProperty); set => SetValue(InvalidValueBehaviorProperty, value); }
        public ValueConstraint ValueConstraint { get => (ValueConstraint)GetValue(ValueConstraintProperty); set => SetValue(ValueConstraintProperty, value); }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        public event EventHandler<EditModeEndedEventArgs> EditModeEnded
        {
            add => AddHandler(EditModeEndedEvent, value);
            remove => RemoveHandler(EditModeEndedEvent, value);
        }

        public virtual bool CanEditType(Type type) => true;

        public virtual bool CanRenderType(Type type) => true;

        public void StartEditMode() => IsInEditMode = true;

        /// <summary>Leaves edit mode; without acceptChanges the value from the start of editing is restored.</summary>
        public void EndEditMode(bool acceptChanges, bool force)
        {
            // The force argument is ignored in this stub, and leaving edit mode cannot be
            // cancelled here; in the Infragistics editors, force stops handlers of the
            // EditModeEnding event from cancelling it.
            _acceptChanges = acceptChanges;
            try { IsInEditMode = false; }
            finally { _acceptChanges = true; }
        }

        private static void OnIsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (ValueEditor)d;
            if ((bool)e.NewValue)
            {
                editor._originalValue = editor.Value;
                return;
            }
            if (!editor._acceptChanges)
                editor.Value = editor._originalValue;
            editor.RaiseEvent(new EditModeEndedEventArgs(editor._acceptChanges) { RoutedEvent = EditModeEndedEvent, Source = editor });
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (ValueEditor)d;
            editor.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        /// <summary>A value outside the constraint is replaced as InvalidValueBehavior asks (revert keeps the last value).</summary>
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var editor = (ValueEditor)d;
            ValueConstraint constraint = editor.ValueConstraint;
            if (constraint == null || constraint.IsSatisfied(baseValue))
                return baseValue;
            return editor.InvalidValueBehavior == InvalidValueBehavior.RevertValue ? editor.Value : baseValue;
        }
    }

    /// <summary>Masked editor; here a numeric/text editor with spin increment and prompt character.</summary>
    public class XamMaskedEditor : ValueEditor
    {
        public static readonly DependencyProperty SpinButtonDisplayModeProperty = DependencyProperty.Register(
            nameof(SpinButtonDisplayMode), typeof(SpinButtonDisplayMode), typeof(XamMaskedEditor), new PropertyMetadata(SpinButtonDisplayMode.Never));

        public static readonly DependencyProperty PromptCharProperty = DependencyProperty.Register(
            nameof(PromptChar), typeof(char), typeof(XamMaskedEditor), new PropertyMetadata('_'));

        public static readonly DependencyProperty InsertModeProperty = DependencyProperty.Register(
            nameof(InsertMode), typeof(bool), typeof(XamMaskedEditor), new PropertyMetadata(true));

        public static readonly DependencyProperty SpinIncrementProperty = DependencyProperty.Register(
            nameof(SpinIncrement), typeof(object), typeof(XamMaskedEditor));

        public SpinButtonDisplayMode SpinButtonDisplayMode { get => (SpinButtonDisplayMode)GetValue(SpinButtonDisplayModeProperty); set => SetValue(SpinButtonDisplayModeProperty, value); }
        public char PromptChar { get => (char)GetValue(PromptCharProperty); set => SetValue(PromptCharProperty, value); }
        public bool InsertMode { get => (bool)GetValue(InsertModeProperty); set => SetValue(InsertModeProperty, value); }
        public object SpinIncrement { get => GetValue(SpinIncrementProperty); set => SetValue(SpinIncrementProperty, value); }

        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
            nameof(Mask), typeof(string), typeof(XamMaskedEditor));

        /// <summary>The input mask (kept for the callers; the text box of this stand-in does not enforce it).</summary>
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }

        /// <summary>Selects the whole text of the text box in the template (part "PART_FocusSite").</summary>
        public void SelectAll()
        {
            if (!IsInEditMode)
                throw new InvalidOperationException("SelectAll needs edit mode.");
            (GetTemplateChild("PART_FocusSite") as TextBox)?.SelectAll();
        }
    }

    /// <summary>Combo editor: a value picked from a drop down list.</summary>
    public class XamComboEditor : ValueEditor
    {
        public static readonly DependencyProperty DropDownButtonDisplayModeProperty = DependencyProperty.Register(
            nameof(DropDownButtonDisplayMode), typeof(DropDownButtonDisplayMode), typeof(XamComboEditor), new PropertyMetadata(DropDownButtonDisplayMode.MouseOver));

        public static readonly DependencyProperty ComboBoxStyleProperty = DependencyProperty.Register(
            nameof(ComboBoxStyle), typeof(Style), typeof(XamComboEditor));

        public DropDownButtonDisplayMode DropDownButtonDisplayMode { get => (DropDownButtonDisplayMode)GetValue(DropDownButtonDisplayModeProperty); set => SetValue(DropDownButtonDisplayModeProperty, value); }
        public Style ComboBoxStyle { get => (Style)GetValue(ComboBoxStyleProperty); set => SetValue(ComboBoxStyleProperty, value); }
    }

    /// <summary>Limits of an editor's value; raises PropertyChanged when a limit changes.</summary>
    public class ValueConstraint : INotifyPropertyChanged
    {
        private object _minInclusive, _minExclusive, _maxInclusive, _maxExclusive;

        public event PropertyChangedEventHandler PropertyChanged;

        public object MinInclusive { get => _minInclusive; set => Set(ref _minInclusive, value, nameof(MinInclusive)); }
        public object MinExclusive { get => _minExclusive; set => Set(ref _minExclusive, value, nameof(MinExclusive)); }
        public object MaxInclusive { get => _maxInclusive; set => Set(ref _maxInclusive, value, nameof(MaxInclusive)); }
        public object MaxExclusive { get => _maxExclusive; set => Set(ref _maxExclusive, value, nameof(MaxExclusive)); }

        /// <summary>True when the value lies within all limits that are set (null always passes).</summary>
        public bool IsSatisfied(object value)
        {
            if (!(value is IComparable comparable))
                return true;
            return (_minInclusive == null || Compare(comparable, _minInclusive) >= 0)
                && (_minExclusive == null || Compare(comparable, _minExclusive) > 0)
                && (_maxInclusive == null || Compare(comparable, _maxInclusive) <= 0)
                && (_maxExclusive == null || Compare(comparable, _maxExclusive) < 0);
        }

        private static int Compare(IComparable value, object limit) =>
            value.CompareTo(Convert.ChangeType(limit, value.GetType(), System.Globalization.CultureInfo.InvariantCulture));

        private void Set(ref object field, object value, string name)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

namespace Infragistics.Windows.Editors.Events
{
    /// <summary>Raised (bubbling) when an editor leaves edit mode.</summary>
    public class EditModeEndedEventArgs : RoutedEventArgs
    {
        public EditModeEndedEventArgs(bool changesAccepted)
        {
            ChangesAccepted = changesAccepted;
        }

        public bool ChangesAccepted { get; }
    }
}
