/*
 * Makes file format output presets from the given controller available to the client through the
 * shared list entry provider base, and publishes this instance on the ILantavoProviders registry
 * once the base has loaded its first list.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    /// <summary>
    /// The provider of FileFormatOutptuPresets
    /// </summary>
    public class LantavoFileFormatOutputPresetProvider : LantavoListEntryProvider<LantavoFileFormatOutputPreset>
    {
        /// <summary>
        /// Constructor:
        /// </summary>
        /// <param name="controller">The ILantavoFileFormatOutputPresetController</param>
        /// <param name="authenticationProvider">The ILantavoAuthenticationProvider</param>
        /// <param name="providers">The ILantavoProviders.</param>
        public LantavoFileFormatOutputPresetProvider(ILantavoFileFormatOutputPresetController controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            // Stores this instance in the registry's FileFormatOutputPresetProvider property; a
            // null registry is rejected before anything is stored.
            providers.FileFormatOutputPresetProvider = this;
        }
    }
}
