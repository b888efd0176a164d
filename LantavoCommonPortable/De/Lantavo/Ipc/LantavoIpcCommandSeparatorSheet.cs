namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;
  using De.Lantavo.GraphicsEngine;

  /// <summary>
  /// Description of LantavoIpcCommandSeparatorSheet.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandSeparatorSheet : LantavoIpcCommandGffCallPrint
  {
    #region Properties

    /// <summary>
    /// Gets the base text of the separator sheet
    /// </summary>
    [DataMember]
    public string Text { get; private set; }

    /// <summary>
    /// Gets the height of the separator sheet.
    /// </summary>
    [DataMember]
    public double Height { get; private set; }

    #endregion

    /// <summary>
    /// The base print constructor runs first and reads the same parameter, so a null command fails
    /// there before this check is reached.
    /// </summary>
    public LantavoIpcCommandSeparatorSheet(LantavoGffCommandParameterSeparatorSheet command, Guid info)
      : base(command, info)
    {
      if (command == null)
      {
        throw new ArgumentNullException("command");
      }

      Text = command.Text;
      Height = command.Height;
    }
  }
}
