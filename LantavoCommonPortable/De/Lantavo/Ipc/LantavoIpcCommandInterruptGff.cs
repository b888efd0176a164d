namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// Asks the worker to stop the command with the given identifier; the command then ends with its
  /// final reply as usual.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandInterruptGff : LantavoIpcCommandBase
  {
    public LantavoIpcCommandInterruptGff(Guid info)
      : base(info)
    {
    }
  }
}
