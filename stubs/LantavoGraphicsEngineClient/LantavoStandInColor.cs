// Stand-in worker: sRGB to CIE Lab (D65) for Lab histograms (replaces the engine's ICC conversion).
namespace De.Lantavo.GraphicsEngine.StandIn
{
  using System;

  internal static class LantavoStandInColor
  {
    public static void RgbToLab(byte red, byte green, byte blue, out double l, out double a, out double b)
    {
      double r = Linear(red), g = Linear(green), bl = Linear(blue);
      double x = ((0.4124 * r) + (0.3576 * g) + (0.1805 * bl)) / 0.95047;
      double y = (0.2126 * r) + (0.7152 * g) + (0.0722 * bl);
      double z = ((0.0193 * r) + (0.1192 * g) + (0.9505 * bl)) / 1.08883;
      double fx = F(x), fy = F(y), fz = F(z);
      l = (116 * fy) - 16;
      a = 500 * (fx - fy);
      b = 200 * (fy - fz);
    }

    private static double Linear(byte value)
    {
      double c = value / 255.0;
      return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
    }

    private static double F(double t)
    {
      return t > 216.0 / 24389 ? Math.Cbrt(t) : ((24389.0 / 27 * t) + 16) / 116;
    }
  }
}
