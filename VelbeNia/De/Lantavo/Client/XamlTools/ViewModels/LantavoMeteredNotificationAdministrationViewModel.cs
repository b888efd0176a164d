using System;
using System.ComponentModel;
using Ninject;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  /// <summary>
  /// Notification editor for the metering reports: a mail sent weekly or monthly.
  /// </summary>
  [LantavoFeaturePart(new[] { "PresetAdmin", "PresetSetup" })]
  public class LantavoMeteredNotificationAdministrationViewModel : LantavoBaseNotificationAdministrationViewModel
  {
    // The flags passed to the base are the report events the metered editor window offers.
    [Inject]
    public LantavoMeteredNotificationAdministrationViewModel (
      ILantavoListEntryController<LantavoNotificationEntry> controller,
      ILantavoSettingController settingController,
      ILantavoUserAccountingController userAccountingController,
      ILantavoFeatureManager featureManager)
      : base(
             controller,
             settingController,
             LantavoNotificationTypes.WeeklyMeteringReport |
             LantavoNotificationTypes.MonthlyMeteringReport,
             userAccountingController,
             featureManager)
    {
      PropertyChanged += This_PropertyChanged;
    }

    // The weekly trigger comes first, the monthly one second; the editor core binds them in this
    // order.
    public override void Initialize ()
    {
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.WeeklyMeteringReport));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MonthlyMeteringReport));

      // Trigger check changes don't come through this view model's PropertyChanged.
      foreach (LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> trigger in Triggers)
      {
        trigger.PropertyChanged += This_PropertyChanged;
      }

      base.Initialize ();
    }

    public override void Cleanup ()
    {
      foreach (LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> trigger in Triggers)
      {
        trigger.PropertyChanged -= This_PropertyChanged;
      }
      PropertyChanged -= This_PropertyChanged;
      base.Cleanup();
    }

    protected override Boolean CheckDataOfViewModel()
    {
      // A report has no job owner to go to, so at least one recipient is required.
      return base.CheckDataOfViewModel() && Recipients.Length > 0;
    }

    // A new entry starts as the monthly report.
    protected override void InitializeNewItem(LantavoNotificationEntry item)
    {
      base.InitializeNewItem(item);
      if (item != null)
      {
        item.Notifications = LantavoNotificationTypes.MonthlyMeteringReport;
      }
    }

    // Any property or trigger change recomputes whether Reset and Save are enabled.
    private void This_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      try
      {
        CalculateResetEditorItemCommandEnabled();
        CalculateSaveEditorItemCommandEnabled();
      }
      catch (Exception exc)
      {
        LantavoTracer.TraceException(exc);
      }
    }
  }
}
