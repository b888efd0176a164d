/*
 * Provides the editor for metered notification entries: the core passes its two title strings to
 * the shared notification editor base, and the window reports the weekly and monthly metering
 * reports as its notification types.
 */
using System.Windows;
using De.Lantavo.Common.Model;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views {
  public partial class LantavoMeteredNotificationEntryEditorCore : LantavoBaseNotificationEntryEditorCore {
    public LantavoMeteredNotificationEntryEditorCore()
      : base("Editor_MeteredNotification_Title", "Metered Notification") {
      this.InitializeComponent();
    }
  }
  public sealed class LantavoMeteredNotificationEntryEditorWindow : LantavoEntryEditorWindow<LantavoNotificationEntry, LantavoMeteredNotificationEntryEditorCore> {
    public LantavoMeteredNotificationEntryEditorWindow() { }
    /// <summary>
    /// Both report flags are joined with bitwise OR, so the returned value holds the weekly and the
    /// monthly report at once.
    /// </summary>
    protected override LantavoNotificationTypes NotificationTypes() {
      return LantavoNotificationTypes.WeeklyMeteringReport | LantavoNotificationTypes.MonthlyMeteringReport;
    }
  }
}
