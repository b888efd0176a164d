namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Globalization;
   using System.Windows;
   using System.Windows.Data;


   /// <summary>
   /// The lantavo nullable boolean to boolean converter converts a nullable boolean to a boolean.
   /// </summary>
   /// <remarks>
   /// This converter is need since
   /// .NET 3.0 does not conver Nullable(Of Boolean) to a bool when binding to
   /// a data template trigger
   /// </remarks>
   public class LantavoNullableBooleanToBooleanConverter : IValueConverter
   {
      /// <summary>The convert.</summary>
      /// <param name="value">The value.</param>
      /// <param name="targetType">The target type.</param>
      /// <param name="parameter">The parameter.</param>
      /// <param name="culture">The culture.</param>
      /// <returns>The object.</returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Null gives UnsetValue. A non-bool value throws InvalidCastException.
         bool? v = (bool?)value;
         if (v.HasValue)
         {
            return v.Value;
         }
         else
         {
            return DependencyProperty.UnsetValue;
         }
      }


      /// <summary>The convert back.</summary>
      /// <param name="value">The value.</param>
      /// <param name="targetType">The target type.</param>
      /// <param name="parameter">The parameter.</param>
      /// <param name="culture">The culture.</param>
      /// <returns>The object.</returns>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // UnsetValue maps back to null, mirroring Convert.
         if (value == DependencyProperty.UnsetValue)
         {
            return null;
         }
         else
         {
            // Any other non-bool value, including null, throws on this cast.
            return (bool)value;
         }
      }
   }
}
