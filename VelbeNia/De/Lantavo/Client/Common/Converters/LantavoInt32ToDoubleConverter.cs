namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Globalization;
   using System.Windows;
   using System.Windows.Data;


   /// <summary>
   /// This class is used for 
   /// converting the darkness value (int) returned from the JobSuite
   /// to a usable double value for use with the UI slider ticks etc.
   /// This will most likely need modification if the slider scale requirements
   /// change in the future.
   /// </summary>
   public class LantavoInt32ToDoubleConverter : IValueConverter
   {
      /// <summary>Modifies the source data before passing it to the target for display in the UI.</summary>
      /// <param name="value">The int value returned from the DarknessSettingsViewModel object.</param>
      /// <param name="targetType">The type of the binding target (usually double).</param>
      /// <param name="parameter">The integer required for modifying scale, may be null and will define as 1</param>
      /// <param name="culture">The culture of the conversion, may be null.</param>
      /// <returns>The source value, formatted as a double with the optional scale value for movement in the slider control</returns>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if (value == null)
         {
            return DependencyProperty.UnsetValue;
         }

         double scale = 1;

         if (parameter != null)
         {
            // The parameter may be a boxed number or a numeric string, as XAML markup supplies it;
            // strings are read with the invariant culture.
            scale = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
         }

         try
         {
            // The value must be a boxed int. For example, 30 with scale 10 gives 3.0, and 30 with
            // no parameter gives 30.0.
            return System.Convert.ToDouble((int)value) / scale;
         }
         catch (FormatException)
         {
            return DependencyProperty.UnsetValue;
         }
         catch (OverflowException)
         {
            return DependencyProperty.UnsetValue;
         }
      }


      /// <summary>
      /// Converts data back from the slider control and passes it back to the DarknessSettingsViewModel
      /// </summary>
      /// <param name="value">The double value returned from the Slider Control</param>
      /// <param name="targetType">Integer</param>
      /// <param name="parameter">The integer required for modifying scale, may be null and will define as 1</param>
      /// <param name="culture">The culture of the conversion, may be null.</param>
      /// <returns>Integer, applyable to the property in DarknessSettingsViewModel</returns>
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if (value == null)
         {
            return DependencyProperty.UnsetValue;
         }

         double scale = 1;

         if (parameter != null)
         {
            scale = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
         }

         try
         {
            // The value is scaled, then rounded with Math.Round's default to-even rule, and
            // returned as a short. For example, 3.04 × 10 = 30.4 gives 30, and 2.5 gives 2.
            // Results outside the short range throw OverflowException, which becomes UnsetValue.
            return System.Convert.ToInt16(Math.Round((double)(value)*scale));
         }
         catch (FormatException)
         {
            return DependencyProperty.UnsetValue;
         }
         catch (OverflowException)
         {
            return DependencyProperty.UnsetValue;
         }
         catch (InvalidCastException)
         {
            return DependencyProperty.UnsetValue;
         }
      }
   }
}
