/*
 * Carries one file or folder of a mailbox across remote calls, adding file, root and read-only
 * flags to LantavoFileInfoBasic. Its identity is the mailbox id plus the exact full path, and
 * Equals and GetHashCode both build on that pair, so the comparer below can place these objects in
 * hash-based collections and also handle null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using De.Lantavo.Common.FileSystem;
using Newtonsoft.Json;

namespace De.Lantavo.Common
{
    /// <summary>
    ///     This class represents file or folder object on mailbox
    ///     It is only used for remote call purposes -> DataContract
    /// </summary>
    [DataContract]
    public class LantavoMailboxObject : LantavoFileInfoBasic
    {
        [DataMember]
        public bool IsFile { get; private set; }

        [DataMember]
        public bool IsRoot { get; private set; }

        [DataMember]
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// This gives Json.NET a parameterless constructor to create instances before it fills in
        /// their members.
        /// </summary>
        [JsonConstructor]
        private LantavoMailboxObject()
        {
           
        }

        /// <summary>
        /// This overload passes isReadOnly as false.
        /// </summary>
        public LantavoMailboxObject(int mailboxId, string filePath, long fileSize, string displayFilePath, bool isFile, bool isRoot, DateTime? timestamp, string displayName)
            :this(mailboxId, filePath, fileSize, displayFilePath, isFile, isRoot, timestamp, displayName, false)
        {
        }

        public LantavoMailboxObject(int mailboxId, string filePath, long fileSize, string displayFilePath, bool isFile, bool isRoot, DateTime? timestamp, string displayName, bool isReadOnly)
            : base(mailboxId, filePath, fileSize, timestamp, displayName)
        {
            // DisplayFullPath is not a base constructor argument, so it is assigned here after the
            // base has set id, path, size, timestamp and name.
            this.DisplayFullPath = displayFilePath;
            IsFile = isFile;
            IsRoot = isRoot;
            IsReadOnly = isReadOnly;
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                var compareObject = obj as LantavoMailboxObject;
                if (compareObject != null)
                {
                    // Only MailboxId and FullPath decide equality, with the path compared
                    // ordinally and case-sensitively. For example, "/a/b" and "/A/b" in mailbox 3
                    // differ, while size, timestamp and names are ignored.
                    if (MailboxId.Equals(compareObject.MailboxId) && FullPath.Equals(compareObject.FullPath, StringComparison.Ordinal))
                        return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash comes from the same two members as Equals, so equal objects hash alike. For
            // example, path "doc" in mailbox 12 hashes the string "doc12".
            return (FullPath + MailboxId.ToString(CultureInfo.InvariantCulture)).GetHashCode();
        }

        /// <summary>
        /// Every member is copied, including MailboxId and FullPath, so afterwards this object
        /// equals the source and hashes like it.
        /// </summary>
        public void CopyContentFrom(LantavoMailboxObject other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            DisplayFullPath = other.DisplayFullPath;
            DisplayName = other.DisplayName;
            Fingerprint = other.Fingerprint;
            FullPath = other.FullPath;
            IsFile = other.IsFile;
            IsRoot = other.IsRoot;
            MailboxId = other.MailboxId;
            Size = other.Size;
            Timestamp = other.Timestamp;
            IsReadOnly = other.IsReadOnly;
        }
    }

    /// <summary>
    /// Null-tolerant comparer: two nulls are equal, a single null is not, and null hashes to 0.
    /// Otherwise it defers to LantavoMailboxObject.Equals and GetHashCode.
    /// </summary>
    public class LantavoMailboxObjectEqualityComparer : IEqualityComparer<LantavoMailboxObject>
    {
        public bool Equals(LantavoMailboxObject x, LantavoMailboxObject y)
        {
            if (x == null || y == null)
            {
                return (x == null) && (y == null);
            }
            return x.Equals(y);
        }

        public int GetHashCode(LantavoMailboxObject obj)
        {
            if (obj == null)
            {
                return 0;
            }
            return obj.GetHashCode();
        }
    }
}
