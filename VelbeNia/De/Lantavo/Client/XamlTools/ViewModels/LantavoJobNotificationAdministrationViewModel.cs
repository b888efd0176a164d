/*
 * Backs the editor for notification entries about job events: failed, cancelled and printed jobs.
 * On top of the shared notification base it adds one option, IncludeJobOwner, which is loaded from
 * and saved to the entry and counts as a target when checking validity. New entries get a
 * localized subject and body built around placeholder tokens. Every property change recalculates
 * whether the Reset and Save commands are enabled.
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
  public class LantavoJobNotificationAdministrationViewModel : LantavoBaseNotificationAdministrationViewModel
  {
    public const string IncludeJobOwnerPropertyName = "IncludeJobOwner";
    private Boolean _includeJobOwner = false;

    public Boolean IncludeJobOwner
    {
      get
      {
        return _includeJobOwner;
      }
      set
      {
        if (_includeJobOwner != value)
        {
          _includeJobOwner = value;
          OnPropertyChanged (IncludeJobOwnerPropertyName);
        }
      }
    }

    // The three job flags combined below are the notification types this editor hands to the base
    // class.
    [Inject]
    public LantavoJobNotificationAdministrationViewModel (
      ILantavoListEntryController<LantavoNotificationEntry> controller,
      ILantavoSettingController settingController,
      ILantavoUserAccountingController userAccountingController,
      ILantavoFeatureManager featureManager)
      : base(
             controller,
             settingController,
             LantavoNotificationTypes.JobJobCancelled |
             LantavoNotificationTypes.JobJobPrinted |
             LantavoNotificationTypes.JobJobFailed,
             userAccountingController,
             featureManager)
    {
      PropertyChanged += This_PropertyChanged;
    }

    public override void Initialize ()
    {
      // The triggers are added before base.Initialize runs, in the order failed, cancelled,
      // printed.
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.JobJobFailed));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.JobJobCancelled));
      Triggers.Add (new LantavoCheckableValueWithDisplayName<LantavoNotificationTypes> (LantavoNotificationTypes.JobJobPrinted));
      base.Initialize();
    }

    public override void Cleanup ()
    {
      base.Cleanup();
    }

    protected override Boolean CheckDataOfViewModel()
    {
      // Valid only when the base checks pass and the entry has a target: at least one recipient,
      // or IncludeJobOwner set. With no recipients and IncludeJobOwner false the result is false,
      // whatever the base returns.
      return base.CheckDataOfViewModel() &&
        (Recipients.Length > 0 ||
        IncludeJobOwner);
    }

    protected override void CopyDataToViewModelFromItem(LantavoNotificationEntry item)
    {
      base.CopyDataToViewModelFromItem (item);

      if (item != null)
      {
        IncludeJobOwner = item.IncludeJobOwner;
      }
      else
      {
        // An absent item resets the option to false, the same as the field's initial value.
        IncludeJobOwner = false;
      }
    }

    protected override void CopyDataFromViewModelToItem(LantavoNotificationEntry item)
    {
      base.CopyDataFromViewModelToItem (item);
      item.IncludeJobOwner = IncludeJobOwner;
    }

    protected override void InitializeNewItem(LantavoNotificationEntry item)
    {
      base.InitializeNewItem(item);
      if (item != null)
      {
        // The wording comes from the current UI culture. Each placeholder token is made by
        // applying NotificationPlaceholder_Format to a placeholder name with the invariant
        // culture, so the tokens are the same in every language. The body gets the job ticket and
        // event message tokens; the subject gets job ticket, printer name and printer IP.
        CultureInfo culture = LantavoLocalization.CurrentCulture.Culture;
        item.Text = LantavoNewToolsPortable.InvariantFormat(
          culture.GetLocalizedStringForKey("Notification_JobBodyLine1_Format"),
            new Object[]
            {
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.CommonPlaceholder_JobTicket_Name),
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.NotificationPlaceholder_EventMessage_Name),
            });
        item.Subject = LantavoNewToolsPortable.InvariantFormat(
          culture.GetLocalizedStringForKey("Notification_JobSubject_Format"),
            new Object[]
            {
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.CommonPlaceholder_JobTicket_Name),
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.CommonPlaceholder_PrinterName_Name),
              String.Format(
                CultureInfo.InvariantCulture,
                LantavoCommonResource.NotificationPlaceholder_Format,
                LantavoCommonResource.CommonPlaceholder_PrinterIp_Name),
            });
        // A new entry starts with only the printed-job flag set.
        item.Notifications = LantavoNotificationTypes.JobJobPrinted;
      }
    }

    private void This_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Runs on every property change, so that ticking IncludeJobOwner, for example, updates the
        // Reset and Save command states at once.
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
