/*
 * Provides the editor for job notification entries: the core hands its two title strings to the
 * shared notification editor base, and the window reports job start, job complete and job error as
 * its notification types.
 */
using System.Windows;
using De.Lantavo.Common.Model;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views {
  public partial class LantavoJobNotificationEntryEditorCore : LantavoBaseNotificationEntryEditorCore {
    public LantavoJobNotificationEntryEditorCore()
      : base("Editor_JobNotification_Title", "Job Notification") {
      this.InitializeComponent();
    }
  }
  public sealed class LantavoJobNotificationEntryEditorWindow : LantavoEntryEditorWindow<LantavoNotificationEntry, LantavoJobNotificationEntryEditorCore> {
    public LantavoJobNotificationEntryEditorWindow() { }
    /// <summary>
    /// The three flags are joined with bitwise OR into one value, so every job type is set at once.
    /// </summary>
    protected override LantavoNotificationTypes NotificationTypes() {
      return LantavoNotificationTypes.JobStart | LantavoNotificationTypes.JobComplete | LantavoNotificationTypes.JobError;
    }
  }
}
