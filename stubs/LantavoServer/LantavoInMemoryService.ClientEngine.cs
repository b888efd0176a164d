// Stand-in for the print server's side of the client's local graphics engine (replaces the real
// server's client inspection and its graphics engine download): a file added for client
// inspection is handed to the client's engine once the server holds it, and the details the
// client reports become the pooled file's detail and its job file; the engine version and the
// engine download are answered as by a server that has no engine to send.
using System;
using System.Collections.Concurrent;
using System.IO;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace LantavoServer
{
    public sealed partial class LantavoInMemoryService
    {
        /// <summary>The client inspections waiting for the client's details, with the fingerprint of their pooled file.</summary>
        private readonly ConcurrentDictionary<Guid, string> _clientDetections = new ConcurrentDictionary<Guid, string>();

        /// <summary>The requests for the graphics engine, which the stand-in has none of to send.</summary>
        public ConcurrentQueue<Guid?> GraphicsEngineDownloadRequests { get; } = new ConcurrentQueue<Guid?>();

        public void ServiceRequestGraphicsEngineDownload(Guid? customId)
        {
            GraphicsEngineDownloadRequests.Enqueue(customId);
            Console.WriteLine("The graphics engine was requested; the stand-in server has none to send.");
        }

        public void ServiceClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            if (fileDetail != null && _clientDetections.TryGetValue(interactionId, out var fingerprint))
            {
                fileDetail.FileFingerprint = fingerprint;
            }
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackHandleFileDetailInitialized), interactionId, customId,
                new LantavoJobFile { OriginalFileName = fileDetail?.OriginalFileName, DisplayName = Path.GetFileName(fileDetail?.OriginalFileName), FileFingerprint = fileDetail?.FileFingerprint, FileDetail = fileDetail });
        }

        public void ServiceClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            var jobPage = new LantavoJobPage { PageIndex = pageDetail.PageIndex, Title = pageDetail.Title };
            jobPage.JobAreas.Add(NewJobArea());
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackHandlePageDetailFinished), interactionId, customId, jobPage, pageDetail, indexWithinPageDetails);
        }

        /// <summary>
        /// The client's detail replaces the server's own for the pooled file, and the file goes to
        /// its job as after the server's inspection.
        /// </summary>
        public void ServiceClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            if (fileDetail == null || !_clientDetections.TryGetValue(interactionId, out var fingerprint))
            {
                throw new ArgumentException($"No client inspection {interactionId} waits for its details.", nameof(interactionId));
            }
            fileDetail.FileFingerprint = fingerprint;
            _filePool[fingerprint] = (_filePool[fingerprint].Data, fileDetail);
            FinishIncomingFile(interactionId, Interaction(interactionId), fingerprint);
            _clientDetections.TryRemove(interactionId, out _);
        }

        private static bool IsClientInspection(LantavoInteractionCategory category)
        {
            return category == LantavoInteractionCategory.ClientFileInspection || category == LantavoInteractionCategory.ClientFileExtendedInspection;
        }

        /// <summary>
        /// Asks the client's engine for the details of a file held for client inspection, the
        /// first time the file is finished only; false for every other file.
        /// </summary>
        private bool RequestClientDetection(Guid interactionId, StandInInteraction interaction, string fingerprint)
        {
            if (!IsClientInspection(interaction.Category) || !_clientDetections.TryAdd(interactionId, fingerprint))
            {
                return false;
            }
            JobCallback(_caller.Value, nameof(ILantavoServiceCallback.ServiceCallbackRequestFileDetailDetection), interactionId, interaction.CustomId, interaction.FileInfo,
                interaction.Category == LantavoInteractionCategory.ClientFileExtendedInspection, interaction.DetectionOption?.DetectColor ?? false);
            return true;
        }
    }
}
