/*
 * Keeps a client-side view of server settings (system and static settings, domain information,
 * key-code data, the database task queue count and two placeholder lists) and sends setting
 * changes, test emails, time, network, domain and reboot requests to the server through the
 * communication context. The base list controller is given delegates for loading and saving
 * notification entries. Each local value is refreshed by its own task execution helper worker,
 * mapped to a change kind in the constructor. The workers fetch only while logged on and apply the
 * results through the dispatcher. Logging off clears KeyCodeDataValid, and Dispose removes that
 * handler again.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
  public class LantavoSettingController
    : LantavoListEntryController<LantavoNotificationEntry>
    , ILantavoSettingController
  {
    #region public LantavoSystemSetting Setting
    /// <summary>
    /// Filled by merging server data into this same instance in
    /// UpdateSystemSettingViaExecutionHelperAsync, so bindings to it stay valid across refreshes.
    /// </summary>
    public LantavoSystemSetting Setting { get; } = new LantavoSystemSetting();
    #endregion

    #region public LantavoSystemSettingStatic StaticSetting
    public LantavoSystemSettingStatic StaticSetting { get; } = new LantavoSystemSettingStatic();
    #endregion

    #region public bool KeyCodeDataValid
    /// <summary>
    /// True only after a key-code refresh that ran while logged on; a later refresh while logged
    /// off or a successful log-off sets it back to false.
    /// </summary>
    public bool KeyCodeDataValid
    {
      get => _keyCodeDataValid;
      private set
      {
        // PropertyChanged is raised only on an actual change, so repeated refreshes with the same
        // result cause no notifications.
        if (_keyCodeDataValid != value)
        {
          _keyCodeDataValid = value;
          OnPropertyChanged(KeyCodeDataValidPropertyName);
        }
      }
    }
    private bool _keyCodeDataValid;
    public const string KeyCodeDataValidPropertyName = nameof(KeyCodeDataValid);
    #endregion

    #region public LantavoDomainInformation DomainInformation
    public LantavoDomainInformation DomainInformation
    {
      get => _domainInformation;
      private set
      {
        // The comparison is by reference, so a freshly built instance with equal content still
        // raises PropertyChanged; each system-setting refresh while logged on assigns such a new
        // instance.
        if (!ReferenceEquals(value, _domainInformation))
        {
          _domainInformation = value;
          OnPropertyChanged(DomainInformationPropertyName);
        }
      }
    }
    private LantavoDomainInformation _domainInformation;
    public const string DomainInformationPropertyName = nameof(DomainInformation);
    #endregion

    #region public LantavoKeyCodeData KeyCodeData
    public LantavoKeyCodeData KeyCodeData
    {
      get => _keyCodeData;
      private set
      {
        if (!ReferenceEquals(value, _keyCodeData))
        {
          _keyCodeData = value;
          OnPropertyChanged(KeyCodeDataPropertyName);
        }
      }
    }
    /// <summary>
    /// Starts as an empty instance rather than null, so bindings and the in-place Merge in
    /// UpdateKeyCodeDataViaExecutionHelperAsync always have an object to work on.
    /// </summary>
    private LantavoKeyCodeData _keyCodeData = new LantavoKeyCodeData();
    public const string KeyCodeDataPropertyName = nameof(KeyCodeData);
    #endregion

    #region public bool RebootPending
    /// <summary>
    /// Only ever turned on here, through the OR-assignment in ServiceSetNetworkSetting.
    /// </summary>
    public bool RebootPending
    {
      get => _rebootPending;
      private set
      {
        if (value != _rebootPending)
        {
          _rebootPending = value;
          OnPropertyChanged(RebootPendingPropertyName);
        }
      }
    }
    private bool _rebootPending;
    public const string RebootPendingPropertyName = nameof(RebootPending);
    #endregion

    #region public int DatabaseTasksQueueCount
    public int DatabaseTasksQueueCount
    {
      get => _databaseTasksQueueCount;
      private set
      {
        if (value != _databaseTasksQueueCount)
        {
          _databaseTasksQueueCount = value;
          OnPropertyChanged(DatabaseTasksQueueCountPropertyName);
        }
      }
    }
    private int _databaseTasksQueueCount;
    public const string DatabaseTasksQueueCountPropertyName = nameof(DatabaseTasksQueueCount);
    #endregion

    #region public ObservableCollection<LantavoNotificationPlaceholder> NotificationPlaceholders
    public ObservableCollection<LantavoNotificationPlaceholder> NotificationPlaceholders { get; }
      = new ObservableCollection<LantavoNotificationPlaceholder>();
    #endregion

    #region public ObservableCollection<LantavoPlaceholder> StampPlaceholders
    public ObservableCollection<LantavoPlaceholder> StampPlaceholders { get; }
      = new ObservableCollection<LantavoPlaceholder>();
    #endregion

    #region public ctor
    /// <summary>
    /// The base class receives one delegate to fetch notification entries and one to add or update
    /// them on the server, plus the change kind that marks an added notification.
    /// </summary>
    public LantavoSettingController
    (
      ILantavoCommunicationContext communicationContext,
      ILantavoChangesManager changesManager,
      ILantavoConnectionController connectionController,
      ILantavoMasterSecretEncryptionProvider masterSecretEncryptProvider,
      ILantavoProviders providers
    )
    : base
    (
      communicationContext,
      changesManager,
      connectionController,
      // getListEntryFunc
      context => context.Execute(service => service.ServiceGetNotificationsAsync(), "service.ServiceGetNotificationsAsync()"),
      // updatListEntryFunc
      (context, entries) => context.Execute(service => service.ServiceAddUpdateNotificationsAsync(entries), "service.ServiceAddUpdateNotificationsAsync(entries)"),
      LantavoChanges.LISC_NotificationAdded
    )
    {
      // The connection controller is kept here as well, because the handler subscription and the
      // logged-on checks below need it.
      _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
      _masterSecretEncryptionProvider = masterSecretEncryptProvider ?? throw new ArgumentNullException(nameof(masterSecretEncryptProvider));
      // providers is only used in this constructor, to register this controller as the workflow
      // setting provider.
      if (providers is null) { throw new ArgumentNullException(nameof(providers)); }

      // This subscription is removed again in Dispose(bool).
      _connectionController.LogOffSuccessful += ConnectionController_LogOffSuccessful;

      // Each helper wraps one worker method; they are stored in fields so the same instances can
      // be mapped to change kinds below.
      _executorUpdateSystemSetting = new LantavoTaskExecutionHelper("SettingController-UpdateSystemSetting")
        .SetWorker(UpdateSystemSettingViaExecutionHelperAsync);

      _executorUpdateDatabaseTasksQueueInfo = new LantavoTaskExecutionHelper("SettingController-UpdateDatabaseTasksQueueInfo")
        .SetWorker(UpdateDatabaseTasksQueueInfoViaExecutionHelperAsync);

      _executorUpdateNotificationPlaceholders = new LantavoTaskExecutionHelper("SettingController-UpdateNotificationPlaceholders")
        .SetWorker(UpdateNotificationPlaceholdersViaExecutionHelperAsync);

      _executorUpdateStampPlaceholders = new LantavoTaskExecutionHelper("SettingController-UpdateStampPlaceholders")
        .SetWorker(UpdateStampPlaceholdersViaExecutionHelperAsync);

      _executorUpdateKeyCodeData = new LantavoTaskExecutionHelper("SettingController-UpdateKeyCodeData")
        .SetWorker(UpdateKeyCodeDataViaExecutionHelperAsync);

      // Consumers of providers then read WorkflowSetting, which forwards to
      // Setting.WorkflowSetting.
      providers.WorkflowSettingProvider = this;
      // Maps system setting, database queue and license changes to the executor that refreshes the
      // matching value; the two placeholder executors are passed separately, outside this change
      // map.
      FinalizeConstructor
      (
        doSomethingAsync: null,
        // toCheckList
        new ChangeDictionary()
        {
          { LantavoChanges.LISC_SystemSettingChanged,  _executorUpdateSystemSetting },
          { LantavoChanges.LISCX_DatabaseTasksQueueInfoChanged, _executorUpdateDatabaseTasksQueueInfo },
          { LantavoChanges.Repository_48_RechnerLizenz, _executorUpdateKeyCodeData },
        },
        _executorUpdateNotificationPlaceholders,
        _executorUpdateStampPlaceholders
      );
    }
    #endregion

    #region private void ConnectionController_LogOffSuccessful(object sender, EventArgs e)
    private void ConnectionController_LogOffSuccessful(object sender, EventArgs e)
    {
      try
      {
        // Guarded so that a failure in a PropertyChanged handler is traced and does not propagate
        // back into the connection controller's event.
        KeyCodeDataValid = false;
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }
    #endregion

    #region public static IEnumerable<T> FilterAccordingFileExclusions<T>(IEnumerable<string> fileExclusions, IEnumerable<T> sourceItems, Func<T, string> getFilePath, bool returnIsMatch)
    /// <summary>
    /// Turns wildcard patterns into anchored, case-insensitive regexes and keeps the items whose
    /// file name does or does not match any of them, depending on returnIsMatch.
    /// </summary>
    public static IEnumerable<T> FilterAccordingFileExclusions<T>
    (
      IEnumerable<string> fileExclusions,
      IEnumerable<T> sourceItems,
      Func<T, string> getFilePath,
      bool returnIsMatch
    )
    {
      // A null source gives null, not an empty sequence, so callers must check the result.
      if (sourceItems is null)
      { return null; }
      // With no patterns or no path selector nothing can match, so a match query gives an empty
      // array and an exclusion query gives the whole source.
      if (fileExclusions is null || getFilePath is null)
      {
        return returnIsMatch
          ? Array.Empty<T>()
          : sourceItems;
      }
      // Example: "*.tmp" is escaped to \*\.tmp, \* becomes .*, and uppercasing gives ^.*\.TMP$;
      // "?" becomes "." and so matches exactly one character.
      var regexes = fileExclusions.Select(x =>
        new Regex($"^{Regex.Escape(x).Replace("\\?", ".").Replace("\\*", ".*").ToUpperInvariant()}$"));
      // Only the file name is tested, uppercased to match the uppercased pattern:
      // C:\Data\report.tmp becomes REPORT.TMP and matches. Select and Where are both deferred, so
      // the regexes are built and matched only when the result is enumerated.
      return sourceItems.Where(item =>
        returnIsMatch == regexes.Any(regex =>
          regex.IsMatch(System.IO.Path.GetFileName(getFilePath(item)).ToUpperInvariant()))
      );
    }
    #endregion

    #region public static IEnumerable<T> FilterAccordingFileExclusions<T>(IEnumerable<T> sourceItems, Func<T, string> getFilePath, bool returnIsMatch, IEnumerable<Regex> regexes)
    /// <summary>
    /// Same filter for regexes the caller has already built; they must match uppercased file names,
    /// because the name is uppercased before matching.
    /// </summary>
    public static IEnumerable<T> FilterAccordingFileExclusions<T>
    (
      IEnumerable<T> sourceItems,
      Func<T, string> getFilePath,
      bool returnIsMatch,
      IEnumerable<Regex> regexes
    )
    {
      if (sourceItems is null)
      { return null; }
      if (regexes is null || getFilePath is null)
      {
        return returnIsMatch
          ? Array.Empty<T>()
          : sourceItems;
      }
      return sourceItems.Where(item =>
        returnIsMatch == regexes.Any(regex =>
          regex.IsMatch(System.IO.Path.GetFileName(getFilePath(item)).ToUpperInvariant()))
      );
    }
    #endregion

    #region public event EventHandler<LantavoEmailResultEventArgs> TestEmailSent
    /// <summary>
    /// Raised from the server callback ServiceCallbackReportTestEmailResult, not from SendTestEmail
    /// itself.
    /// </summary>
    public event EventHandler<LantavoEmailResultEventArgs> TestEmailSent;
    #endregion

    #region public void SendTestEmail(LantavoSmtpSetting setting, Guid interactionId, String recipient, String subject, String emailBody)
    /// <summary>
    /// Only sends the request; the SMTP result comes back later through
    /// ServiceCallbackReportTestEmailResult, and interactionId lets the caller match it to this
    /// request.
    /// </summary>
    public void SendTestEmail(LantavoSmtpSetting setting, Guid interactionId, String recipient, String subject, String emailBody)
    {
      if (setting is null) { throw new ArgumentNullException(nameof(setting)); }
      CommunicationContext.Execute(service => service.ServiceSendTestEmail(setting, interactionId, recipient, subject, emailBody), "service.ServiceSendTestEmail(setting, interactionId, recipient, subject, emailBody)");
    }
    #endregion

    #region public void SendTestNotificationEmail(Guid interactionId, LantavoNotificationEntry notificationEntry)
    public void SendTestNotificationEmail(Guid interactionId, LantavoNotificationEntry notificationEntry)
    {
      if (notificationEntry is null) { throw new ArgumentNullException(nameof(notificationEntry)); }
      CommunicationContext.Execute(service => service.ServiceSendTestNotificationEmail(interactionId, notificationEntry), "service.ServiceSendTestNotificationEmail(interactionId, notificationEntry)");
    }
    #endregion

    #region public void UpdateSetting(LantavoSystemSetting setting)
    /// <summary>
    /// While logged off nothing is sent and only a warning is traced, so the caller gets no sign
    /// that the update was skipped.
    /// </summary>
    public void UpdateSetting(LantavoSystemSetting setting)
    {
      if (setting is null) { throw new ArgumentNullException(nameof(setting)); }
      if (_connectionController.IsLoggedOn)
      {
        CommunicationContext.Execute(service => service.ServiceUpdateServerSetting(setting), "service.ServiceUpdateServerSetting(setting)");
      }
      else
      {
        LantavoTracer.TraceWarning($"Currently not logged on. Hence '{nameof(UpdateSetting)}' was not executed on the server.");
      }
    }
    #endregion

    #region public Task<bool> UpdateCardReaderSettingAsync(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode)
    /// <summary>
    /// Returns the server's result task, or a completed false when logged off or when preparing or
    /// issuing the call throws.
    /// </summary>
    public Task<bool> UpdateCardReaderSettingAsync(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode)
    {
      if (setting == null) { throw new ArgumentNullException(nameof(setting)); }
      if (_connectionController.IsLoggedOn)
      {
        try
        {
          // The password is encrypted on the caller's object before it is sent.
          setting.SetEncryptedPassword(_masterSecretEncryptionProvider);
          var result = CommunicationContext.Execute(service =>
            service.ServiceUpdateCardReaderSettingAsync(setting, mergeMode), "service.ServiceUpdateCardReaderSettingAsync(setting, mergeMode)");
          // The card keys are cleared on the caller's own object as soon as the call has been
          // issued, so the caller cannot read them from setting afterwards.
          setting.CardKeyA = null;
          setting.CardKeyB = null;
          return result;
        }
        catch (Exception ex)
        {
          LantavoTracer.TraceException(ex);
          return Task.FromResult(false);
        }
      }
      else
      {
        LantavoTracer.TraceWarning($"Currently not logged on. Hence '{nameof(UpdateCardReaderSettingAsync)}' was not executed on the server.");
      }
      return Task.FromResult(false);
    }
    #endregion

    #region public void ServiceCallbackReportTestEmailResult(Guid interactionId, Int32 smtpResult)
    /// <summary>
    /// Server callback for SendTestEmail; it forwards the id and the SMTP result code to
    /// TestEmailSent subscribers.
    /// </summary>
    public void ServiceCallbackReportTestEmailResult(Guid interactionId, Int32 smtpResult)
    {
      OnTestEmailSent(interactionId, smtpResult);
    }
    #endregion

    #region public LantavoTimeSetting RetrieveCurrentTimeSetting()
    public LantavoTimeSetting RetrieveCurrentTimeSetting()
    {
      // Returns null when logged off, so callers must handle a missing result.
      if (_connectionController.IsLoggedOn)
      {
        return CommunicationContext.Execute(service => service.ServiceGetCurrentTimeSetting(), "service.ServiceGetCurrentTimeSetting()");
      }

      LantavoTracer.TraceWarning($"Currently not logged on. Hence '{nameof(RetrieveCurrentTimeSetting)}' was not executed on the server.");
      return null;
    }
    #endregion

    #region public void SetServerTime(DateTime time, String timeZoneId)
    public void SetServerTime(DateTime time, String timeZoneId)
    {
      CommunicationContext.Execute(service => service.ServiceSetServerTime(time, timeZoneId), "service.ServiceSetServerTime(time, timeZoneId)");
    }
    #endregion

    #region public LantavoNetworkSetting RetrieveCurrentNetworkSetting()
    public LantavoNetworkSetting RetrieveCurrentNetworkSetting()
    {
      // As with the time setting, null means no request was made because the client was logged
      // off.
      if (_connectionController.IsLoggedOn)
      {
        return CommunicationContext.Execute(service => service.ServiceGetCurrentNetworkSetting(), "service.ServiceGetCurrentNetworkSetting()");
      }

      LantavoTracer.TraceWarning($"Currently not logged on. Hence '{nameof(RetrieveCurrentNetworkSetting)}' was not executed on the server.");
      return null;
    }
    #endregion

    #region public void ServiceSetNetworkSetting(LantavoNetworkSetting setting)
    public void ServiceSetNetworkSetting(LantavoNetworkSetting setting)
    {
      if (setting == null) { throw new ArgumentNullException(nameof(setting)); }
      // The OR-assignment keeps RebootPending set: if a first call returns RebootRequired and a
      // second returns anything else, it stays true.
      CommunicationContext.Execute(service =>
        RebootPending |= service.ServiceSetNetworkSetting(setting) == LantavoSystemSettingResult.RebootRequired, "service.ServiceSetNetworkSetting(setting)");
    }
    #endregion

    #region public void ServiceDoReboot(bool doCleanQueue)
    public void ServiceDoReboot(bool doCleanQueue)
    {
      CommunicationContext.Execute(service => service.ServiceDoReboot(doCleanQueue), "service.ServiceDoReboot(doCleanQueue)");
    }
    #endregion

    #region JoinDomainOrWorkgroup(String domainOrWorkgroupName, LantavoSecureUserSetting secureUserSetting)
    /// <returns>true if reboot is required</returns>
    public Boolean JoinDomainOrWorkgroup(String domainOrWorkgroupName, LantavoSecureUserSetting secureUserSetting)
    {
      // Both arguments are required; the password in secureUserSetting is encrypted in place
      // before sending, so the caller's object is changed.
      if (domainOrWorkgroupName is null) { throw new ArgumentNullException(nameof(domainOrWorkgroupName)); }
      if (secureUserSetting is null) { throw new ArgumentNullException(nameof(secureUserSetting)); }

      secureUserSetting.EncryptPassword(_masterSecretEncryptionProvider);
      return CommunicationContext.Execute(service =>
        service.ServiceJoinDomainOrWorkgroup(domainOrWorkgroupName, secureUserSetting), "service.ServiceJoinDomainOrWorkgroup(domainOrWorkgroupName, secureUserSetting)");
    }
    #endregion

    #region UnjoinDomainOrWorkgroup(LantavoSecureUserSetting secureUserSetting)
    /// <returns>true if reboot is required</returns>
    public Boolean UnjoinDomainOrWorkgroup(LantavoSecureUserSetting secureUserSetting)
    {
      if (secureUserSetting is null) { throw new ArgumentNullException(nameof(secureUserSetting)); }

      // Same in-place password encryption as for joining; the result is the server's
      // reboot-required flag.
      secureUserSetting.EncryptPassword(_masterSecretEncryptionProvider);
      return CommunicationContext.Execute(service =>
        service.ServiceUnjoinDomainOrWorkgroup(secureUserSetting), "service.ServiceUnjoinDomainOrWorkgroup(secureUserSetting)");
    }
    #endregion

    #region public void SetKeyCode(String keyCode)
    public void SetKeyCode(String keyCode)
    {
      try
      {
        // Only a FaultException is caught and traced; any other exception from Execute reaches the
        // caller.
        CommunicationContext.Execute(service => service.ServiceSetKeyCode(keyCode), "service.ServiceSetKeyCode(keyCode)");
      }
      catch (FaultException ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex, "keycode could not be set successfully.");
      }
    }

    #endregion

    #region public LantavoWorkflowSetting WorkflowSetting
    public LantavoWorkflowSetting WorkflowSetting => Setting.WorkflowSetting;
    #endregion

    #region GetCardReaderSetting()
    /// <summary>
    /// The base version yields null, so the card-reader merge in
    /// UpdateSystemSettingViaExecutionHelperAsync is skipped unless a derived class supplies a
    /// setting.
    /// </summary>
    protected virtual async Task<LantavoCardReaderSetting> GetCardReaderSetting() => await Task.FromResult<LantavoCardReaderSetting>(null);
    #endregion

    #region private void OnTestEmailSent(Guid id, Int32 smtpResult)
    private void OnTestEmailSent(Guid id, Int32 smtpResult)
    {
      TestEmailSent.Raise(this, new LantavoEmailResultEventArgs(id, smtpResult));
    }
    #endregion

    #region private async Task UpdateSystemSettingViaExecutionHelperAsync()
    /// <summary>
    /// The logged-on state is read once, so the three server reads below all follow the same
    /// decision even if the connection changes meanwhile.
    /// </summary>
    private async Task UpdateSystemSettingViaExecutionHelperAsync()
    {
      var getLatest = ConnectionController.IsLoggedOn;

      var latestSystemSetting = getLatest
        ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetServerSetting(), "service.ServiceGetServerSetting()")
          .ConfigureAwait(false)
        : null;

      // A card-reader setting from the overridable source is merged into the fetched server
      // setting before that setting is applied to Setting.
      var latestCardReaderSetting = await GetCardReaderSetting().ConfigureAwait(false);
      if (latestCardReaderSetting != null)
      {
        latestSystemSetting.CardReaderSetting.Merge(latestCardReaderSetting);
      }

      // While logged off, Setting keeps its previous values rather than being reset.
      if (latestSystemSetting != null)
      {
        // The merge runs through the dispatcher, so bound views see the changes on their own
        // thread.
        await LantavoDispatcherHelper.RunNormalPriorityAsync(() => Setting.Merge(latestSystemSetting))
          .ConfigureAwait(false);
      }

      var latestSystemSettingStatic = getLatest
        ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetServerSettingStatic(), "service.ServiceGetServerSettingStatic()")
          .ConfigureAwait(false)
        : null;

      if (latestSystemSettingStatic != null)
      {
        await LantavoDispatcherHelper.RunNormalPriorityAsync(() => StaticSetting.Merge(latestSystemSettingStatic))
          .ConfigureAwait(false);
      }

      // Domain information is wrapped in a new instance each time, which always triggers the
      // reference-based PropertyChanged in DomainInformation.
      if (getLatest)
      {
        var latestDomainInformation = new LantavoDomainInformation(
          await CommunicationContext.ExecuteAsync(service => service.ServiceGetDomainInformation(), "service.ServiceGetDomainInformation()")
          .ConfigureAwait(false));
        await LantavoDispatcherHelper.RunNormalPriorityAsync(() => DomainInformation = latestDomainInformation)
          .ConfigureAwait(false);
      }
    }
    #endregion

    #region private async Task UpdateDatabaseTasksQueueInfoViaExecutionHelperAsync()
    /// <summary>
    /// Updates the count only while logged on; otherwise the last known value stays.
    /// </summary>
    private async Task UpdateDatabaseTasksQueueInfoViaExecutionHelperAsync()
    {
      if (ConnectionController.IsLoggedOn)
      {
        var latestDatabaseTasksQueueCount = await CommunicationContext.ExecuteAsync(service => service.ServiceGetDatabaseTasksQueueCount(), "service.ServiceGetDatabaseTasksQueueCount()")
          .ConfigureAwait(false);
        DatabaseTasksQueueCount = latestDatabaseTasksQueueCount;
      }
    }
    #endregion

    #region private async Task UpdateNotificationPlaceholdersViaExecutionHelperAsync()
    private async Task UpdateNotificationPlaceholdersViaExecutionHelperAsync()
    {
      var latestNotificationPlaceholders = ConnectionController.IsLoggedOn
        ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetNotificationPlaceholders(), "service.ServiceGetNotificationPlaceholders()")
          .ConfigureAwait(false)
        : null;
      // While logged off the collection is synchronized against an empty array rather than left as
      // it is, unlike Setting. Entries are matched by id, and content is copied into existing
      // objects, so the objects already in the collection stay the same instances.
      await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        NotificationPlaceholders.UpdateFrom(
          latestNotificationPlaceholders ?? Array.Empty<LantavoNotificationPlaceholder>(),
          LantavoListEntry.IdComparer,
          (entry, other) => entry.CopyContentFrom(other, false))
      ).ConfigureAwait(false);
    }
    #endregion

    #region private async Task UpdateStampPlaceholdersViaExecutionHelperAsync()
    private async Task UpdateStampPlaceholdersViaExecutionHelperAsync()
    {
      var latestStampPlaceholders = ConnectionController.IsLoggedOn
        ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetStampPlaceholders(), "service.ServiceGetStampPlaceholders()")
          .ConfigureAwait(false)
        : null;
      // Same id-based synchronization as for notification placeholders, with an empty array when
      // logged off.
      await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        StampPlaceholders.UpdateFrom(
          latestStampPlaceholders ?? Array.Empty<LantavoPlaceholder>(),
          LantavoListEntry.IdComparer,
          (entry, other) => entry.CopyContentFrom(other, false))
      ).ConfigureAwait(false);
    }
    #endregion

    #region private async Task UpdateKeyCodeDataViaExecutionHelperAsync()
    private async Task UpdateKeyCodeDataViaExecutionHelperAsync()
    {
      var getLatest = ConnectionController.IsLoggedOn;
      var latestKeyCodeData = getLatest
        ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetLicenseData(), "service.ServiceGetLicenseData()")
          .ConfigureAwait(false)
        : null;
      // Merge and the validity flag are applied together on the dispatcher; when logged off, Merge
      // receives null and KeyCodeDataValid becomes false.
      await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
      {
        KeyCodeData.Merge(latestKeyCodeData);
        KeyCodeDataValid = getLatest;
      }
      ).ConfigureAwait(false);
    }
    #endregion

    #region private readonly LantavoTaskExecutionHelper _executorUpdateSystemSetting;
    /// <summary>
    /// Each helper runs one of the worker methods above and is registered with its change kind in
    /// the constructor.
    /// </summary>
    private readonly LantavoTaskExecutionHelper _executorUpdateSystemSetting;
    private readonly LantavoTaskExecutionHelper _executorUpdateDatabaseTasksQueueInfo;
    private readonly LantavoTaskExecutionHelper _executorUpdateNotificationPlaceholders;
    private readonly LantavoTaskExecutionHelper _executorUpdateStampPlaceholders;
    private readonly LantavoTaskExecutionHelper _executorUpdateKeyCodeData;
    private readonly ILantavoMasterSecretEncryptionProvider _masterSecretEncryptionProvider;
    private readonly ILantavoConnectionController _connectionController;
    #endregion

    #region private void Dispose(Boolean disposing)
    /// <summary>
    /// A second call returns at once through the _disposed flag; the event is detached before
    /// Cleanup runs.
    /// </summary>
    private void Dispose(Boolean disposing)
    {
      if (_disposed)
      {
        return;
      }
      if (disposing)
      {
        if (_connectionController != null)
        {
          _connectionController.LogOffSuccessful -= ConnectionController_LogOffSuccessful;
        }
        Cleanup();
      }
      _disposed = true;
    }
    #endregion

    #region public void Dispose()
    /// <summary>
    /// GC.SuppressFinalize tells the runtime not to run a finalizer for this instance, because
    /// Dispose(true) has already released it.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    #region private Boolean _disposed;
    private Boolean _disposed;
    #endregion

  }
}
