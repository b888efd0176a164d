namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Globalization;
   using System.Windows.Data;
   using System.Windows.Media;
   using De.Lantavo.Common;


   /// <summary>
   /// Converts a magic number which indicates the status of an SSL/TLS mailbox connection test into something more comfortable.
   /// </summary>
   public class LantavoMailboxConnectionStatusToColorConverter : IValueConverter
   {
      #region Properties

      /// <summary>
      /// Defines brush for set when mailbox connection test is pending.
      /// </summary>
      public SolidColorBrush ConnectionTestPendingBrush { get; set; }
      /// <summary>
      /// Defines brush for set when mailbox connection test has failed.
      /// </summary>
      public SolidColorBrush ConnectionTestFailedBrush { get; set; }
      /// <summary>
      /// Defines brush for set when mailbox connection test was successful.
      /// </summary>
      public SolidColorBrush ConnectionTestSuccessfulBrush { get; set; }
      /// <summary>
      /// Defines brush for set when nothing is set for the mailbox connection test.
      /// </summary>
      public SolidColorBrush UnknownBrush { get; set; }

      #endregion

      #region IValueConverter Members

      /// <summary>
      /// Converts a magic number to a brush.
      /// </summary>
      /// <param name="value">Magic number as defined in <see cref="LantavoMailboxConnectionState"/></param>
      /// <param name="targetType">The target type.</param>
      /// <param name="parameter">The converter parameter.</param>
      /// <param name="culture">The culture to apply.</param>
      /// <returns>Expected brush</returns>
      /// <exception cref="ArgumentNullException">If <paramref name="value"/> is null.</exception>
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Null throws ArgumentNullException instead of returning UnknownBrush, unlike other
         // unexpected values.
         if (value == null)
         {
            throw new ArgumentNullException("value");
         }

         // Any non-enum value, and any unlisted enum value, gives UnknownBrush. A brush property
         // left unset returns null.
         if (value is LantavoMailboxConnectionState)
         {
            LantavoMailboxConnectionState connectionState = (LantavoMailboxConnectionState)value;

            switch (connectionState)
            {
               case LantavoMailboxConnectionState.Failed:
                  return ConnectionTestFailedBrush;
               case LantavoMailboxConnectionState.Pending:
                  return ConnectionTestPendingBrush;
               case LantavoMailboxConnectionState.Successful:
                  return ConnectionTestSuccessfulBrush;
               default:
                  return UnknownBrush;
            }
         }

         return UnknownBrush;
      }


      /// <summary>
      /// This method is required by the interface but not needed.
      /// </summary>
      /// <param name="value">This method has no specific return mapping for <see cref="SolidColorBrush"/>. It will result an exception.</param>
      /// <param name="targetType">Not used</param>
      /// <param name="parameter">Not used</param>
      /// <param name="culture">Not used</param>
      /// <returns>Not used</returns>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "this method is not required to throw!")]
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // This converter works one way only; ConvertBack always throws.
         throw new NotSupportedException();
      }
      #endregion
   }
}
