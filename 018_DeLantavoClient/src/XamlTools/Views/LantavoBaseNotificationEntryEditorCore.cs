using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Editor core of notification entries (job, machine, metered); the window that holds it says
    /// which notification triggers it offers.
    /// </summary>
    public abstract class LantavoBaseNotificationEntryEditorCore : LantavoEntryEditorCore<LantavoNotificationEntry>
    {
        protected LantavoBaseNotificationEntryEditorCore(string titleLocalizationKey, string name)
            : base(titleLocalizationKey, name, CreateDataGridFieldLayout(null))
        {
        }

        /// <summary>The notification triggers this editor offers.</summary>
        public LantavoNotificationTypes AvailableNotificationTypes { get; set; }
    }
}
