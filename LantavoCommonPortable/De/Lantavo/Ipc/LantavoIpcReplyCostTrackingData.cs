/*
 * Returns cost tracking data for one print object over IPC, identified by the numeric print object
 * id.
 */
namespace De.Lantavo.Ipc
{
  using System;
  using System.Runtime.Serialization;
  using De.Lantavo.Common;
  using De.Lantavo.Common.Model;

  /// <summary>
  /// Description of LantavoIpcReplyCostTrackingData.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyCostTrackingData : LantavoIpcCommandBase
  {
    #region Properties

    [DataMember]
    public long PrintObjectId { get; private set; }

    [DataMember]
    public LantavoCostTrackingData CostTrackingData { get; private set; }

    #endregion

    public LantavoIpcReplyCostTrackingData(LantavoCostTrackingData costTrackingData, long printObjectId, Guid info)
      : base(info)
    {
      PrintObjectId = printObjectId;
      // Null data throws ArgumentNullException after PrintObjectId is already set. Because the
      // exception aborts construction, no partly built reply reaches the caller.
      CostTrackingData = costTrackingData ?? throw new ArgumentNullException(nameof(costTrackingData));
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", PrintObjectId={0}, CostTrackingData={1}", PrintObjectId, CostTrackingData);
    }
  }
}
