using System;

using De.Lantavo.Common.Model;

namespace De.Cyravo.AgPlatformTools
{
    /// <summary>
    /// Rules of the black/white point filter that the scan pipeline applies before a scan is processed.
    /// </summary>
    public static class LantavoFilterManager
    {
        /// <summary>
        /// A histogram pass is needed when the black or the white point is taken from the image.
        /// </summary>
        public static bool FilterNeedsPreScan(LantavoFilterBlackWhitePoint blackWhitePoint)
        {
            return blackWhitePoint != null && (blackWhitePoint.BlackPoint.IsAdaptive || blackWhitePoint.WhitePoint.IsAdaptive);
        }

        /// <summary>
        /// Writes the black and white points calculated from the histogram into the adaptive points of the filter.
        /// </summary>
        public static void SetBlackAndWhitePointOnFilter(LantavoFilterBlackWhitePoint blackWhitePoint, LantavoHistogram histogram)
        {
            var histRgb = histogram as LantavoHistogramRgb;
            if (blackWhitePoint == null || histRgb == null)
            {
                return;
            }

            var points = histRgb.CalculateBlackWhitePoints(blackWhitePoint.BlackPoint.IsColorized, blackWhitePoint.WhitePoint.IsColorized);
            if (blackWhitePoint.BlackPoint.IsAdaptive)
            {
                blackWhitePoint.BlackPoint.Value.Value0 = (short)Convert.ToByte(points.BlackPoint.ValueR);
                blackWhitePoint.BlackPoint.Value.Value1 = (short)Convert.ToByte(points.BlackPoint.ValueG);
                blackWhitePoint.BlackPoint.Value.Value2 = (short)Convert.ToByte(points.BlackPoint.ValueB);
            }
            if (blackWhitePoint.WhitePoint.IsAdaptive)
            {
                blackWhitePoint.WhitePoint.Value.Value0 = (short)Convert.ToByte(points.WhitePoint.ValueR);
                blackWhitePoint.WhitePoint.Value.Value1 = (short)Convert.ToByte(points.WhitePoint.ValueG);
                blackWhitePoint.WhitePoint.Value.Value2 = (short)Convert.ToByte(points.WhitePoint.ValueB);
            }
        }
    }
}
