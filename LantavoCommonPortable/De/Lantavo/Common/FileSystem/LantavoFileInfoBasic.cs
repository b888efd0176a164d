/*
 * Describes a file or folder as a data contract passed between client and server. Every
 * constructor chains into the five-argument one, which sets all members except Fingerprint, so
 * Fingerprint stays null until assigned. Name is computed from FullPath and is not serialized.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// Serializable file description. Constructed from a path (local file, mailbox 0), from a
    /// mailbox id alone (the mailbox root), or with all values.
    /// </summary>
    [DataContract]
    public class LantavoFileInfoBasic : ILantavoFileInfoBasic
    {
        /// <summary>
        /// Leaves every property at its default; only subclasses can call it.
        /// </summary>
        protected LantavoFileInfoBasic()
        {
        }

        /// <summary>
        /// The mailbox root: empty path and display name, size 0, no timestamp.
        /// </summary>
        public LantavoFileInfoBasic(int mailboxId)
            : this(mailboxId, string.Empty, 0, null, string.Empty)
        {
        }

        /// <summary>
        /// A local file in mailbox 0, shown by its file name: "C:\a\b.txt" gets "b.txt", and a path
        /// ending in a separator gets an empty one.
        /// </summary>
        public LantavoFileInfoBasic(string filePath)
            : this(0, filePath, 0, null, Path.GetFileName(filePath))
        {
        }

        public LantavoFileInfoBasic(int mailboxId, string filePath, long size, string displayName)
            : this(mailboxId, filePath, size, null, displayName)
        {
        }

        public LantavoFileInfoBasic(int mailboxId, string filePath, long size, DateTime? timestamp, string displayName)
        {
            MailboxId = mailboxId;
            FullPath = filePath;
            DisplayFullPath = filePath;
            Size = size;
            Timestamp = timestamp;
            DisplayName = displayName;
        }

        [DataMember]
        public int MailboxId { get; set; }

        [DataMember]
        public string FullPath { get; set; }

        [DataMember]
        public string DisplayFullPath { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public DateTime? Timestamp { get; set; }

        [DataMember]
        public string Fingerprint { get; set; }

        /// <summary>
        /// File name part of FullPath.
        /// </summary>
        public string Name
        {
            // Trailing separators are cut first, so a folder path such as "C:\a\b\" still gives
            // "b".
            get { return string.IsNullOrEmpty(FullPath) ? string.Empty : Path.GetFileName(FullPath.TrimEnd('\\', '/')); }
        }

        public override string ToString()
        {
            return LantavoNewToolsPortable.InvariantGuardedFormat("{0}:{1}", MailboxId, FullPath);
        }
    }
}
