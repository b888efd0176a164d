using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Access to media infos, media templates and print mode versions per target and media group,
    /// plus creating, changing, cloning and deleting media.
    /// </summary>
    public interface ILantavoMediaInfoController : ILantavoController, ILantavoMediaInfoSubsetProvider
    {
        /// <summary>
        ///		Get all the media infos of medias only (NOT templates!)
        /// </summary>
        ObservableCollection<LantavoMediaInfoSubset> GetAllMediaInfoSubsetsForTarget(long targetId);


        /// <summary>
        ///		Get all the media templates for a media group id
        /// </summary>
        IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByMediaGroupId(long mediaGroupId);

        /// <summary>
        /// Resolves the version path of a print mode identified by the given identifier.
        /// </summary>
        LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier);

        /// <summary>
        ///		Get all the media templates for a target id
        /// </summary>
        IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByTargetId(long targetId);

        /// <summary>
        ///		Gets a media infos for a media id
        /// </summary>
        LantavoMediaInfo GetMediaInfo(LantavoMediaIdentifier identifier);


        /// <summary>
        /// Returns a media id that is unique within the given target.
        /// </summary>
        long GetUniqueMediaIdForTarget(long targetId);

        /// <summary>
        /// Changes name, favorite flag and order of a media together. The media is addressed by the
        /// pair of media id and media group id.
        /// </summary>
        void ChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order);

        void RenameMedia(long mediaId, long mediaGroupId, string newName);

        void DeleteMedia(long mediaId, long mediaGroupId);

        /// <summary>
        /// Both create methods return the id of the new media. The first clones an existing media,
        /// the second a template chosen by printer and media type parameters.
        /// </summary>
        long CreateMediaByCloningMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order);
        long CreateMediaByCloningTemplate(long printerId, string mediaTypeParameter, string mediaSubTypeParameter, string newMediaName, bool isFavorite);
        /// <summary>
        /// Assigns an uploaded ICC profile, by its id, to every print mode in the given list.
        /// </summary>
        void AssignIccUpload(Guid iccId, IEnumerable<LantavoMediaPrintModeIdentifier> printModes);
        void SavePrintModeVersion(LantavoMediaPrintModeIdentifier id, LantavoPrintModeVersion printMode);

        /// <summary>
        /// Returns the meta information for the dither parameters of the given media.
        /// </summary>
        LantavoPrintModeMetaInformation GetDitherParameterMetaInfo(LantavoMediaIdentifier mediaId);
    }
}
