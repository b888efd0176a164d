namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;
   using System.Text;
   using System.Windows.Data;
   using De.Lantavo.Common.Localization;
   using De.Lantavo.Common.Model;


   /// <summary>
   /// The Lantavo media size to text converter.
   /// </summary>
   [Obsolete("Not used, not well localized")]
   public class LantavoMediaSizeToTextConverter : IValueConverter
   {
      /// <summary>
      /// The convert method.
      /// </summary>
      /// <param name="value">The value to convert.</param>
      /// <param name="targetType">The target type.</param>
      /// <param name="parameter">The converter parameter.</param>
      /// <param name="culture">The culture to apply.</param>
      /// <returns>The converted value.</returns>
      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "System.Windows.Data.IValueConverter.Convert(System.Object,System.Type,System.Object,System.Globalization.CultureInfo)", Justification = "this would break the caller without any need")]
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Null or a value that is not a media size gives an empty string.
         string result = string.Empty;

         var mediaSize = value as LantavoMediaSize;

         if (mediaSize != null)
         {
            // A non-empty DisplayName always wins over the computed text.
            result = mediaSize.DisplayName;

            if (String.IsNullOrEmpty(result))
            {
               // A negative X marks "no size". The "None" text here is not passed through
               // localization.
               if (mediaSize.X < 0)
               {
                  result = "None";
               }
               else
               {
                  if (mediaSize.CutType == LantavoMediaCutType.Roll)
                  {
                     // A roll has only a width, so only X is shown. A sheet of 210 × 297 shows as
                     // "210 mm x 297 mm".
                     result = LantavoLocalization.Format("{0} mm", mediaSize.X);
                  }
                  else
                  {
                     result = LantavoLocalization.Format("{0} mm x {1} mm", mediaSize.X, mediaSize.Y);
                  }
               }
            }
         }

         return result;
      }


      /// <summary>
      /// This method is required by the interface but not needed.
      /// </summary>
      /// <param name="value">Not used</param>
      /// <param name="targetType">Not used</param>
      /// <param name="parameter">Not used</param>
      /// <param name="culture">Not used</param>
      /// <returns>Not used</returns>
      [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "this method is not required to throw!")]
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException();
      }
   }
}
