/*
 * Kinds of metered notification, with Unknown as the 0 default.
 */
namespace De.Lantavo.Client.Common
{
    public enum LantavoMeteredNotificationType
    {
        Unknown,
        MaintenanceReport,
        MonthlyReport,
        WeeklyReport
    }
}
