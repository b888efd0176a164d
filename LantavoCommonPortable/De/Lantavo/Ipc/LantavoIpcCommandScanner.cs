/*
 * Carries a scanner command, scanner info and an optional extra job parameter over IPC. Both
 * constructors store the result of DeepCloneByXml rather than the passed scanner info itself, so
 * the message does not hold the caller's object. ToString lists all three values for tracing.
 */
using System;
using System.Runtime.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Ipc
{
  /// <summary>
  /// Description of LantavoIpcCommandScanner.
  /// </summary>
  [DataContract]
  public class LantavoIpcCommandScanner : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public LantavoScannerCommand ScannerCommand { get; private set; }

    [DataMember]
    public LantavoScannerInfo ScannerInfo { get; private set; }

    [DataMember]
    public string AdditionalJobParameter { get; private set; }

    #endregion

    public LantavoIpcCommandScanner(LantavoScannerCommand scannerCommand, LantavoScannerInfo scannerInfo, Guid info, string additionalJobParameter)
    : base(info)
    {
      // Unlike the parameter-based constructor below, this one does no null check before cloning.
      ScannerInfo = scannerInfo.DeepCloneByXml();
      ScannerCommand = scannerCommand;
      AdditionalJobParameter = additionalJobParameter;
    }

    public LantavoIpcCommandScanner(LantavoGffCommandParameterScanner command, Guid info)
    : base(info)
    {
      // The argument is checked before command.ScannerInfo is read, so a null command fails with
      // ArgumentNullException.
      if (command == null)
      {
        throw new ArgumentNullException("command");
      }

      ScannerInfo = command.ScannerInfo.DeepCloneByXml();
      ScannerCommand = command.ScannerCommand;
      AdditionalJobParameter = command.AdditionalJobParameter;
    }

    public override string ToString()
    {
      // A null additional parameter is shown as "<n.a.>", so the trace text always names the
      // field.
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", Command={0}, ScannerInfo={1}, AdditionalJobParameter={2}", ScannerCommand, ScannerInfo, AdditionalJobParameter ?? "<n.a.>");
    }
  }
}
