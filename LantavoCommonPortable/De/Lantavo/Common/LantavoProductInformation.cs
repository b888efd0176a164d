namespace De.Lantavo.Common
{
  /// <summary>
  /// Names the product uses on this machine.
  /// </summary>
  public static class LantavoProductInformation
  {
    /// <summary>
    /// The product's folder in the temp directory.
    /// </summary>
    public const string ProductTempDirectoryName = "Lantavo";
  }
}
