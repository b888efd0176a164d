using System.Windows.Input;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Editor core of notification entries (job, machine, metered); the window that holds it says
    /// which notification triggers it offers. A placeholder goes into the message text (edtBody) or
    /// the subject (edtSubject), whichever had the keyboard focus last.
    /// </summary>
    public abstract class LantavoBaseNotificationEntryEditorCore : LantavoEntryEditorCore<LantavoNotificationEntry>
    {
        protected LantavoBaseNotificationEntryEditorCore(string titleLocalizationKey, string name)
            : base(titleLocalizationKey, name, CreateDataGridFieldLayout(null))
        {
            AddHandler(Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(This_GotKeyboardFocus));
        }

        /// <summary>The notification triggers this editor offers.</summary>
        public LantavoNotificationTypes AvailableNotificationTypes { get; set; }

        private void This_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(DataContext is LantavoBaseNotificationAdministrationViewModel viewModel))
                return;
            if (ReferenceEquals(e.NewFocus, FindName("edtBody")))
                viewModel.LastFocusedWasMessageText = true;
            else if (ReferenceEquals(e.NewFocus, FindName("edtSubject")))
                viewModel.LastFocusedWasMessageText = false;
        }
    }
}
