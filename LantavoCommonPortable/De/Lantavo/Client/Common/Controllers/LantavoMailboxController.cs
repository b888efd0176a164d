/*
 * Keeps the client's mailbox lists in step with the service and carries out mailbox browsing,
 * connection tests, path tests, authentication replies and mailbox file transfers. When the base
 * class fires the mailbox-availability change, a task helper fetches all mailboxes and mailbox
 * modules while logged on. It then merges them on the dispatcher, under a lock, into AllMailboxes.
 * Collection events on AllMailboxes keep AvailableMailboxes limited to entries that are both
 * active and visible. Browsing requests are sent in the background and recorded per helper key and
 * request type. Service callbacks go first to a per-request callback dictionary and otherwise to
 * catalog-based handling that drives a per-key LantavoMailboxHelper. Transfers register a target
 * file per transfer id, which the download-acceptor overrides use to place the finished file.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Client;
using System.Collections.Generic;
using System.Collections.Concurrent;
using De.Lantavo.Common.FileSystem;
using PrivoZo.Helpers;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.Localization;
using System.Linq;
using System.Globalization;
using System.Collections.Specialized;
using System.IO;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Client related logic of LantavoMailboxes.
    /// </summary>
    public class LantavoMailboxController : LantavoController, ILantavoMailboxController
    {
        #region Static and Constant Member Declarations

        /// <summary>
        /// Treats two extended mailbox types as equal when their MailboxTypeId values match. It is
        /// passed to UpdateCollectionFrom so that module entries are matched by type id rather than
        /// by instance.
        /// </summary>
        private static readonly IEqualityComparer<LantavoExtendedMailboxType> _mailboxTypeComparer = new LantavoTransformationComparer<LantavoExtendedMailboxType, int>(t => t.MailboxTypeId);

        #endregion

        #region Member Declarations

        /// <summary>
        /// Keyed by helper key and request type, so a new request of the same type for the same key
        /// overwrites the previous entry. Responses that still carry the older request id then fall
        /// into the obsolete branches of the old-call handlers.
        /// </summary>
        protected ConcurrentDictionary<Tuple<Guid, LantavoMailboxRequestType>, LantavoMailboxRequest> MailboxRequestCatalog { get; } = new ConcurrentDictionary<Tuple<Guid, LantavoMailboxRequestType>, LantavoMailboxRequest>();

        /// <summary>
        /// Orders child mailbox objects in GetChildren responses; see the sort key built there.
        /// </summary>
        private readonly LantavoWindowsSortComparer _windowsSortComparer = new LantavoWindowsSortComparer();
        /// <summary>
        /// Holds callbacks for the callback-style requests (GetRootObjectForMailboxRoot,
        /// GetChildrenForMailboxObject), keyed by request id, together with the time of
        /// registration. A response whose request id is found here goes to that callback and never
        /// reaches the catalog-based handling.
        /// </summary>
        private readonly Dictionary<Guid, Tuple<Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError>, DateTime>> _requestIdToCallbackDictionary = new Dictionary<Guid, Tuple<Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError>, DateTime>>();

        //LoggedOn Service / NotLoggedOn
        //GetFromService -> AllMailboxes (UpdateAllMailboxes) -> AvailableMailboxes (Active & Visible)

        //{==BEGIN member variables for GetFromService==}
        protected object AllMailboxesUpdateLock { get; } = new object();

        /// <summary>
        /// One helper per mailbox key, created on first use by GetMailboxHelper and dropped by
        /// RemoveMailboxHelper.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoMailboxHelper> _mailboxHelperCatalog;
        /// <summary>
        /// Watched for changes of its Authentication property, which force Internet email mailboxes
        /// back to an unknown connection state.
        /// </summary>
        private readonly ILantavoAuthenticationProvider _authenticationProvider;

        /// <summary>
        /// Does the whole stuff that has to be done in order to get the availability of all mailboxes updated
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateMailboxes;

        /// <summary>
        /// Saves the target files of all active file transfers with their transfer Id
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ILantavoFileInfo> _transferIdToTargetFileCatalog;
        //{==END==}

        //{==BEGIN member variables for ObservableLists==}

        /// <summary>
        /// Every mailbox that the Service has in store
        /// </summary>
        public ObservableCollection<LantavoMailboxInfo> AllMailboxes { get; } = new ObservableCollection<LantavoMailboxInfo>();

        /// <summary>
        /// Mailboxes the loggedOnUser has permission to use and described to be visible
        /// </summary>
        public ObservableCollection<LantavoMailboxInfo> AvailableMailboxes { get; } = new ObservableCollection<LantavoMailboxInfo>();

        /// <summary>
        /// Available mailboxes for the UI for adding mailboxes.
        /// </summary>
        public ObservableCollection<LantavoExtendedMailboxType> AvailableMailboxModules { get; } = new ObservableCollection<LantavoExtendedMailboxType>();
        //{==END==}

        #endregion

        #region Constructor

        public LantavoMailboxController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoAuthenticationProvider authenticationProvider, ILantavoFileTransferController fileTransferController) : base(communicationContext, changesManager, connectionController)
        {
            // The file transfer controller is only used to register this instance as download
            // acceptor, so it is checked here and not stored.
            if (fileTransferController == null)
            {
                throw new ArgumentNullException(nameof(fileTransferController));
            }

            // Subscribing right after the null check keeps the handler from ever being attached to
            // a missing provider.
            _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
            _authenticationProvider.PropertyChanged += AuthenticationProvider_PropertyChanged;
            // Registers this controller for MailboxFileTransfer interactions, so GetDownloadPath
            // and InformDownloadFinished at the end of the class receive those downloads.
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.MailboxFileTransfer, this);

            //Data related logic
            _mailboxHelperCatalog = new ConcurrentDictionary<Guid, LantavoMailboxHelper>();
            _transferIdToTargetFileCatalog = new ConcurrentDictionary<Guid, ILantavoFileInfo>();
            // The helper runs UpdateMailboxesViaExecutionHelperAsync as its worker whenever it is
            // triggered.
            _executorUpdateMailboxes = new LantavoTaskExecutionHelper("MailboxController-UpdateMailboxes").SetWorker(UpdateMailboxesViaExecutionHelperAsync);

            //General
            AllMailboxes.CollectionChanged += AllMailboxes_CollectionChanged;

            // Pairs the MailboxAvailability change with the update executor in the dictionary
            // handed to the base class.
            FinalizeConstructor(null, new ChangeDictionary
            {
                {LantavoChanges.MailboxAvailability, _executorUpdateMailboxes}
            });
        }

        #endregion

        #region Additional Gui-Logic Functions

        /// <summary>
        /// When the Authentication property changes, every mailbox that is in the Email group with
        /// Internet recipient mode gets LastValidState Unknown, which makes the UI show a
        /// confirmation again.
        /// </summary>
        private void AuthenticationProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Any other property change on the provider is ignored.
                if (e.PropertyName == nameof(ILantavoAuthenticationProvider.Authentication))
                {
                    //all Internet Mailboxes must be completely reinitialized
                    foreach (var mbInfo in AllMailboxes.Where(x =>
                                                                  x.EmailRecipientMode ==
                                                                  LantavoEmailAddressMode.Internet &&
                                                                  x.Group ==
                                                                  LantavoMailboxGroup.Email
                                                             ))
                    {
                        //force a confirmation-popup
                        mbInfo.LastValidState = LantavoMailboxConnectionState.Unknown;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only traced, because an exception thrown from an event handler
                // would escape into the provider that raised the event.
                LantavoTracer.TraceException(ex);
            }
        }
        /// <summary>
        /// Reacts to change of mailboxes in alLMailboxes list and updates list of available mailboxes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllMailboxes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Keeps AvailableMailboxes and the per-mailbox PropertyChanged subscriptions in
                // step with changes to AllMailboxes.
                switch (e.Action)
                {
                    // Add, Remove and Replace share one path: old items are unhooked and dropped
                    // from AvailableMailboxes, and new items are hooked and filtered in. For
                    // example, replacing A with B unhooks and removes A, then hooks B and inserts
                    // it only if it is active and visible.
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        // OldItems is null for Add, so only Remove and Replace run this loop.
                        if (e.OldItems != null)
                        {
                            LantavoMailboxInfo mailbox = null;
                            foreach (var oldItem in e.OldItems)
                            {
                                mailbox = oldItem as LantavoMailboxInfo;
                                if (mailbox != null)
                                {
                                    // Unhooking here keeps a mailbox that has left AllMailboxes
                                    // from editing AvailableMailboxes later through
                                    // Mailbox_PropertyChanged.
                                    mailbox.PropertyChanged -= Mailbox_PropertyChanged;
                                    AvailableMailboxes.Remove(mailbox);
                                }
                            }
                        }
                        // NewItems is null for Remove, so only Add and Replace run this loop.
                        if (e.NewItems != null)
                        {
                            LantavoMailboxInfo mailbox = null;
                            foreach (var newItem in e.NewItems)
                            {
                                mailbox = newItem as LantavoMailboxInfo;
                                if (mailbox != null)
                                {
                                    // The subscription lets later IsActive or IsVisible changes
                                    // move the mailbox into or out of AvailableMailboxes.
                                    mailbox.PropertyChanged += Mailbox_PropertyChanged;
                                    UpdateAvailableMailboxesBy(mailbox);
                                }
                            }
                        }
                        break;

                    // A Reset supplies no item lists, so AvailableMailboxes is emptied entry by
                    // entry from its own contents.
                    case NotifyCollectionChangedAction.Reset:
                        LantavoMailboxInfo x = null;
                        // ToList takes a snapshot, because removing from the collection while
                        // enumerating it directly would throw.
                        foreach (var item in AvailableMailboxes.ToList())
                        {
                            x = item;
                            if (x != null)
                            {
                                x.PropertyChanged -= Mailbox_PropertyChanged;
                                AvailableMailboxes.Remove(x);
                            }
                        }
                        break;

                    //change positions of the elemeents to be included to available mailboxes list to meet the changed order of AllMailboxes
                    case NotifyCollectionChangedAction.Move: //move elements in available mailboxes to meet new order

                        // Set when a moved mailbox cannot be repositioned in place, so that one
                        // full reorder runs after the loop instead of one per item.
                        bool isReorderNeeded = false;
                        //due to the fact that in the move action we don't know if the item was removed from AvailableMailboxes we have to iterate all of the moved ones
                        foreach (LantavoMailboxInfo mailbox in e.NewItems)
                        {
                            // Mailboxes that are not in AvailableMailboxes have no position there
                            // to adjust.
                            if (AvailableMailboxes.Contains(mailbox))
                            {
                                if (!AvailableMailboxes.UpdateMailboxPosition(mailbox))
                                {
                                    isReorderNeeded = true;
                                }
                            }
                        }

                        if (isReorderNeeded)
                        {
                            // Rebuilds the order of AvailableMailboxes using
                            // LantavoMailboxInfo.CreateSortKey.
                            AvailableMailboxes.ReorderCollection(LantavoMailboxInfo.CreateSortKey, false, false);
                        }
                        break;

                    // Any other action leaves AvailableMailboxes untouched.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Occurs when a mailbox has changes in its IsActive or IsVisible property and update available mailboxes accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Mailbox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The method is async void, so this try/catch is the only place where a failure of the
            // dispatcher call can be caught; it is traced and not rethrown.
            try
            {
                // The list update runs on the dispatcher, because the change may be raised off the
                // UI thread and AvailableMailboxes is an observable collection bound to the UI.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    // Only IsVisible and IsActive affect membership in AvailableMailboxes; other
                    // property changes are ignored.
                    if (e.PropertyName == nameof(LantavoMailboxInfo.IsVisible) ||
                        e.PropertyName == nameof(LantavoMailboxInfo.IsActive))
                    {
                        var mb = sender as LantavoMailboxInfo;
                        UpdateAvailableMailboxesBy(mb);
                    }
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Removes or insert mailboxInfo in AvailableMailboxes-List according to its IsActive and IsVisible property.
        /// </summary>
        /// <param name="mailboxInfo">The mailbox the list should be updated by.</param>
        private void UpdateAvailableMailboxesBy(LantavoMailboxInfo mailboxInfo)
        {
            // A null mailbox is ignored. A listed mailbox that is inactive or hidden is removed
            // and the method returns. An unlisted mailbox that is active and visible is inserted.
            // For example, a listed mailbox with IsActive false is removed, and an unlisted one
            // with IsActive and IsVisible true is inserted through InsertMailboxInfo.
            if (mailboxInfo != null)
            {
                if (AvailableMailboxes.Contains(mailboxInfo))
                {
                    if (!mailboxInfo.IsVisible || !mailboxInfo.IsActive)
                    {
                        AvailableMailboxes.Remove(mailboxInfo);
                        // Returning here keeps the insert check below from running on a mailbox
                        // that has just been removed.
                        return;
                    }
                }

                // Contains is checked again, so a mailbox that is already listed and still
                // qualifies is not inserted twice.
                if (!AvailableMailboxes.Contains(mailboxInfo) &&
                    mailboxInfo.IsVisible && mailboxInfo.IsActive)
                {
                    AvailableMailboxes.InsertMailboxInfo(mailboxInfo);
                }
            }
        }
        #endregion

        #region Data Related Functions

        /// <summary>
        /// Queries all Mailboxes and MailboxModules from server and updates list on client accordingly in case Client is LoggedOn.
        /// </summary>
        private async Task UpdateMailboxesViaExecutionHelperAsync()
        {
            var comparer = new LantavoMailboxObjectEqualityComparer();
            // Read once, so both fetches follow the same decision. When logged off, both lists
            // come out empty and the merge below drops every non-local mailbox.
            var getLatest = ConnectionController.IsLoggedOn;
            // The ?? turns a null result from a failed fetch, or a skipped fetch, into an empty
            // list, so the merge never meets null.
            var latestAllMailboxes = ((getLatest ? await GetLatestMailboxesAsync().ConfigureAwait(false) : null) ?? Array.Empty<LantavoMailboxInfo>()).ToList();
            var latestAvailableMailboxModules = (getLatest
                ? await GetLatestAvailableMailboxModulesAsync().ConfigureAwait(false)
                : null) ?? Array.Empty<LantavoMailboxType>();

            // The merge runs on the dispatcher because it changes UI-bound collections. The lock
            // is shared with CreateNewMailbox, so a newly created mailbox is not inserted in the
            // middle of a merge.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    lock (AllMailboxesUpdateLock)
                    {
                        var reorderMailboxes = false;
                        LantavoMailboxInfo origMailbox = null;
                        // Removes mailboxes the service no longer reports. Local mailboxes are
                        // kept, because they never come from the service. ToList snapshots the
                        // matches before removal, and each removal also clears the mailbox from
                        // AvailableMailboxes through the collection handler.
                        foreach (var removed in AllMailboxes.Where(x => latestAllMailboxes.All(y => y.Id != x.Id) && !x.IsLocal).ToList())
                        {
                            AllMailboxes.Remove(removed);
                        }

                        foreach (var latest in latestAllMailboxes.ToList())
                        {
                            // Mailboxes are matched by Id. Existing instances are updated in
                            // place, so references held elsewhere and their event subscriptions
                            // stay valid.
                            origMailbox = AllMailboxes.FirstOrDefault(x => x.Id == latest.Id);

                            //added
                            if (origMailbox == null)
                            {
                                // InsertMailboxInfo raises Add, which hooks the new mailbox and
                                // filters it into AvailableMailboxes.
                                AllMailboxes.InsertMailboxInfo(latest);
                            }
                            //changed
                            else
                            {
                                // Copying the content can change IsActive or IsVisible, which then
                                // updates AvailableMailboxes through Mailbox_PropertyChanged.
                                origMailbox.CopyContentFrom(latest, true);

                                // A false result marks that the changed content needs a full
                                // reorder, which is done once after the loop.
                                if (!AllMailboxes.UpdateMailboxPosition(origMailbox))
                                {
                                    reorderMailboxes = true;
                                }
                            }
                        }

                        if (reorderMailboxes)
                        {
                            // Reordering raises Move events, which the collection handler mirrors
                            // in AvailableMailboxes.
                            AllMailboxes.ReorderCollection(LantavoMailboxInfo.CreateSortKey, false, false);
                        }

                        if (latestAvailableMailboxModules != null)
                        {
                            // Each service type is wrapped in an extended type that can carry
                            // links to alternative types.
                            var extendedMailboxTypeCollection = latestAvailableMailboxModules.Select(x => new LantavoExtendedMailboxType(x)).ToList();

                            //relate types in any case
                            var mailboxEmail = extendedMailboxTypeCollection.FirstOrDefault(x => x.MailboxTypeId == 10);
                            // When both type ids 10 and 8 are present, the two types are linked as
                            // each other's alternatives with fixed display names, and the type-8
                            // entry is hidden. When either is missing, no links are set.
                            var mailboxEmailOffice365 = extendedMailboxTypeCollection.FirstOrDefault(x => x.MailboxTypeId == 8);
                            //related types are important and should be ordered equal with displayNames of the top mailbox-type changed
                            if (mailboxEmail != null && mailboxEmailOffice365 != null)
                            {
                                // These display names are fixed strings and do not go through
                                // localization.
                                mailboxEmail.Alternative1DisplayName = "MFA";
                                mailboxEmail.Alternative2 = mailboxEmailOffice365;
                                mailboxEmail.Alternative2DisplayName = "User / Password";

                                mailboxEmailOffice365.Alternative1 = mailboxEmail;
                                mailboxEmailOffice365.Alternative1DisplayName = "MFA";
                                mailboxEmailOffice365.Alternative2DisplayName = "User / Password";
                                //hide alternative 2 in ui by defalt
                                mailboxEmailOffice365.Hidden = true;
                            }

                            // Brings the bound module list in line with the fresh list, matching
                            // entries by MailboxTypeId through _mailboxTypeComparer.
                            AvailableMailboxModules.UpdateCollectionFrom(extendedMailboxTypeCollection, _mailboxTypeComparer);
                        }
                    }
                }
            ).ConfigureAwait(false);
        }

        #endregion

        #region Communication Methods

        /// <summary>
        /// Requests latest data for all mailboxes asynchronously and returns result or null.
        /// </summary>
        /// <returns>The awaitable task with the mailboxes or null.</returns>
        private Task<IEnumerable<LantavoMailboxInfo>> GetLatestMailboxesAsync()
        {
            // The catch only covers an InvalidOperationException thrown synchronously by
            // ExecuteAsync while starting the call; it turns that into a completed task with null,
            // which the caller replaces with an empty list. A task that faults later still throws
            // into the awaiting caller.
            try
            {
                return CommunicationContext.ExecuteAsync(service => service.ServiceGetMailboxes(), "service.ServiceGetMailboxes()", nameof(GetLatestMailboxesAsync));
            }
            catch (InvalidOperationException)
            {
                return Task.FromResult<IEnumerable<LantavoMailboxInfo>>(null);
            }
        }

        /// <summary>
        /// Requests Mailbox Modules asynchronously and returns result or null.
        /// </summary>
        /// <returns>The awaitable task with the mailbox modules or null.</returns>
        private Task<IEnumerable<LantavoMailboxType>> GetLatestAvailableMailboxModulesAsync()
        {
            // Same pattern as GetLatestMailboxesAsync: a synchronous InvalidOperationException
            // becomes a null result, which the caller treats as an empty module list.
            try
            {
                return CommunicationContext.ExecuteAsync(service => service.ServiceGetAvailableMailboxModules(), "service.ServiceGetAvailableMailboxModules()", nameof(GetLatestAvailableMailboxModulesAsync));
            }
            catch (InvalidOperationException)
            {
                return Task.FromResult<IEnumerable<LantavoMailboxType>>(null);
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Raised when the service reports through ServiceCallbackHandleServerFileUpload that a
        /// server-side file upload has finished, with its request id and success flag.
        /// </summary>
        public event EventHandler<LantavoServerFileUploadFinishedEventArgs> ServerFileUploadFinished;

        #endregion

        #region Event Invocation
        private void OnServerFileUploadFinished(LantavoServerFileUploadFinishedEventArgs e)
        {
            // Raising goes through the shared helper rather than invoking the delegate directly.
            LantavoNewToolsPortable.Raise(ServerFileUploadFinished, this, e);
        }

        private void OnServerFileUploadFinished(Guid requestId, bool success)
        {
            // Wraps the service callback values into event args before raising.
            OnServerFileUploadFinished(new LantavoServerFileUploadFinishedEventArgs(requestId, success));
        }
        #endregion

        #region Helper Methods

        private void DoServiceMailboxRequest(Guid mailboxKey, LantavoMailboxRequestType requestType, ILantavoFileInfoBasic source)
        {
            // Used for requests that carry no extra parameter: an empty string is passed on as the
            // parameter.
            DoServiceMailboxRequest(mailboxKey, requestType, source, string.Empty);
        }

        /// <summary>
        /// Precondition: source.MailboxId must be in AllMailboxes, because First throws
        /// InvalidOperationException otherwise.
        /// </summary>
        private void DoServiceMailboxRequest(Guid mailboxKey, LantavoMailboxRequestType requestType, ILantavoFileInfoBasic source, string requestParameter)
        {
            LantavoTracer.TraceInfo("Starting mailbox request {0}", requestType);

            var request = new LantavoMailboxRequest(requestType, source);

            //if a mailbox request for an email account is send we expect the requestParameter to be the email-address
            var grp = AllMailboxes.First(x => x.Id == source.MailboxId).Group;
            // For the Email and EmailOffice365 groups, requestParameter is used as the recipient
            // email address of the request; for other groups it is dropped.
            if (grp == LantavoMailboxGroup.Email || grp == LantavoMailboxGroup.EmailOffice365)
            {
                request.CurrentRecipientEmailAddress = requestParameter;
            }

            // Recording the request and starting the service call both happen in
            // SendMailboxRequest.
            SendMailboxRequest(mailboxKey, request);
        }

        private void SendMailboxRequest(Guid mailboxKey, LantavoMailboxRequest request)
        {
            // The request is recorded before the service call starts, so a response that arrives
            // quickly can still be matched by its request id. A previous request of the same type
            // for the same key is replaced here.
            MailboxRequestCatalog[new Tuple<Guid, LantavoMailboxRequestType>(mailboxKey, request.RequestType)] = request;

            //find the source mailbox and reset the visual state for mailbox helper instance
            var sourceMbInfo = default(LantavoMailboxInfo);
            // The source mailbox is taken from SourceMailboxObject, or from TestPathObject for
            // path tests.
            if (request != null)
            {
                if (request.SourceMailboxObject != null)
                {
                    sourceMbInfo = AllMailboxes.FirstOrDefault(x => x.Id == request.SourceMailboxObject.MailboxId);
                }
                else if (request.TestPathObject != null)
                {
                    sourceMbInfo = AllMailboxes.FirstOrDefault(x => x.Id == request.TestPathObject.MailboxId);
                }

                // GetRoot requests leave the connection state unchanged; every other request shows
                // Checking until a response or error sets Finished or Error.
                if (sourceMbInfo != null && request.RequestType != LantavoMailboxRequestType.GetRoot)
                {
                    //set state to "Checking"  -> do not await!            
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => sourceMbInfo.LastValidState = LantavoMailboxConnectionState.Checking);
                }
            }

            // Task.Run keeps the caller from blocking on the service call. Its return value is not
            // used here; results come back through the ServiceCallback methods.
            Task.Run(() => CommunicationContext.Execute(service => service.ServiceMailboxRequest(request), "service." + nameof(ILantavoService.ServiceMailboxRequest) + "(request)", nameof(SendMailboxRequest)));
        }

        /// <summary>
        /// Handles errors for catalog-based requests. When the request id is still in the catalog,
        /// the source mailbox is marked Error and a sign-in-necessary error is forwarded to the
        /// key's helper. Otherwise the mailbox is looked up from the MailboxId in the error.
        /// </summary>
        private void ServiceCallbackHandleMailboxResponseErrorOldCall(Guid requestId, LantavoMailboxError mailboxError)
        {
            // TryGetKey searches the catalog entries for the one whose request holds this request
            // id; a request that has since been replaced by a newer one of the same type is no
            // longer found.
            if (MailboxRequestCatalog.TryGetKey(x => x.RequestId == requestId, out var mailboxKey) &&
                MailboxRequestCatalog.TryGetValue(mailboxKey, out var request))
            {
                // GetMailboxHelper uses GetOrAdd, so a helper is created if the key has none yet.
                var mailboxHelper = GetMailboxHelper(mailboxKey.Item1);

                //find the source mailbox and reset the lastValidState
                var sourceMbInfo = default(LantavoMailboxInfo);

                // Only requests with a SourceMailboxObject get their mailbox marked here;
                // path-test requests, which carry a TestPathObject, keep their state.
                if (request != null && request.SourceMailboxObject != null)
                {
                    sourceMbInfo = AllMailboxes.FirstOrDefault(x => x.Id == request.SourceMailboxObject.MailboxId);

                    if (sourceMbInfo != null)
                    {
                        //set state to "Error"
                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => sourceMbInfo.LastValidState = LantavoMailboxConnectionState.Error);
                    }
                }

                //Handle specific errors
                if (mailboxError != null)
                {
                    switch (mailboxError.ErrorType)
                    {
                        // Tells the helper that authentication is needed; the true argument is
                        // passed through unchanged.
                        case LantavoMailboxErrorType.AuthenticationError_SignInNecessary:

                            LantavoDispatcherHelper.RunNormalPriorityAsync(() => mailboxHelper.FinishMailboxAuthenticationNeeded(true));
                            break;
                    }
                }
            }
            else // old request did not work (e.g. probably not migrated yet)
            {
                // Used when the request id is unknown; the mailbox id is read from the error
                // itself, which the public caller has already checked for null.
                var sourceMbInfo =
                    AllMailboxes.FirstOrDefault(x => x.Id == mailboxError.MailboxId);

                if (sourceMbInfo != null)
                {
                    //set state to "Error"
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => sourceMbInfo.LastValidState = LantavoMailboxConnectionState.Error);
                }
            }

            // The request id is traced in both branches, whether or not it was found.
            LantavoTracer.TraceDebug("Mailbox request failed. Request ID = {0}", requestId);
        }

        /// <summary>
        /// Handles responses for catalog-based requests. When the request id is still in the
        /// catalog, the source mailbox is marked Finished and the response is applied to the key's
        /// helper. Otherwise only the mailbox state is updated from the response's own MailboxId.
        /// </summary>
        private void ServiceCallbackHandleMailboxResponseMailboxObjectsOldCall(Guid requestId, LantavoMailboxResponse mailboxResponse)
        {
            if (mailboxResponse == null)
            {
                return;
            }


            // Same lookup as in the error handler; a request that has been replaced cannot be
            // found by its old id.
            if (MailboxRequestCatalog.TryGetKey(x => x.RequestId == requestId, out var mailboxKey) &&
                MailboxRequestCatalog.TryGetValue(mailboxKey, out var request))
            {
                //get mailboxhelper
                var mailboxHelper = GetMailboxHelper(mailboxKey.Item1);

                //update the source mailbox state
                var sourceMbInfo = default(LantavoMailboxInfo);

                if(request != null)
                {
                    var mailboxId = int.MinValue;
                    // Path-test requests carry their mailbox id in TestPathObject, and all others
                    // in SourceMailboxObject; the int.MinValue start value is always overwritten
                    // here.
                    mailboxId = request.RequestType == LantavoMailboxRequestType.TestPath ? request.TestPathObject.MailboxId : request.SourceMailboxObject.MailboxId;
                    sourceMbInfo = AllMailboxes.FirstOrDefault(x => x.Id == mailboxId);

                    // As in SendMailboxRequest, GetRoot does not touch the connection state, so
                    // only other request types are marked Finished.
                    if (sourceMbInfo != null && request.RequestType != LantavoMailboxRequestType.GetRoot)
                    {
                        //set state to "Finished"
                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => sourceMbInfo.LastValidState = LantavoMailboxConnectionState.Finished);
                    }
                }

                //determine request type                
                LantavoTracer.TraceInfo("Handling mailbox request {0}", request.RequestType);

                //update notifies the view
                ServiceCallbackHandleMailboxResponseMailboxObjectsOldCallRequestType(mailboxResponse, request, mailboxHelper);
            }
            //Is it permanently obsolete or the result of a recent request ?
            else
            {
                // The response is obsolete for the helper, but its mailbox still leaves the
                // Checking state that its send had set.
                var sourceMbInfo =
                AllMailboxes.FirstOrDefault(x => x.Id == mailboxResponse.MailboxId);

                if (sourceMbInfo != null && mailboxResponse.RequestType != LantavoMailboxRequestType.GetRoot)
                {
                    //set state to "Finished"
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => sourceMbInfo.LastValidState = LantavoMailboxConnectionState.Finished);
                }
                // The response content is not applied to any helper in this branch.
                LantavoTracer.TraceDebug("Mailbox response for request '{0}'. OBSOLETE DUE TO A RECENT REQUEST.", requestId);
            }
        }

        /// <summary>
        /// Applies a response to the helper according to the request type and returns true only for
        /// types it does not handle. All helper updates are dispatched to the UI thread without
        /// being awaited.
        /// </summary>
        private bool ServiceCallbackHandleMailboxResponseMailboxObjectsOldCallRequestType(LantavoMailboxResponse mailboxResponse, LantavoMailboxRequest request, LantavoMailboxHelper mailboxHelper)
        { 
            
            var requestNotFound = false;
            switch (request.RequestType)
            {
                //the root and the parent get handled the same way
                case LantavoMailboxRequestType.GetRoot:
                // Root and parent responses both carry one object, which becomes the helper's new
                // location.
                case LantavoMailboxRequestType.GetParent:
                    if (mailboxResponse.MailboxObject == null)
                    {
                        LantavoTracer.TraceInfo("The mailbox response object for the request type {0} is null.", request.RequestType);
                    }
                    else
                    {
                        //update the current LantavoMailboxInfo object with the new information  
                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => mailboxHelper.SetLocation(mailboxResponse.MailboxObject)).WaitNot(request.RequestType == LantavoMailboxRequestType.GetParent ? "ServiceCallbackHandleMailboxResponseMailboxObjects.GetParent" : "ServiceCallbackHandleMailboxResponseMailboxObjects.GetRoot");
                    }
                    break;

                case LantavoMailboxRequestType.GetChildren:
                    // A null list leaves the helper's children as they are; only a trace entry is
                    // written.
                    if (mailboxResponse.MailboxObjects == null)
                    {
                        LantavoTracer.TraceInfo("The mailbox response object for the request type {0} is null.", request.RequestType);
                    }
                    else
                    {
                        //Clear all the childs / add the new childs
                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => mailboxHelper.UpdateChildren(mailboxResponse.MailboxObjects.OrderBy(x => (x.IsFile ? "B" : "A") + x.DisplayName, _windowsSortComparer))).WaitNot("ServiceCallbackHandleMailboxResponseMailboxObjects.GetChildren");
                    }
                    break;

                case LantavoMailboxRequestType.TestPath:                    
                    // All path-test values, including the suggested unique name and the
                    // naming-schema counter, are passed to the helper unchanged.
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => mailboxHelper.SetPathTestResult(mailboxResponse.PathExists, mailboxResponse.SuggestedUniqueName, mailboxResponse.OriginalFilePath, mailboxResponse.NewNamingSchema, mailboxResponse.NewNamingSchemaCounter));
                    break;

                //cases we don't need to respond to
                case LantavoMailboxRequestType.TestConnection:
                // Connection tests only need the state change already made by the caller.
                case LantavoMailboxRequestType.TestConnectionExplicit:
                    break;

                default:
                    // Unknown request types are reported through the return value.
                    requestNotFound = true;
                    break;
            }

            return requestNotFound;
        }
        #endregion

        #region ILantavoMailboxController Members

        public void AddOrUpdateListEntry(LantavoMailboxInfo mailbox)
        {
            // Local mailboxes are never sent to the service; the single mailbox is wrapped in a
            // one-element array for the batch call.
            if (mailbox != null && mailbox.IsLocal == false) // should not do add or update of local mailboxes
            {
                CommunicationContext.Execute(service => service.ServiceAddUpdateMailboxes(new LantavoMailboxInfo[] { mailbox }), $"service.{nameof(ILantavoService.ServiceAddUpdateMailboxes)}(new {nameof(LantavoMailboxInfo)}[] {{ mailbox }})", nameof(AddOrUpdateListEntry));
            }
        }

        #endregion
        #region ILantavoMailboxController Members

        public void CustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path)
        {
            // Forwards the upload request unchanged; the result is expected through
            // ServiceCallbackHandleServerFileUpload and the ServerFileUploadFinished event.
            CommunicationContext.Execute(service => service.ServiceCustomFilesToMailbox(requestId, requestedFileType, mailboxId, path), $"service.{nameof(ILantavoService.ServiceCustomFilesToMailbox)}(requestId,requestedFileType,mailboxId,path)", nameof(CustomFilesToMailbox));            
        }
        #endregion

        #region ILantavoMailboxController Members
        /// <summary>
        /// Callback-style root request. The callback is registered under the request id before the
        /// call starts, so the response can find it. The request is not put in
        /// MailboxRequestCatalog and no connection state is set.
        /// </summary>
        public void GetRootObjectForMailboxRoot(int mailboxId, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError> callback)
        {
            ILantavoFileInfoBasic sourceMailbox = new LantavoFileInfoBasic(mailboxId);

            LantavoTracer.TraceInfo("Starting mailbox request {0}", LantavoMailboxRequestType.GetRoot);
            //only search mailbox id -> means old request case            
            var request = new LantavoMailboxRequest(LantavoMailboxRequestType.GetRoot, sourceMailbox);

            // Dictionary.Add throws on a duplicate key; each new LantavoMailboxRequest is expected
            // to bring its own RequestId.
            _requestIdToCallbackDictionary.Add(request.RequestId, new Tuple<Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError>, DateTime>(callback, DateTime.Now));
            Task.Run(() => CommunicationContext.Execute(service => service.ServiceMailboxRequest(request), "service." + nameof(ILantavoService.ServiceMailboxRequest) + "(request)", nameof(GetRootObjectForMailboxRoot)));
        }

        /// <summary>
        /// Callback-style children request. It marks the source mailbox Checking, registers the
        /// callback under the request id, and then sends the request in the background.
        /// </summary>
        public void GetChildrenForMailboxObject(LantavoMailboxObject parent, Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError> callback)
        {
            LantavoTracer.TraceInfo("Starting mailbox request {0}", LantavoMailboxRequestType.GetChildren);
            
            var request = new LantavoMailboxRequest(LantavoMailboxRequestType.GetChildren, parent);

            //find the source mailbox and reset the visual state for mailbox helper instance
            if (request != null)
            {
                if (request.SourceMailboxObject != null)
                {
                    var sourceMbInfo = AllMailboxes.FirstOrDefault(x => x.Id == request.SourceMailboxObject.MailboxId);

                    if (sourceMbInfo != null)
                    {
                        //set state to "Checking"  -> do not await!  
                        LantavoDispatcherHelper.RunNormalPriorityAsync(() => sourceMbInfo.LastValidState = LantavoMailboxConnectionState.Checking);
                    }
                }
            }          

            // The callback is stored before Task.Run, so a fast response still finds it.
            _requestIdToCallbackDictionary.Add(request.RequestId, new Tuple<Action<IEnumerable<LantavoMailboxObject>, LantavoMailboxError>, DateTime>(callback, DateTime.Now));
            Task.Run(() => CommunicationContext.Execute(service => service.ServiceMailboxRequest(request), "service." + nameof(ILantavoService.ServiceMailboxRequest) + "(request)", nameof(GetChildrenForMailboxObject)));
        }

        /// <summary>
        /// Looks up the catalog entry whose request id equals the given guid and sends the
        /// authentication result for that request; if none matches, nothing is sent.
        /// </summary>
        public void FinishMailboxAuthenticationNeeded(Guid mailboxKey, bool canceled)
        {
            // FirstOrDefault on the dictionary yields a pair with a null Value when nothing
            // matches, which the check below relies on.
            var matchingRequestKvp = MailboxRequestCatalog.FirstOrDefault(x => x.Value.RequestId == mailboxKey);

            if (matchingRequestKvp.Value != null)
            {
                CommunicationContext.Execute(service => service.ServiceMailboxAuthentication(matchingRequestKvp.Value, canceled), "service.ServiceMailboxAuthentication(request, canceled)", nameof(FinishMailboxAuthenticationNeeded));
            }
        }

        /// <summary>
        /// The code is forwarded without any catalog lookup; the outcome comes back as an ordinary
        /// mailbox response or error.
        /// </summary>
        public void DispatchAuthorizationCode(Guid requestId, string code)
        {
            //call server with the found code to set it for origianal request
            //server should respond about success via normal request response
            CommunicationContext.Execute(service => service.ServiceDispatchAuthorizationCode(requestId, code), "service.ServiceDispatchAuthorizationCode(requestID, authorizationCode)", nameof(DispatchAuthorizationCode));
        }

        public void DispatchAuthorizationCompleted(Guid requestId)
        {
            // Same lookup as FinishMailboxAuthenticationNeeded; a request that has been replaced
            // since is reported as missing.
            var matchingRequestKvp = MailboxRequestCatalog.FirstOrDefault(x => x.Value.RequestId == requestId);

            if (matchingRequestKvp.Value != null)
            {
                //call server with the found code to set it for origianal request
                //server should respond about success via normal request response
                CommunicationContext.Execute(service => service.ServiceMailboxAuthentication(matchingRequestKvp.Value, false), "service.ServiceMailboxAuthentication(request, canceled)", nameof(DispatchAuthorizationCompleted));
            }
            else
            {
                LantavoTracer.TraceInfo("Can't complete authentication, because the original request for the request id {0} doesn't exist anymore.", requestId);
            }
        }

        #endregion

        #region ILantavoMailboxController Members

        /// <summary>
        /// Asks the service for a new mailbox of the given type and inserts it into AllMailboxes
        /// before filling in its local defaults. Returns null when the service returns none.
        /// </summary>
        public LantavoMailboxInfo CreateNewMailbox(LantavoMailboxType mailboxType)
        {
            if (mailboxType == null)
            {
                throw new ArgumentNullException(nameof(mailboxType));
            }

            var newMailbox = default(LantavoMailboxInfo);

            // Holding the lock keeps an availability merge from running between the service call
            // and the insert.
            lock (AllMailboxesUpdateLock)
            {
                newMailbox = CommunicationContext.Execute(service => service.ServiceCreateMailbox(mailboxType), $"service.{nameof(ILantavoService.ServiceCreateMailbox)}(mailboxType)", nameof(CreateNewMailbox));

                if (newMailbox != null)
                {
                    //from here on it's all about updating the UI                
                    //this is just for the extra fast feedback for the cases when the service did no further changes to mailbox
                    AllMailboxes.InsertMailboxInfo(newMailbox);

                    // The display name and naming schema come from localized resources of the
                    // current culture.
                    newMailbox.DisplayName = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_NewMailboxName");
                    //set naming schema if mailbox has naming schema functionality
                    if (mailboxType.RequiredFields.HasFlag(LantavoMailboxSetupFields.NamingSchema))
                    {
                        newMailbox.NamingSchema = LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_MailboxDefaultNamingScheme");
                    }

                    //by default new mailboxes are a good thing, so they get active and visible
                    newMailbox.IsVisible = true;
                    // Once both flags are true, the property handler adds the mailbox to
                    // AvailableMailboxes on the dispatcher.
                    newMailbox.IsActive = true;
                }
            }

            return newMailbox;
        }

        public void EmptyMailbox(int mailboxId)
        {
            // Forwards to the service; no local list is changed here.
            CommunicationContext.Execute(service => service.ServiceEmptyMailbox(mailboxId), $"service.{nameof(ILantavoService.ServiceEmptyMailbox)}(mailboxId)", nameof(EmptyMailbox));
        }

        public void TransferMailbox(int mailboxId, ILantavoFileInfo targetFile)
        {
            // A fresh transfer id ties the later download back to its target file; the service
            // passes it back as customId in the download-acceptor calls.
            var transferId = Guid.NewGuid();
            // A failed TryAdd is only traced; the service call still goes ahead.
            if (!_transferIdToTargetFileCatalog.TryAdd(transferId, targetFile))
            {
                LantavoTracer.TraceWarning("Add file path for transferId {0} failed.", transferId);
            }

            CommunicationContext.Execute(service => service.ServiceTransferMailbox(mailboxId, transferId), $"service.{nameof(ILantavoService.ServiceTransferMailbox)}(mailboxId, transferId)", nameof(TransferMailbox));
        }
        #endregion

        #region ILantavoMailboxController Members

        public void SetCurrentDirectory(Guid mailboxKey, LantavoMailboxObject directory)
        {
            // toParent false means moving into the given directory and loading its children.
            DoSetCurrentDirectory(mailboxKey, false, directory, null);
        }

        public void SetCurrentDirectoryToParent(Guid mailboxKey, LantavoMailboxObject directory)
        {
            // toParent true means requesting the parent of the given directory.
            DoSetCurrentDirectory(mailboxKey, true, directory, null);
        }

        public void SetCurrentDirectoryToRoot(Guid mailboxKey, LantavoMailboxInfo mailbox)
        {
            // toParent null means going to the root of the given mailbox; no directory is
            // involved.
            DoSetCurrentDirectory(mailboxKey, null, null, mailbox);
        }

        #endregion

        #region ILantavoMailboxController Members

        public void TestMailboxConnection(Guid mailboxHelperKey, int mailboxId)
        {
            // Uses the overload without parameter, so an email mailbox gets an empty recipient
            // address.
            DoServiceMailboxRequest(mailboxHelperKey, LantavoMailboxRequestType.TestConnection, new LantavoFileInfoBasic(mailboxId));
        }

        public void TestMailboxConnectionExplicit(Guid mailboxHelperKey, int mailboxId, string parameter)
        {
            // For email mailboxes the parameter becomes the recipient address to test with.
            DoServiceMailboxRequest(mailboxHelperKey, LantavoMailboxRequestType.TestConnectionExplicit, new LantavoFileInfoBasic(mailboxId), parameter);
        }

        public void TestScanToFileDestinationPath(Guid mailboxKey, LantavoScanSetting scanSetting, string currentNamingSchema, int namingSchemaCounter)
        {
            // The scan setting is required, because the test-path object is built from its file
            // fields.
            if (scanSetting == null)
            {
                throw new ArgumentNullException(nameof(scanSetting));
            }

            // The argument is a LantavoMailboxTestPathObject, so this calls the protected overload
            // for that type, which skips the email-address step.
            DoServiceMailboxRequest(
                mailboxKey,
                LantavoMailboxRequestType.TestPath,
                new LantavoMailboxTestPathObject(
                    scanSetting.FileMailboxId,
                    scanSetting.FileDestinationFolder,
                    scanSetting.FileName,
                    scanSetting.FileFormatOutputSetting.DefaultExtension,
                    scanSetting.DoIncrementFileName,
                    currentNamingSchema,
                    namingSchemaCounter));
        }

        #endregion

        #region ILantavoMailboxController Members

        public LantavoMailboxHelper GetMailboxHelper(Guid mailboxKey)
        {
            // GetOrAdd returns the existing helper for a key, or creates one bound to this
            // controller and that key.
            return _mailboxHelperCatalog.GetOrAdd(mailboxKey, key => new LantavoMailboxHelper(this, key));
        }

        public bool RemoveMailboxHelper(Guid mailboxKey)
        {
            // The removed helper is discarded; only whether a removal happened is returned.
            return _mailboxHelperCatalog.TryRemove(mailboxKey, out var removed);
        }

        public LantavoMailboxHelper GetMailboxHelperByChildrenObject(object children)
        {
            // Children are compared by reference, and the first matching helper is returned, or
            // null when none matches.
            return _mailboxHelperCatalog.Where(q => q.Value.Children == children).Select(s => s.Value).FirstOrDefault();
        }

        public Guid GetMailboxKeyByChildrenObject(object children)
        {
            // Same reference search as above, returning the key instead; when none matches, the
            // default Guid is returned.
            return _mailboxHelperCatalog.Where(q => q.Value.Children == children).Select(s => s.Key).FirstOrDefault();
        }

        public Guid GetMailboxKeyByMailboxHelper(object mailboxHelper)
        {
            // Matches helpers by reference; an unknown helper gives the default Guid.
            return _mailboxHelperCatalog.Where(q => q.Value == mailboxHelper).Select(s => s.Key).FirstOrDefault();
        }

        /// <summary>
        /// Resets the connection state of a mailbox to Unknown on the dispatcher; an id that is not
        /// in AllMailboxes is ignored.
        /// </summary>
        public void InvalidateLastValidState(int mailboxId)
        {
            var mailboxInfo =
                AllMailboxes.FirstOrDefault(x => x.Id == mailboxId);

            if (mailboxInfo != null)
            {
                //set state to none 
                LantavoDispatcherHelper.RunNormalPriorityAsync(() => mailboxInfo.LastValidState = LantavoMailboxConnectionState.Unknown );
            }
        }

        #endregion

        #region ILantavoMailboxController Members

        /// <summary>
        /// Entry point for mailbox responses. A request id registered by the callback-style methods
        /// goes to its callback; any other id goes to the catalog-based handling.
        /// </summary>
        public void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, LantavoMailboxResponse mailboxResponse)
        {
            if (mailboxResponse == null)
            {
                return;
            }

            //as first step the new file picker mailbox requests handling is prepared            
            if (_requestIdToCallbackDictionary.TryGetValue(requestId, out var callback))
            {
                // A registered entry without a callback swallows the response.
                if (callback.Item1 != null)
                {
                    //figure out type of request we got
                    switch (mailboxResponse.RequestType)
                    {
                        case LantavoMailboxRequestType.GetRoot:
                            // A root response carries one object, which is wrapped in a
                            // one-element array to fit the callback signature.
                            callback.Item1(new LantavoMailboxObject[] { mailboxResponse.MailboxObject }, null);
                            break;
                        case LantavoMailboxRequestType.GetChildren:
                            callback.Item1(mailboxResponse.MailboxObjects, null);
                            break;
                        default:
                            // Only GetRoot and GetChildren are sent through the callback path, so
                            // other types are only traced here.
                            LantavoTracer.TraceThisCannotHappen("The new file picker handles only the GetChildren and GetRoot requests.");
                            break;
                    }
                }
            }
            else //pass response for old request to old handle request method
            {
                ServiceCallbackHandleMailboxResponseMailboxObjectsOldCall(requestId, mailboxResponse);
            }
        }

        /// <summary>
        /// Entry point for mailbox errors, routed the same way as responses; a null error is
        /// ignored.
        /// </summary>
        public void ServiceCallbackHandleMailboxResponseError(Guid requestId, LantavoMailboxError mailboxError)
        {
            if (mailboxError == null)
            {
                return;
            }

            //new requests
            if (_requestIdToCallbackDictionary.TryGetValue(requestId, out var callback))
            {
                // The callback receives no objects and the error, so it can tell failure from
                // success.
                callback.Item1?.Invoke(null, mailboxError);
            }
            else //pass response for old request to old handle request method
            {
                ServiceCallbackHandleMailboxResponseErrorOldCall(requestId, mailboxError);
            }
        }

        public void ServiceCallbackHandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url)
        {
            // Delegates to the virtual method so that derived controllers can show their own
            // authentication UI.
            this.HandleMailboxAuthenticationNeeded(request, url);
        }

        public void ServiceCallbackHandleServerFileUpload(Guid requestId, bool successful)
        {
            // Translates the service callback into the ServerFileUploadFinished event.
            OnServerFileUploadFinished(requestId, successful);
        }

        #endregion

        #region Focus Test Methods
        /// <summary>
        /// Default handling for a needed authentication: answers the service in the background with
        /// true, which the comment calls signing in again. Overrides can replace this with an
        /// interactive flow.
        /// </summary>
        protected virtual void HandleMailboxAuthenticationNeeded(LantavoMailboxRequest request, Uri url)
        {
            //To reduce work for implementors of ILantavoClient returning false / not implementing method -> try signInAgain!
            Task.Run(() => CommunicationContext.Execute(service => service.ServiceMailboxAuthentication(request, true), $"service.{nameof(ILantavoService.ServiceMailboxAuthentication)}(request, true)", nameof(HandleMailboxAuthenticationNeeded)));
        }

        /// <summary>
        /// Overload for path tests: unlike the file-info overload, it does not look up the mailbox
        /// group or set a recipient address.
        /// </summary>
        protected virtual void DoServiceMailboxRequest(Guid mailboxKey, LantavoMailboxRequestType requestType, LantavoMailboxTestPathObject testPathObject)
        {
            LantavoTracer.TraceInfo("Starting mailbox request {0}", requestType);

            var request = new LantavoMailboxRequest(requestType, testPathObject);

            SendMailboxRequest(mailboxKey, request);
        }

        /// <summary>
        /// toParent null means go to the root of mailbox, true means go to the parent of directory,
        /// and false means open directory. The target mailbox is taken from directory when one is
        /// given, and from mailbox otherwise.
        /// </summary>
        protected virtual void DoSetCurrentDirectory(Guid mailboxKey, bool? toParent, LantavoMailboxObject directory, LantavoMailboxInfo mailbox)
        {
            // Parent and child navigation both need a directory; without one, nothing happens.
            if (toParent != null && directory == null)
            {
                return;
            }

            var mailboxInfo = directory != null ? AllMailboxes.FirstOrDefault(x => x.Id == directory.MailboxId) : mailbox;

            if (mailboxInfo == null)
            {
                // For a root request with a null mailbox, the traced id is null.
                LantavoTracer.TraceError("Trying to change directory for mailbox {0} not in AllMailboxes list", directory?.MailboxId);
                return;
            }
            // Mailboxes that cannot be read are skipped silently.
            if (!mailboxInfo.CanBeRead)
            {
                return;
            }

            // The work is dispatched without being awaited, so the request may be sent after this
            // method returns.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                //local mailboxes can only handled by touch mailbox controller
                var helper = GetMailboxHelper(mailboxKey);

                // Local mailboxes are rejected after the helper has been fetched or created.
                if (mailboxInfo.IsLocal)
                {
                    LantavoTracer.TraceError("Local mailboxes can only be handled by touch mailbox controller.");
                    return;
                }                
                //to root
                if (toParent == null)
                {
                    // Clearing before the root request means old children are not shown while the
                    // root loads.
                    helper.ClearChildren();
                    //try to send request
                    DoServiceMailboxRequest(mailboxKey, LantavoMailboxRequestType.GetRoot, new LantavoFileInfoBasic(mailboxInfo.Id));
                }
                else
                {   
                    //to parent
                    if ((bool)toParent)
                    {
                        // The parent response later sets the helper's location through
                        // SetLocation.
                        DoServiceMailboxRequest(mailboxKey, LantavoMailboxRequestType.GetParent, directory);
                    }
                    else
                    {
                        //set mailboxhelper state to "Refreshing" -> to check always when refresh is done, even if user navigates during refresh!
                        helper.SetCurrentLocation(directory);
                        DoServiceMailboxRequest(mailboxKey, LantavoMailboxRequestType.GetChildren, directory);
                    }
                }
            });
        }
        #endregion

        #region File transfer handling

        /// <summary>
        /// Only mailbox transfers that carry a registered transfer id as customId get a path: the
        /// target path with ".partial" appended, together with true. For example, box.zip becomes
        /// box.zip.partial. Without a customId, or with an unknown one, the result is null.
        /// </summary>
        public override Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            switch (interactionCategory)
            {
                case LantavoInteractionCategory.MailboxFileTransfer:
                    if (customId.HasValue)
                    {
                        if (!_transferIdToTargetFileCatalog.TryGetValue(customId.Value, out var targetFile))
                        {
                            LantavoTracer.TraceWarning("Target path for file transfer with transferId {0} not found.",
                                customId.Value);
                            return null;
                        }
                        return new Tuple<string, bool>(targetFile.FullPath + ".partial", true);
                    }
                    break;

                default:
                    // Other categories are handed to the shared fallback for categories this
                    // acceptor does not handle.
                    return LantavoDownloadAcceptorExtensions.GetDownloadPathUnhandled(this, interactionCategory);
            }
            return null;
        }

        /// <summary>
        /// Moves a finished mailbox download from its final path to the registered target file, and
        /// returns whether the file ended up there.
        /// </summary>
        public override bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            switch (interactionCategory)
            {
                case LantavoInteractionCategory.MailboxFileTransfer:
                    var useFinalFile = false;
                    if (customId.HasValue)
                    {
                        if (finalFilePath == null)
                        {
                            // This runs before the TryRemove below, because GetDownloadPath looks
                            // the transfer id up in the same catalog; the path it recomputes ends
                            // in ".partial".
                            finalFilePath = this.GetDownloadPath(interactionId, customId, interactionCategory, null).Item1;
                        }
                        // The transfer id is removed whether or not the move below succeeds, so
                        // each id can be finished only once.
                        if (!this._transferIdToTargetFileCatalog.TryRemove(customId.Value, out var targetFile))
                        {
                            LantavoTracer.TraceWarning("Can't finish file transfer, because the transferId {0} is not registered.", customId.Value);
                        }

                        if (finalFilePath != null && targetFile != null)
                        {
                            if (targetFile.FullPath != null)
                            {
                                // If the download already sits at the target path, no move is
                                // needed and the transfer counts as successful.
                                if (finalFilePath == targetFile.FullPath)
                                {
                                    useFinalFile = true;
                                }
                                else
                                {
                                    // Stays true only when deleting an existing target file threw;
                                    // in that case a numbered alternative name is chosen below.
                                    bool deleteExisting = false;
                                    if (File.Exists(targetFile.FullPath))
                                    {
                                        try
                                        {
                                            deleteExisting = true;
                                            File.Delete(targetFile.FullPath);
                                            deleteExisting = false;
                                        }
                                        catch (Exception )
                                        {                                            
                                        }
                                    }

                                    var targetPath = string.Empty;
                                    try
                                    {
                                        targetPath = targetFile.FullPath;
                                        if (deleteExisting)
                                        {
                                            // Tries numbered names until one is free. For example,
                                            // if report.pdf could not be deleted and report(1).pdf
                                            // already exists, the file becomes report(2).pdf.
                                            var i = 1;
                                            var fileName = Path.GetFileNameWithoutExtension(targetFile.FullPath);
                                            do
                                            {
                                                targetPath = Path.Combine(targetFile.DirectoryName,
                                                    fileName + "(" + i.ToString(CultureInfo.InvariantCulture) + ")" +
                                                    targetFile.Extension);
                                                i++;
                                            } while (File.Exists(targetPath));
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // If no alternative name can be built, targetPath keeps
                                        // the original target path and the move below is still
                                        // attempted.
                                        LantavoTracer.TraceException(e,
                                            "Couldn't find a new file path for {0}.",
                                            targetFile.FullPath);
                                    }

                                    var moveSucceed = false;
                                    var lastException = default(Exception);
                                    // Up to ten move attempts, with a one-second pause after each
                                    // failed one, which allows for a file that is still locked for
                                    // a short time.
                                    for (int j = 0; j < 10; j++)
                                    {
                                        try
                                        {
                                            File.Move(finalFilePath, targetPath);
                                            useFinalFile = true;
                                            moveSucceed = true;
                                        }
                                        catch (Exception e)
                                        {
                                            lastException = e;
                                        }

                                        if (moveSucceed)
                                        {
                                            break;
                                        }

                                        // The pause blocks the calling thread, so a move that
                                        // keeps failing holds this call for roughly ten seconds.
                                        Task.Delay(1000).Wait();
                                    }
                                    if (!moveSucceed)
                                    {
                                        // Only the last exception is traced; useFinalFile stays
                                        // false, which is returned as failure.
                                        LantavoTracer.TraceWarning("Couldn't move file to its final destination interactionId: {0} - See exception below", interactionId);
                                        LantavoTracer.TraceException(LantavoTraceLevels.Warning, lastException);
                                    }                                    
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Can't finish file transfer, because the path of the target file is not available. See (interactionId: {0}, customId: {1}, interactionCategory: {2})", interactionId, customId, interactionCategory);
                            }
                        }
                    }

                    // True only when the file was already at the target or was moved there.
                    return useFinalFile;
            }
            // Other categories are handed to the shared fallback for categories this acceptor does
            // not handle.
            return LantavoDownloadAcceptorExtensions.InformDownloadFinishedUnhandled(this, interactionCategory);
        }
        #endregion
    }
}
