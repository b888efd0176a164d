/*
 * Builds a job's status text from five bound inputs: processing status, waiting-reason flags,
 * media-info subset, minimum media size and requested mapped media size. Normally the text is the
 * localized list of waiting reasons when the job waits for something, and otherwise the localized
 * status. A bad job, or a waiting job with wastage or manual-duplex flags, gets a media request
 * message instead, naming the media type and any known size. Unset, missing or mistyped status
 * inputs lead to a fallback entry or UnsetValue.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
namespace De.Lantavo.Client.Common.Converters
{
  public class LantavoProcessingStatusesAndWaitingReasonsToStringConverter : IMultiValueConverter
  {
    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values == null)
      {
        return DependencyProperty.UnsetValue;
      }

      // An optional sixth entry, values[5], is the fallback shown while any of the five inputs is
      // unset.
      var minValuesLength = 5;

      if (values.Take(minValuesLength).Contains(DependencyProperty.UnsetValue))
      {
        if (values.Length <= minValuesLength)
        {
          return DependencyProperty.UnsetValue;
        }
        return values[minValuesLength];
      }

      // A short array, or a status or reason of another type, falls through to UnsetValue at the
      // end.
      if (values.Length >= minValuesLength)
      {
        if (values[0] is LantavoProcessingStatuses)
        {
          var processingStatus = (LantavoProcessingStatuses)values[0];

          if (values[1] is LantavoWaitingReasons)
          {
            var waitingReasons = (LantavoWaitingReasons)values[1];

            // These are plain casts without type checks; each may be null, which the checks below
            // allow for.
            var mediaInformationSubset = (LantavoMediaInfoSubset)values[2];
            var minimumMediaSize = (LantavoMediaSize)values[3];
            var requestedMappedMediaSize = (LantavoMediaSize)values[4];

            // We don't want to see the Manual Duplex as an error
            if (waitingReasons.HasFlag(LantavoWaitingReasons.EngineFeatureManualDuplexActive))
            {
              // Clearing these before the text is chosen keeps the two wastage flags out of the
              // shown reason list; the manual-duplex flag itself still leads into the media
              // request branch below.
              waitingReasons &= ~(LantavoWaitingReasons.WastageJobMediaBad | LantavoWaitingReasons.WastageMediaTypeBad);
            }

            // Example: JobWaiting with reasons left shows the reason list; JobWaiting with None,
            // or any other status, shows the status name.
            var resultString = ((processingStatus == LantavoProcessingStatuses.JobWaiting) && (waitingReasons != LantavoWaitingReasons.None))
                                 ? LantavoLocalizationExtensions.GetLocalizedStringForFlagsEnum(LantavoLocalization.CurrentCulture.Culture, waitingReasons, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.JobInformations)
                                 : LantavoLocalizationExtensions.GetLocalizedStringForEnum(LantavoLocalization.CurrentCulture.Culture, processingStatus, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.JobInformations);

            if ((processingStatus == LantavoProcessingStatuses.JobBad)
              || ((processingStatus == LantavoProcessingStatuses.JobWaiting)
                && (waitingReasons.HasFlag(LantavoWaitingReasons.WastageMediaSizeUnknown)
                  || waitingReasons.HasFlag(LantavoWaitingReasons.WastageJobMediaBad)
                  || waitingReasons.HasFlag(LantavoWaitingReasons.WastageMediaTypeBad)
                  || waitingReasons.HasFlag(LantavoWaitingReasons.EngineFeatureManualDuplexActive)
                 )
              ))
            {
              // Without media info the text chosen above stays.
              if (mediaInformationSubset != null)
              {
                var requestedMediaType = !String.IsNullOrEmpty(mediaInformationSubset.LocalizationKey)
                                           ? LantavoLocalizationExtensions.GetLocalizedStringForKey(LantavoLocalization.CurrentCulture.Culture, mediaInformationSubset.LocalizationKey)
                                           : mediaInformationSubset.DisplayName;

                var requestedMediaSize = String.Empty;
                if (minimumMediaSize != null)
                {
                  requestedMediaSize = minimumMediaSize.DisplayName;
                }
                // A mapped size overrides the minimum size, so the minimum counts only when no
                // mapped size is bound.
                if (requestedMappedMediaSize != null)
                {
                  requestedMediaSize = requestedMappedMediaSize.DisplayName;
                }

                // Example: size unknown with only a minimum size gives the try-minimum-size
                // message; with a mapped size, or with no size at all, the flag list is shown
                // instead.
                if (waitingReasons.HasFlag(LantavoWaitingReasons.WastageMediaSizeUnknown))
                {
                  resultString = !String.IsNullOrEmpty(requestedMediaSize) && (requestedMappedMediaSize == null)
                               ? LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(LantavoLocalization.CurrentCulture.Culture, "_EditorString_WastageExceededTryMediaTypeAndMinimumSize", requestedMediaType, requestedMediaSize)
                               : LantavoLocalizationExtensions.GetLocalizedStringForFlagsEnum(LantavoLocalization.CurrentCulture.Culture, waitingReasons, LantavoLocalizationPurpose.Display, LantavoLocalizationContext.JobInformations);
                }
                else if (String.IsNullOrEmpty(requestedMediaSize))
                {
                  // No size known: request the media type in any size.
                  resultString = LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(LantavoLocalization.CurrentCulture.Culture, "_EditorString_RequestMediaTypeAnySize", requestedMediaType);
                }
                else if (requestedMappedMediaSize != null)
                {
                  // Mapped size known: request the type in that size.
                  resultString = LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(LantavoLocalization.CurrentCulture.Culture, "_EditorString_RequestMediaTypeAndSize", requestedMediaType, requestedMediaSize);
                }
                else
                {
                  // Only a minimum size known: request the type with that minimum.
                  resultString = LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(LantavoLocalization.CurrentCulture.Culture, "_EditorString_RequestMediaTypeAndMinimumSize", requestedMediaType, requestedMediaSize);
                }
              }
            }

            return resultString;
          }
        }
      }
      return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
