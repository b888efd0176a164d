/*
 * Lets one class serve both as a XAML markup extension and as the IValueConverter it yields.
 * ProvideValue hands back a shared TConverter, whose Convert and ConvertBack pass a typed value
 * and parameter to delegates set by the subclass constructor. Unset input passes straight through,
 * and a missing delegate gives Binding.DoNothing. Exceptions from casts or delegates are traced
 * and turned into DependencyProperty.UnsetValue. The three-type-argument form fixes the parameter
 * type to object.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Converters
{
	public abstract class LantavoGenericConverterMarkupExtension<TConverter, TSource, TTarget> : LantavoGenericConverterMarkupExtension<TConverter, TSource, object, TTarget>, IValueConverter where TConverter : IValueConverter, new()
	{
		protected LantavoGenericConverterMarkupExtension(Func<TSource, TTarget> foreConverter, Func<TTarget, TSource> backConverter) : base(foreConverter, backConverter) { }
	}

	public abstract class LantavoGenericConverterMarkupExtension<TConverter, TSource, TParameter, TTarget> : MarkupExtension, IValueConverter where TConverter : IValueConverter, new()
	{
		/// <summary>
		/// Holds one instance per closed TConverter type, built with its parameterless constructor;
		/// every markup use returns this instance.
		/// </summary>
		public static TConverter Converter { get; } = new TConverter();

		private readonly bool _isParameterIgnored;
		private readonly bool _isParameterTyped;
		private readonly Func<TSource, TParameter, TTarget> _foreConverter;
		private readonly Func<TTarget, TParameter, TSource> _backConverter;

		/// <summary>
		/// Derived from which delegates exist: both give TwoWay, fore only gives OneWay, back only
		/// gives OneWayToSource, and neither gives null.
		/// </summary>
		public BindingMode? ConversionMode
		{
			get
			{
				if (_foreConverter == null)
				{
					return _backConverter == null ? (BindingMode?)null : BindingMode.OneWayToSource;
				}
				else
				{
					return _backConverter == null ? BindingMode.OneWay : BindingMode.TwoWay;
				}
			}
		}

		protected LantavoGenericConverterMarkupExtension(bool isParameterTyped, Func<TSource, TParameter, TTarget> foreConverter, Func<TTarget, TParameter, TSource> backConverter)
		{
			this._isParameterIgnored = false;
			this._isParameterTyped = isParameterTyped;
			this._foreConverter = foreConverter;
			this._backConverter = backConverter;
		}

		protected LantavoGenericConverterMarkupExtension(Func<TSource, TParameter, TTarget> foreConverter, Func<TTarget, TParameter, TSource> backConverter) : this(true, foreConverter, backConverter) { }

		protected LantavoGenericConverterMarkupExtension(Func<TSource, TTarget> foreConverter, Func<TTarget, TSource> backConverter) : this(
				true,
				foreConverter == null ? null : new Func<TSource, TParameter, TTarget>((v, p) => foreConverter(v)),
				backConverter == null ? null : new Func<TTarget, TParameter, TSource>((v, p) => backConverter(v))
				)
		{
			// Set after the chained constructor, so the wrapped one-argument delegates receive
			// default(TParameter) instead of a converted parameter.
			this._isParameterIgnored = true;
		}

		public override object ProvideValue(IServiceProvider serviceProvider) => Converter;

		#region IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (_foreConverter == null)
			{
				return Binding.DoNothing;
			}

			// UnsetValue is returned as is, before any cast is tried.
			if (value == DependencyProperty.UnsetValue)
			{
				return DependencyProperty.UnsetValue;
			}

			try
			{
				// A value of the wrong type, or null for a value-type TSource, throws here and
				// lands in the catch below.
				return _foreConverter((TSource)value, _isParameterIgnored ? default(TParameter) : ConvertParameter(parameter, _isParameterTyped));
			}
			catch (Exception e)
			{
				LantavoTracer.TraceException(LantavoTraceLevels.LantavoNewTools, e, "Exception in foreconverter. Returning '{0}' instead. value/parameter={1}/{2}", DependencyProperty.UnsetValue, value.GetRepresentation(), parameter.GetRepresentation());
				return DependencyProperty.UnsetValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (_backConverter == null)
			{
				return Binding.DoNothing;
			}

			if (value == DependencyProperty.UnsetValue)
			{
				return DependencyProperty.UnsetValue;
			}

			try
			{
				return _backConverter((TTarget)value, _isParameterIgnored ? default(TParameter) : ConvertParameter(parameter, _isParameterTyped));
			}
			catch (Exception e)
			{
				LantavoTracer.TraceException(LantavoTraceLevels.LantavoNewTools, e, "Exception in backconverter. Returning '{0}' instead. value/parameter={1}/{2}", DependencyProperty.UnsetValue, value.GetRepresentation(), parameter.GetRepresentation());
				return DependencyProperty.UnsetValue;
			}
		}

		#endregion IValueConverter

		/// <summary>
		/// Null becomes default(TParameter). Typed mode casts directly. Otherwise a matching
		/// instance is cast, and anything else goes through the TypeDescriptor converter of
		/// TParameter; for example, with TParameter int the XAML string "3" becomes 3.
		/// </summary>
		private static TParameter ConvertParameter(object parameter, bool isParameterTyped)
		{
			if (parameter == null)
			{
				return default(TParameter);
			}

			if (isParameterTyped || parameter is TParameter)
			{
				return (TParameter)parameter;
			}
			else
			{
				return (TParameter)TypeDescriptor.GetConverter(typeof(TParameter)).ConvertFrom(parameter);
			}
		}
	}
}
