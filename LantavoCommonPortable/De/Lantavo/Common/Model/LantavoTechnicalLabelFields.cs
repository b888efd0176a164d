namespace De.Lantavo.Common.Model
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// The fields a technical label shows. The graphics engine and the preset view name some
  /// fields differently; both names stand for the same flag.
  /// </summary>
  [Flags]
  [DataContract]
  public enum LantavoTechnicalLabelFields
  {
    [EnumMember] None = 0,
    [EnumMember] Time = 1 << 0,
    [EnumMember] Program = 1 << 1,
    [EnumMember] ProgramVersion = 1 << 2,
    [EnumMember] SourceResolution = 1 << 3,
    [EnumMember] OutputResolution = 1 << 4,
    [EnumMember] Scanner = 1 << 5,
    [EnumMember] Printer = 1 << 6,
    [EnumMember] Filter = 1 << 7,
    [EnumMember] ColorManagement = 1 << 8,
    [EnumMember] Scale = 1 << 9,
    [EnumMember] Workstation = 1 << 10,
    [EnumMember] JobId = 1 << 11,
    [EnumMember] JobOwner = 1 << 12,
    [EnumMember] JobTitle = 1 << 13,
    [EnumMember] FileSpecificPreset = 1 << 14,
    [EnumMember] Accounting = 1 << 15,
    [EnumMember] PageSetCopyNumber = 1 << 16,
    [EnumMember] FileName = 1 << 17,

    DateTime = Time,
    ProgramName = Program,
    SourceDpi = SourceResolution,
    OutputDpi = OutputResolution,
    JobNumber = JobId
  }
}
