/*
 * Declares the one duplex WCF service contract through which a client works with the server. Its
 * operations cover session logon and logoff, job queues, file and preview transfer, job progress
 * and cost, printers, media and print modes, page sizes and presets, users and accounting,
 * templates, mail and mailboxes, firmware updates, power, system settings and accounting tiers.
 * Every operation sets IsOneWay = false, so each is request-reply: the caller waits for a reply
 * message even when the method returns void, and a server exception comes back as a fault.
 * Operations that return Task are exposed under their name without the Async suffix, so on the
 * wire they look the same as synchronous ones. The nullable annotations enabled here are
 * compile-time only, and WCF does not enforce them.
 */
#nullable enable

using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// A duplex contract: the server calls back into the client over the same channel through
    /// ILantavoServiceCallback. A binding that cannot carry callbacks cannot host this contract.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ILantavoServiceCallback))]
    [ServiceKnownType(typeof(LantavoFileInfoBasic))]
    public interface ILantavoService
    {
        #region Interface General 

        /// <summary>
        /// The first call of a session. It takes the client's own id and type and returns the
        /// claims granted for the connection. Only LantavoServiceFaultDetail is declared as a
        /// fault here, so other server failures reach the client as untyped faults.
        /// </summary>
        [OperationContract(IsOneWay = false), FaultContract(typeof(LantavoServiceFaultDetail))]
        IEnumerable<LantavoClaim> ServiceLogOn(Guid clientId, LantavoClientTypes clientType);

        /// <summary>
        /// Takes no arguments, so the server can only tell which session is ending from the channel
        /// that carries the call.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceLogOff();

        /// <summary>
        /// An IEnumerable result is enumerated while the reply is serialized, which happens after
        /// the implementation returns. A lazily built sequence that throws at that point fails the
        /// whole call as an untyped fault.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<string> ServiceGetStatus();

        #endregion Interface General 

        #region JobModule

        /// <summary>
        /// Nothing comes back from this call. A result the client receives later can only be
        /// matched to this request through the customId it chose and passed in.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceConstructNewJobItem(Guid customId, LantavoTemplateRequestOption templateOptions);

        /// <summary>
        /// Like ServiceConstructNewJobItem, this returns nothing, so customId is the only link
        /// between the request and any later result. The security token travels in the message body
        /// as a plain string, so whether it is protected depends on the binding's security mode.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceConstructNewJobItemFromExisting(Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate);

        /// <summary>
        /// The ? allows the reply to carry null, and callers must check for it. No fault contract
        /// is declared here, so null is the only typed way this signature can report that there is
        /// no result.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoJobItemSubset? ServiceGetJobItemSubset(long id);

        /// <summary>
        /// Uses the same customId correlation as the two construct operations, and adds the job
        /// item id and a string token.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceOpenJobItem(Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken);

        /// <summary>
        /// Returns the contents of one queue at the moment the reply is built. Later queue changes
        /// are not reflected in that collection.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoJobItemSubset> ServiceGetJobsInQueue(LantavoJobQueue queue);

        /// <summary>
        /// One int value and one flag apply to every id in the collection. The collection is sent
        /// as it is, so duplicate ids arrive as duplicates.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceMovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative);

        /// <summary>
        /// The authentication token is an ordinary Guid parameter in the message body, not a
        /// transport credential.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, Guid authenticationToken);

        /// <summary>
        /// Reads the state that the two setters below change one flag at a time.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoPendingJobsQueueStatus ServiceGetPendingJobsQueueStatus();

        /// <summary>
        /// Pausing and the urgent-only mode have separate setters. Changing both takes two round
        /// trips, and another client can read the queue status between them.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetPendingJobsQueueStatusPaused(bool paused);

        /// <summary>
        /// Takes one bool and returns nothing, so the caller must read the queue status again to
        /// see the combined result.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetPendingJobsQueueStatusUrgentOnly(bool urgentJobsOnly);

        /// <summary>
        /// Unlike the other operations that take id lists, the string token comes first here. WCF
        /// matches parameters by name, so the names are part of the message layout.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds);

        /// <summary>
        /// Takes only the ids, with no token or authentication Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds);

        /// <summary>
        /// These two FaultContract attributes let the client catch
        /// FaultException&lt;LantavoServiceArgumentNullFaultDetail&gt; and
        /// FaultException&lt;LantavoServiceStorageFaultDetail&gt; separately. The server has to
        /// throw those generic FaultException types for them to arrive typed; any other exception
        /// reaches the client as an untyped fault.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [FaultContract(typeof(LantavoServiceArgumentNullFaultDetail))]
        [FaultContract(typeof(LantavoServiceStorageFaultDetail))]
        void ServiceSubmitJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, Guid authenticationToken);

        /// <summary>
        /// Needs only the job item id, with no customId or token, unlike ServiceOpenJobItem.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUndoOpenJobItem(long jobItemId);

        /// <summary>
        /// Reports the status of one queue per call.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoJobQueueStatus ServiceGetJobQueueStatus(LantavoJobQueue queue);

        #endregion JobModule

        #region FileAccess

        /// <summary>
        /// The interaction Guid names an exchange already under way, and the bool carries the
        /// client's answer for it.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

        /// <summary>
        /// The caller creates the interaction id, so the ids must be unique across that client's
        /// open interactions. customId is a real Nullable&lt;Guid&gt;, so it can arrive without a
        /// value.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        /// <summary>
        /// Begin, End and Cancel carry only the interaction id, and ServiceSaveFilePackage adds
        /// just a byte array. The server therefore has to keep the state of a save keyed by that
        /// Guid from one call to the next.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceBeginSaveFile(Guid interactionId);

        /// <summary>
        /// Has no data of its own, so it depends on the packages already sent under the same
        /// interaction id.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceEndSaveFile(Guid interactionId);

        /// <summary>
        /// Also takes only the interaction id, so it can only refer to a save the server is still
        /// tracking under that Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceCancelSaveFile(Guid interactionId);

        /// <summary>
        /// Each package is one whole message, so its size is limited by the binding's maximum
        /// received message size and array-length quota. Larger content must be split over several
        /// calls. Because each call is request-reply, awaiting every reply before sending the next
        /// package keeps the packages in order.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSaveFilePackage(Guid interactionId, byte[] package);

        /// <summary>
        /// Names the page by file fingerprint and page index and the size by an enum value. The
        /// bool reply is all that comes back directly; no preview data is returned from this call.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceRequestStandardPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        /// <summary>
        /// Same as the standard request, but the size is an explicit LantavoPixelSize.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceRequestCustomPreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize);

        /// <summary>
        /// Sends a list of fingerprints and receives a list of strings back in one reply. The two
        /// flags travel with the request and do not change the signature of the result.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<string> ServiceRequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        /// <summary>
        /// Takes a batch of request Guids, so several previews can be cancelled in one round trip.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceCancelPreviewCreation(IEnumerable<Guid> requestIds);

        /// <summary>
        /// Sends a whole collection of tiles together with a scaling size and filter container in
        /// one message, and gets back only a bool.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceRequestTilePreviewTransfer(Guid? customId, string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer);

        /// <summary>
        /// The Init and Done calls share the same three parameters, so the server can only tell
        /// them apart by which operation is called.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);

        /// <summary>
        /// Carries a full LantavoFileDetail again rather than a change, so each call sends the
        /// whole detail.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);

        /// <summary>
        /// indexWithinPageDetails places this single page detail within a larger set; the
        /// interaction id and customId tie it to that set.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        /// <summary>
        /// Identifies the detections by string identifiers, not by interaction Guids.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceCancelFileSizeDetections(IEnumerable<string> fileIdentifiers);

        #endregion FileAccess

        #region JobCost

        /// <summary>
        /// Sends one double per call and waits for a reply, so every progress update costs a full
        /// round trip.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateJobObjectProgress(long jobObjectId, double progress);

        /// <summary>
        /// Batches many changes into one message. Each System.Tuple pairs a job object id with a
        /// status and an optional DateTime, and the inner tuple's values are carried as Item1 and
        /// Item2.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateJobObjectStatus(IEnumerable<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges);

        /// <summary>
        /// Sends the cost data for a single job object per call.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData);

        #endregion JobCost

        #region Printer Detection

        /// <summary>
        /// The parameter name detectePrinter is part of the message. Renaming it changes the
        /// element name the server expects and breaks clients built against the current name.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceInformServerOnDetectedPrinter(string detectePrinter);

        #endregion Printer Detection

        #region Printer Methods

        /// <summary>
        /// The state object comes before the printer id. WCF binds by parameter name, not position,
        /// so the names must stay in step on both sides.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId);

        /// <summary>
        /// Takes only the printer id.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceNotifyPrinterIdle(long printerId);

        /// <summary>
        /// Has no printer id, unlike the two operations above it.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetPrinterDescriptionDisplayName(string newName);
        
        /// <summary>
        /// Returns a list of LantavoPrinterInfo.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoPrinterInfo> ServiceGetAvailablePrinterInfos();

        /// <summary>
        /// Sends a complete LantavoInstalledPrinter, and ServiceGetInstalledPrinter below reads one
        /// back.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateInstalledPrinter(LantavoInstalledPrinter target);

        /// <summary>
        /// Callers must handle a null reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoInstalledPrinter? ServiceGetInstalledPrinter();

        /// <summary>
        /// The int is passed alongside the command without any other typing.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceExecuteHostPrinterAction(LantavoOpenApiExecuteFunction command, int additionalParameter);

        /// <summary>
        /// The reset method is chosen by the enum value passed in.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod);

        #endregion Printer Methods

        #region MediaMemory

        /// <summary>
        /// The wire operation is ServiceAddUpdateMediaTags. The tuple element names are
        /// compile-time only: on the wire and at runtime the values are Item1, Item2 and Item3, so
        /// client and server depend only on their order (string, int, bool).
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateMediaTagsAsync(IEnumerable<LantavoTag> entries);

        /// <summary>
        /// Has the same result shape as the media tag operation above: one string, int and bool per
        /// entry.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdatePrintModeTagsAsync(IEnumerable<LantavoPrintModeTag> entries);

        /// <summary>
        /// This and ServiceGetMediaTagsAsync return the same item types that the two add-update
        /// operations above accept.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoPrintModeTag>> ServiceGetPrintModeTagsAsync();

        /// <summary>
        /// Returns the same LantavoTag items that ServiceAddUpdateMediaTagsAsync accepts.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoTag>> ServiceGetMediaTagsAsync();

        /// <summary>
        /// Callers must handle a null reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoMediaInfo? ServiceGetMediaInfo(LantavoMediaIdentifier identifier);

        /// <summary>
        /// Callers must handle a null reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoMediaPrintModeVersionPath? ServiceGetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier);

        /// <summary>
        /// Looks up by a target id, while the next operation looks up by a media group id.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByTargetId(long targetId);

        /// <summary>
        /// Looks up by a media group id rather than a target id.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaInfoSubsetsByMediaGroupId(long mediaGroupId);

        /// <summary>
        /// The whole tag list is sent in one call, as a set of ints.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags);

        /// <summary>
        /// A dictionary can hold each int key only once, so each key maps to exactly one value in a
        /// single call.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag);

        /// <summary>
        /// Also looks up by target id, but returns template subsets rather than media.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoMediaInfoSubset> ServiceGetMediaTemplateSubsetsByTargetId(long targetId);

        /// <summary>
        /// Returns a long computed on the server for the given target.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        long ServiceGetUniqueMediaIdForTarget(long targetId);

        /// <summary>
        /// Medium identity is the pair of mediaId and mediaGroupId, as in the rename, delete and
        /// clone operations below.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order);

        /// <summary>
        /// Uses the same mediaId and mediaGroupId pair as ServiceChangeMedia.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceRenameMedia(long mediaId, long mediaGroupId, string newName);

        /// <summary>
        /// Uses the same mediaId and mediaGroupId pair as ServiceChangeMedia.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceDeleteMedium(long mediaId, long mediaGroupId);

        /// <summary>
        /// Returns the long id created for the clone.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        long ServiceCreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order);

        /// <summary>
        /// Clones from a printer id and two string parameters rather than from an existing medium,
        /// and also returns a long.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        long ServiceCreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite);

        /// <summary>
        /// Returns a bool; no profile data travels back in this reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceRequestIccDownload(Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);
        
        /// <summary>
        /// One uploaded profile Guid is assigned to every print mode identifier in the collection.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceAssignIccUpload(Guid iccId, IEnumerable<LantavoMediaPrintModeIdentifier> printModes);

        /// <summary>
        /// Sends a whole LantavoPrintModeVersion for one identifier.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSavePrintModeVersion(LantavoMediaPrintModeIdentifier id, LantavoPrintModeVersion printMode);

        /// <summary>
        /// Callers must handle a null reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoPrintModeMetaInformation? ServiceGetDitherParameterMetaInfo(LantavoMediaIdentifier mediaId);

        #endregion MediaMemory

        #region PageSizes

        /// <summary>
        /// Uses the same (string, int, bool) result tuple as the media tag operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdatePageSizeHelperAsync(IEnumerable<LantavoPageSizeHelper> entries);

        /// <summary>
        /// Same result shape as the page size helper operation above.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdatePageSizeGroupHelperAsync(IEnumerable<LantavoPageSizeGroupHelper> entries);

        /// <summary>
        /// Same result shape as the page size helper operation above.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdatePageSizeMainGroupAsync(IEnumerable<LantavoPageSizeMainGroup> entries);

        /// <summary>
        /// This and the next two getters return the same item types that the three add-update
        /// operations accept.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoPageSizeHelper>> ServiceGetPageSizeHelpersAsync();

        /// <summary>
        /// Returns the same item type that ServiceAddUpdatePageSizeGroupHelperAsync accepts.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoPageSizeGroupHelper>> ServiceGetPageSizeGroupHelpersAsync();

        /// <summary>
        /// Returns the same item type that ServiceAddUpdatePageSizeMainGroupAsync accepts.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoPageSizeMainGroup>> ServiceGetPageSizeMainGroupsAsync();

        #endregion PageSizes

        #region PrintServices

        /// <summary>
        /// Returns a list of LantavoPrintServiceInfo.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoPrintServiceInfo> ServiceGetPrintServiceInfos();

        /// <summary>
        /// Returns only a bool, while ServiceGetPreviewStream below returns the bytes directly.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceRequestStandardPreviewStream(Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        /// <summary>
        /// The whole preview comes back as one buffered byte array, so its size is limited by the
        /// client binding's message and array quotas.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        byte[] ServiceGetPreviewStream(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize);

        #endregion PrintServices

        #region UserSettings

        /// <summary>
        /// The add-update preset operations down to the technical label presets all share the
        /// (string, int, bool) result tuple, whose values travel positionally.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateScanQualityPresetsAsync(IEnumerable<LantavoScanQualityPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdatePrintQualityPresetsAsync(IEnumerable<LantavoPrintQualityPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateStampPresetsAsync(IEnumerable<LantavoStampPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateFoldingPresetsAsync(IEnumerable<LantavoFoldingPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateHpglPresetsAsync(IEnumerable<LantavoHpglPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdatePsPresetsAsync(IEnumerable<LantavoPsPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateScalingPlacementPresetsAsync(IEnumerable<LantavoScalingPlacementPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateNotificationsAsync(IEnumerable<LantavoNotificationEntry> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateHotFolderPresetsAsync(IEnumerable<LantavoHotFolderPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateEmailPrintPresetsAsync(IEnumerable<LantavoEmailPrintPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateImagePresetsAsync(IEnumerable<LantavoImageEntry> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateFileFormatOutputPresetsAsync(IEnumerable<LantavoFileFormatOutputPreset> entries);

        /// <summary>
        /// Same result shape as the other add-update preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(string entry, int resultValue, bool isError)>> ServiceAddUpdateTechnicalLabelPresetsAsync(IEnumerable<LantavoTechnicalLabelPreset> entries);

        /// <summary>
        /// Each getter returns one preset type with no filter parameter.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoPrintQualityPreset>> ServiceGetPrintQualityPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoScanQualityPreset>> ServiceGetScanQualityPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoScalingPlacementPreset>> ServiceGetScalingPlacementPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoStampPreset>> ServiceGetStampPresetsAsync();

        /// <summary>
        /// Color profiles have a getter but no add-update operation in this contract.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoColorProfile>> ServiceGetColorProfilesAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoFoldingPreset>> ServiceGetFoldingPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoHpglPreset>> ServiceGetHpglPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoPsPreset>> ServiceGetPsPresetsAsync();

        /// <summary>
        /// Fonts have a getter but no add-update operation in this contract.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoFontEntry>> ServiceGetFontPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoImageEntry>> ServiceGetImagePresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoNotificationEntry>> ServiceGetNotificationsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoHotFolderPreset>> ServiceGetHotFolderPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoEmailPrintPreset>> ServiceGetEmailPrintPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoFileFormatOutputPreset>> ServiceGetFileFormatOutputPresetsAsync();

        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoTechnicalLabelPreset>> ServiceGetTechnicalLabelPresetsAsync();

        /// <summary>
        /// Returns a bool; the image entry says which stamp image is meant.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceRequestStampImageDownload(Guid? customId,  LantavoImageEntry imageEntry);

        #endregion UserSettings

        #region User&Accounting

        /// <summary>
        /// The credentials are an ordinary data-contract parameter in the message body.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<LantavoAuthenticationContainer> ServiceAuthenticateUserAsync(LantavoCredential credentials);

        /// <summary>
        /// The request and the reply use the same generic container type, closed over different
        /// payloads.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>> ServiceRequestUserAuthenticationAsync(LantavoAuthenticationHandshakeContainer<LantavoCredential> authenticationRequest);

        /// <summary>
        /// Returns a bool for the token passed in.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<bool> ServiceDisconnectUserAsync(Guid token);

        /// <summary>
        /// The certificate arrives as raw bytes within one message, so its size is bound by the
        /// binding's quotas.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<bool> ServiceInstallUserAccountingDomainConnectionCertificateAsync(byte[] rawData);

        /// <summary>
        /// Returns a bool for the domain setting supplied.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<bool> ServiceCheckUserAccountingDomainConnectionAsync(LantavoDomainSetting domainSetting);

        /// <summary>
        /// Takes no arguments and returns the current connection state.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<LantavoConnectionState> ServiceGetUserAccountingDomainConnectionStateAsync();

        /// <summary>
        /// Takes the same LantavoCredential type as ServiceAuthenticateUserAsync but returns an
        /// accounting item.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<LantavoAccountingItem> ServiceAuthenticateAccountingItemAsync(LantavoCredential credentials);

        /// <summary>
        /// Users, roles and features come back together in one System.Tuple, so a single call
        /// returns all three lists.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>> ServiceGetAllUsersRolesAndFeaturesAsync();

        /// <summary>
        /// This result is an (int, bool) tuple per item, unlike the (string, int, bool) shape of
        /// the preset operations.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(int entry, bool resultValue)>> ServiceSaveUsersAsync(IEnumerable<LantavoUser> items, LantavoUser currentUser);

        /// <summary>
        /// Same (int, bool) result shape as ServiceSaveUsersAsync.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(int entry, bool resultValue)>> ServiceSaveRolesAsync(IEnumerable<LantavoRole> items);

        /// <summary>
        /// Takes no arguments.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<LantavoAccountingFieldContainer>> ServiceGetAllAccountingFieldsAsync();

        /// <summary>
        /// Each salt is its own byte array within the returned collection.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<byte[]>> ServiceGetSessionSaltsAsync();

        /// <summary>
        /// Callers must handle a null string.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<string?> ServiceGetPublicServerMasterKeyAsync();

        /// <summary>
        /// Same (int, bool) result shape as ServiceSaveUsersAsync; the tagId applies to all the
        /// items.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<(int entry, bool resultValue)>> ServiceSaveAccountingItemsAsync(IEnumerable<LantavoAccountingItem> items, int tagId);

        /// <summary>
        /// Returns the group names as strings.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<IEnumerable<string>> ServiceGetDomainGroupsAsync();

        /// <summary>
        /// This getter and ServiceUpdateAccountingSettingAsync exchange the same
        /// LantavoUserAccountingSetting type.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<LantavoUserAccountingSetting> ServiceGetUserAccountingSettingAsync();

        /// <summary>
        /// Returns a bool for the setting supplied.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<bool> ServiceUpdateAccountingSettingAsync(LantavoUserAccountingSetting setting);

        #endregion User&Accounting

        #region UserTemplateManagement

        /// <summary>
        /// Callers must handle a null reply for a job type.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoJobTemplate? ServiceGetDefaultTemplate(LantavoJobTypes jobType);

        /// <summary>
        /// Callers must handle a null reply. The bool travels with the request.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoJobTemplate? ServiceGetTemplate(Guid templateId, bool createWorkingTemplate);

        /// <summary>
        /// Returns a bool for the template id and job item supplied.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceUpdateTemplate(Guid templateId, LantavoJobItem templateJob);

        /// <summary>
        /// Returns the Guid of the new template; the other template operations address templates by
        /// Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Guid ServiceCreateTemplate(LantavoJobItem jobItem, int referencePageIndex, string displayName, string userSid, bool isPrivate);

        /// <summary>
        /// Addresses the template by its Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceRetireWorkingTemplate(Guid templateId);

        /// <summary>
        /// Addresses the template by its Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceDeleteTemplate(Guid templateId);

        /// <summary>
        /// Addresses the template by its Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceRenameTemplate(Guid templateId, string newName);

        /// <summary>
        /// Addresses the template by its Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetTemplatePrivacy(Guid templateId, bool isPrivate);

        /// <summary>
        /// Takes no user argument, so the server can only tell whose templates to return from the
        /// session.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoJobTemplateSubset> ServiceGetUserTemplateSubsets();

        #endregion UserTemplateManagement

        #region MailModule

        /// <summary>
        /// The SMTP setting is sent with the call rather than read from stored settings, and the
        /// Guid identifies this send.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSendTestEmail(LantavoSmtpSetting setting, Guid id, string recipient, string subject, string emailBody);

        /// <summary>
        /// Sends one notification entry with its own Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSendTestNotificationEmail(Guid id, LantavoNotificationEntry notificationEntry);

        /// <summary>
        /// Returns the available notification placeholders.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoNotificationPlaceholder> ServiceGetNotificationPlaceholders();

        /// <summary>
        /// Returns the available stamp placeholders.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoPlaceholder> ServiceGetStampPlaceholders();

        #endregion MailModule

        #region Mailbox

        /// <summary>
        /// Takes a whole request object and returns nothing.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceMailboxRequest(LantavoMailboxRequest mailboxRequest);

        /// <summary>
        /// Returns a list of LantavoMailboxInfo.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoMailboxInfo> ServiceGetMailboxes();

        /// <summary>
        /// Returns the mailbox types that are available.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoMailboxType> ServiceGetAvailableMailboxModules();

        /// <summary>
        /// The canceled flag travels with the same request object.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceMailboxAuthentication(LantavoMailboxRequest request, bool canceled);

        /// <summary>
        /// The authorization code is matched to its request only by the Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceDispatchAuthorizationCode(Guid requestId, string authorizationCode);

        /// <summary>
        /// Sends the whole mailbox list in one call.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceAddUpdateMailboxes(IEnumerable<LantavoMailboxInfo> mailboxes);

        /// <summary>
        /// Callers must handle a null reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoMailboxInfo? ServiceCreateMailbox(LantavoMailboxType mailboxType);

        /// <summary>
        /// Mailboxes are addressed by int here, not by Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceEmptyMailbox(int mailboxId);

        /// <summary>
        /// Uses the same int mailbox id plus a transfer Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceTransferMailbox(int mailboxId, Guid transferId);

        #endregion Mailbox

        #region Firmware Update

        /// <summary>
        /// Takes the update Guid and a status value.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateVerified(Guid updateId, LantavoUpdatePackageStatus verifyStatus);

        /// <summary>
        /// The bool carries the install decision for that update Guid.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceConfirmUpdateInstall(Guid updateId, bool doInstall);

        #endregion Firmware Update

        #region Power

        /// <summary>
        /// Takes the requested power state and returns nothing, so the caller reads the state again
        /// with ServiceGetPrinterPowerState.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState);

        /// <summary>
        /// Returns the current power state.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoPrinterPowerState ServiceGetPrinterPowerState();

        #endregion Power

        #region SystemSettings

        /// <summary>
        /// Sends a DateTime value with its Kind; time zone handling is left to the implementation.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetLastActivityDateTime(DateTime lastActivityDateTime);

        /// <summary>
        /// Returns a list of LantavoScannerInfo.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoScannerInfo> ServiceGetAvailableScanners();

        /// <summary>
        /// Callers must handle a null reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoSystemSetting? ServiceGetServerSetting();

        /// <summary>
        /// The key parameter is declared nullable, so null is a permitted argument.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoCardReaderSetting? ServiceGetEncryptedCardReaderSettings(string? publicServerMasterKey);

        /// <summary>
        /// Callers must handle a null reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoSystemSettingStatic? ServiceGetServerSettingStatic();

        /// <summary>
        /// Sends a whole LantavoSystemSetting.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateServerSetting(LantavoSystemSetting setting);

        /// <summary>
        /// This getter and the update below exchange the same LantavoScanCounter type.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoScanCounter ServiceGetScanCounter();

        /// <summary>
        /// Sends a whole LantavoScanCounter.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateScanCounter(LantavoScanCounter counter);

        /// <summary>
        /// This getter and the update below exchange a plain string.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        string ServiceGetScannerFirmware();

        /// <summary>
        /// Sends the firmware as a plain string.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateScannerFirmware(string scannerFirmware);

        /// <summary>
        /// This getter and the update below exchange a plain string.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        string ServiceGetScannerSerialNumber();

        /// <summary>
        /// Sends the serial number as a plain string.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceUpdateScannerSerialNumber(string serialNumber);

        /// <summary>
        /// Returns the current LantavoTimeSetting.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoTimeSetting ServiceGetCurrentTimeSetting();

        /// <summary>
        /// The time zone goes as a separate string id, apart from the DateTime.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetServerTime(DateTime time, string timeZoneId);

        /// <summary>
        /// Callers must handle a null reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoNetworkSetting? ServiceGetCurrentNetworkSetting();

        /// <summary>
        /// Returns a result object rather than void.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoSystemSettingResult ServiceSetNetworkSetting(LantavoNetworkSetting setting);

        /// <summary>
        /// The merge mode enum decides how the setting is applied; the reply is a bool.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Task<bool> ServiceUpdateCardReaderSettingAsync(LantavoCardReaderSetting setting, LantavoCardReaderSettingMergeMode mergeMode);

        /// <summary>
        /// Returns an int count.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        int ServiceGetDatabaseTasksQueueCount();

        /// <summary>
        /// The bool travels with the request; because the call is request-reply, the reply has to
        /// be sent before the host goes down for the client to receive it.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceDoReboot(bool doCleanQueue);

        /// <summary>
        /// Both tuple values are nullable, and their names are compile-time only.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        (bool? isInDomain, string? name) ServiceGetDomainInformation();

        /// <summary>
        /// Returns a bool.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceJoinDomainOrWorkgroup(string domainOrWorkgroupName, LantavoSecureUserSetting secureUserSetting);

        /// <summary>
        /// Returns a bool.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceUnjoinDomainOrWorkgroup(LantavoSecureUserSetting secureUserSetting);

        /// <summary>
        /// Returns nothing; customId is the only link to any later result.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceRequestGraphicsEngineDownload(Guid? customId);

        /// <summary>
        /// Callers must handle a null string.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        string? ServiceGetGraphicsEngineVersion();

        /// <summary>
        /// Returns the current LantavoKeyCodeData.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        LantavoKeyCodeData ServiceGetLicenseData();

        /// <summary>
        /// Sends the key code as a plain string.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceSetKeyCode(string keyCode);

        /// <summary>
        /// Combines a request Guid, a category, an int mailbox id and a path string in one call.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceCustomFilesToMailbox(Guid requestId, LantavoCustomUploadCategory requestedFileType, int mailboxId, string path);

        #endregion SystemSettings

        #region Accounting

        /// <summary>
        /// Sends a whole job item.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void ServiceScanAccounting(LantavoJobItem jobItem);
        
        /// <summary>
        /// A null month is allowed, since the parameter is Nullable&lt;DateTime&gt;.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoAccountingTierInfo> ServiceGetAccountingTierInfos(DateTime? month);
        
        /// <summary>
        /// The bool travels with the request.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<LantavoAccountingTierEntry> ServiceGetAccountingTierEntries(bool getDefaultEntries);

        /// <summary>
        /// Returns the months as DateTime values.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IEnumerable<DateTime> ServiceGetAccountingTierMonthsWithData();

        /// <summary>
        /// Returns a bool for the changes applied.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceApplyAccountingTierChanges(LantavoAccountingTiersChanges tierChanges);

        /// <summary>
        /// This check and the approval below both return a bool.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceIsAccountingTierEulaApproved();

        /// <summary>
        /// Takes no arguments, so the approval can only be tied to the caller through the session.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ServiceApproveAccountingTierEula();
        #endregion Accounting 
    }
}
