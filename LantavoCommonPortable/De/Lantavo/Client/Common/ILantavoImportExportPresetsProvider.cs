/*
 * Preset import and export contract with single-call and two-step forms. The import steps are
 * prepare, check resources, then apply; the export steps are prepare, then apply. The Prepare
 * calls take the caller's containers, and the matching Apply calls take them again, so the same
 * objects can be examined between the two steps.
 */
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoImportExportPresetsProvider
    {
        /// <summary>
        /// The named tuple carries dataExists and foldingExists flags; ImportPresetsAsync returns
        /// the same shape.
        /// </summary>
        Task<(bool dataExists, bool foldingExists)> PrepareImportPresetsAsync(string fileName, LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer);

        Task<string> CheckResourcesAsync(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer);

        Task<bool> ApplyImportPresetsAsync(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer, string stampImagePath);

        Task<(bool dataExists, bool foldingExists)> ImportPresetsAsync(string fileName, string stampImagePath);

        Task<bool> PrepareExportPresetsAsync(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer, string stampImagePath);

        Task<bool> ApplyExportPresetsAsync(string fileName, LantavoEnabledListOfEnabledListEntriesContainer enabledContainer, LantavoListOfListEntriesContainer additionalContainer);

        Task<bool> ExportPresetsAsync(string fileName, string stampImagePath);
    }
}
