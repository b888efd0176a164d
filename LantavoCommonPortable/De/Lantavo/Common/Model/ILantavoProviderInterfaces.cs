using System;
using De.Lantavo.Printer;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The printers jobs are sent to: the host printer and the printable size on a target.
    /// </summary>
    public interface ILantavoTargetProvider : ILantavoMediaSizeProvider
    {
        LantavoInstalledPrinter HostPrinter { get; }

        event EventHandler<EventArgs> HostPrinterChanged;

        ILantavoTarget GetTargetById(long targetId);

        /// <summary>
        /// The largest size printable on the target with the media and feeder; null when the target
        /// is unknown.
        /// </summary>
        LantavoMillimeterSize GetMaximumSize(long targetId, LantavoMediaIdentifier mediaIdentifier, int feederMediaSizeId, LantavoFeederType feederType, bool doCropOnPrinterMargins);
    }

    /// <summary>
    /// The media of a target.
    /// </summary>
    public interface ILantavoMediaInfoSubsetProvider
    {
        event EventHandler<EventArgs> MediaInfoSubsetsForTargetChanged;

        ReadOnlyObservableCollection<LantavoMediaInfoSubset> GetMediaInfoSubsetsForTarget(long targetId);
    }

    /// <summary>
    /// The media size the job creator has chosen, as the media id.
    /// </summary>
    public interface ILantavoMediaSizeProvider
    {
        string MediaIdAsString { get; set; }
    }

    /// <summary>
    /// The media tags.
    /// </summary>
    public interface ILantavoMediaTagProvider
    {
    }

    /// <summary>
    /// The page sizes.
    /// </summary>
    public interface ILantavoPageSizeProvider
    {
        ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider { get; }
    }

    /// <summary>
    /// The job templates the user may apply.
    /// </summary>
    public interface ILantavoJobTemplateSubsetProvider
    {
        ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets { get; }

        event EventHandler<EventArgs> JobTemplateSubsetsChanged;
    }

    /// <summary>
    /// The users and accounting tags.
    /// </summary>
    public interface ILantavoUserAccountingProvider
    {
        LantavoUser GetUserBySid(string userSid);

        IEnumerable<LantavoAccountingTag> Tags { get; }
    }

    /// <summary>
    /// Checks accounting input of a job.
    /// </summary>
    public interface ILantavoAccountingValidationProvider
    {
    }

    /// <summary>
    /// The secure printing modes the logged-on user may choose.
    /// </summary>
    public interface ILantavoSecurePrintingValidationProvider
    {
        ObservableCollection<LantavoSecurePrintingMode> AllowedSecurePrintingModes { get; }
    }

    /// <summary>
    /// The current session salt of the server, which changes over time.
    /// </summary>
    public interface ILantavoChangingSessionSalt
    {
        byte[] GetActualSalt();
    }

    /// <summary>
    /// Requests and cancels page and tile previews.
    /// </summary>
    public interface ILantavoPreviewProvider
    {
        void CancelPreviewRequest(IEnumerable<string> fileIdentifiers);

        void CancelTilePreviewRequest(IEnumerable<string> fileIdentifiers);

        bool DeletePreviewSubdirectory(string subdirectory);

        void RequestTilePreview(LantavoFileDetail fileDetail, int pageIndex, IEnumerable<LantavoGffPreviewTileWithCallback> tilesWithCallbacks, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer);
    }

    /// <summary>
    /// Downloads the source file of a job file for previewing it.
    /// </summary>
    public interface ILantavoPreviewSourceProvider
    {
        void DownloadSourceForJobFile(LantavoJobFile jobFile);
    }
}
