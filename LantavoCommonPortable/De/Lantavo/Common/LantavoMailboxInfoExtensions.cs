using System;
using System.Collections.ObjectModel;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Keeps mailbox lists in the order of LantavoMailboxInfo.CreateSortKey (ordinal, as
    /// ReorderCollection(CreateSortKey, false, false) sorts them) without a full reorder.
    /// </summary>
    public static class LantavoMailboxInfoExtensions
    {
        /// <summary>
        /// Inserts the mailbox before the first one whose sort key is greater.
        /// </summary>
        public static void InsertMailboxInfo(this ObservableCollection<LantavoMailboxInfo> mailboxes, LantavoMailboxInfo mailbox)
        {
            if (mailboxes == null) throw new ArgumentNullException(nameof(mailboxes));
            if (mailbox == null) throw new ArgumentNullException(nameof(mailbox));
            string key = LantavoMailboxInfo.CreateSortKey(mailbox);
            int index = 0;
            while (index < mailboxes.Count && string.CompareOrdinal(LantavoMailboxInfo.CreateSortKey(mailboxes[index]), key) <= 0)
            {
                index++;
            }
            mailboxes.Insert(index, mailbox);
        }

        /// <summary>
        /// Moves the mailbox to the place its (changed) sort key asks for. False if it is not in
        /// the list or the other mailboxes are not in order, so only a full reorder can help.
        /// </summary>
        public static bool UpdateMailboxPosition(this ObservableCollection<LantavoMailboxInfo> mailboxes, LantavoMailboxInfo mailbox)
        {
            if (mailboxes == null || mailbox == null) return false;
            int oldIndex = mailboxes.IndexOf(mailbox);
            if (oldIndex < 0) return false;

            string key = LantavoMailboxInfo.CreateSortKey(mailbox);
            string previousKey = null;
            int newIndex = 0;
            bool found = false;
            for (int i = 0; i < mailboxes.Count; i++)
            {
                if (i == oldIndex) continue;
                string otherKey = LantavoMailboxInfo.CreateSortKey(mailboxes[i]);
                if (previousKey != null && string.CompareOrdinal(previousKey, otherKey) > 0) return false;
                previousKey = otherKey;
                if (!found && string.CompareOrdinal(otherKey, key) > 0) found = true;
                if (!found) newIndex++;
            }
            if (newIndex != oldIndex) mailboxes.Move(oldIndex, newIndex);
            return true;
        }
    }
}
