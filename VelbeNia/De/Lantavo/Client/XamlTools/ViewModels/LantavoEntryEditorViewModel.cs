using System.Collections.Generic;
using System.Threading.Tasks;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base for editors of list entries.
    /// </summary>
    public abstract class LantavoEntryEditorViewModel : LantavoControlViewModel
    {
        public abstract void Initialize();

        /// <summary>
        /// Removes all new items from the underlying lists
        /// </summary>
        public abstract Task<IEnumerable<(string, int, bool)>> RemoveNewItemsAsync();
    }
}
