/*
 * Maps a pending-jobs queue status to one of two image paths: when the status has the flag given
 * as the converter parameter, the resume icon is shown, otherwise the pause icon. Converting back
 * yields that flag only for the resume path.
 */
namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Globalization;
   using System.Windows;
   using System.Windows.Data;
   using De.Lantavo.Common;


   public class LantavoPauseStatusToImagePathConverter : IValueConverter
   {
      private const string _startIcon = "/VelbeNia;component/Views/Images/16/action_resume_queue_16.png";
      private const string _pauseIcon = "/VelbeNia;component/Views/Images/16/Action_pause_queue_16.png";

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if (parameter == null)
         {
            throw new ArgumentNullException("parameter");
         }

         var status = (LantavoPendingJobsQueueStatus)value;
         // HasFlag needs every bit of the parameter to be set, so for a combined flag both bits
         // must be present.
         if (status.HasFlag((LantavoPendingJobsQueueStatus)parameter))
         {
            return _startIcon;
         }

         return _pauseIcon;
      }


      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if (value == null)
         {
            throw new ArgumentNullException("value");
         }

         // Case is ignored here; the pause path or any other string returns UnsetValue.
         if (String.Equals(value.ToString(), _startIcon, StringComparison.OrdinalIgnoreCase))
         {
            return parameter;
         }

         return DependencyProperty.UnsetValue;      
      }
   }
}
