/*
 * Extends the finished reply with printer return information. The success flag and log file go to
 * the base constructor, and the return info is stored as given, null included.
 */
namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;

  using Lantavo.Common;
  using Lantavo.Common.Model;

  /// <summary>
  /// Description of LantavoIpcReplyPrintFinished.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyPrintFinished : LantavoIpcReplyCommandFinished
  {
    #region Properties

    [DataMember]
    public LantavoPrinterReturnInfo PrinterReturnInfo { get; private set; }

    #endregion

    public LantavoIpcReplyPrintFinished(LantavoPrinterReturnInfo returnInfo, bool success, string logFile, Guid info)
      : base(success, logFile, info)
    {
      PrinterReturnInfo = returnInfo;
    }
  }
}
