/*
 * Carries a scanner status object over IPC. The constructor refuses null with
 * ArgumentNullException, so a reply built through it always has a status for ToString to print.
 */
using System;
using System.Runtime.Serialization;
using De.Lantavo.Common;

namespace De.Lantavo.Ipc
{
  /// <summary>
  /// Description of LantavoIpcReplyScannerStatus.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyScannerStatus : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public LantavoScannerStatus ScannerStatus { get; private set; }

    #endregion

    public LantavoIpcReplyScannerStatus(LantavoScannerStatus scannerStatus, System.Guid info)
    : base(info)
    {
      ScannerStatus = scannerStatus ?? throw new ArgumentNullException(nameof(scannerStatus));
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", ScannerStatus={0}", ScannerStatus);
    }
  }
}
