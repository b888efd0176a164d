namespace De.Lantavo.Common
{
    /// <summary>
    /// Read-only key/value configuration (e.g. appsettings.json flattened to "Section:Key").
    /// Returns null for a missing key.
    /// </summary>
    public interface ILantavoSimpleReadonlyConfig
    {
        string this[string key] { get; }
    }
}
