using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Specific class that represents main-groups to which page-sizes can relate to.
    /// </summary>
    [DataContract]
    public class LantavoPageSizeMainGroup : LantavoListEntry<LantavoPageSizeMainGroup, LantavoPageSizeMainGroupIconKey>
    {
        #region Private Fields

        /// <summary>
        /// Reserved IDs for the unknown main group and for the user main group.
        /// </summary>
        public const int MainGroupUnknownId = 1;
        public const int MainGroupUserId = 2;

        #endregion

        #region Override Equals Functions

        /// <inheritdoc />
        public override bool ValueEquals(LantavoPageSizeMainGroup other, bool ignoreId, bool ignoreIsActive)
        {
            // The main group has no own fields, so value equality is exactly the base comparison.
            return ValueEqualsBase(other, ignoreId, ignoreIsActive);
        }

        /// <inheritdoc />
        public override bool ContentEquals(LantavoPageSizeMainGroup other)
        {
            return ContentEqualsWithOptionalTypeCheck(other, doTypeCheck: true);
        }

        /// <inheritdoc />
        public override bool CopyContentFrom(LantavoPageSizeMainGroup sourceEntry, bool ignoreId)
        {
            // No own fields, so copying is exactly the base copy.
            return CopyContentFromBase(sourceEntry, ignoreId);
        }

        /// <summary>
        /// Check whether all properties are equal but does not check the type.
        /// </summary>
        /// <param name="other">other <see cref="LantavoPageSizeMainGroup"/> or descended
        /// object.</param>
        public bool ContentEqualsWithoutTypeCheck(LantavoPageSizeMainGroup other)
        {
            return ContentEqualsWithOptionalTypeCheck(other, doTypeCheck: false);
        }

        /// <summary>
        /// <para>
        /// Check whether all own properties are equal to the provided one.
        /// </para>
        /// </summary>
        /// <param name="other"><see cref="LantavoPageSizeMainGroup"/> or descended object.</param>
        /// <param name="doTypeCheck">if set to <c>true</c> checks the type(s) and if
        /// different returns<c>false</c>.</param>
        private bool ContentEqualsWithOptionalTypeCheck(LantavoPageSizeMainGroup other, bool doTypeCheck)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (doTypeCheck && GetType() != other.GetType()) return false;
            // Only DisplayName is compared, case-insensitively. Id and flags are ignored, so
            // "Standard" and "STANDARD" are content-equal.
            if (!string.Equals(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase)) return false;
            // IMPORTANT: only check the properties listed in Operations-Operations-CheckParameters.ods
            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Invariant formatting. A null display name is shown as "<n.a.>".
            return string.Format(CultureInfo.InvariantCulture,
                "{0}, DisplayName='{1}'",
                base.ToString(), DisplayName ?? "<n.a.>");
        }
        #endregion
    }
}
