using System;
using System.Runtime.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Scanner;

namespace De.Lantavo.Ipc
{
  /// <summary>
  /// Description of LantavoIpcCommandScan.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandScan : LantavoIpcCommandBase
  {
    #region Properties

    /// <summary>
    /// Scan request that the worker runs and writes to OutputFileName.
    /// </summary>
    [DataMember]
    public LantavoScanRequest ScanParameter { get; private set; }

    [DataMember]
    public LantavoScannerInfo ScannerInfo { get; private set; }

    [DataMember]
    public string OutputFileName { get; private set; }

    [DataMember]
    public bool IsMainScan { get; private set; }

    [DataMember]
    public bool IsFollowUpScan { get; private set; }

    #endregion

    /// <summary>
    /// Create immutable LantavoIpcCommandScan object
    /// </summary>
    /// <param name="scanParameter">Scan parameter.</param>
    /// <param name="scannerInfo">ScannerInfo.</param>
    /// <param name="outputFileName">Destination file name.</param>
    /// <param name="info">Unique identifier for the current command.</param>
    /// <param name="isMainScan">False if it is a follow up scan for cutting marks search.</param>
    /// <param name="isFollowUpScan">Is follow up scan for beautification.</param>
    public LantavoIpcCommandScan(LantavoScanRequest scanParameter, LantavoScannerInfo scannerInfo, string outputFileName, Guid info, bool isMainScan, bool isFollowUpScan)
    : base(info)
    {
      ScanParameter = scanParameter;
      // The scanner info is cloned, so later changes by the caller do not reach the message; a
      // null scannerInfo fails inside the clone call rather than with an ArgumentNullException.
      ScannerInfo = scannerInfo.DeepCloneByXml();
      OutputFileName = outputFileName;
      IsMainScan = isMainScan;
      IsFollowUpScan = isFollowUpScan;
    }

    /// <summary>
    /// Same fields as the other constructor, taken from a scan parameter object; the scanner info
    /// is cloned here too.
    /// </summary>
    public LantavoIpcCommandScan(LantavoGffCommandParameterScan command, Guid info)
    : base(info)
    {
      if (command == null)
      {
        throw new ArgumentNullException("command");
      }

      ScanParameter = command.ScanParameter;
      ScannerInfo = command.ScannerInfo.DeepCloneByXml();
      OutputFileName = command.OutputFileName;
      IsMainScan = command.IsMainScan;
      IsFollowUpScan = command.IsFollowUpScan;
    }

    /// <summary>
    /// Only the request and the output file are traced, not the scanner info or the scan flags.
    /// </summary>
    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", ScanParameter={0}, OutputFileName={1}", ScanParameter, OutputFileName);
    }
  }
}
