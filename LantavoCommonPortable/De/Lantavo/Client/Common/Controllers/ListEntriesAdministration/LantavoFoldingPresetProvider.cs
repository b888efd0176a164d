/*
 * Makes folding presets from the given controller available to the client through the shared list
 * entry provider base. The constructor passes controller and authentication to the base, which
 * builds and subscribes the filtered list, and then publishes this instance on the
 * ILantavoProviders registry.
 */
using System;
using De.Lantavo.Common.Model;
using JetBrains.Annotations;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    /// <summary>
    /// The provider of FoldingPresets
    /// </summary>
    public class LantavoFoldingPresetProvider : LantavoListEntryProvider<LantavoFoldingPreset>, ILantavoListEntryProvider<LantavoFoldingPreset>
    {
        /// <summary>
        /// Constructor:
        /// </summary>
        /// <param name="controller">The ILantavoFoldingPresetController</param>
        /// <param name="authenticationProvider">The ILantavoAuthenticationProvider</param>
        /// <param name="providers">The ILantavoProviders.</param>
        public LantavoFoldingPresetProvider(
            [NotNull] ILantavoListEntryController<LantavoFoldingPreset> controller,
            [NotNull] ILantavoAuthenticationProvider authenticationProvider,
            [NotNull] ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            // Stores this instance in the registry's FoldingPresetProvider property, after the
            // null check above.
            providers.FoldingPresetProvider = this;
        }
    }
}
