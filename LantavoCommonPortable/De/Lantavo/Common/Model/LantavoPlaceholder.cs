/*
 * A named placeholder entry with a description, whose insertable text is its DisplayName in
 * braces. New instances start as active system tags with an empty description.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Specific class that represents templates for use cases.
    /// </summary>
    [DataContract]
    public class LantavoPlaceholder : LantavoListEntry<LantavoPlaceholder, LantavoPlaceholderIconKey>
    {
        #region Public Properties

        public const string DescriptionPropertyName = "Description";
        private string _description;

        [DataMember]
        public string Description
        {
            get { return _description; }
            set
            {
                // Null is ignored and the old text kept. Any non-null value is stored and raises
                // the change event, even when it is unchanged.
                if (value != null)
                {
                    _description = value;
                    OnPropertyChanged(DescriptionPropertyName);
                }
            }
        }

        public string VariableText
        {
            // Example: DisplayName "Customer" gives "{Customer}".
            get { return "{" + DisplayName + "}"; }
        }
        
        #endregion

        #region Constructor

        public LantavoPlaceholder()
            : base()
        {
            Description = string.Empty;
            TagType = LantavoTagType.SystemTag;
            IsActive = true;
        }

        #endregion
        
        #region Override Equals Functions

        /// <inheritdoc />
        public override bool ValueEquals(LantavoPlaceholder other, bool ignoreId, bool ignoreIsActive)
        {
            if (!ValueEqualsBase(other, ignoreId, ignoreIsActive)) return false;
            // Descriptions compare case-insensitively here, while ContentEquals compares them
            // exactly. Example: "Roll" and "roll" pass here if the base fields agree, but fail
            // ContentEquals.
            if (!string.Equals(Description, other.Description, StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        /// <inheritdoc />
        public override bool ContentEquals(LantavoPlaceholder other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Only the exact type and Description are compared, not the base fields.
            if (GetType() != other.GetType()) return false;
            if (Description != other.Description) return false;
            return true;
        }

        /// <inheritdoc />
        public override bool CopyContentFrom(LantavoPlaceholder sourceEntry, bool ignoreId)
        {
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            // Runs only after the base copy succeeds. A null source description is dropped by the
            // setter, keeping the current one.
            Description = sourceEntry.Description;
            return true;
        }

        #endregion
    }
}
