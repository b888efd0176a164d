/*
 * Groups three list-entry controllers under one interface: one for page size helpers, one for page
 * size group helpers and one for page size main groups.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoPageSizeController
    {
        ILantavoListEntryController<LantavoPageSizeHelper> PageSizeHelperController { get; }
        ILantavoListEntryController<LantavoPageSizeGroupHelper> PageSizeGroupHelperController { get; }
        ILantavoListEntryController<LantavoPageSizeMainGroup> PageSizeMainGroupController { get; }
    }
}
