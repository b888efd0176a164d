/*
 * Turns the removable storage devices reported by the file system manager into local mailboxes in
 * AllMailboxes, keeping one mailbox module per device in _mailboxModules alongside them. Directory
 * navigation and path tests for those local mailboxes are served through the matching module on
 * the dispatcher, while other mailboxes go to the base controller. FilteredMailboxes is rebuilt
 * from AvailableMailboxes by authentication and the text in MailboxFilter. Changes to the filter,
 * the authentication or AvailableMailboxes only restart a one-shot timer, so bursts of changes
 * cause a single rebuild once the timer elapses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using Timer = System.Timers.Timer;

namespace De.Lantavo.Client.Common.Controllers
{
    public sealed class LantavoMailboxControllerTouch : LantavoMailboxController, ILantavoFilteredMailboxesProvider, IDisposable
    {
        /// <summary>
        /// Naming scheme given to every mailbox created for a removable device in
        /// RemovableStorageDevices_CollectionChanged.
        /// </summary>
        private const string _defaultNamingSchemeForRemovableDevices = "scan###";
        /// <summary>
        /// Decoded with Convert.FromBase64String for each new removable-device mailbox, so every
        /// such mailbox gets its own logo byte array.
        /// </summary>
        private const string _logoUsbBase64 =
            "iVBORw0KGgoAAAANSUhEUgAAAGQAAABkCAYAAABw4pVUAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAH1UlEQVR4nO2dX2hkVx3HP787N2ltUqwg7W5ABDWLuE8NK6hLx9Cd7AoBn0ojIhV0Zcb1wS2F7lMVDT5sUXdfsmY0FQTBXfGl4DxkM+lqFP9UyCJYigahgm4Eu6g4XbqbO/fnw72ZzNy5M3Pn3pnJ6c75wJC55577O7/c75w/v9+cm4iqYjEH57AdsLRiBTEMK4hhWEEMwwpiGFYQw7CCGIYVxDCsIIZhBTEMK4hhWEEMwwpiGFYQw7CCGIYVxDCsIIZhBTEMK4hhWEEMwwpiGFYQw7CCGIYVxDCsIIZhBTEMt1eFSZGP+sjPRuHMOwWB1/fU/9QwbHftISLiKPKNYTRsiadrD8nBUwrHgyOpOvCnUThlKop+WuEDw2yjoyAi8qCLPKeAwG0P/6ueam2YzpiOK/IRkKEK0nHIcuDzCkcABOeSjrkYoyJWEBF5l4N8OTz820nqPxmhT2NNrCA5eFrhPcGRfveGqjdKp8aZNkFExBHkS8GR3noCfj5qp8aZtkndhZMK7wNwyP3whnq2d7QzMyHynUEa3FN9DmIEUXh6v84edRsQxqDwbpCnBmy2XRARechFzgSPgcp1Vf/fA270fsEXeCurEYUHgMnmsmgPeSKsRB3/5awN3q8I/HkQqZNJyT3ro+eby9zWA+eMogjcBX7V1alidRE431rqXNDyk9ux9UubS6iebS2tP6PlM7sd2yhtLqH+HMhcU+kW6LaWC5Xu/r0yB/7FLlV2EalAfVdXT291s9ULETmeI/exaLmn3kv92or0EP04gCC/VfXvpHUwK1LamEXlWWAWJHJW80A++EDUl7sJ2oOjwQfEQYrVHUQv6erCThpDgRj+12JO9S1IY9k7JVMzCjPh4e/TODYIpLh+FJUXgdkeVWchd0VKG73qJWEWlReluH50ALYy0RDkLncePyj2/3AYzgTkloDphJWnB3gjp8E537tadxT9aZbrnYM3zrH993vwehajaZGv/GIaWIwU7wZzTWEBnAvBceS8+8D/kjUga1ouLAS2uAxE8nMyl7XHOTiZcn4NQfzGEKG3Di2R6N19OKb02v48oeUnt3HdczRE0W0tF87pynzf/mq5UEHkasyZQx22mlInfjh/OG8ciiedaekxujJfQ3QZqGh54UImyyqpJvFh0hBEkEcBFP9fh+VM2BOiQ9KsFDdalq+6urCj5cLlzA2Ktg9PucnYZXtSFP1Cluubh6xHwoI3sxgcANfai2ROitUrg1wFxcdFVNIMf4OkEYcITAU/nWQT5JDQcqEixY18azAI7C9zi68sdwo+exvXs1KsRkXYP7mt5YVUva5OfXsCJ3uPJcGuk0PBnVjG8+JikWnwL0ppc01XT8X0pNTUIJfanqreBG4OwhEj92XpynxNy4VzoPE9QfWsFDdfGGCTgdDFjQ69Z3Q0C+JBIwNpBMEqSjt8cjUfneyzI0tSrPYdHIrIcVfcL0ZfaTxoWmUFQZKPnzRKHglaXlhD/OX4szLXV09pDgxFz3UQezFITCbnIJcVffVPcw+5DSDwWBpDw0RXT28FN7BtSQxoXkrX8/3bXNjpLLZGswUjoyGIIreCd2KcIBDcwDBKbw/mVFLfwCD1Hp2rtK8e0oygP057LbQOWf8IfybcCOakTXsfkDQHFaIr8zVc93nac1DHYi9IjER/lwzDtnMviyfNkfoOgMLDInKk96V7MYL4nQM3JXrTap2CMClWF6VYvRJrZmW+Bhr9csqoeS8LzUNW81Dw4V4XhmmOyA3V2LE8iLDbhoE2QaV0PR8KcR6Y7bLiicYnqaPrMMP8yUhxhhyXP9m7Tmcagnh4f9x/7+PrinoLorHa5RMbeYNXTnOIIJtzcRaKfYpFfthwW14+izgu03uxFKW5cbE6JByJFo3j9SzJ/I96WNpfCALSrb/2gyOfSXgtNkbqq/mdCnL8qfFAgmSDiX0Ul0is0D7m8FKvhcWzsuUsu1zLsaPnMrpQ219rzSzKHcuXAXhwJo+yuqZMGtahvoyRyt+RVAB89ISIP9bo4/A663xxODdHluPkjTIf0ezMqqXNbcYh/qd8EY53678D5ZvurfyKCODfCNxMunExiIPiix18m2Ti+g+jz3TYTaLlwGZG1JG2Hgd5AknqBPX85zQ4UVX3NU++l6CuNCy3JRQ/v1znEC8qd08BGIoeCX2IrSGlzLGZyrwA7vbbuHNg7dU2K61uIm0d1EWhevdUQuYp6W7qaesdJc2vbiLPdT7LSh8cmJPf1zC3jPx7dVSPRf1fhivwIZF7gvx56QlUzravvJ1yRH4CcHoZtT/33Q/yM+zIE+1fd9uWgZci0fR/yXli/DW8rPKg4SyQctsaJkT6F+0/Vt0DDZ0L01JRMzUTrWIZH/CNtTOwnyJy3ufPZEfoz9sQKck/v3ZTwEWgHeeaIyNRo3RpfujyF63wfgsn9TXKfGZ1L401HQT5BvSLw9+CoflZEJkbl1DjTcdfJDVXPFfd74H8LZMZFvj0puTdG6JtxCPKhYf+TwbbAsOWkyISL/Ebh0SH78Y7i0P74jKruKc7qMBq2xNO1h1hGj5Eb5cYZK4hhWEEMwwpiGFYQw7CCGIYVxDCsIIZhBTEMK4hhWEEMwwpiGFYQw7CCGIYVxDCsIIZhBTEMK4hhWEEMwwpiGFYQw7CCGIYVxDCsIIZhBTGM/wPdqJufBuT4HQAAAABJRU5ErkJggg==";
        private readonly ILantavoFileSystemManager _fileSystemManager;
        private readonly ILantavoAuthenticationProvider _authenticationProvider;
        /// <summary>
        /// Holds one module per removable-device mailbox; entries are added and removed together
        /// with the matching AllMailboxes entry under AllMailboxesUpdateLock, and looked up by Id
        /// plus DisplayName when navigating or testing paths.
        /// </summary>
        private readonly List<ILantavoMailboxModule> _mailboxModules = new List<ILantavoMailboxModule>();
        /// <summary>
        /// Compares the prefixed names used to order directory children in DoSetCurrentDirectory.
        /// </summary>
        private readonly LantavoWindowsSortComparer _windowsSortComparer = new LantavoWindowsSortComparer();
        /// <summary>
        /// Debounce timer with a 100 ms interval; the constructor sets AutoReset to false, so
        /// Elapsed fires once per Start, on a thread-pool thread since no synchronizing object is
        /// set.
        /// </summary>
        private readonly Timer _settingsChangedTimer = new Timer(100);

        /// <summary>
        /// Replaced wholesale by FilterMailboxes on the dispatcher, with type -1 mailboxes ordered
        /// before all others.
        /// </summary>
        public ObservableCollection<LantavoMailboxInfo> FilteredMailboxes { get; } = new ObservableCollection<LantavoMailboxInfo>();

        private string _mailboxFilter = string.Empty;

        /// <summary>
        /// Defines the currently active filter. All mailboxes that pass this filter will be added to <see cref="FilteredMailboxes"/>.
        /// The filter is applied after the authentication has been  checked.
        /// </summary>
        public string MailboxFilter
        {
            get { return _mailboxFilter; }
            set
            {
                // An unchanged value returns early, so no PropertyChanged is raised and no
                // re-filter is scheduled.
                if (_mailboxFilter == value)
                {
                    return;
                }

                _mailboxFilter = value;

                // This notification reaches This_PropertyChanged, which schedules the re-filter;
                // that is the only path by which a new filter updates FilteredMailboxes.
                OnPropertyChanged(nameof(MailboxFilter));
            }
        }

        /// <summary>
        /// Set once Dispose has run, so later calls skip releasing the timer again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of <see cref="LantavoMailboxControllerTouch"/>.
        /// </summary>
        /// <param name="communicationContext">An instance that implements <see cref="ILantavoCommunicationContext"/>.</param>
        /// <param name="changesManager">An instance that implements <see cref="ILantavoChangesManager"/></param>
        /// <param name="connectionController"></param>
        /// <param name="fileSystemManager">An instance of <see cref="ILantavoFileSystemManager"/>.</param>
        /// <param name="authenticationProvider">An instance of <see cref="ILantavoAuthenticationProvider"/>.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if fileSystemManager is null.
        /// </exception>
        public LantavoMailboxControllerTouch(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoFileSystemManager fileSystemManager, ILantavoAuthenticationProvider authenticationProvider, ILantavoFileTransferController fileTransferController)
          : base(communicationContext, changesManager, connectionController, authenticationProvider, fileTransferController)
        {
            // The base constructor has already run with the same provider by the time this null
            // check executes.
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));

            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;

            _fileSystemManager = fileSystemManager ?? throw new ArgumentNullException(nameof(fileSystemManager));
            // Subscribing before Initialize lets any device collection change raised during
            // initialization reach the handler.
            _fileSystemManager.RemovableStorageDevices.CollectionChanged += RemovableStorageDevices_CollectionChanged;
            _fileSystemManager.Initialize();

            _settingsChangedTimer.AutoReset = false;
            _settingsChangedTimer.Elapsed += SettingsChangedTimer_Elapsed;

            AvailableMailboxes.CollectionChanged += AvailableMailboxes_CollectionChanged;
            PropertyChanged += This_PropertyChanged;

            // Runs the first filtering directly instead of through the timer, so the update of
            // FilteredMailboxes is queued as soon as the instance is built.
            FilterMailboxes();
        }

        /// <summary>
        /// The whole update runs on the dispatcher while holding AllMailboxesUpdateLock. Replace,
        /// Add and Remove share one path: old items are removed first, then new items are added, so
        /// a Replace swaps one device mailbox for another. Devices and mailboxes are matched only
        /// by device.Name equal to DisplayName.
        /// </summary>
        private async void RemovableStorageDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                if (e == null)
                {
                    return;
                }

                lock (AllMailboxesUpdateLock)
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Replace:
                        case NotifyCollectionChangedAction.Add:
                        case NotifyCollectionChangedAction.Remove:
                            if (e.OldItems != null)
                            {
                                foreach (var removedItem in e.OldItems)
                                {
                                    // Entries that are not directory infos are skipped.
                                    if (!(removedItem is ILantavoDirectoryInfo device))
                                    {
                                        continue;
                                    }

                                    // Takes the first mailbox with the device's name; its module
                                    // is then found by reference to that same MailboxInfo
                                    // instance.
                                    var mailbox = AllMailboxes.FirstOrDefault(x => x.DisplayName == device.Name);
                                    if (mailbox != null)
                                    {
                                        AllMailboxes.Remove(mailbox);

                                        var mailboxModule = _mailboxModules.FirstOrDefault(x => x.MailboxInfo == mailbox);
                                        if (mailboxModule != null)
                                        {
                                            _mailboxModules.Remove(mailboxModule);
                                        }
                                    }
                                    else
                                    {
                                        // A device with no matching mailbox is only traced, and
                                        // processing continues with the next removed item.
                                        LantavoTracer.TraceInfo("Couldn't remove the mailbox with the name {0} from the collection of all mailboxes, because it couldn't be found.", device.Name);
                                    }
                                }
                            }

                            if (e.NewItems != null)
                            {
                                foreach (var newItem in e.NewItems)
                                {
                                    if (!(newItem is ILantavoDirectoryInfo device))
                                    {
                                        continue;
                                    }

                                    // A name already present is skipped, so adding the same device
                                    // twice still yields one mailbox and one module.
                                    if (AllMailboxes.FirstOrDefault(x => x.DisplayName == device.Name) != null)
                                    {
                                        continue;
                                    }

                                    // Every removable-device mailbox gets the same Id, which is
                                    // why lookups elsewhere also compare DisplayName or the drive
                                    // path prefix. These mailboxes can be read and written but not
                                    // cleaned or transferred.
                                    var mailboxInfo = new LantavoMailboxInfo(-1, device.Name, true, LantavoMailboxGroup.Local, _defaultNamingSchemeForRemovableDevices)
                                    {
                                        IsActive = true,
                                        Id = 5,
                                        MailboxLogo = Convert.FromBase64String(_logoUsbBase64),
                                        LocalizationKey = "MailboxGroup_Local",
                                        CanBeRead = true,
                                        CanBeWritten = true,
                                        CanBeCleaned = false,
                                        CanBeTransfered = false
                                    };

                                    // The module is stored before the mailbox is inserted, so it
                                    // already exists when notifications from AllMailboxes run.
                                    _mailboxModules.Add(_fileSystemManager.CreateMailboxModule(mailboxInfo));

                                    AllMailboxes.InsertMailboxInfo(mailboxInfo);
                                }
                            }

                            break;

                        // Reset removes every mailbox flagged IsLocal and clears all modules.
                        // Iterating a ToList snapshot allows removal from AllMailboxes inside the
                        // loop.
                        case NotifyCollectionChangedAction.Reset:
                            foreach (var mailbox in AllMailboxes.ToList())
                            {
                                if (mailbox != null && mailbox.IsLocal)
                                {
                                    AllMailboxes.Remove(mailbox);
                                }
                            }

                            _mailboxModules.Clear();

                            break;
                    }
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Only a change of Authentication schedules a re-filter; exceptions are traced and not
        /// rethrown out of the event.
        /// </summary>
        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Filter mailboxes when authentication changes.
                    case nameof(ILantavoAuthenticationProvider.Authentication):
                        TriggerFilterMailboxes();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The null-conditional access lets a null event argument fall through without a
                // match.
                switch (e?.PropertyName)
                {
                    case nameof(MailboxFilter):
                        TriggerFilterMailboxes();
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void AvailableMailboxes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Any change to AvailableMailboxes schedules a re-filter, whatever the action.
                TriggerFilterMailboxes();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Delays the filtration for a brief moment so that only one update of the data takes place instead of several.
        /// </summary>
        private void SettingsChangedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Exceptions are traced here because this runs on the timer's thread, where
                // nothing else would catch them.
                FilterMailboxes();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Finds the catalog entry whose request has the same RequestId and marks that mailbox's
        /// helper as needing authentication at url. No match does nothing, and exceptions are
        /// traced and then rethrown.
        /// </summary>
        protected override void HandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url)
        {
            try
            {
                if (MailboxRequestCatalog.TryGetKey(x => x.RequestId == request.RequestId, out var key))
                {
                    // Item1 of the found key is used as the mailbox key for GetMailboxHelper.
                    GetMailboxHelper(key.Item1).SetAuthenticationNeeded(url, request.RequestId);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// toParent selects the target: null goes to the module's root, true to the parent of
        /// directory, false to directory itself. Both non-null cases need a directory, hence the
        /// early return.
        /// </summary>
        protected override void DoSetCurrentDirectory(Guid mailboxKey, bool? toParent, LantavoMailboxObject directory, LantavoMailboxInfo mailbox)
        {
            if (toParent.HasValue && directory == null)
            {
                return;
            }

            // Without a directory the given mailbox is used. Otherwise the mailbox is looked up by
            // the directory's mailbox Id; every drive mailbox has the same Id, so the local mailbox
            // whose drive path starts the directory's path is taken first.
            var mailboxInfo = directory == null ? mailbox : AllMailboxes.FirstOrDefault(x => x.Id == directory.MailboxId && x.IsLocal && x.DisplayName != null && directory.FullPath.StartsWith(x.DisplayName, StringComparison.OrdinalIgnoreCase))
                ?? AllMailboxes.FirstOrDefault(x => x.Id == directory.MailboxId);
            // No matching mailbox means no location change at all.
            if (mailboxInfo == null)
            {
                LantavoTracer.TraceError("Trying to change directory for mailbox {0} not in AllMailboxes list", directory?.MailboxId);
                return;
            }

            // Non-local mailboxes are handed to the base implementation.
            if (!mailboxInfo.IsLocal)
            {
                base.DoSetCurrentDirectory(mailboxKey, toParent, directory, mailbox);
            }

            // The work is queued and not awaited, so this method returns before the location and
            // children are updated.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                var mailboxHelper = GetMailboxHelper(mailboxKey);
                // Matching on both Id and DisplayName is needed because all removable-device
                // mailboxes share one Id.
                var mailboxModule = _mailboxModules.FirstOrDefault(x => x.MailboxInfo.Id == mailboxInfo.Id && x.MailboxInfo.DisplayName == mailboxInfo.DisplayName);
                if (mailboxModule == null)
                {
                    return;
                }

                if (!toParent.HasValue)
                {
                    mailboxHelper.SetCurrentLocation(mailboxModule.GetRoot());
                }
                else if (toParent.Value)
                {
                    mailboxHelper.SetCurrentLocation(mailboxModule.GetParent(directory));
                }
                else
                {
                    mailboxHelper.SetCurrentLocation(directory);
                }

                // Folders get prefix "A" and files "B", so folders list first; for example, folder
                // "Zeta" becomes "AZeta" and sorts before file "Alpha", which becomes "BAlpha".
                mailboxHelper.UpdateChildren(mailboxModule.GetChildren(mailboxHelper.CurrentDirectory).OrderBy(x => (x.IsFile ? "B" : "A") + x.DisplayName, _windowsSortComparer));
            });
        }

        protected override void DoServiceMailboxRequest(Guid mailboxKey, LantavoMailboxRequestType requestType, LantavoMailboxTestPathObject testPathObject)
        {
            // A null test object throws before any lookup is made.
            if (testPathObject == null)
            {
                throw new ArgumentNullException(nameof(testPathObject));
            }

            // Every drive mailbox has the same Id, so the local mailbox whose drive path starts the
            // destination folder is taken first.
            var mailboxInfo = AllMailboxes.FirstOrDefault(x => x.Id == testPathObject.MailboxId && x.IsLocal && x.DisplayName != null && testPathObject.FileDestinationFolder?.StartsWith(x.DisplayName, StringComparison.OrdinalIgnoreCase) == true)
                ?? AllMailboxes.FirstOrDefault(x => x.Id == testPathObject.MailboxId);
            if (mailboxInfo == null)
            {
                LantavoTracer.TraceError("Trying to find mailbox with Id {0} wasn't successful", testPathObject.MailboxId);
                return;
            }

            if (!mailboxInfo.IsLocal)
            {
                base.DoServiceMailboxRequest(mailboxKey, requestType, testPathObject);
            }

            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                var mailboxHelper = GetMailboxHelper(mailboxKey);
                var mailboxModule = _mailboxModules.FirstOrDefault(x => x.MailboxInfo.Id == mailboxInfo.Id && x.MailboxInfo.DisplayName == mailboxInfo.DisplayName);
                if (mailboxModule == null)
                {
                    return;
                }

                // The five parts of the module's test result are passed to the helper unchanged
                // and in the same order.
                var result = mailboxModule.TestPath(testPathObject);

                mailboxHelper.SetPathTestResult(result.Item1, result.Item2, result.Item3, result.Item4, result.Item5);
            });
        }

        private void TriggerFilterMailboxes()
        {
            // Each time this method is called, the currently active timer gets reset, preventing a new filtering process from taking place immediately.
            _settingsChangedTimer.Stop();
            // Restarting resets the countdown; for example, three triggers 50 ms apart produce one
            // filtering run, 100 ms after the last trigger.
            _settingsChangedTimer.Start();
        }

        /// <summary>
        /// Filters <see cref="AvailableMailboxes"/> according to the chosen filter in <see cref="MailboxFilter"/> and authenticates according
        /// to the <see cref="Authentication"/>. The result is put into <see cref="FilteredMailboxes"/> which must not be modified.
        /// </summary>
        private void FilterMailboxes()
        {
            // Filter according to the authentication.
            var allowedMailboxes = AvailableMailboxes.Where(x => x.AllowedByAuthentication(_authenticationProvider.Authentication));

            // Filter according to the filter in MailboxFilter. (Also allow mailboxes with type id -1 to pass the filter.)
            var filteredMailboxes = allowedMailboxes.Where(x => x.DisplayName.ToUpperInvariant().Contains(MailboxFilter.ToUpperInvariant()) || x.MailboxTypeId == -1);

            // Both Where queries are deferred and are only enumerated inside this lambda, so they
            // read Authentication, MailboxFilter and AvailableMailboxes when the dispatcher runs
            // it, not when FilterMailboxes was called.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                // The sort key is a digit concatenated with the name: "1" for type -1 and "2"
                // otherwise, so "1Scan" orders before "2Archive".
                FilteredMailboxes.ClearAndAdd(filteredMailboxes.OrderBy(mailbox => (mailbox.MailboxTypeId == -1 ? 1 : 2) + mailbox.DisplayName));
            });
        }

        /// <summary>
        /// Releases only the timer, after detaching its Elapsed handler; _disposed makes repeated
        /// calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_settingsChangedTimer != null)
                    {
                        _settingsChangedTimer.Elapsed -= SettingsChangedTimer_Elapsed;
                        _settingsChangedTimer.Dispose();
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
