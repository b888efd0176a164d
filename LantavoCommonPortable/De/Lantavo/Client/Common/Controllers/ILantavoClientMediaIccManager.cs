/*
 * Gets an ICC profile as a string for a target, a media and a print mode, either blocking or as a
 * Task. Because it is an ILantavoDownloadAcceptor, it can also be registered to receive downloads.
 */
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoClientMediaIccManager : ILantavoDownloadAcceptor
    {
        string GetIccProfile(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);

        Task<string> GetIccProfileAsync(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);
    }
}
