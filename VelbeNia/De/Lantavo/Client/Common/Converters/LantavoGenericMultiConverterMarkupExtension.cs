/*
 * Gives multi-bindings the same pattern as the single-value base: the markup extension returns a
 * shared TConverter, and Convert and ConvertBack call delegates chosen by the subclass. Unlike the
 * single-value base, the parameter is only cast and never converted from a string. A missing back
 * delegate returns null rather than Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Converters
{
	/// <summary>
	/// Fixes the parameter type to object. The back delegate defaults to none, which gives a OneWay
	/// converter.
	/// </summary>
	public abstract class LantavoGenericMultiConverterMarkupExtension<TConverter, TTarget> : LantavoGenericMultiConverterMarkupExtension<TConverter, object, TTarget>, IMultiValueConverter where TConverter : IMultiValueConverter, new()
	{
		protected LantavoGenericMultiConverterMarkupExtension(Func<object[], TTarget> foreConverter, Func<TTarget, object[]> backConverter = null) : base(foreConverter, backConverter) { }
	}

	public abstract class LantavoGenericMultiConverterMarkupExtension<TConverter, TParameter, TTarget> : MarkupExtension, IMultiValueConverter where TConverter : IMultiValueConverter, new()
	{
		/// <summary>
		/// Shared across all markup uses of the same TConverter.
		/// </summary>
		public static TConverter Converter { get; } = new TConverter();

		private readonly Func<object[], TParameter, TTarget> _foreConverter;
		private readonly Func<TTarget, TParameter, object[]> _backConverter;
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
		protected LantavoGenericMultiConverterMarkupExtension(Func<object[], TParameter, TTarget> foreConverter, Func<TTarget, TParameter, object[]> backConverter = null)
		{
			this._foreConverter = foreConverter;
			this._backConverter = backConverter;
		}
		/// <summary>
		/// One-argument delegates are wrapped, so the cast or default parameter is discarded.
		/// </summary>
		protected LantavoGenericMultiConverterMarkupExtension(Func<object[], TTarget> foreConverter, Func<TTarget, object[]> backConverter = null)
		{
			if (foreConverter == null)
			{
				this._foreConverter = null;
			}
			else
			{
				this._foreConverter = (v, p) => foreConverter(v);
			}

			if (backConverter == null)
			{
				this._backConverter = null;
			}
			else
			{
				this._backConverter = (v, p) => backConverter(v);
			}
		}

		public override object ProvideValue(IServiceProvider serviceProvider) => Converter;

		#region IMultiValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (_foreConverter == null)
			{
				return Binding.DoNothing;
			}

			// If any bound value is still unset, the whole result is UnsetValue and the delegate
			// is never called.
			if (values == null || values.Contains(DependencyProperty.UnsetValue))
			{
				return DependencyProperty.UnsetValue;
			}

			try
			{
				// A non-null parameter of the wrong type throws here and is traced below.
				return _foreConverter(values, parameter == null ? default(TParameter) : (TParameter)parameter);
			}
			catch (Exception e)
			{
				LantavoTracer.TraceException(LantavoTraceLevels.LantavoNewTools, e, "Exception in foreconverter. Returning '{0}' instead. values/parameter={1}/{2}", DependencyProperty.UnsetValue, values == null ? "null" : "[" + string.Join(", ", values) + "]", parameter.GetRepresentation());
				return DependencyProperty.UnsetValue;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			if (_backConverter == null)
			{
				return null;
			}

			if (value == DependencyProperty.UnsetValue)
			{
				// Answers with one UnsetValue per target type, or with an empty array when
				// targetTypes is null.
				return Enumerable.Repeat(DependencyProperty.UnsetValue, targetTypes == null ? 0 : targetTypes.Length).ToArray();
			}

			try
			{
				return _backConverter((TTarget)value, parameter == null ? default(TParameter) : (TParameter)parameter);
			}
			catch (Exception e)
			{
				LantavoTracer.TraceException(LantavoTraceLevels.LantavoNewTools, e, "Exception in backconverter. Returning '{0}' instead. value/parameter={1}/{2}", "null", value.GetRepresentation(), parameter.GetRepresentation());
				// A failing back delegate or cast yields null, the same result as having no back
				// delegate.
				return null;
			}
		}

		#endregion IMultiValueConverter
	}
}
