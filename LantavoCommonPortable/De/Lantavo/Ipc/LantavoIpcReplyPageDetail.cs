/*
 * Sends one page detail over IPC together with its position in the sender's list of page details.
 */
namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;
  using De.Lantavo.Common;
  using De.Lantavo.Common.Model;

  /// <summary>
  /// Description of LantavoIpcReplyPageDetail.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyPageDetail : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public LantavoPageDetail PageDetail { get; private set; }

    [DataMember]
    public int IndexWithinPageDetails { get; private set; }

    #endregion

    public LantavoIpcReplyPageDetail(LantavoPageDetail pageDetail, int indexWithinPageDetails, Guid info)
      : base(info)
    {
      // A null detail throws ArgumentNullException before the index is stored. The index itself is
      // taken unchecked, so a negative value passes through.
      PageDetail = pageDetail ?? throw new ArgumentNullException(nameof(pageDetail));
      IndexWithinPageDetails = indexWithinPageDetails;
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", PageDetail={0}, Index={1}", PageDetail, IndexWithinPageDetails);
    }
  }
}
