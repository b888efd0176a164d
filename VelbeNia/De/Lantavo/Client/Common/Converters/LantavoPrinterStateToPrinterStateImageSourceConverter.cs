/*
 * Picks one of five image sources for a printer from a multi-binding, reading the first value as
 * printer errors and the third as printer activities. GetPrinterStateIconStatus turns these into
 * an IconState, and the switch maps it to an image. This differs from the template converter: a
 * null values array, an unresolved value, or an IconState not listed in the switch gives
 * UnknownImageSource instead of UnsetValue or the offline image. A value of the wrong type or a
 * missing value is still traced and shown as offline.
 */
namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Globalization;
   using System.Linq;
   using System.Windows;
   using System.Windows.Data;
   using System.Windows.Media;
   using De.Lantavo.Common;
   using De.Lantavo.Common.Model;


   public class LantavoPrinterStateToPrinterStateImageSourceConverter : IMultiValueConverter
   {
      public ImageSource ReadyImageSource { get; set; }

      public ImageSource OfflineImageSource { get; set; }

      public ImageSource WarmingUpImageSource { get; set; }


      public ImageSource SleepImageSource { get; set; }

      public ImageSource UnknownImageSource { get; set; }


      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // Returns an image rather than UnsetValue, so a printer whose bindings are still pending
         // shows the unknown state; values after the third are not checked.
         if (values == null || values.Take(3).Contains(DependencyProperty.UnsetValue))
         {
            return UnknownImageSource;
         }

         LantavoPrinterErrors printing;
         LantavoPrinterActivities jobActivities;
         // Null, a wrong boxed type and a too-short array fail here with three different exception
         // types; all three lead to the same traced offline result.
         try
         {
            printing = (LantavoPrinterErrors)values[0];
            jobActivities = (LantavoPrinterActivities)values[2];
         }
         catch (NullReferenceException ex)
         {
            return OfflineImageSourceAfterTracing(values, parameter, ex);
         }
         catch (InvalidCastException ex)
         {
            return OfflineImageSourceAfterTracing(values, parameter,  ex);
         }
         catch (IndexOutOfRangeException ex)
         {
            return OfflineImageSourceAfterTracing(values, parameter, ex);
         }

         var iconStatus = LantavoClientCommonExtensions.GetPrinterStateIconStatus(printing, jobActivities);
         switch (iconStatus)
         {
            // Only IconState.Offline means offline. Unlisted states fall to UnknownImageSource below.
            case IconState.Offline:
               return OfflineImageSource;
            case IconState.Ready:
               return ReadyImageSource;
            case IconState.WarmingUp:
               return WarmingUpImageSource;
            case IconState.SleepMode:
               return SleepImageSource;
            default:
               return UnknownImageSource;
         }
      }


      /// <summary>
      /// The converter is one-way; writing back to the sources is not supported and throws.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "this method is not required to throw!")]
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException();
      }


      /// <summary>
      /// Logs the bad input and the exception for diagnosis, then shows the printer as offline.
      /// </summary>
      private ImageSource OfflineImageSourceAfterTracing(object[] values, object parameter, Exception ex)
      {
         LantavoTracer.TraceThisCannotHappen("Wrong arguments for Convert method. Returning '{0}' instead. values/parameter={1}/{2}",
            "OfflineImageSource", values == null ? "null" : "[" + string.Join(", ", values) + "]", LantavoNewToolsPortable.GetRepresentation(parameter));
         LantavoTracer.TraceException(ex);
         return OfflineImageSource;
      }
   }
}
