namespace De.Lantavo.Common.Model
{
  /// <summary>
  /// Conversions of printer gamma values.
  /// </summary>
  public static class LantavoPrinterGamma
  {
    /// <summary>
    /// Converts a modified gamma (0 = gamma 1, symmetric around 0) into a gamma value: positive
    /// values give 1 + m, negative values the reciprocal 1 / (1 - m), so m and -m give inverse
    /// gammas (0.5 gives 1.5, -0.5 gives 1 / 1.5).
    /// </summary>
    public static double ModifiedGamma2Gamma(double modifiedGamma)
    {
      return modifiedGamma >= 0 ? 1.0 + modifiedGamma : 1.0 / (1.0 - modifiedGamma);
    }
  }
}
