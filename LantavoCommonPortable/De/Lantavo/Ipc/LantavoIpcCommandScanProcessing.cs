namespace De.Lantavo.Ipc
{
  using global::System;
  using global::System.Runtime.Serialization;
  using Lantavo.Common;
  using Lantavo.Common.Model;
  using Lantavo.GraphicsEngine;

  /// <summary>
  /// Description of LantavoIpcCommandScanProcessing.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandScanProcessing : LantavoIpcCommandBase
  {
    #region Properties

    /// <summary>
    /// Input file name.
    /// </summary>
    [DataMember]
    public string InputFile { get; protected set; }

    /// <summary>
    /// Output file name.
    /// </summary>
    [DataMember]
    public string OutputFile { get; protected set; }

    /// <summary>
    /// Destination file name for the icc profile extracted from the scan.
    /// (Feature "Extract Scanner Profile")
    /// </summary>
    [DataMember]
    public string ExtractedIccProfileFileName { get; protected set; }

    /// <summary>
    /// Gets job file.
    /// </summary>
    [DataMember]
    public LantavoJobFile JobFile { get; private set; }

    /// <summary>
    /// Get settings for the scan stamp.
    /// </summary>
    [DataMember]
    public LantavoStampSetting StampSetting { get; private set; }

    /// <summary>
    /// True to add demobanner.
    /// </summary>
    [DataMember]
    public bool DoDemoStamp { get; private set; }

    /// <summary>
    /// True for an append operation.
    /// </summary>
    [DataMember]
    public bool DoAppend { get; private set; }

    /// <summary>
    /// Gets the information about the additional border
    /// </summary>
    [DataMember]
    public LantavoMillimeterBorder AdditionalBorder { get; private set; }

    #endregion

    /// <summary>
    /// Copies every processing field from the parameter object; the rest of the processing settings
    /// travel only inside JobFile and StampSetting.
    /// </summary>
    public LantavoIpcCommandScanProcessing(LantavoGffCommandParameterScanProcessing command, Guid info)
      : base(info)
    {
      if (command == null)
      {
        throw new ArgumentNullException("command");
      }

      InputFile = command.InputFile;
      JobFile = command.JobFile;
      OutputFile = command.OutputFile;
      ExtractedIccProfileFileName = command.ExtractedIccProfileFileName;
      StampSetting = command.StampSetting;
      DoDemoStamp = command.DoDemoStamp;
      DoAppend = command.DoAppend;

      // The additional border is copied as is, so a null border stays null on the worker side.
      AdditionalBorder = command.AdditionalBorder;
    }
  }
}
