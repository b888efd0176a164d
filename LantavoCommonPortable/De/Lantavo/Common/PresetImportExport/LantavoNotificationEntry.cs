/*
 * Three notification entry kinds derive from the model's entry type without adding members, so
 * only their type tells them apart.
 */
namespace De.Lantavo.Common.PresetImportExport
{
    public class LantavoMachineNotificationEntry : Model.LantavoNotificationEntry
    {
    }

    public class LantavoJobNotificationEntry : Model.LantavoNotificationEntry
    {
    }

    public class LantavoMeteredNotificationEntry : Model.LantavoNotificationEntry
    {
    }
}
