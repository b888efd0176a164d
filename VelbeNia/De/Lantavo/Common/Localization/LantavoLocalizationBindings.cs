using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace De.Lantavo.Common.Localization
{
    /// <summary>
    /// Multi binding of one path (or of the paths a callback makes from it) followed by additional
    /// one-way bindings, such as the current culture or unit system, so the converter runs again when
    /// they change. The converter receives the path values first, then the additional values.
    /// </summary>
    public abstract class LantavoPathBaseBinding : MultiBinding
    {
        /// <summary>One-way binding of the current culture (<see cref="LantavoLocalization.CurrentCulture"/>).</summary>
        public static readonly Binding CurrentCultureBindingOneWay = StaticBindingOneWay(typeof(LantavoLocalization), nameof(LantavoLocalization.CurrentCulture));

        /// <summary>One-way binding of the current unit system (<see cref="LantavoConversion.CurrentSystem"/>).</summary>
        public static readonly Binding CurrentSystemBindingOneWay = StaticBindingOneWay(typeof(LantavoConversion), nameof(LantavoConversion.CurrentSystem));

        private readonly Func<string, Tuple<BindingMode, string>[]> _pathCallback;
        private BindingBase[] _additionalBindings;
        private string _path;

        protected LantavoPathBaseBinding(Func<string, Tuple<BindingMode, string>[]> pathCallback, params BindingBase[] additionalBindings)
        {
            _pathCallback = pathCallback;
            _additionalBindings = additionalBindings ?? new BindingBase[0];
            UpdateBindings();
        }

        /// <summary>The path of the bound value, relative to the data context.</summary>
        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                UpdateBindings();
            }
        }

        /// <summary>Replaces the additional bindings that follow the path bindings.</summary>
        protected void SetAdditionalBindings(params BindingBase[] additionalBindings)
        {
            _additionalBindings = additionalBindings ?? new BindingBase[0];
            UpdateBindings();
        }

        /// <summary>One-way path info from the dot-joined non-empty parts, e.g. (null, "State", "Errors") gives "State.Errors".</summary>
        protected static Tuple<BindingMode, string> MakePathInfo(params string[] parts)
        {
            return Tuple.Create(BindingMode.OneWay, string.Join(".", parts.Where(p => !string.IsNullOrEmpty(p))));
        }

        internal static Binding StaticBindingOneWay(Type owner, string propertyName)
        {
            return new Binding
            {
                Path = new PropertyPath("(0)", owner.GetProperty(propertyName)),
                Mode = BindingMode.OneWay,
                // the path is static; a source keeps the binding active without a data context
                Source = owner,
            };
        }

        private void UpdateBindings()
        {
            Bindings.Clear();
            if (_pathCallback != null)
            {
                foreach (var pathInfo in _pathCallback(_path))
                    Bindings.Add(new Binding(pathInfo.Item2) { Mode = pathInfo.Item1 });
            }
            else
            {
                Bindings.Add(string.IsNullOrEmpty(_path) ? new Binding() : new Binding(_path));
            }

            foreach (var additionalBinding in _additionalBindings.Where(b => b != null))
                Bindings.Add(additionalBinding);
        }
    }

    /// <summary>Localizes an enum value for a purpose; updates when the culture changes.</summary>
    public abstract class PurposeForEnumBinding : LantavoPathBaseBinding
    {
        protected PurposeForEnumBinding(LantavoLocalizationPurpose purpose)
            : base(null, CurrentCultureBindingOneWay)
        {
            Context = LantavoLocalizationContext.General;
            Converter = new LantavoGenericSimpleMultiConverter<Enum, string>(value => LocalizedStringForEnum(value, purpose, Context), null);
        }

        /// <summary>The context for resolution.</summary>
        public LantavoLocalizationContext Context { get; set; }

        internal static string LocalizedStringForEnum(Enum value, LantavoLocalizationPurpose purpose, LantavoLocalizationContext context)
        {
            return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKeyWithHint(
                LantavoLocalization.GetResourceKeyForEnum(value, purpose, context),
                LantavoLocalizationReport.GetResourceKeyHintForEnum(value, purpose, context));
        }
    }

    /// <summary>
    /// Shows the display name of the bound object: the localized text of its localization key if it
    /// has one, else its display name, else its text; updates when the culture changes.
    /// </summary>
    public sealed class DisplayNameBinding : LantavoPathBaseBinding
    {
        static readonly IMultiValueConverter _converter = new LantavoGenericSimpleMultiConverter<object, string>(ToDisplayName, null);

        public DisplayNameBinding()
            : base(null, CurrentCultureBindingOneWay)
        {
            Converter = _converter;
        }

        static string ToDisplayName(object value)
        {
            if (value is ILantavoLocalizedDisplayNameReadOnly named)
            {
                return string.IsNullOrEmpty(named.LocalizationKey)
                    ? named.DisplayName
                    : LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKeyWithHint(named.LocalizationKey, nameof(DisplayNameBinding));
            }

            return value?.ToString();
        }
    }

    /// <summary>
    /// Base class for XAML markups that give the localized text of a resource key as a binding that
    /// updates when the culture changes.
    /// </summary>
    public abstract class LocalizationBaseExtension : MarkupExtension
    {
        /// <summary>Calculate the resource key and the hint for the resource key</summary>
        /// <returns>Tuple with resource key as item1 and hint for resource key as item 2</returns>
        protected abstract Tuple<string, string> GetResourceKeyAndHint();

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return CreateBinding().ProvideValue(serviceProvider);
        }

        /// <summary>Binds the localized text to <paramref name="property"/> of <paramref name="target"/>.</summary>
        public void SetBinding(DependencyObject target, DependencyProperty property)
        {
            BindingOperations.SetBinding(target, property, CreateBinding());
        }

        private Binding CreateBinding()
        {
            var keyAndHint = GetResourceKeyAndHint();
            var binding = LantavoPathBaseBinding.StaticBindingOneWay(typeof(LantavoLocalization), nameof(LantavoLocalization.CurrentCulture));
            binding.Converter = new LantavoCultureToStringConverter(keyAndHint.Item1, keyAndHint.Item2);
            return binding;
        }

        public override string ToString()
        {
            return GetType().Name;
        }

        private sealed class LantavoCultureToStringConverter : IValueConverter
        {
            private readonly string _resourceKey;
            private readonly string _resourceKeyHint;

            public LantavoCultureToStringConverter(string resourceKey, string resourceKeyHint)
            {
                _resourceKey = resourceKey;
                _resourceKeyHint = resourceKeyHint;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var cultureInfo = (value as LantavoCultureWrapper)?.Culture ?? LantavoLocalization.CurrentCulture.Culture;
                return cultureInfo.GetLocalizedStringForKeyWithHint(_resourceKey, _resourceKeyHint);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }

    /// <summary>Markup extension giving the localized text of a plain resource key.</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class ValueForExtension : LocalizationBaseExtension
    {
        /// <summary>The resource key.</summary>
        public string Key { get; set; }

        protected override Tuple<string, string> GetResourceKeyAndHint()
        {
            return new Tuple<string, string>(Key, nameof(ValueForExtension));
        }

        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantFormat("{0} [{1}]", base.ToString(), Key);
        }
    }

    /// <summary>Base class for XAML markups that localize a member (a path below a root type) for a purpose.</summary>
    public abstract class PurposeForMemberExtension : PurposeBaseExtension
    {
        /// <summary>The type the path starts at.</summary>
        public Type Root { get; set; }

        /// <summary>The member path below <see cref="Root"/>.</summary>
        public string Path { get; set; }

        protected PurposeForMemberExtension(LantavoLocalizationPurpose purpose) : base(purpose)
        {
        }

        protected sealed override Tuple<string, string> GetResourceKeyAndHint()
        {
            return new Tuple<string, string>(LantavoLocalization.GetResourceKeyForMember(Root, Path, Purpose, Context),
                                             LantavoLocalizationReport.GetResourceKeyHintForMember(Root, Path, Purpose, Context));
        }

        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantFormat("{0} [{1}.{2}]", base.ToString(), Root?.Name, Path);
        }
    }

    /// <summary>Base class for XAML markups that localize a tile for a purpose.</summary>
    public abstract class PurposeForTileExtension : PurposeBaseExtension
    {
        /// <summary>The tile.</summary>
        public LantavoLocalizationTile Tile { get; set; }

        protected PurposeForTileExtension(LantavoLocalizationPurpose purpose) : base(purpose)
        {
        }

        protected sealed override Tuple<string, string> GetResourceKeyAndHint()
        {
            return new Tuple<string, string>(LantavoLocalization.GetResourceKeyForTile(Tile, Purpose, Context),
                                             LantavoLocalizationReport.GetResourceKeyHintForTile(Tile, Purpose, Context));
        }

        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantFormat("{0} [{1}]", base.ToString(), Tile);
        }
    }

    /// <summary>Base class for XAML markups that localize a standard button for a purpose.</summary>
    public abstract class PurposeForButtonExtension : PurposeBaseExtension
    {
        /// <summary>The button.</summary>
        public LantavoLocalizationButton Button { get; set; }

        protected PurposeForButtonExtension(LantavoLocalizationPurpose purpose) : base(purpose)
        {
        }

        protected sealed override Tuple<string, string> GetResourceKeyAndHint()
        {
            return new Tuple<string, string>(LantavoLocalization.GetResourceKeyForButton(Button, Purpose, Context),
                                             LantavoLocalizationReport.GetResourceKeyHintForButton(Button, Purpose, Context));
        }

        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantFormat("{0} [{1}]", base.ToString(), Button);
        }
    }

    /// <summary>Base class for XAML markups that localize an enum value for a purpose.</summary>
    public abstract class PurposeForEnumExtension : PurposeBaseExtension
    {
        /// <summary>The enum value.</summary>
        public Enum Value { get; set; }

        protected PurposeForEnumExtension(LantavoLocalizationPurpose purpose) : base(purpose)
        {
        }

        protected sealed override Tuple<string, string> GetResourceKeyAndHint()
        {
            return new Tuple<string, string>(LantavoLocalization.GetResourceKeyForEnum(Value, Purpose, Context),
                                             LantavoLocalizationReport.GetResourceKeyHintForEnum(Value, Purpose, Context));
        }

        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantFormat("{0} [{1}]", base.ToString(), Value);
        }
    }
}
