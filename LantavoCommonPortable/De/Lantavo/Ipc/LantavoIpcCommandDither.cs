/*
 * Carries a dither request over the IPC channel. The constructor copies the output file, print
 * object, ICC container and file format setting from a dither command parameter, and the data
 * contract attributes let these values travel with the message.
 */
namespace De.Lantavo.Ipc
{
  using global::System;
  using global::System.Runtime.Serialization;
  using Lantavo.Common;
  using Lantavo.Common.Model;
  using Lantavo.GraphicsEngine;

  [DataContract]
  public class LantavoIpcCommandDither : LantavoIpcCommandBase
  {
    #region Properties

    /// <summary>
    /// Output file name.
    /// </summary>
    [DataMember]
    public string OutputFile { get; protected set; }
    
    /// <summary>
    /// Gets the print object.
    /// </summary>
    [DataMember]
    public LantavoPrintObject PrintObject { get; private set; }

    /// <summary>
    /// Icc container
    /// </summary>
    [DataMember]
    public LantavoIccContainer IccContainer { get; private set; }
    
    /// <summary>
    /// File format setting.
    /// </summary>
    [DataMember]
    public LantavoFileFormatSetting FileFormatSetting { get; private set; }

    #endregion

    #region ctor

    public LantavoIpcCommandDither(LantavoGffCommandParameterDither command, Guid info)
      : base(info)
    {
      // A null command is rejected before any property is assigned, so no half-filled dither
      // message is ever built.
      if (command == null)
      {
        throw new ArgumentNullException(nameof(command));
      }

      PrintObject = command.PrintObject;
      OutputFile = command.OutputFile;
      IccContainer = command.IccContainer;
      FileFormatSetting = command.FileFormatSetting;
    }

    #endregion
  }
}
