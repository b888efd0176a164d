using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Specific class that represents groups to which page-sizes can relate to.
    /// </summary>
    [DataContract]
    public class LantavoPageSizeGroup : LantavoListEntry<LantavoPageSizeGroup, LantavoPageSizeGroupIconKey>, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Page sizes whose GroupId equals this value never count in
        /// LantavoPageSizeHelper.IsActiveVisibleGroup.
        /// </summary>
        public const int GroupUnknownId = 1;
        
        /// <summary>
        /// Refers to the main group of the page size.
        /// </summary>
        private int _mainGroupId;
        
        /// <summary>
        /// Refers to the main group of the page size.
        /// </summary>
        public const string MainGroupIdPropertyName = "MainGroupId";

        #endregion

        #region Public Properties

        /// <summary>
        /// The main group is linked by ID only. LantavoPageSizeGroupHelper keeps this in sync with
        /// its main group object.
        /// </summary>
        [DataMember]
        public int MainGroupId
        {
            get { return _mainGroupId; }
            set
            {
                if (_mainGroupId != value)
                {
                    _mainGroupId = value;
                    OnPropertyChanged(MainGroupIdPropertyName);
                }
            }
        }

        #endregion

        #region Override Equals Functions

        /// <inheritdoc />
        public override bool ValueEquals(LantavoPageSizeGroup other, bool ignoreId, bool ignoreIsActive)
        {
            if (!ValueEqualsBase(other, ignoreId, ignoreIsActive)) return false;
            // Value equality adds only MainGroupId to the base values.
            if (MainGroupId != other.MainGroupId) return false;
            return true;
        }

        /// <inheritdoc />
        public override bool ContentEquals(LantavoPageSizeGroup other)
        {
            return ContentEqualsWithOptionalTypeCheck(other, doTypeCheck: true);
        }

        /// <inheritdoc />
        public override bool CopyContentFrom(LantavoPageSizeGroup sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            MainGroupId = sourceEntry.MainGroupId;
            return true;
        }

        /// <summary>
        /// Check whether all properties are equal but does not check the type.
        /// </summary>
        /// <param name="other">other <see cref="LantavoPageSizeGroup"/> or descended
        /// object.</param>
        public bool ContentEqualsWithoutTypeCheck(LantavoPageSizeGroup other)
        {
            return ContentEqualsWithOptionalTypeCheck(other, doTypeCheck: false);
        }

        /// <summary>
        /// <para>
        /// Check whether all own properties are equal to the provided one.
        /// </para>
        /// </summary>
        /// <param name="other"><see cref="LantavoPageSizeGroup"/> or descended object.</param>
        /// <param name="doTypeCheck">if set to <c>true</c> checks the type(s) and if
        /// different returns<c>false</c>.</param>
        private bool ContentEqualsWithOptionalTypeCheck(LantavoPageSizeGroup other, bool doTypeCheck)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (doTypeCheck && GetType() != other.GetType()) return false;
            // Id is not compared, so two groups with different IDs can be content-equal.
            if (MainGroupId != other.MainGroupId) return false;
            // Case-insensitive, so "A4" and "a4" count as the same group name.
            if (!string.Equals(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase)) return false;
            // IMPORTANT: only check the properties listed in Operations-Operations-CheckParameters.ods
            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Invariant formatting. A null display name is shown as "<n.a.>".
            return string.Format(CultureInfo.InvariantCulture, 
                "{0}, MainGroupId={1}, DisplayName='{2}'", 
                base.ToString(), MainGroupId, DisplayName ?? "<n.a.>");
        }
        #endregion
    }
}
