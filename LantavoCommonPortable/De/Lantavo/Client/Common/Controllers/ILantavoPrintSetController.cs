using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Funktionsdefinition zur Interaktion mit serverseitigen Drucksammlungen.
    /// </summary>
    public interface ILantavoPrintSetController : ILantavoController, ILantavoServiceCallbackPrintServiceJob
    {
        /// <summary>
        /// Wird geworfen, wenn eine Drucksammlung empfangen wurde (siehe auch <see cref="LantavoPrintSetReceiveRequestEventArgs"/>).
        /// </summary>
        event EventHandler<LantavoPrintSetReceiveRequestEventArgs> PrintSetReceived;

        /// <summary>
        /// Wird geworfen, wenn eine vom User initiierte Drucksammlung empfangen wurde (siehe auch <see cref="LantavoPrintSetReceiveTestEventArgs"/>).
        /// </summary>
        event EventHandler<LantavoPrintSetReceiveTestEventArgs> PrintSetReceiveTest;

        /// <summary>
        /// Wird geworfen, wenn eine vergessene Drucksammlung empfangen wurde.
        /// </summary>
        event EventHandler<LantavoPrintSetInterruptRequestEventArgs> PrintSetInterrupted;

        /// <summary>
        /// Aktualisiert den Fortschritt des <see cref="JobObject"/>. Verwendet wird der Id des JobObject <see cref="JobObject.Id"/>.
        /// </summary>
        /// <param name="printObjectId">Id des JobObject.</param>
        /// <param name="progress">Der zu speichernde Fortschritt (Wert zwischen 0 und 1).</param>
        void UpdateJobObjectProgress(long printObjectId, double progress);

        /// <summary>
        /// Aktualisiert den Status des Druckobjekts. Verwendet wird der Id des JobObject <see cref="JobObject.Id"/>.
        /// </summary>
        /// <param name="printObjectId">Id des JobObject.</param>
        /// <param name="status">Der zu speichernde neue Status.</param>
        /// <param name="finishedAt">Der Abschluß des Auftrags am Drucker.</param>
        void UpdateJobObjectStatus(long printObjectId, LantavoProcessingStatuses status, DateTime? finishedAt);

        /// <summary>
        /// Beginnt das Sammeln der Jobstatus <see cref="UpdateJobObjectStatus"/>.
        /// </summary>
        void StartCollectUpdateJobObjectStatus();

        /// <summary>
        /// Beendet das Sammeln der Jobstatus, die von <see cref="UpdateJobObjectStatus"/> gesendet wurden.
        /// Schreibt alle Jobstatusdaten in die Datenbank und triggert eine Auftragsabrechnung, falls dies in den Setting eingestellt wurde. 
        /// </summary>
        void FinishCollectUpdateJobObjectStatus();

        /// <summary>
        /// Aktualisiert die Kostenberechnung für ein JobObject. Verwendet wird der Id des JobObject <see cref="JobObject.Id"/>.
        /// </summary>
        /// <param name="printObjectId">Id des JobObject.</param>
        /// <param name="costTrackingData">Die zu verwendende Kostenberechnung.</param>
        void UpdateJobObjectCostTrackingData(long printObjectId, LantavoCostTrackingData costTrackingData);

        /// <summary>
        /// Registers the download manager which will be informed about waiting download requests
        /// </summary>
        void RegisterDownloadManager(ILantavoDownloadAcceptor downloadManager);

        /// <summary>
        /// Tells the controller that the printer with the given id has become idle.
        /// </summary>
        void NotifyPrinterIdle(long printerId);
    }
}
