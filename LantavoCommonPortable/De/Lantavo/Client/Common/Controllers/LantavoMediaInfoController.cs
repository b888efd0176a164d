/*
 * Serves per-printer media info subsets out of an injected keyed cache, and forwards all other
 * media operations to the remote service through CommunicationContext.Execute. One worker refills
 * the cache, run by a task execution helper. It is triggered when the change dictionary reports a
 * MediaInfoSubset change and when the target controller reports a different host printer instance.
 * The worker loads the host printer's subsets (an empty set when not logged on), stores them under
 * the printer id and then raises MediaInfoSubsetsForTargetChanged. The cache-reading methods catch
 * errors and return null or empty collections, while the service pass-through methods let
 * exceptions reach the caller.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Media;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.ModelHelper;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ninject;
namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoMediaInfoController : LantavoController, ILantavoMediaInfoController
    {
        /// <summary>
        /// Raised at the end of every cache refresh, including one that stored nothing. Because the
        /// worker awaits with ConfigureAwait(false), handlers may run on a thread-pool thread.
        /// </summary>
        public event EventHandler<EventArgs>? MediaInfoSubsetsForTargetChanged;
        private readonly ILantavoTargetController _targetController;
        private readonly ILantavoCache<long, LantavoMediaInfoSubset> _mediaInfoSubsetCache;
        /// <summary>
        /// Host printer instance for which a refresh was last started. It is compared by reference,
        /// so repeated HostPrinterChanged events carrying the same instance do not start another
        /// refresh.
        /// </summary>
        private LantavoInstalledPrinter? _hostPrinterBackup;
        /// <summary>
        /// Runs UpdateMediaInfoSubsetCacheViaExecutionHelperAsync. The change dictionary and the
        /// host printer handler share this one instance, so both trigger the same worker.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorUpdateMediaInfoSubsetCache;
        public LantavoMediaInfoController(ILantavoCommunicationContext communicationContext,
                                      ILantavoChangesManager changesManager,
                                      ILantavoConnectionController connectionController,
                                      ILantavoTargetController targetController,
                                      ILantavoCache<long, LantavoMediaInfoSubset> mediaInfoSubsetCache,
                                      ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController)
        {
            // providers is not stored, so it is checked by hand; afterwards it only receives this
            // instance as its MediaInfoSubsetProvider.
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }
            _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            _mediaInfoSubsetCache = mediaInfoSubsetCache ?? throw new ArgumentNullException(nameof(mediaInfoSubsetCache));
            providers.MediaInfoSubsetProvider = this;
            _executorUpdateMediaInfoSubsetCache = new LantavoTaskExecutionHelper("MediaInfoController-UpdateMediaInfoSubsetCache")
                                                     .SetWorker(UpdateMediaInfoSubsetCacheViaExecutionHelperAsync);
            // From here on, any switch to a different host printer instance triggers a refresh for
            // that printer.
            _targetController.HostPrinterChanged += TargetController_HostPrinterChanged;
            // Pairs the MediaInfoSubset change kind with the refresh executor, so a reported
            // change of that kind reruns the cache worker.
            FinalizeConstructor(null,
                                new ChangeDictionary
                                {
                                    {
                                        LantavoChanges.MediaInfoSubset,
                                        _executorUpdateMediaInfoSubsetCache
                                    }
                                });
        }

        private void OnMediaInfoSubsetsForTargetChanged()
        {
            LantavoNewToolsPortable.Raise(MediaInfoSubsetsForTargetChanged, this, new EventArgs());
        }

        #region ILantavoMediaInfoController Members
        /// <summary>
        /// Matches only favorites: a cached subset for the same media with IsFavorite false gives
        /// null, just as an unknown target or a cache error does.
        /// </summary>
        public LantavoMediaInfoSubset? GetMediaInfoSubsetForTargetByIdentifier(long targetId,
                                                                          LantavoMediaIdentifier mediaIdentifier)
        {
            try
            {
                return _mediaInfoSubsetCache.Take(targetId,
                                                  current => current.Identifier.IsSameMedia(mediaIdentifier) 
                                                            && current.IsFavorite);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceWarning("Could not get media info subset for target/identifier {0}-{1}. Error: {2}.", targetId, mediaIdentifier, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a new snapshot from the cache, so later Store calls do not update the collection
        /// returned here. An unknown target makes TakeMany throw KeyNotFoundException; that case
        /// returns an empty collection without a trace, while other errors are traced first.
        /// </summary>
        public ReadOnlyObservableCollection<LantavoMediaInfoSubset> GetMediaInfoSubsetsForTarget(long targetId)
        {
            ObservableCollection<LantavoMediaInfoSubset>? result = null;
            try
            {
                // Keeps favorites only, in ascending Order. OrderBy is stable, so items with equal
                // Order keep their cache order, e.g. Order 2,1,2 (a,b,c) gives b,a,c.
                result = new ObservableCollection<LantavoMediaInfoSubset>(_mediaInfoSubsetCache
                                                                      .TakeMany(targetId)
                                                                      .Where(x => x.IsFavorite)
                                                                      .OrderBy(x => x.Order));
            }
            catch (KeyNotFoundException)
            {
                result = new ObservableCollection<LantavoMediaInfoSubset>();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceWarning("Could not get media info subsets for target {0}. Error: {1}.", targetId, ex.Message);
                result = new ObservableCollection<LantavoMediaInfoSubset>();
            }

            return new ReadOnlyObservableCollection<LantavoMediaInfoSubset>(result);
        }

        /// <summary>
        /// Unlike GetMediaInfoSubsetsForTarget, this neither filters nor sorts, and it returns a
        /// mutable copy; editing it does not change the cache.
        /// </summary>
        public ObservableCollection<LantavoMediaInfoSubset> GetAllMediaInfoSubsetsForTarget(long targetId)
        {
            try
            {
                return new ObservableCollection<LantavoMediaInfoSubset>(_mediaInfoSubsetCache
                                                                        .TakeMany(targetId));
            }
            catch (KeyNotFoundException)
            {
                return new ObservableCollection<LantavoMediaInfoSubset>();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceWarning("Could not get all media info subsets for target {0}. Error: {1}.", targetId, ex.Message);
                return new ObservableCollection<LantavoMediaInfoSubset>();
            }
        }

        /// <summary>
        /// Like the service calls below, this runs synchronously through
        /// CommunicationContext.Execute with a text describing the call. It has no try/catch, so
        /// whatever Execute throws reaches the caller.
        /// </summary>
        public IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByMediaGroupId(long mediaGroupId)
        {
            return CommunicationContext.Execute(service => service.ServiceGetMediaInfoSubsetsByMediaGroupId(mediaGroupId),
                                                "service.ServiceGetMediaInfoSubsetsByMediaGroupId(mediaGroupId)");
        }
        public LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier)
        {
            return CommunicationContext.Execute(service => service.ServiceGetMediaPrintModeVersionPath(mediaPrintModeIdentifier),
                                                "service.ServiceGetMediaPrintModeVersionPath(mediaPrintModeIdentifier)");
        }
        public IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByTargetId(long targetId)
        {
            return CommunicationContext.Execute(service => service.ServiceGetMediaTemplateSubsetsByTargetId(targetId),
                                                "service.ServiceGetMediaInfoTemplatesForTarget(targetId)");
        }
        public LantavoMediaInfo GetMediaInfo(LantavoMediaIdentifier identifier)
        {
            return CommunicationContext.Execute(service => service.ServiceGetMediaInfo(identifier),
                                                "service.ServiceGetMediaInfo(identifier)");
        }

        public long GetUniqueMediaIdForTarget(long targetId)
        {
            return CommunicationContext.Execute(service => service.ServiceGetUniqueMediaIdForTarget(targetId),
                                                @"service.ServiceGetUniqueMediaIdForTarget(targetId)");
        }

        public void ChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order)
        {
            CommunicationContext.Execute(service => service.ServiceChangeMedia(mediaId, mediaGroupId, newName, isFavorite, order),
                                         "service.ServiceRenameMedia(mediaId, mediaGroupId, newName, newMediaTypeBidi, isFavorite, order)");
        }
        public void RenameMedia(long mediaId, long mediaGroupId, string newName)
        {
            CommunicationContext.Execute(service => service.ServiceRenameMedia(mediaId, mediaGroupId, newName),
                                         "service.ServiceRenameMedia(mediaId, mediaGroupId, newName)");
        }
        public void DeleteMedia(long mediaId, long mediaGroupId)
        {
            CommunicationContext.Execute(service => service.ServiceDeleteMedium(mediaId, mediaGroupId),
                                         "service.ServiceDeleteMedum(mediaId, mediaGroupId)");
        }
        public long CreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order)
        {
            return CommunicationContext.Execute(
                service => service.ServiceCreateMediaByCloningMedia(mediaId, mediaGroupId, newMediaName, newMediaTypeBidi, isFavorite, order),
                "service.ServiceCloneMedium(mediaId, mediaGroupId, newMediaName, newMediaTypeBidi, isFavorite, order)");
        }
        public long CreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite)
        {
            return CommunicationContext.Execute(
                service => service.ServiceCreateMediaByCloningTemplate(printerId, mediaTypeParameter, mediaSubTypeParameter, newMediaName, isFavorite)
                , "service.ServiceCreateMediaByCloningTemplate(printerId, mediaTypeParameter, mediaSubTypeParameter, newMediaName, isFavorite)");
        }
        public void AssignIccUpload(Guid iccId, IEnumerable<LantavoMediaPrintModeIdentifier> printModes)
        {
            CommunicationContext.Execute(
                service => service.ServiceAssignIccUpload(iccId, printModes),
                "service => service.ServiceAssignIccUpload(iccId,printmodes)");
        }
        public void SavePrintModeVersion(LantavoMediaPrintModeIdentifier id, LantavoPrintModeVersion printMode)
        {
            CommunicationContext.Execute(
                service => service.ServiceSavePrintModeVersion(id, printMode),
                "service => service.ServiceSavePrintModeVersion(id, printMode)");
        }

        public LantavoPrintModeMetaInformation? GetDitherParameterMetaInfo(LantavoMediaIdentifier mediaId)
        {
            return CommunicationContext.Execute(
                service => service.ServiceGetDitherParameterMetaInfo(mediaId),
                "service.ServiceGetDitherParameterMetaInfo(mediaId)");
        }
        #endregion
        #region Private Helper
        /// <summary>
        /// Refresh worker. It builds the list of printers to load, which holds at most the current
        /// host printer. An InvalidOperationException raised while reading HostPrinter is traced at
        /// debug level.
        /// </summary>
        private async Task UpdateMediaInfoSubsetCacheViaExecutionHelperAsync()
        {
            List<LantavoInstalledPrinter>? installedPrinters = null;
            do
            {
                try
                {
                    installedPrinters = new List<LantavoInstalledPrinter>();
                    if (_targetController.HostPrinter != null)
                    {
                        installedPrinters.Add(_targetController.HostPrinter);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceDebug("exception occurred on '_targetController.InstalledPrinters.ToList()': {0}. Exception was handled, retry...", ex.MessageAndType());
                }
            } while (installedPrinters == null);

            // For each printer, subsets are fetched only when logged on; otherwise an empty set is
            // stored. Example: logged off with host printer id 7 gives Store(7, empty), so
            // GetMediaInfoSubsetsForTarget(7) yields an empty list instead of older data.
            foreach (var installedPrinter in installedPrinters)
            {
                if (installedPrinter != null)
                {
                    IEnumerable<LantavoMediaInfoSubset> result = 
                          ConnectionController.IsLoggedOn
                        ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetMediaInfoSubsetsByTargetId(installedPrinter.Id), 
                                                                  "service.ServiceGetMediaInfoSubsetsByTargetId(installedPrinter.Id)")
                                                    .ConfigureAwait(false)
                        : null;
                    // Also covers a null answer from the service, since Store rejects null items.
                    result ??= Array.Empty<LantavoMediaInfoSubset>();
                    _mediaInfoSubsetCache.Store(installedPrinter.Id, result);
                }
            }

            OnMediaInfoSubsetsForTargetChanged();
        }

        /// <summary>
        /// async void event handler. The whole body sits inside try, so a failing refresh is traced
        /// here and the exception does not escape an async void method.
        /// </summary>
        private async void TargetController_HostPrinterChanged(object sender, EventArgs e)
        {
            try
            {
                // _hostPrinterBackup is updated before the await. A second event for the same
                // instance that arrives while the refresh runs is therefore skipped; null followed
                // by null is skipped as well.
                if (!ReferenceEquals(_hostPrinterBackup, _targetController.HostPrinter))
                {
                    _hostPrinterBackup = _targetController.HostPrinter;
                    await _executorUpdateMediaInfoSubsetCache.RunAsync(nameof(TargetController_HostPrinterChanged)).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion
    }
}
