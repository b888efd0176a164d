/*
 * Declares read-only access to a server's fixed setup: directories, file name prefixes and enable
 * flags, a presets file version, preset base names and info lines.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    public interface ILantavoServerStaticData
    {
        #region Properties

        string DatabaseDirectory { get; }

        string ResourceDirectory { get; }
        string SystemImagesDirectory { get; }
        string UserImagesDirectory { get; }
        string SystemFileNamePrefix { get; }
        string UserFileNamePrefix { get; }
        bool SystemFileEnabled { get; }
        bool UserFileEnabled { get; }
        string ActivationFileNamePrefix { get; }
        int PresetsFileVersion { get; }
        IReadOnlyDictionary<string, string> PresetFileBaseNames { get; }
        IList<string> InfoLines { get; }
        #endregion Properties

    }
}
