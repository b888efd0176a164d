/*
 * Decides whether an element shows by adding the first two bound doubles and comparing the sum
 * with the third. Any other input is traced as a warning and hides the element.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Converters
{
	public class LantavoCanvasPositionsToVisibilityMultiConverter : IMultiValueConverter
	{
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Values beyond the third are ignored. Each of the first three must be a boxed double,
			// so ints or nulls fall through to Collapsed.
			if (values != null && values.Length >= 3)
			{
				double valueA;
				double valueB;
				double valueC;

				// a
				if (values[0] is double)
				{
					valueA = (double)values[0];

					 // b
					if (values[1] is double)
					{
						valueB = (double)values[1];

						 // c
						if (values[2] is double)
						{
							valueC = (double)values[2];

							// calc visibility
							return CalculateVisibility(valueA, valueB, valueC);
						}
					}
				}
			}

			LantavoTracer.TraceWarning("{0} unexpected", "values");

			return Visibility.Collapsed;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion

		private static Visibility CalculateVisibility(double valueA, double valueB, double valueC)
		{
			Visibility result = Visibility.Collapsed;

			// Example: 40 + 60 >= 100 gives Visible, while 40 + 59 gives Collapsed.
			if ((valueA + valueB) >= valueC)
			{
				result = Visibility.Visible;
			}
			return result;
		}
	}
}
