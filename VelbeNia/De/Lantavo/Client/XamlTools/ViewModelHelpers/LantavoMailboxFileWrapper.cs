using System;
using System.IO;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers {
    /// <summary>
    /// Represents a single file.
    /// </summary>
    /// <seealso cref="De.Lantavo.Client.XamlTools.ViewModelHelpers.ILantavoFileWrapper" />
    public class LantavoMailboxFileWrapper
        : LantavoFileWrapperBase {
        /// <summary>
        /// FullName and OriginalItem are read from the current mailbox object, so they follow
        /// UpdatePartialDataFrom without a separate assignment.
        /// </summary>
        public override string FullName => OriginalMailboxObject.DisplayFullPath;
        public override object OriginalItem => OriginalMailboxObject;

        /// <summary>
        /// Gets the original mailbox object.
        /// </summary>
        public LantavoMailboxObject OriginalMailboxObject { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMailboxFileWrapper"/> class.
        /// </summary>
        /// <param name="mailboxObject">The mailbox object.</param>
        /// <exception cref="ArgumentNullException">mailboxObject</exception>
        public LantavoMailboxFileWrapper(LantavoMailboxObject mailboxObject) {
            if (mailboxObject == null) {
                throw new ArgumentNullException("mailboxObject");
            }

            // The constructor and the partial update share one path, so both set the same display
            // fields.
            UpdateMailboxObject(mailboxObject);
        }

        /// <summary>
        /// Updates the partial data from another file wrapper.
        /// </summary>
        /// <param name="other">The file wrapper from which the data for partially updating this instance is derived.</param>
        /// <exception cref="System.ArgumentNullException">other</exception>
        public override void UpdatePartialDataFrom(ILantavoFileWrapper other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            // Only another mailbox file wrapper can supply data. Any other ILantavoFileWrapper
            // throws an ArgumentException, which the directory refresh catches and reports as
            // Error.
            if (other is LantavoMailboxFileWrapper asLantavoMailboxFileWrapper) {
                UpdateMailboxObject(asLantavoMailboxFileWrapper.OriginalMailboxObject);
            }
            else {
                throw new ArgumentException("Can't update LantavoMailboxFileWrapper with a different object type: {0}", other.GetType().ToString());
            }
        }

        #region Equals, GetHashCode and Operators overloading

        /// <inheritdoc />
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            // Two file wrappers are equal when their mailbox objects are equal; this is how the
            // sorted update finds the entry to refresh.
            if (!(obj is LantavoMailboxFileWrapper other)) {
                return false;
            }

            LantavoMailboxObject leftMailboxFile  = OriginalMailboxObject;
            LantavoMailboxObject rightMailboxFile = other.OriginalMailboxObject;
            if ((leftMailboxFile == null) || (rightMailboxFile == null)) {
                return (leftMailboxFile == null) && (rightMailboxFile == null);
            }


            return leftMailboxFile.Equals(rightMailboxFile);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(LantavoMailboxFileWrapper left, LantavoMailboxFileWrapper right) {
            if ((object)left != null) {
                return left.Equals(right);
            }

            return (object)right == null;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(LantavoMailboxFileWrapper left, LantavoMailboxFileWrapper right) {
            return !(left == right);
        }
        #endregion

        /// <summary>
        /// Updates the mailbox object.
        /// </summary>
        /// <param name="mailboxObject">The mailbox object.</param>
        private void UpdateMailboxObject(LantavoMailboxObject mailboxObject) {
            // The object is assigned first, because the following fields are read from it.
            OriginalMailboxObject = mailboxObject;
            Size                  = OriginalMailboxObject.Size;
            LastModified          = OriginalMailboxObject.Timestamp;

            DisplayName = OriginalMailboxObject.DisplayName;
            // GetExtension keeps the leading dot: "report.pdf" gives ".pdf", and a name without an
            // extension gives an empty string.
            Extension   = Path.GetExtension(OriginalMailboxObject.DisplayName);
        }
    }
}
