using System.Collections.ObjectModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// List entry controller for media presets that also exposes the media templates presets are
    /// based on.
    /// </summary>
    public interface ILantavoMediaPresetController : ILantavoListEntryController<LantavoMediaPreset>
    {
        /// <summary>
        /// Gets all currently available media templates.
        /// </summary>
        ReadOnlyObservableCollection<LantavoMediaInfoSubset> MediaTemplates { get; }
    }
}
