namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Objekt mit dem Scanauftrag-Setcount vor und nach der Änderung.
  /// </summary>
  public class LantavoSetCountMessageObject
  {
    /// <summary>
    /// Den Setcount vor der Änderung.
    /// </summary>
    public int OldSetCount { get; }

    /// <summary>
    /// Den durch die Änderung neuen Setcount.
    /// </summary>
    public int NewSetCount { get; }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="oldSetCount">Der Wert des Setcounts bevor dieser im Oberflächenkomponenten aktualisiert wird.</param>
    /// <param name="newSetCount">Der Wert des Setcounts, der im Oberflächenkomponenten gesetzt wurde.</param>
    public LantavoSetCountMessageObject(int oldSetCount, int newSetCount)
    {
      // Both values are stored exactly as given. Equal values and negative counts are not
      // rejected, and the object cannot change after construction.
      OldSetCount = oldSetCount;
      NewSetCount = newSetCount;
    }
  }
}
