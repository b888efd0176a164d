/*
 * Carries a file path and a page index over IPC. ToString labels the path as FilePath in the trace
 * text.
 */
using System;
using System.Runtime.Serialization;
using De.Lantavo.Common;

namespace De.Lantavo.Ipc
{
  [DataContract]
  public class LantavoIpcReplyMultipagePs : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public string PageFilePath { get; private set; }

    [DataMember]
    public int PageIndex { get; private set; }

    #endregion

    /// <summary>
    /// Neither value is checked, so a null path or a negative index is stored as given.
    /// </summary>
    public LantavoIpcReplyMultipagePs(string pageFilePath, int pageIndex, Guid info)
      : base(info)
    {
      PageFilePath = pageFilePath;
      PageIndex = pageIndex;
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", FilePath={0}, PageIndex={1}", PageFilePath, PageIndex);
    }
  }
}
