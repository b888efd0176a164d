/*
 * Adds to the stamp preset list controller a method that resolves image subpath names to paths.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoStampPresetController : ILantavoListEntryController<LantavoStampPreset>, ILantavoStampPresetProvider
    {
        string ResolveImagePath(string imageSubpathName);
    }
}
