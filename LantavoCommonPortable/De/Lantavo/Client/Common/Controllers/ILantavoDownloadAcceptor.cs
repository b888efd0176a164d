/*
 * Contract for objects that take incoming downloads. GetDownloadPath supplies a path and a flag,
 * and InformDownloadFinished receives the final path or a cancel. Both calls are keyed by
 * interaction id, optional custom id and category.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoDownloadAcceptor
    {
        Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic);

        bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath);
    }
}
