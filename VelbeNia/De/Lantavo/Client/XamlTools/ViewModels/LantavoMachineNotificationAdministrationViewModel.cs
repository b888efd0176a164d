/*
 * Backs the editor for notification entries about machine events such as ink, paper, battery,
 * media roll and cleaner cartridge states. Unlike the job editor, it marks a test command as
 * available and watches each trigger checkbox as well as its own properties; both routes
 * recalculate the Reset, Save and Test command states. An entry is valid only with at least one
 * recipient. New entries get a three-line localized body and a subject built around placeholder
 * tokens.
 */
using System;
using System.ComponentModel;
using Ninject;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewHelpers;
using System.Globalization;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  [LantavoFeaturePart(new[] { "PresetAdmin", "PresetSetup" })]
  public class LantavoMachineNotificationAdministrationViewModel : LantavoBaseNotificationAdministrationViewModel
  {
    // The nine machine flags combined below are the notification types this editor hands to the
    // base class.
    [Inject]
    public LantavoMachineNotificationAdministrationViewModel (
      ILantavoListEntryController<LantavoNotificationEntry> controller,
      ILantavoSettingController settingController,
      ILantavoUserAccountingController userAccountingController,
      ILantavoFeatureManager featureManager)
      : base(
             controller,
             settingController,
             LantavoNotificationTypes.MachineInk |
             LantavoNotificationTypes.MachinePaper |
             LantavoNotificationTypes.MachineBatteryVoltageLow |
             LantavoNotificationTypes.MachineMediaRoll1Cut |
             LantavoNotificationTypes.MachineMediaRoll2Cut |
             LantavoNotificationTypes.MachineMediaRoll1Finished |
             LantavoNotificationTypes.MachineMediaRoll2Finished |
             LantavoNotificationTypes.MachineDevice |
             LantavoNotificationTypes.MachineCleanerCartridge,
             userAccountingController,
             featureManager)
    {
      // Marks the test command as available for this editor; the job notification editor does not
      // set this.
      TestEditorItemAvailable = true;
      PropertyChanged += This_PropertyChanged;
    }

    public override void Initialize ()
    {
      // Nine triggers are added, in an order that differs from the flags in the constructor
      // (cleaner cartridge comes fourth).
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachineInk));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachinePaper));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachineBatteryVoltageLow));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachineCleanerCartridge));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachineMediaRoll1Cut));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachineMediaRoll2Cut));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachineMediaRoll1Finished));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachineMediaRoll2Finished));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.MachineDevice));

      // Handlers are attached only after every trigger is in the list and before base.Initialize;
      // Cleanup detaches them by walking the same list, so a trigger must still be in Triggers
      // then to be released.
      foreach (LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> trigger in Triggers)
      {
        trigger.PropertyChanged += Trigger_PropertyChanged;
      }

      base.Initialize ();
    }

    public override void Cleanup ()
    {
      // Trigger handlers and the own-property handler are removed before the base cleanup runs.
      foreach (LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> trigger in Triggers)
      {
        trigger.PropertyChanged -= Trigger_PropertyChanged;
      }
      PropertyChanged -= This_PropertyChanged;
      base.Cleanup();
    }

    protected override Boolean CheckDataOfViewModel()
    {
      // There is no job-owner fallback here, so an entry with no recipients is invalid.
      return base.CheckDataOfViewModel() && Recipients.Length > 0;
    }

    protected override void InitializeNewItem(LantavoNotificationEntry item)
    {
      base.InitializeNewItem(item);
      if (item != null)
      {
        CultureInfo culture = LantavoLocalization.CurrentCulture.Culture;
        item.Text = LantavoNewToolsPortable.InvariantFormat(
            culture.GetLocalizedStringForKey("Notification_MachineBodyLine1_Format"),
            new Object[]
            {
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.CommonPlaceholder_PrinterSerialNumber_Name),
            }) + Environment.NewLine;
        item.Text += LantavoNewToolsPortable.InvariantFormat(
            culture.GetLocalizedStringForKey("Notification_MachineBodyLine2_Format"),
            new Object[]
            {
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.NotificationPlaceholder_EventMessage_Name),
            }) + Environment.NewLine;
        item.Text += culture.GetLocalizedStringForKey("Notification_MachineBodyLine3_Format");
        // The subject carries the printer name and printer IP tokens, built with the invariant
        // culture like the body tokens.
        item.Subject = LantavoNewToolsPortable.InvariantFormat(
            culture.GetLocalizedStringForKey("Notification_MachineSubject_Format"),
            new Object[]
            {
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.CommonPlaceholder_PrinterName_Name),
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.CommonPlaceholder_PrinterIp_Name),
            });
        // A new entry starts with only the MachineMediaRoll2Finished flag set.
        item.Notifications = LantavoNotificationTypes.MachineMediaRoll2Finished;
      }
    }

    private void This_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Besides Reset and Save, the Test command state is recalculated, matching
        // TestEditorItemAvailable set in the constructor.
        CalculateResetEditorItemCommandEnabled();
        CalculateSaveEditorItemCommandEnabled();
        CalculateTestEditorItemCommandEnabled();
      }
      catch (Exception exc)
      {
        LantavoTracer.TraceException(exc);
      }
    }

    private void Trigger_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      // A trigger raises PropertyChanged on its own object, not on this view model, so toggling
      // one needs this separate handler to refresh the same three command states.
      try
      {
        CalculateResetEditorItemCommandEnabled();
        CalculateSaveEditorItemCommandEnabled();
        CalculateTestEditorItemCommandEnabled();
      }
      catch (Exception exc)
      {
        LantavoTracer.TraceException(exc);
      }
    }
  }
}
