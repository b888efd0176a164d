namespace De.Lantavo.Ipc
{
  using global::System;
  using global::System.Runtime.Serialization;
  using Lantavo.Common;
  using Lantavo.Common.Model;
  using Lantavo.GraphicsEngine;

  /// <summary>
  /// IPC interface for Multipage PostScript separation.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandGffCallMultipagePs : LantavoIpcCommandBase
  {
    #region Properties

    /// <summary>
    /// The print object (See <see cref="LantavoPrintObject"/>).
    /// </summary>
    [DataMember]
    public LantavoPrintObject PrintObject { get; private set; }

    /// <summary>
    /// Get the icc settings
    /// </summary>
    [DataMember]
    public LantavoIccContainer IccSetting { get; private set; }
    
    /// <summary>
    /// File format settings
    /// </summary>
    [DataMember]
    public LantavoFileFormatSetting FileFormatSetting { get; private set; }

    #endregion

    /// <summary>
    /// Copies the print object, ICC settings and file format from the separation parameter; a null
    /// parameter throws before any field is set.
    /// </summary>
    public LantavoIpcCommandGffCallMultipagePs(LantavoGffCommandParameterMultipagePsSeparation command, Guid info)
      : base(info)
    {
      if (command == null)
      {
        throw new ArgumentNullException(nameof(command));
      }

      PrintObject = command.PrintObject;
      IccSetting = command.IccSetting;
      FileFormatSetting = command.FileFormatSetting;
    }

    /// <summary>
    /// Adds nothing to the base text, so the print object does not show up in traces.
    /// </summary>
    public override string ToString()
    {
      return base.ToString();
    }
  }
}
