/*
 * Lets a slider drive the numeric value of the content it wraps. When the slider loads,
 * Slider_Loaded binds it two-way in one of two ways. If a XamMaskedEditor is the Content, the
 * slider binds to its Value and takes its limits from the editor's ValueConstraint, following the
 * constraint as it changes. Otherwise it binds to ValueWithoutConfirmOnSubmission as a whole
 * number, limited by MinValue and MaxValue. AdjustSliderByValueConstraint enables the slider only
 * when both a lower and an upper limit can be read as numbers, and a private converter passes
 * values between the slider's double and the bound value's type.
 */
namespace De.Lantavo.Client.Common.Views
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Infragistics.Windows.Editors;
    using Binding = System.Windows.Data.Binding;
    using De.Lantavo.Client.XamlTools;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Localization;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for LantavoNumericEditorWithSliderWrapperControl.xaml
    /// </summary>
    public partial class LantavoNumericEditorWithSliderWrapperControl
    {
        #region Public Properties

        /// <summary>
        /// The slider limit property
        /// </summary>
        public static readonly DependencyProperty SliderLimitProperty = VelbeNia.RegisterDependencyProperty<LantavoNumericEditorWithSliderWrapperControl, double>(x => x.SliderLimit, 0);

        /// <summary>
        /// The box width property
        /// </summary>
        public static readonly DependencyProperty BoxWidthProperty = VelbeNia.RegisterDependencyProperty<LantavoNumericEditorWithSliderWrapperControl, double>(x => x.BoxWidth, 0);

        /// <summary>
        /// The large change property
        /// </summary>
        public static readonly DependencyProperty LargeChangeProperty = VelbeNia.RegisterDependencyProperty<LantavoNumericEditorWithSliderWrapperControl, double>(x => x.LargeChange, 1);

        /// <summary>
        /// Gets or sets the slider limit.
        /// This value is used to calculate the amount of positions the user can scroll using the slider.
        /// Slider goes from the smallest possible number to this value.
        /// </summary>
        /// <value>The slider limit.</value>
        public double SliderLimit
        {
            get => (double)GetValue(SliderLimitProperty);
            set => SetValue(SliderLimitProperty, value);
        }

        /// <summary>
        /// Gets or sets the width of the box.
        /// </summary>
        /// <value>The width of the box.</value>
        public double BoxWidth
        {
            get => (double)GetValue(BoxWidthProperty);
            set => SetValue(BoxWidthProperty, value);
        }

        /// <summary>
        /// Gets or sets the large change.
        /// </summary>
        /// <value>The large change.</value>
        public double LargeChange
        {
            get => (double)GetValue(LargeChangeProperty);
            set => SetValue(LargeChangeProperty, value);
        }

        #endregion

        #region Own value and limits (used when the content is no editor)

        /// <summary>
        /// Registered to bind two-way by default, so a binding without a Mode still writes the
        /// slider's value back to its source.
        /// </summary>
        public static readonly DependencyProperty ValueWithoutConfirmOnSubmissionProperty = DependencyProperty.Register(nameof(ValueWithoutConfirmOnSubmission), typeof(object), typeof(LantavoNumericEditorWithSliderWrapperControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ButtonRefreshVisibilityProperty = DependencyProperty.Register(nameof(ButtonRefreshVisibility), typeof(Visibility), typeof(LantavoNumericEditorWithSliderWrapperControl), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// MinValue and MaxValue are typed as object, so any number type or numeric string can be
        /// given, and GetDoubleValue reads them. A change applies the limits again only when there
        /// is no editor.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(object), typeof(LantavoNumericEditorWithSliderWrapperControl), new PropertyMetadata(null, OwnLimitChanged));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(object), typeof(LantavoNumericEditorWithSliderWrapperControl), new PropertyMetadata(null, OwnLimitChanged));

        /// <summary>The value the slider shows and sets when the content is no editor.</summary>
        public object ValueWithoutConfirmOnSubmission { get => GetValue(ValueWithoutConfirmOnSubmissionProperty); set => SetValue(ValueWithoutConfirmOnSubmissionProperty, value); }

        /// <summary>Visibility of a refresh button (the template here has none).</summary>
        public Visibility ButtonRefreshVisibility { get => (Visibility)GetValue(ButtonRefreshVisibilityProperty); set => SetValue(ButtonRefreshVisibilityProperty, value); }

        /// <summary>Lower limit of the slider when the content is no editor.</summary>
        public object MinValue { get => GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }

        /// <summary>Upper limit of the slider when the content is no editor.</summary>
        public object MaxValue { get => GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

        private static void OwnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (LantavoNumericEditorWithSliderWrapperControl)d;
            // Does nothing before the slider has loaded, or when an editor is the content, because
            // the editor's own constraint sets the range then.
            if (control._slider != null && control._editor == null)
            {
                AdjustSliderByValueConstraint(control._slider, new ValueConstraint { MinInclusive = control.MinValue, MaxInclusive = control.MaxValue });
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Set in Slider_Loaded. _editor stays null when Content is not a XamMaskedEditor.
        /// </summary>
        private Slider _slider;
        private XamMaskedEditor _editor;
        /// <summary>
        /// The editor's constraint, kept so it can be read again on each of its PropertyChanged
        /// events.
        /// </summary>
        private ValueConstraint _valueConstraint;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoNumericEditorWithSliderWrapperControl" /> class.
        /// </summary>
        public LantavoNumericEditorWithSliderWrapperControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the control is added to the visual
            // tree again. Once an editor is wired up, binding again would also subscribe
            // ValueConstraint_PropertyChanged a second time.
            if (_slider != null && _editor != null)
            {
                return;
            }

            _slider = sender as Slider;
            _editor = Content as XamMaskedEditor;

            if (_slider != null && _editor != null)
            {
                // Two-way, so moving the slider writes into the editor, converted back to the
                // editor's ValueType.
                _slider.SetBinding(RangeBase.ValueProperty, new Binding { Source = _editor, Path = new PropertyPath(nameof(ValueEditor.Value)), Mode = BindingMode.TwoWay, Converter = new LantavoNumericEditorWithSliderWrapperValueConverter(_editor.ValueType) });
                _valueConstraint = _editor.ValueConstraint;
                // Without a constraint, AdjustSliderByValueConstraint leaves the slider disabled.
                if (_valueConstraint != null)
                {
                    _valueConstraint.PropertyChanged += ValueConstraint_PropertyChanged;
                }
                AdjustSliderByValueConstraint(_slider, _valueConstraint);
            }
            else if (_slider != null)
            {
                // No editor inside: the slider works on the own value (a whole number) and limits.
                _slider.SetBinding(RangeBase.ValueProperty, new Binding { Source = this, Path = new PropertyPath(ValueWithoutConfirmOnSubmissionProperty), Mode = BindingMode.TwoWay, Converter = new LantavoNumericEditorWithSliderWrapperValueConverter(typeof(int)) });
                // The handler ignores its event args, so default ones are passed to apply the
                // current MinValue and MaxValue once.
                OwnLimitChanged(this, default(DependencyPropertyChangedEventArgs));
            }
        }

        private void ValueConstraint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AdjustSliderByValueConstraint(_slider, _valueConstraint);
        }

        /// <summary>
        /// Disables the slider first and enables it again only when at least one lower and one
        /// upper limit are numeric. A half-open constraint therefore leaves the slider disabled
        /// with its earlier Minimum and Maximum. Exclusive limits are used as if they were
        /// reachable values.
        /// </summary>
        private static void AdjustSliderByValueConstraint(Slider slider, ValueConstraint valueConstraint)
        {
            slider.IsEnabled = false;

            if (valueConstraint != null)
            {
                double? minExclusive = GetDoubleValue(valueConstraint.MinExclusive);
                double? minInclusive = GetDoubleValue(valueConstraint.MinInclusive);
                double? maxExclusive = GetDoubleValue(valueConstraint.MaxExclusive);
                double? maxInclusive = GetDoubleValue(valueConstraint.MaxInclusive);

                if ((minExclusive.HasValue || minInclusive.HasValue) && (maxExclusive.HasValue || maxInclusive.HasValue))
                {
                    // A missing limit is replaced by the value that loses in Min or Max.
                    // MinInclusive 5 with no MinExclusive gives Min(double.MaxValue, 5) = 5. If
                    // both are given, the smaller one wins for the lower bound and the larger one
                    // for the upper bound.
                    double lowerBound = Math.Min(minExclusive ?? double.MaxValue, minInclusive ?? double.MaxValue);
                    double upperBound = Math.Max(maxExclusive ?? double.MinValue, maxInclusive ?? double.MinValue);
                    slider.Minimum = lowerBound;
                    slider.Maximum = upperBound;
                    slider.IsEnabled = true;
                }
            }
        }

        private static double? GetDoubleValue(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            try
            {
                // Uses the invariant culture, so a string limit such as "1.5" reads the same in
                // every locale. A value that can't be read counts as absent.
                return Convert.ToDouble(obj, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Bridges the slider's double Value and a source whose type is fixed when the binding is
        /// built.
        /// </summary>
        private sealed class LantavoNumericEditorWithSliderWrapperValueConverter : IValueConverter
        {
            private readonly Type _valueType;

            public LantavoNumericEditorWithSliderWrapperValueConverter(Type valueType)
            {
                _valueType = valueType;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The editor value is converted to double, because the binding system does not
                // convert a converter's result to the slider's value type.
                try
                {
                    // Null is returned as is. Otherwise the value is read with the application's
                    // current localization culture rather than the culture parameter, and a value
                    // that can't be read gives UnsetValue.
                    return value == null ? null : (object)System.Convert.ToDouble(value, LantavoLocalization.CurrentCulture.Culture);
                }
                catch (Exception ex) when (ex is InvalidCastException || ex is OverflowException || ex is FormatException)
                {
                    LantavoTracer.TraceException(ex);
                    return DependencyProperty.UnsetValue;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    // Converts the slider's double to the source type. For int, rounding goes to
                    // the nearest whole number with ties to even, so 3.7 becomes 4 and 2.5 becomes
                    // 2. A failed conversion returns UnsetValue, so no value is written back to
                    // the source.
                    return System.Convert.ChangeType(value, _valueType, LantavoLocalization.CurrentCulture.Culture);
                }
                catch (InvalidCastException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return DependencyProperty.UnsetValue;
                }
                catch (OverflowException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return DependencyProperty.UnsetValue;
                }
                catch (FormatException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return DependencyProperty.UnsetValue;
                }
            }
        }
    }
}
