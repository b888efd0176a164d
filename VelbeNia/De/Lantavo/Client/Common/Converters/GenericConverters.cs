/*
 * Exposes two equality tests as untyped delegates. Each compares a bound value with the converter
 * parameter through object.Equals and yields Visibility.Visible or Visibility.Hidden; the inverted
 * one swaps the two results.
 */
using System;
using System.Windows;

namespace De.Lantavo.Client.Common.Converters
{
	public static class GenericConverters
	{
		private static readonly Func<object, object, Visibility> _valueEqualsParameterToVisibilityConverter = (x, p) => object.Equals(p, x) ? Visibility.Visible : Visibility.Hidden;
		private static readonly Func<object, object, Visibility> _valueEqualsParameterToVisibilityInvertedConverter = (x, p) => object.Equals(p, x) ? Visibility.Hidden : Visibility.Visible;

		/// <summary>
		/// Each getter returns a new wrapper that boxes the Visibility result as object.
		/// </summary>
		public static Func<object, object, object> ValueEqualsParameterToVisibilityConverter { get { return (x, p) => _valueEqualsParameterToVisibilityConverter(x, p); } }
		public static Func<object, object, object> ValueEqualsParameterToVisibilityInvertedConverter { get { return (x, p) => _valueEqualsParameterToVisibilityInvertedConverter(x, p); } }
	}
}
