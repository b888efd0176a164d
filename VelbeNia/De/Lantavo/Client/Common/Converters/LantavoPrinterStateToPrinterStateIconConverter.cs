/*
 * Picks one of four DataTemplates for a printer from a multi-binding. The first value is read as
 * printer errors and the third as printer activities; the second is never read.
 * GetPrinterStateIconStatus reduces the pair to an IconState, which selects the template. Values
 * that cannot be read as those types are traced and shown with OfflineIcon, and any IconState not
 * listed in the switch also gives OfflineIcon.
 */
namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Globalization;
   using System.Linq;
   using System.Windows;
   using System.Windows.Data;
   using De.Lantavo.Common;
   using De.Lantavo.Common.Model;


   public class LantavoPrinterStateToPrinterStateIconConverter : IMultiValueConverter
   {
      public DataTemplate ReadyIcon { get; set; }

      public DataTemplate OfflineIcon { get; set; }

      public DataTemplate WarmingUpIcon { get; set; }


      public DataTemplate SleepModeIcon { get; set; }


      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // Only the first three values are checked. If one of them is UnsetValue, for example
         // because a binding has not resolved yet, UnsetValue is passed on, so the binding uses
         // its fallback.
         if (values == null || values.Take(3).Contains(DependencyProperty.UnsetValue))
         {
            return DependencyProperty.UnsetValue;
         }

         LantavoPrinterErrors printing;
         LantavoPrinterActivities jobState;
         // Unboxing null throws NullReferenceException, a value of another boxed type throws
         // InvalidCastException, and fewer than three values throw IndexOutOfRangeException; each
         // case is caught below.
         try
         {
            printing = (LantavoPrinterErrors)values[0];
            jobState = (LantavoPrinterActivities)values[2];
         }
         catch (NullReferenceException ex)
         {
            return OfflineIconAfterTracing(values, parameter, ex);
         }
         catch (InvalidCastException ex)
         {
            return OfflineIconAfterTracing(values, parameter, ex);
         }
         catch (IndexOutOfRangeException ex)
         {
            return OfflineIconAfterTracing(values, parameter, ex);
         }

         var iconStatus = LantavoClientCommonExtensions.GetPrinterStateIconStatus(printing, jobState);
         switch (iconStatus)
         {
            case IconState.Ready:
               return ReadyIcon;
            case IconState.WarmingUp:
               return WarmingUpIcon;
            case IconState.SleepMode:
               return SleepModeIcon;
            default:
               return OfflineIcon;
         }
      }


      /// <summary>
      /// The converter is one-way; any attempt to write back to the sources throws.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "this method is not required to throw!")]
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException();
      }


      /// <summary>
      /// Writes the values, the parameter and the exception to the trace, then returns OfflineIcon
      /// in place of a real result.
      /// </summary>
      private DataTemplate OfflineIconAfterTracing(object[] values, object parameter, Exception ex)
      {
         LantavoTracer.TraceThisCannotHappen("Wrong arguments for Convert method. Returning '{0}' instead. values/parameter={1}/{2}",
            "OfflineIcon", values == null ? "null" : "[" + string.Join(", ", values) + "]", LantavoNewToolsPortable.GetRepresentation(parameter));
         LantavoTracer.TraceException(ex);
         return OfflineIcon;
      }
   }
}
