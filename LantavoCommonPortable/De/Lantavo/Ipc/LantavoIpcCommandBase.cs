namespace De.Lantavo.Ipc
{
  using System;
  using System.Globalization;
  using System.Runtime.Serialization;

  /// <summary>
  /// Base of every message on the IPC pipe, commands and replies alike. Info identifies the command
  /// a message belongs to: a reply echoes the identifier of the command it answers.
  /// </summary>
  [DataContract]
  public abstract class LantavoIpcCommandBase
  {
    /// <summary>
    /// Unique identifier of the command.
    /// </summary>
    [DataMember]
    public Guid Info { get; private set; }

    /// <summary>
    /// Creates a message for the command with the given identifier.
    /// </summary>
    protected LantavoIpcCommandBase(Guid info)
    {
      Info = info;
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0}: Info={1}", GetType().Name, Info);
    }
  }
}
