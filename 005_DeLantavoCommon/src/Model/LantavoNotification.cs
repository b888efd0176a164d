using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The events a notification entry reports, combined as flags: job events, machine events
    /// (rulers, printer status, the managing application) and metered events.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoNotification : long
    {
        [EnumMember] None = 0,
        [EnumMember] JobCompletedLocallyById = 1L << 0,
        [EnumMember] AttentionJobsLocallyById = 1L << 1,
        [EnumMember] AttentionJobsOnServerById = 1L << 2,
        [EnumMember] RulerLeftById = 1L << 3,
        [EnumMember] RulerLeftByName = 1L << 4,
        [EnumMember] RulerReachedById = 1L << 5,
        [EnumMember] RulerReachedByName = 1L << 6,
        [EnumMember] LocalPrinterHttpStatusById = 1L << 7,
        [EnumMember] PrinterHttpStatusByName = 1L << 8,
        [EnumMember] PrinterJobStatusByName = 1L << 9,
        [EnumMember] PrinterJobStatusByDriverName = 1L << 10,
        [EnumMember] ManageAppNotStartedById = 1L << 11,
        [EnumMember] ManageAppStartedById = 1L << 12,
        [EnumMember] ManageAppClosedById = 1L << 13,
        [EnumMember] LargeOrderUpload = 1L << 14,
        [EnumMember] DailyJobCount = 1L << 15,
    }
}
