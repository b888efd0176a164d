/*
 * Keeps an observable list of the printer infos the service offers. FinalizeConstructor ties the
 * PrinterInfoDescriptionChanged change to a task execution helper whose worker fetches the list
 * again and replaces the collection's contents on the dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Dispatcher;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.LantavoTransfer;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoPrinterInfoController : LantavoController, ILantavoPrinterInfoController
    {
        private readonly LantavoTaskExecutionHelper _executorUpdateAvailablePrinterInfos;

        /// <summary>
        /// Created once in the constructor; refreshes clear and refill this instance rather than
        /// replacing it, so anything observing it stays attached.
        /// </summary>
        public ObservableCollection<LantavoPrinterInfo> AvailablePrinterInfos { get; private set; }

        public LantavoPrinterInfoController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController)
        {
            AvailablePrinterInfos = new ObservableCollection<LantavoPrinterInfo>();
            _executorUpdateAvailablePrinterInfos =
                new LantavoTaskExecutionHelper("PrinterInfoController-UpdateAvailablePrinterInfos").SetWorker(UpdateAvailablePrinterInfosViaExecutionHelperAsync);

            FinalizeConstructor(null, new ChangeDictionary { { LantavoChanges.PrinterInfoDescriptionChanged, _executorUpdateAvailablePrinterInfos } });
        }

        public void UpdatePrinterDescriptionDisplayName(string newName)
            => CommunicationContext.Execute(service => service.ServiceSetPrinterDescriptionDisplayName(newName), "ServiceSetPrinterDescriptionDisplayName");

        private async Task UpdateAvailablePrinterInfosViaExecutionHelperAsync()
        {
            // The service is asked only while logged on; when logged off, or when the service
            // returns null, an empty array is used, so the list is emptied instead of keeping
            // stale entries.
            var newPrinterInfos = ConnectionController.IsLoggedOn ? await CommunicationContext.ExecuteAsync(service => service.ServiceGetAvailablePrinterInfos(), "service.ServiceGetAvailablePrinterInfos()").ConfigureAwait(false) : null;
            var latestPrinterInfos = newPrinterInfos ?? Array.Empty<LantavoPrinterInfo>();

            // The clear-and-refill runs inside the dispatcher callback, not on the worker's
            // thread.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    AvailablePrinterInfos.Clear();
                    foreach (var item in latestPrinterInfos)
                    {
                        AvailablePrinterInfos.Add(item);
                    }
                }).ConfigureAwait(false);
        }

    }
}
