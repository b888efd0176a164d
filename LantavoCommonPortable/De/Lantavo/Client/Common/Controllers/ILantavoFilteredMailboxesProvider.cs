/*
 * Mailbox list with a settable text filter; the observable collection lets bound views follow
 * changes to the filtered set.
 */
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoFilteredMailboxesProvider
    {
        ObservableCollection<LantavoMailboxInfo> FilteredMailboxes { get; }
        string MailboxFilter { get; set; }
    }
}
