/*
 * Provides the editor for machine notification entries: the core passes its two title strings to
 * the shared notification editor base, and the window reports the machine event flags as its
 * notification types.
 */
using System.Windows;
using De.Lantavo.Common.Model;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views {
  public partial class LantavoMachineNotificationEntryEditorCore : LantavoBaseNotificationEntryEditorCore {
    public LantavoMachineNotificationEntryEditorCore()
      : base("Editor_MachineNotification_Title", "Machine Notification") {
      this.InitializeComponent();
    }
  }
  public sealed class LantavoMachineNotificationEntryEditorWindow : LantavoEntryEditorWindow<LantavoNotificationEntry, LantavoMachineNotificationEntryEditorCore> {
    public LantavoMachineNotificationEntryEditorWindow() { }
    /// <summary>
    /// The thirteen machine flags are joined with bitwise OR into one combined value. They cover
    /// online and offline, error, warning and info, user login, firmware update, the started,
    /// stopped, paused and resumed states, and low ink and low media. A machine flag left out of
    /// this list is not part of the returned set.
    /// </summary>
    protected override LantavoNotificationTypes NotificationTypes() {
      return LantavoNotificationTypes.MachineOnline | LantavoNotificationTypes.MachineOffline | LantavoNotificationTypes.MachineError |
             LantavoNotificationTypes.MachineUserLogin | LantavoNotificationTypes.MachineWarning | LantavoNotificationTypes.MachineUpdateFirmware |
             LantavoNotificationTypes.MachineStarted | LantavoNotificationTypes.MachineStopped | LantavoNotificationTypes.MachinePaused |
             LantavoNotificationTypes.MachineResumed | LantavoNotificationTypes.MachineInkLow | LantavoNotificationTypes.MachineMediaLow |
             LantavoNotificationTypes.MachineInfo;
    }
  }
}
