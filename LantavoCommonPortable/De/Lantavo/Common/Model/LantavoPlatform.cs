namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Bitness of the running process (LantavoNewTools.GetPlatform).
    /// </summary>
    public enum LantavoPlatform
    {
        Platform32Bit = 0,
        Platform64Bit = 1,
    }
}
