namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using System.Globalization;
   using System.Windows.Data;
   using System.Windows.Media;
   using De.Lantavo.Common;


   /// <summary>
   /// This multi-converter calculates CIE xLAB colors and converscts them to RGB.
   /// The Lab range has been specified for use with powerpoint color sets. This is in the
   /// range...
   /// L: 0 ... 100
   /// a: -91 ... 104
   /// b: -49 ... 49
   /// The L in xLAB is in a byte range 0 ... 255 to reduce storage needs
   /// 
   /// For more information see:
   /// http://en.wikipedia.org/wiki/CIELAB
   /// </summary>
   public class LantavoLabValuesToBackgroundMultiConverter : IMultiValueConverter
   {
      #region Constants

      /// <summary>
      /// These are the CIE thresholds. Their product, about 8.0, is the L value where the cube
      /// formula meets the linear segment.
      /// </summary>
      private const double _epsilon = 0.008856; // Intent is 216/24389
      private const double _kappa = 903.3; // Intent is 24389/27

      #endregion


      /// <summary>
      /// The xLab to RGB conversion.
      /// </summary>
      /// <param name="values">The byte L, short a, short b values.</param>
      /// <param name="targetType">The target data value.</param>
      /// <param name="parameter">No parameters used.</param>
      /// <param name="culture">The culture of the values.</param>
      /// <returns>A SolidColorBrush instance.</returns>
      /// <remarks>
      /// The values are the byte L, short a, short b values from the color grid.
      /// </remarks>
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // The types must match exactly: byte, short, short. A boxed int or double fails, and the
         // brush falls back to Transparent.
         if (values != null && values.Length >= 3)
         {
            object value = values[0];
            if (value is byte)
            {
               byte l = (byte)value;

               value = values[1];
               if (value is short)
               {
                  short a = (short)value;

                  value = values[2];
                  if (value is short)
                  {
                     short b = (short)value;

                     return CalculateRgbColor(l, a, b);
                  }
               }
            }
         }

         LantavoTracer.TraceWarning("{0} unexpected", "values");
         return Brushes.Transparent;
      }


      /// <summary>
      /// The ConvertBack method is not supported.
      /// </summary>
      /// <param name="value">Not used.</param>
      /// <param name="targetTypes">Not used.</param>
      /// <param name="parameter">Not used</param>
      /// <param name="culture">Not used.</param>
      /// <returns>Not used</returns>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "this method is not required to throw!")]
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException();
      }


      private static SolidColorBrush CalculateRgbColor(byte l, short a, short b)
      {
         // L is stored as 0..255 and rescaled to 0..100 here. For example, 255 becomes 100 and 128
         // becomes about 50.2.
         var rgb = LabToRGB(l * 100d / 255, a, b);
         return new SolidColorBrush(Color.FromRgb((byte)rgb.Item1, (byte)rgb.Item2, (byte)rgb.Item3));
      }




      private static Tuple<double, double, double> LabToXYZ(double l, double a, double b)
      {
         var xyz = new double[3];

         xyz[1] = (l + 16.0) / 116.0;
         xyz[0] = (a / 500.0) + xyz[1];
         xyz[2] = xyz[1] - (b / 200.0);

         double powdx = Math.Pow(xyz[0], 3);
         double powdz = Math.Pow(xyz[2], 3);

         // 95.047, 100 and 108.883 are the D65 reference white, so L=100 with a=b=0 gives white.
         xyz[0] = 95.047 * ((powdx > _epsilon) ? powdx : ((xyz[0] - 16.0 / 116.0) / 7.787));
         xyz[1] = 100.0 * ((l > (_kappa * _epsilon)) ? Math.Pow(((l + 16.0) / 116.0), 3) : l / _kappa);
         xyz[2] = 108.883 * ((powdz > _epsilon) ? powdz : ((xyz[2] - 16.0 / 116.0) / 7.787));

         return new Tuple<double, double, double>(xyz[0], xyz[1], xyz[2]);
      }


      private static Tuple<double, double, double> XYZToRGB(double xIn, double yIn, double zIn)
      {
         double x = xIn / 100.0;
         double y = yIn / 100.0;
         double z = zIn / 100.0;

         // This is the linear XYZ to sRGB matrix. The results can fall outside 0..1 for colours
         // outside the gamut.
         double r = x * 3.2406 + y * -1.5372 + z * -0.4986;
         double g = x * -0.9689 + y * 1.8758 + z * 0.0415;
         double b = x * 0.0557 + y * -0.2040 + z * 1.0570;

         // This is the sRGB transfer curve: linear below 0.0031308, a 1/2.4 power above it.
         r = r > 0.0031308 ? 1.055 * Math.Pow(r, 1 / 2.4) - 0.055 : 12.92 * r;
         g = g > 0.0031308 ? 1.055 * Math.Pow(g, 1 / 2.4) - 0.055 : 12.92 * g;
         b = b > 0.0031308 ? 1.055 * Math.Pow(b, 1 / 2.4) - 0.055 : 12.92 * b;

         return new Tuple<double, double, double>(ToRgb(r), ToRgb(g), ToRgb(b));
      }


      private static Tuple<double, double, double> LabToRGB(double l, double a, double b)
      {
         var xyz = LabToXYZ(l, a, b);
         return XYZToRGB(xyz.Item1, xyz.Item2, xyz.Item3);
      }


      /// <summary>
      /// Clamps the value to 0..255. The later byte cast truncates, so 254.9 becomes 254.
      /// </summary>
      private static double ToRgb(double n)
      {
         double x = 255 * n;
         if (x < 0)
         {
            return 0;
         }
         return x > 255 ? 255 : x;
      }
   }
}
