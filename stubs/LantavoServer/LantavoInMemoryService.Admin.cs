// Stand-in for the print server's administration side (replaces what the real server does for
// targets, media, presets, mailboxes, settings, users/accounting, scanner, update and power):
// the host printer and media cloned from its media type slots, the fonts and colour profiles
// installed on this machine, mailboxes as folders on this machine (browsed, tested, filled with
// the server's own files, emptied, sent as a zip through the file transfer), server settings with
// time and network kept apart from this machine's, a key code it cannot check (so the licence stays
// invalid), users with hashed passwords checked against passwords encrypted for the server's master
// key, roles whose features every log-on is granted, accounting items and tiers, the scan counter, update verification results and the printer
// power state. It pushes the change each stored item belongs to, and answers mailbox requests and
// test e-mails (SMTP on this machine only) by callback to the caller while its call runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace LantavoServer
{
    public sealed partial class LantavoInMemoryService
    {
        private const int LocalFolderMailboxTypeId = 1;

        /// <summary>
        /// The features a role may grant: the user rights the client's ribbon and job lists ask for
        /// (preset, media and template setup, viewing, editing and administering the queues).
        /// </summary>
        private static readonly string[] FeatureResources =
        {
            LantavoFeature.PresetAdmin, LantavoFeature.PresetSetup, "CreateMedia", "TemplateSetup", "QueueView", "QueueEdit", "QueueAdmin",
            "MonoPrint", "ColorPrint", "HoldJobsForUserLogin",
        };

        private readonly object _adminLock = new object();
        private readonly LantavoSimpleMasterSecretServerProvider _masterSecret = new LantavoSimpleMasterSecretServerProvider();
        private readonly List<LantavoMediaInfoSubset> _media = new List<LantavoMediaInfoSubset>();
        private readonly List<LantavoMailboxInfo> _mailboxes = new List<LantavoMailboxInfo>();
        private readonly List<LantavoUser> _users = new List<LantavoUser>();
        private readonly List<LantavoRole> _roles = new List<LantavoRole>();
        private readonly List<LantavoAccountingItem> _accountingItems = new List<LantavoAccountingItem>();
        private readonly List<LantavoAccountingTierEntry> _tiers = new List<LantavoAccountingTierEntry>();
        private readonly List<byte[]> _sessionSalts = new List<byte[]>();
        private LantavoInstalledPrinter _hostPrinter;
        private LantavoScanCounter _scanCounter = new LantavoScanCounter();
        private string _scannerFirmware = string.Empty;
        private string _scannerSerialNumber = string.Empty;
        private LantavoNetworkSetting _networkSetting;
        private TimeSpan _clockOffset = TimeSpan.Zero;
        private string _timeZoneId = TimeZoneInfo.Local.Id;
        private LantavoPrinterPowerState _powerState = LantavoPrinterPowerState.On;

        /// <summary>The verification answers clients sent for update packages, by update id.</summary>
        public ConcurrentDictionary<Guid, LantavoUpdatePackageStatus> VerifiedUpdates { get; } = new ConcurrentDictionary<Guid, LantavoUpdatePackageStatus>();

        /// <summary>The job items clients sent for scan accounting.</summary>
        public ConcurrentQueue<LantavoJobItem> AccountedScans { get; } = new ConcurrentQueue<LantavoJobItem>();

        #region Targets and printer infos

        public void ServiceUpdateInstalledPrinter(LantavoInstalledPrinter target)
        {
            lock (_adminLock)
            {
                _hostPrinter = target;
            }
            Push(LantavoChanges.Inst, LantavoChanges.Pis, LantavoChanges.PrinterInfoDescriptionChanged);
        }

        public LantavoInstalledPrinter ServiceGetInstalledPrinter()
        {
            lock (_adminLock)
            {
                return _hostPrinter;
            }
        }

        public IEnumerable<LantavoPrinterInfo> ServiceGetAvailablePrinterInfos()
        {
            lock (_adminLock)
            {
                return _hostPrinter == null ? new List<LantavoPrinterInfo>() : new List<LantavoPrinterInfo> { _hostPrinter };
            }
        }

        public IEnumerable<LantavoPrintServiceInfo> ServiceGetPrintServiceInfos()
        {
            lock (_adminLock)
            {
                var result = new List<LantavoPrintServiceInfo>();
                if (_hostPrinter != null)
                {
                    result.Add(new LantavoPrintServiceInfo
                    {
                        Id = _hostPrinter.PrintServiceId,
                        DisplayName = _hostPrinter.DisplayName,
                        HostName = Environment.MachineName,
                        IsAvailable = _loggedOn.Values.Any(c => c.ClientType.HasFlag(LantavoClientTypes.PrintService)),
                        PrinterIds = new List<long> { _hostPrinter.Id }
                    });
                }
                return result;
            }
        }

        public void ServiceSetPrinterDescriptionDisplayName(string newName)
        {
            lock (_adminLock)
            {
                if (_hostPrinter == null)
                {
                    throw new InvalidOperationException("There is no host printer to rename.");
                }
                _hostPrinter.PrinterDescription ??= new LantavoPrinterDescription();
                _hostPrinter.PrinterDescription.DisplayName = newName;
            }
            Push(LantavoChanges.PrinterInfoDescriptionChanged, LantavoChanges.Inst);
        }

        #endregion

        #region Media

        /// <summary>One template per media type slot of the printer: what a new medium can be cloned from.</summary>
        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaTemplateSubsetsByTargetId(long targetId)
        {
            lock (_adminLock)
            {
                if (_hostPrinter == null || _hostPrinter.Id != targetId)
                {
                    return new List<LantavoMediaInfoSubset>();
                }
                return (_hostPrinter.MediaTypeSlots ?? new List<LantavoMediaTypeSlot>()).Select(slot => new LantavoMediaInfoSubset
                {
                    Identifier = new LantavoMediaIdentifier(0, _hostPrinter.Template?.MediaGroupId ?? 0, 0),
                    DisplayName = slot.DisplayName,
                    MediaType = new LantavoMediaType { MediaTypeParameter = slot.MediaType.ToString(System.Globalization.CultureInfo.InvariantCulture), MediaTypeDisplayName = slot.DisplayName },
                    TargetId = targetId,
                    Creator = LantavoMediaCreator.Driver
                }).ToList();
            }
        }

        public long ServiceCreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite)
        {
            long mediaId;
            lock (_adminLock)
            {
                if (_hostPrinter == null || _hostPrinter.Id != printerId)
                {
                    throw new ArgumentException($"Printer {printerId} is not the host printer.", nameof(printerId));
                }
                mediaId = NextId();
                _media.Add(new LantavoMediaInfoSubset
                {
                    Identifier = new LantavoMediaIdentifier(mediaId, _hostPrinter.Template?.MediaGroupId ?? 0, 1),
                    DisplayName = newMediaName,
                    MediaType = new LantavoMediaType { MediaTypeParameter = mediaTypeParameter, MediaSubTypeParameter = mediaSubTypeParameter },
                    IsFavorite = isFavorite,
                    Order = _media.Count(m => m.TargetId == printerId),
                    TargetId = printerId,
                    Creator = LantavoMediaCreator.User
                });
            }
            Push(LantavoChanges.MediaInfoSubset);
            return mediaId;
        }

        public long ServiceCreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order)
        {
            long cloneId;
            lock (_adminLock)
            {
                var original = FindMedium(mediaId, mediaGroupId);
                var clone = (LantavoMediaInfoSubset)LantavoServiceDispatcher.Deserialize(LantavoServiceDispatcher.Serialize(original, typeof(LantavoMediaInfoSubset)), typeof(LantavoMediaInfoSubset));
                cloneId = NextId();
                clone.Identifier = new LantavoMediaIdentifier(cloneId, mediaGroupId, 1);
                clone.DisplayName = newMediaName;
                clone.IsFavorite = isFavorite;
                clone.Order = order;
                clone.Creator = LantavoMediaCreator.User;
                clone.IsLoaded = false;
                _media.Add(clone);
            }
            Push(LantavoChanges.MediaInfoSubset);
            return cloneId;
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByTargetId(long targetId)
        {
            lock (_adminLock)
            {
                return _media.Where(m => m.TargetId == targetId).ToList();
            }
        }

        public IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByMediaGroupId(long mediaGroupId)
        {
            lock (_adminLock)
            {
                return _media.Where(m => m.Identifier.MediaGroupId == mediaGroupId).ToList();
            }
        }

        public void ServiceRenameMedia(long mediaId, long mediaGroupId, string newName)
        {
            lock (_adminLock)
            {
                FindMedium(mediaId, mediaGroupId).DisplayName = newName;
            }
            Push(LantavoChanges.MediaInfoSubset);
        }

        public void ServiceChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order)
        {
            lock (_adminLock)
            {
                var medium = FindMedium(mediaId, mediaGroupId);
                medium.DisplayName = newName;
                medium.IsFavorite = isFavorite;
                medium.Order = order;
            }
            Push(LantavoChanges.MediaInfoSubset);
        }

        public void ServiceDeleteMedium(long mediaId, long mediaGroupId)
        {
            lock (_adminLock)
            {
                _media.Remove(FindMedium(mediaId, mediaGroupId));
            }
            Push(LantavoChanges.MediaInfoSubset);
        }

        private LantavoMediaInfoSubset FindMedium(long mediaId, long mediaGroupId)
        {
            return _media.FirstOrDefault(m => m.Identifier.MediaId == mediaId && m.Identifier.MediaGroupId == mediaGroupId)
                   ?? throw new KeyNotFoundException($"There is no medium {mediaId} in media group {mediaGroupId}.");
        }

        #endregion

        #region Lists whose change has another name than the list

        public Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdatePageSizeHelperAsync(IEnumerable<LantavoPageSizeHelper> entries)
            => StoreAndPush("pagesizehelper", entries, LantavoChanges.PageSize);

        public Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdatePageSizeGroupHelperAsync(IEnumerable<LantavoPageSizeGroupHelper> entries)
            => StoreAndPush("pagesizegrouphelper", entries, LantavoChanges.PageSizeGroup);

        public Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateNotificationsAsync(IEnumerable<LantavoNotificationEntry> entries)
            => StoreAndPush("notification", entries, LantavoChanges.LISC_NotificationAdded);

        private Task<IEnumerable<(string entry, int resultValue, bool isError)>> StoreAndPush<T>(string key, IEnumerable<T> entries, LantavoChanges change)
        {
            var result = (IEnumerable<(string entry, int resultValue, bool isError)>)Store(key, entries.ToList(), typeof(IEnumerable<(string entry, int resultValue, bool isError)>));
            Push(change);
            return Task.FromResult(result);
        }

        /// <summary>The fonts installed on this machine, one entry per font file ("Family-Style.ttf").</summary>
        public Task<IEnumerable<LantavoFontEntry>> ServiceGetFontPresetsAsync()
        {
            var files = MachineFiles(new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" }, ".ttf", ".otf");
            return Task.FromResult<IEnumerable<LantavoFontEntry>>(files.Select((file, index) =>
            {
                var name = Path.GetFileNameWithoutExtension(file);
                var dash = name.IndexOf('-');
                return new LantavoFontEntry
                {
                    Id = index + 1,
                    DisplayName = name,
                    FontFamily = dash > 0 ? name.Substring(0, dash) : name,
                    FontStyle = dash > 0 ? name.Substring(dash + 1) : LantavoFontEntry.RegularStyle,
                    FileName = file,
                    FontSource = LantavoFontSource.SuperScanServer
                };
            }).ToList());
        }

        /// <summary>The colour profiles installed on this machine.</summary>
        public Task<IEnumerable<LantavoColorProfile>> ServiceGetColorProfilesAsync()
        {
            var files = MachineFiles(new[] { "/usr/share/color/icc", "/usr/local/share/color/icc", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "spool", "drivers", "color") }, ".icc", ".icm");
            return Task.FromResult<IEnumerable<LantavoColorProfile>>(files.Select((file, index) =>
                new LantavoColorProfile { Id = index + 1, DisplayName = Path.GetFileNameWithoutExtension(file), FileName = file }).ToList());
        }

        private static List<string> MachineFiles(IEnumerable<string> folders, params string[] extensions)
        {
            return folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)).Distinct()
                .SelectMany(f => Directory.EnumerateFiles(f, "*", SearchOption.AllDirectories))
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        #endregion

        #region Mailboxes

        /// <summary>The server offers folders on its own machine as mailboxes.</summary>
        public IEnumerable<LantavoMailboxType> ServiceGetAvailableMailboxModules()
        {
            return new List<LantavoMailboxType>
            {
                new LantavoMailboxType("Local folder", "MailboxType_LocalFolder", LocalFolderMailboxTypeId, LantavoMailboxGroup.Local,
                    LantavoMailboxSetupFields.DisplayName | LantavoMailboxSetupFields.RootFolder, LantavoMailboxSetupFields.NamingSchema,
                    LantavoMailboxActions.Read | LantavoMailboxActions.Write | LantavoMailboxActions.Clean | LantavoMailboxActions.TestConnection, 0, null)
            };
        }

        public LantavoMailboxInfo ServiceCreateMailbox(LantavoMailboxType mailboxType)
        {
            if (mailboxType == null || mailboxType.MailboxTypeId != LocalFolderMailboxTypeId)
            {
                throw new NotSupportedException($"The stand-in server offers no mailbox type {mailboxType?.MailboxTypeId}.");
            }
            return new LantavoMailboxInfo(mailboxType.MailboxTypeId, mailboxType.DisplayName, false, mailboxType.Group, null) { Id = NextId() };
        }

        public void ServiceAddUpdateMailboxes(IEnumerable<LantavoMailboxInfo> mailboxes)
        {
            lock (_adminLock)
            {
                foreach (var mailbox in mailboxes.Where(m => m != null))
                {
                    if (mailbox.Id <= 0)
                    {
                        mailbox.Id = NextId();
                    }
                    _mailboxes.RemoveAll(m => m.Id == mailbox.Id);
                    if (mailbox.IsVisible)
                    {
                        _mailboxes.Add(mailbox);
                    }
                }
            }
            Push(LantavoChanges.MailboxAvailability);
        }

        public IEnumerable<LantavoMailboxInfo> ServiceGetMailboxes()
        {
            lock (_adminLock)
            {
                return _mailboxes.ToList();
            }
        }

        /// <summary>Answers a mailbox request by callback to the caller, as the real server does.</summary>
        public Task ServiceMailboxRequest(LantavoMailboxRequest mailboxRequest)
        {
            return AnswerMailboxRequestAsync(_caller.Value, mailboxRequest);
        }

        /// <summary>A mailbox that needs a sign-in is asked again after the client finished it; a cancelled one fails.</summary>
        public Task ServiceMailboxAuthentication(LantavoMailboxRequest request, bool canceled)
        {
            return canceled
                ? CallbackAsync(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackHandleMailboxResponseError), request.RequestId,
                    new LantavoMailboxError(LantavoMailboxErrorType.AuthenticationError_SignInNecessary, "The sign-in was cancelled.", request.MailboxId))
                : AnswerMailboxRequestAsync(_caller.Value, request);
        }

        public void ServiceEmptyMailbox(int mailboxId)
        {
            var root = new DirectoryInfo(MailboxRoot(mailboxId));
            foreach (var file in root.EnumerateFiles())
            {
                file.Delete();
            }
            foreach (var directory in root.EnumerateDirectories())
            {
                directory.Delete(true);
            }
        }

        /// <summary>Sends the mailbox's folder to the caller as one zip file, through the file transfer.</summary>
        public void ServiceTransferMailbox(int mailboxId, Guid transferId)
        {
            using var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(MailboxRoot(mailboxId), zip);
            Offer(transferId, LantavoInteractionCategory.MailboxFileTransfer, $"mailbox{mailboxId}.zip", null, zip.ToArray());
        }

        /// <summary>Writes the server's own files of the requested kind into the mailbox folder and reports it.</summary>
        public Task ServiceCustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path)
        {
            var successful = false;
            try
            {
                var folder = Path.Combine(MailboxRoot(mailboxId), path ?? string.Empty);
                Directory.CreateDirectory(folder);
                var lines = requestedFileType == LantavoCustomUploadCategory.AccountingLog
                    ? AccountedScans.Select(j => $"{j.Id};{j.JobFiles.Count}")
                    : ServiceGetStatus();
                File.WriteAllLines(Path.Combine(folder, $"{requestedFileType}_{DateTime.Now:yyyyMMddHHmmss}.txt"), lines);
                successful = requestedFileType != LantavoCustomUploadCategory.None;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is KeyNotFoundException)
            {
                Console.WriteLine($"Custom files to mailbox {mailboxId} failed: {ex.Message}");
            }
            return CallbackAsync(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackHandleServerFileUpload), requestId, successful);
        }

        private Task AnswerMailboxRequestAsync(LantavoCaller caller, LantavoMailboxRequest request)
        {
            try
            {
                LantavoMailboxInfo mailbox;
                lock (_adminLock)
                {
                    mailbox = _mailboxes.FirstOrDefault(m => m.Id == request.MailboxId);
                }
                if (mailbox == null)
                {
                    throw new KeyNotFoundException($"There is no mailbox {request.MailboxId}.");
                }
                if (mailbox.Group != LantavoMailboxGroup.Local)
                {
                    // Other mailboxes need a sign-in the stand-in cannot do; the client is asked for it.
                    return CallbackAsync(caller, nameof(ILantavoServiceCallback.ServiceCallbackHandleMailboxAuthenticationNeeded), request, new Uri("http://127.0.0.1/signin"));
                }

                var root = MailboxRoot(request.MailboxId);
                var response = new LantavoMailboxResponse(request.MailboxId, request.RequestType);
                switch (request.RequestType)
                {
                    case LantavoMailboxRequestType.GetRoot:
                        response.MailboxObject = new LantavoMailboxObject(request.MailboxId, string.Empty, 0, mailbox.DisplayName, false, true, Directory.GetLastWriteTime(root), mailbox.DisplayName);
                        break;
                    case LantavoMailboxRequestType.GetChildren:
                        var folder = Path.GetFullPath(Path.Combine(root, request.SourceMailboxObject.FullPath ?? string.Empty));
                        if (!folder.StartsWith(Path.GetFullPath(root), StringComparison.Ordinal))
                        {
                            throw new UnauthorizedAccessException($"{request.SourceMailboxObject.FullPath} is outside the mailbox.");
                        }
                        response.MailboxObjects = new DirectoryInfo(folder).EnumerateFileSystemInfos().OrderBy(i => i.Name).Select(i => new LantavoMailboxObject(
                            request.MailboxId, Path.GetRelativePath(root, i.FullName), i is FileInfo f ? f.Length : 0, Path.GetRelativePath(root, i.FullName),
                            i is FileInfo, false, i.LastWriteTime, i.Name)).ToList();
                        break;
                    case LantavoMailboxRequestType.TestConnection:
                    case LantavoMailboxRequestType.TestConnectionExplicit:
                        response.PathExists = Directory.Exists(root);
                        break;
                    default:
                        throw new NotSupportedException($"The stand-in server does not answer {request.RequestType} requests.");
                }
                return CallbackAsync(caller, nameof(ILantavoServiceCallback.ServiceCallbackHandleMailboxResponseMailboxObjects), request.RequestId, response);
            }
            catch (Exception ex)
            {
                var errorType = ex is IOException || ex is UnauthorizedAccessException ? LantavoMailboxErrorType.NonSpecificConnectionError : LantavoMailboxErrorType.NonSpecificError;
                return CallbackAsync(caller, nameof(ILantavoServiceCallback.ServiceCallbackHandleMailboxResponseError), request.RequestId, new LantavoMailboxError(errorType, ex.Message, request.MailboxId));
            }
        }

        private string MailboxRoot(int mailboxId)
        {
            LantavoMailboxInfo mailbox;
            lock (_adminLock)
            {
                mailbox = _mailboxes.FirstOrDefault(m => m.Id == mailboxId);
            }
            var root = mailbox?.RootFolder;
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                throw new DirectoryNotFoundException($"The folder of mailbox {mailboxId} ('{root}') does not exist.");
            }
            return root;
        }

        #endregion

        #region Server settings

        public void ServiceUpdateServerSetting(LantavoSystemSetting setting)
        {
            Store("serversetting", setting, typeof(void));
            Push(LantavoChanges.LISC_SystemSettingChanged);
        }

        /// <summary>Without a key code the server is not licensed; the stand-in can validate no key, so it accepts none.</summary>
        public LantavoKeyCodeData ServiceGetLicenseData()
        {
            return (LantavoKeyCodeData)Fetch("keycode", typeof(LantavoKeyCodeData)) ?? new LantavoKeyCodeData { IsValid = false };
        }

        public void ServiceSetKeyCode(string keyCode)
        {
            Store("keycode", new LantavoKeyCodeData { KeyCode = keyCode, IsValid = false }, typeof(void));
            Push(LantavoChanges.Repository_48_RechnerLizenz);
        }

        public LantavoTimeSetting ServiceGetCurrentTimeSetting()
        {
            lock (_adminLock)
            {
                return new LantavoTimeSetting
                {
                    ServerTime = DateTime.Now + _clockOffset,
                    TimeZoneId = _timeZoneId,
                    AvailableTimeZoneIds = TimeZoneInfo.GetSystemTimeZones().Select(z => z.Id).ToList()
                };
            }
        }

        /// <summary>The stand-in does not set this machine's clock; it keeps the difference.</summary>
        public void ServiceSetServerTime(DateTime time, string timeZoneId)
        {
            var zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            lock (_adminLock)
            {
                _clockOffset = time - DateTime.Now;
                _timeZoneId = zone.Id;
            }
        }

        public LantavoNetworkSetting ServiceGetCurrentNetworkSetting()
        {
            lock (_adminLock)
            {
                return _networkSetting ?? new LantavoNetworkSetting { HostName = Environment.MachineName, UseDhcp = true };
            }
        }

        public LantavoSystemSettingResult ServiceSetNetworkSetting(LantavoNetworkSetting setting)
        {
            lock (_adminLock)
            {
                var current = ServiceGetCurrentNetworkSetting();
                var changed = LantavoServiceDispatcher.Serialize(current, typeof(LantavoNetworkSetting)) != LantavoServiceDispatcher.Serialize(setting, typeof(LantavoNetworkSetting));
                _networkSetting = setting;
                return changed ? LantavoSystemSettingResult.RebootRequired : LantavoSystemSettingResult.Ok;
            }
        }

        /// <summary>Sends the test e-mail to an SMTP server on this machine and reports the SMTP status by callback.</summary>
        public Task ServiceSendTestEmail(LantavoSmtpSetting setting, Guid id, string recipient, string subject, string emailBody)
        {
            {
                int result;
                if (!IPAddress.TryParse(setting.ServerName, out var address) || !IPAddress.IsLoopback(address))
                {
                    result = (int)SmtpStatusCode.MailboxUnavailable;
                    Console.WriteLine($"Test e-mail not sent: the stand-in only talks to SMTP servers on this machine, not to {setting.ServerName}.");
                }
                else
                {
                    try
                    {
                        using var client = new SmtpClient(setting.ServerName, setting.Port) { Timeout = 5000 };
                        client.Send(setting.SenderAddress ?? recipient, recipient, subject, emailBody);
                        result = (int)SmtpStatusCode.Ok;
                    }
                    catch (SmtpException ex)
                    {
                        result = (int)ex.StatusCode;
                    }
                }
                return CallbackAsync(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackReportTestEmailResult), id, result);
            }
        }

        /// <summary>The stand-in keeps no database task queue.</summary>
        public int ServiceGetDatabaseTasksQueueCount() => 0;

        /// <summary>The stand-in is joined to no domain.</summary>
        public Task<LantavoConnectionState> ServiceGetUserAccountingDomainConnectionStateAsync() => Task.FromResult(LantavoConnectionState.LoggedOff);

        public (bool? isInDomain, string name) ServiceGetDomainInformation()
        {
            return (false, Environment.UserDomainName);
        }

        public LantavoCardReaderSetting ServiceGetEncryptedCardReaderSettings(string publicServerMasterKey)
        {
            return null;
        }

        #endregion

        #region Users, roles, authentication, accounting

        public Task<string> ServiceGetPublicServerMasterKeyAsync()
        {
            return Task.FromResult(_masterSecret.PublicServerMasterKey);
        }

        public Task<IEnumerable<byte[]>> ServiceGetSessionSaltsAsync()
        {
            lock (_adminLock)
            {
                if (_sessionSalts.Count == 0)
                {
                    _sessionSalts.Add(RandomNumberGenerator.GetBytes(32));
                }
                return Task.FromResult<IEnumerable<byte[]>>(_sessionSalts.ToList());
            }
        }

        public Task<Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>> ServiceGetAllUsersRolesAndFeaturesAsync()
        {
            lock (_adminLock)
            {
                var features = FeatureResources.Select((resource, index) => new LantavoFeature(resource) { Id = index + 1 }).ToList();
                return Task.FromResult(Tuple.Create<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(
                    _users.Select(WithoutSecrets).ToList(), _roles.ToList(), features));
            }
        }

        /// <summary>
        /// A log-on comes from a client, not from a user, so it is granted the features of every
        /// active role the server keeps, one claim per feature.
        /// </summary>
        private IEnumerable<LantavoClaim> CreateAllowedFeatureClaims()
        {
            lock (_adminLock)
            {
                return _roles.Where(r => r.IsActive && !r.IsDeleted).SelectMany(r => r.Features).Select(f => f.Resource).Distinct()
                             .Select(resource => new LantavoClaim(LantavoClaim.AllowedFeatureClaimType, resource)).ToList();
            }
        }

        public Task<IEnumerable<(int entry, bool resultValue)>> ServiceSaveUsersAsync(IEnumerable<LantavoUser> items, LantavoUser currentUser)
        {
            var result = SaveSecured(_users, items);
            Push(LantavoChanges.Users);
            return Task.FromResult(result);
        }

        public Task<IEnumerable<(int entry, bool resultValue)>> ServiceSaveRolesAsync(IEnumerable<LantavoRole> items)
        {
            var result = new List<(int, bool)>();
            lock (_adminLock)
            {
                foreach (var role in items)
                {
                    if (role.Id <= 0)
                    {
                        role.Id = NextId();
                    }
                    _roles.RemoveAll(r => r.Id == role.Id);
                    if (!role.IsDeleted)
                    {
                        _roles.Add(role);
                    }
                    result.Add(((int)role.Id, true));
                }
            }
            Push(LantavoChanges.Users);
            return Task.FromResult<IEnumerable<(int, bool)>>(result);
        }

        /// <summary>The password comes encrypted for the master key; it is decrypted and checked against the stored hash.</summary>
        public Task<LantavoAuthenticationContainer> ServiceAuthenticateUserAsync(LantavoCredential credentials)
        {
            LantavoUser user;
            lock (_adminLock)
            {
                user = _users.FirstOrDefault(u => u.IsActive && string.Equals(u.DisplayName, credentials.Identifier, StringComparison.OrdinalIgnoreCase));
            }
            if (user == null || !PasswordMatches(user, credentials))
            {
                return Task.FromResult<LantavoAuthenticationContainer>(null);
            }
            _authenticatedUserSids[_caller.Value?.ConnectionId ?? string.Empty] = user.Sid;
            return Task.FromResult(new LantavoAuthenticationContainer(WithoutSecrets(user),
                new[] { new LantavoClaim(LantavoClaim.AuthenticationClaimType, Guid.NewGuid().ToString()) }));
        }

        public Task<IEnumerable<(int entry, bool resultValue)>> ServiceSaveAccountingItemsAsync(IEnumerable<LantavoAccountingItem> items, int tagId)
        {
            foreach (var item in items)
            {
                item.TagId = tagId;
            }
            return Task.FromResult(SaveSecured(_accountingItems, items));
        }

        public Task<LantavoAccountingItem> ServiceAuthenticateAccountingItemAsync(LantavoCredential credentials)
        {
            LantavoAccountingItem item;
            lock (_adminLock)
            {
                item = _accountingItems.FirstOrDefault(i => i.IsActive && string.Equals(i.DisplayName, credentials.Identifier, StringComparison.OrdinalIgnoreCase));
            }
            return Task.FromResult(item != null && PasswordMatches(item, credentials) ? WithoutSecrets(item) : null);
        }

        public IEnumerable<LantavoAccountingTierEntry> ServiceGetAccountingTierEntries(bool getDefaultEntries)
        {
            lock (_adminLock)
            {
                return _tiers.Where(t => !getDefaultEntries || t.IsDefault).OrderBy(t => t.FromSquareMeters).ToList();
            }
        }

        public bool ServiceApplyAccountingTierChanges(LantavoAccountingTiersChanges tierChanges)
        {
            lock (_adminLock)
            {
                _tiers.RemoveAll(t => tierChanges.RemovedTierIds.Contains(t.Id));
                foreach (var tier in tierChanges.Tiers)
                {
                    if (tier.Id <= 0)
                    {
                        tier.Id = NextId();
                    }
                    _tiers.RemoveAll(t => t.Id == tier.Id);
                    _tiers.Add(tier);
                }
            }
            Push(LantavoChanges.AccountingTiers);
            return true;
        }

        /// <summary>The scanned square metres of the month, priced by the tier each total falls into.</summary>
        public IEnumerable<LantavoAccountingTierInfo> ServiceGetAccountingTierInfos(DateTime? month)
        {
            var wanted = month ?? DateTime.Today;
            double squareMeters;
            lock (_adminLock)
            {
                // The scan counter adds up square millimetres.
                squareMeters = (_scanCounter.ColorArea + _scanCounter.MonoArea) / 1e6;
            }
            var tier = ServiceGetAccountingTierEntries(false).LastOrDefault(t => t.FromSquareMeters <= squareMeters);
            return tier == null
                ? new List<LantavoAccountingTierInfo>()
                : new List<LantavoAccountingTierInfo> { new LantavoAccountingTierInfo { TierId = tier.Id, Month = new DateTime(wanted.Year, wanted.Month, 1), SquareMeters = squareMeters, Costs = squareMeters * tier.PricePerSquareMeter } };
        }

        public IEnumerable<DateTime> ServiceGetAccountingTierMonthsWithData()
        {
            return AccountedScans.IsEmpty ? new List<DateTime>() : new List<DateTime> { new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1) };
        }

        private IEnumerable<(int entry, bool resultValue)> SaveSecured<T>(List<T> list, IEnumerable<T> items) where T : LantavoPasswordAccountingBase
        {
            var result = new List<(int, bool)>();
            lock (_adminLock)
            {
                foreach (var item in items)
                {
                    var stored = list.FirstOrDefault(x => x.Id == item.Id && item.Id > 0);
                    if (item.Id <= 0)
                    {
                        item.Id = NextId();
                    }
                    if (item.Password != null)
                    {
                        item.ServerAuthenticationSalt = RandomNumberGenerator.GetBytes(16);
                        item.ServerAuthenticationSecret = Hash(item.Password, item.ServerAuthenticationSalt);
                        item.Password = null;
                    }
                    else if (stored != null)
                    {
                        item.ServerAuthenticationSalt = stored.ServerAuthenticationSalt;
                        item.ServerAuthenticationSecret = stored.ServerAuthenticationSecret;
                    }
                    list.RemoveAll(x => x.Id == item.Id);
                    if (!item.IsDeleted)
                    {
                        list.Add(item);
                    }
                    result.Add(((int)item.Id, true));
                }
            }
            return result;
        }

        private bool PasswordMatches(LantavoPasswordAccountingBase item, LantavoCredential credentials)
        {
            if (item.ServerAuthenticationSecret == null)
            {
                return credentials.PasswordEncrypted == null;
            }
            if (credentials.PasswordEncrypted == null)
            {
                return false;
            }
            try
            {
                var password = _masterSecret.Decrypt(credentials.PasswordEncrypted, credentials.PasswordPublicKey, credentials.PasswordSalt, credentials.PasswordNonce);
                return CryptographicOperations.FixedTimeEquals(Hash(password, item.ServerAuthenticationSalt), item.ServerAuthenticationSecret);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        private static T WithoutSecrets<T>(T item) where T : LantavoPasswordAccountingBase
        {
            var copy = (T)LantavoServiceDispatcher.Deserialize(LantavoServiceDispatcher.Serialize(item, typeof(T)), typeof(T));
            copy.Password = null;
            copy.ServerAuthenticationSecret = null;
            copy.ServerAuthenticationSalt = null;
            return copy;
        }

        #endregion

        #region Scanner

        public LantavoScanCounter ServiceGetScanCounter()
        {
            lock (_adminLock)
            {
                return _scanCounter;
            }
        }

        public void ServiceUpdateScanCounter(LantavoScanCounter counter)
        {
            lock (_adminLock)
            {
                _scanCounter = counter;
            }
            Push(LantavoChanges.ScanCounter);
        }

        public string ServiceGetScannerFirmware() => _scannerFirmware;

        public void ServiceUpdateScannerFirmware(string scannerFirmware)
        {
            _scannerFirmware = scannerFirmware ?? string.Empty;
            Push(LantavoChanges.ScannerFirmwareAndSerialNumber);
        }

        public string ServiceGetScannerSerialNumber() => _scannerSerialNumber;

        public void ServiceUpdateScannerSerialNumber(string serialNumber)
        {
            _scannerSerialNumber = serialNumber ?? string.Empty;
            Push(LantavoChanges.ScannerFirmwareAndSerialNumber);
        }

        /// <summary>The scanners attached to the stand-in (none unless a test attaches one).</summary>
        public ConcurrentQueue<LantavoScannerInfo> AttachedScanners { get; } = new ConcurrentQueue<LantavoScannerInfo>();

        public IEnumerable<LantavoScannerInfo> ServiceGetAvailableScanners() => AttachedScanners.ToList();

        /// <summary>Counts every scanned file of the job.</summary>
        public void ServiceScanAccounting(LantavoJobItem jobItem)
        {
            AccountedScans.Enqueue(jobItem);
            lock (_adminLock)
            {
                _scanCounter.Count += jobItem.JobFiles.Count;
            }
            Push(LantavoChanges.ScanCounter);
        }

        #endregion

        #region Software update and power

        public void ServiceUpdateVerified(Guid updateId, LantavoUpdatePackageStatus verifyStatus)
        {
            VerifiedUpdates[updateId] = verifyStatus;
            Console.WriteLine($"Update {updateId} {(verifyStatus.Verified ? "verified" : "refused")} by the client ({verifyStatus.VersionNumber}).");
        }

        public LantavoPrinterPowerState ServiceGetPrinterPowerState()
        {
            lock (_adminLock)
            {
                return _powerState;
            }
        }

        /// <summary>A wake request wakes the printer; the new state goes to every client.</summary>
        public void ServiceChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState)
        {
            lock (_adminLock)
            {
                _powerState = printerPowerState == LantavoPrinterPowerState.Waking ? LantavoPrinterPowerState.On : printerPowerState;
            }
            PushToAll?.Invoke(nameof(ILantavoServiceCallback.ServiceCallbackPrinterPowerStateChanged),
                new object[] { LantavoServiceDispatcher.Serialize(ServiceGetPrinterPowerState(), typeof(LantavoPrinterPowerState)) });
        }

        #endregion

        private int NextId() => System.Threading.Interlocked.Increment(ref _lastId);

        private void Push(params LantavoChanges[] changes)
        {
            foreach (var change in changes)
            {
                PushToAll?.Invoke(nameof(ILantavoServiceCallback.ServiceInformChanges), new object[] { LantavoServiceDispatcher.Serialize(change, typeof(LantavoChanges)) });
            }
        }

        /// <summary>Calls the caller back while its call still runs (the hub's caller is gone after it).</summary>
        private static Task CallbackAsync(LantavoCaller caller, string methodName, params object[] args)
        {
            var parameters = typeof(ILantavoServiceCallback).GetMethod(methodName).GetParameters();
            return caller?.Callback(methodName, args.Select((a, i) => (object)LantavoServiceDispatcher.Serialize(a, parameters[i].ParameterType)).ToArray()) ?? Task.CompletedTask;
        }
    }
}
