/*
 * Simple message payloads passed between view models, each holding values fixed by its constructor
 * behind private setters.
 */
namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    using System;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Carries only the object whose selected items are being requested.
    /// </summary>
    public class LantavoRequestingSelectedItemsMessageObject
    {
        public object Target { get; private set; }

        public LantavoRequestingSelectedItemsMessageObject(object target)
        {
            Target = target;
        }
    }

    /// <summary>
    /// Pairs a list entry type with a preset action and optional notification types.
    /// </summary>
    public class LantavoPresetAdministrationMessageObject
    {
        public Type ListEntryType { get; private set; }

        public LantavoNotificationTypes NotificationTypes { get; private set; }

        public LantavoPresetAdministrationAction PresetAdministrationAction { get; private set; }

        public LantavoPresetAdministrationMessageObject(Type listEntryType, LantavoPresetAdministrationAction presetAdministrationAction)
        {
            ListEntryType = listEntryType;
            // When no notification types are supplied, this overload sets Empty.
            NotificationTypes = LantavoNotificationTypes.Empty;
            PresetAdministrationAction = presetAdministrationAction;
        }

        public LantavoPresetAdministrationMessageObject(Type listEntryType, LantavoNotificationTypes notificationTypes, LantavoPresetAdministrationAction presetAdministrationAction)
        {
            ListEntryType = listEntryType;
            NotificationTypes = notificationTypes;
            PresetAdministrationAction = presetAdministrationAction;
        }
    }
}
