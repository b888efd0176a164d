using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Page size entry with width, height, a group reference by ID and an optional short name. Each
    /// setter raises PropertyChanged only when the value actually changes.
    /// </summary>
    [DataContract]
    public class LantavoPageSize : LantavoListEntry<LantavoPageSize, LantavoPageSizeIconKey>, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Width of the page size.
        /// </summary>
        private double _width;

        /// <summary>
        /// Width of the page size.
        /// </summary>
        public const string WidthPropertyName = "Width";

        /// <summary>
        /// Height of the page size.
        /// </summary>
        private double _height;

        /// <summary>
        /// Height of the page size.
        /// </summary>
        public const string HeightPropertyName = "Height";

        /// <summary>
        /// Group to which this page size belong.
        /// </summary>
        private int _groupId;

        /// <summary>
        /// Group to which this page size belong.
        /// </summary>
        public const string GroupIdPropertyName = "GroupId";

        /// <summary>
        /// The short name of the page size.
        /// </summary>
        private string _shortName;

        /// <summary>
        /// The short name of the page size.
        /// </summary>
        public const string ShortNamePropertyName = "ShortName";

        #endregion

        #region Public Properties

        [DataMember]
        public double Width
        {
            get { return _width; }
            set
            {
                // Exact double comparison, so any difference counts as a change. Because NaN !=
                // NaN, assigning NaN raises a notification every time.
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged(WidthPropertyName);
                }
            }
        }

        [DataMember]
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged(HeightPropertyName);
                }
            }
        }

        [DataMember]
        public int GroupId
        {
            get { return _groupId; }
            set
            {
                if (_groupId != value)
                {
                    _groupId = value;
                    OnPropertyChanged(GroupIdPropertyName);
                }
            }
        }

        /// <summary>
        /// Not required, so data without a short name still deserializes and ShortName stays null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ShortName
        {
            get { return _shortName; }
            set
            {
                // The string != operator is ordinal and case-sensitive, so changing only the case
                // still notifies.
                if (_shortName != value)
                {
                    _shortName = value;
                    OnPropertyChanged(ShortNamePropertyName);
                }
            }
        }

        #endregion

        #region Override Equals Functions

        /// <inheritdoc />
        public override bool ValueEquals(LantavoPageSize other, bool ignoreId, bool ignoreIsActive)
        {
            if (!ValueEqualsBase(other, ignoreId, ignoreIsActive)) return false;
            if (Width != other.Width) return false;
            if (Height != other.Height) return false;
            if (GroupId != other.GroupId) return false;
            // ShortName is compared case-sensitively here, unlike group display names.
            if (ShortName != other.ShortName) return false;
            return true;
        }

        /// <inheritdoc />
        public override bool ContentEquals(LantavoPageSize other)
        {
            return ContentEqualsWithOptionalTypeCheck(other, doTypeCheck: true);
        }

        /// <inheritdoc />
        public override bool CopyContentFrom(LantavoPageSize sourceEntry, bool ignoreId)
        {
            // If the base copy reports failure, none of the fields below are touched.
            if (!CopyContentFromBase(sourceEntry, ignoreId)) return false;
            Width = sourceEntry.Width;
            Height = sourceEntry.Height;
            GroupId = sourceEntry.GroupId;
            ShortName = sourceEntry.ShortName;
            return true;
        }

        /// <inheritdoc />
        public override bool CorrectAndCheckValidity()
        {
            // Normalises orientation so Width never exceeds Height. For example, 297 x 210 becomes
            // 210 x 297. Validity is checked only after the swap.
            if (Width > Height)
            {
                // Both values are read into locals first, because setting Width would otherwise
                // lose the value Height needs.
                var height = Height;
                var width = Width;
                Width = height;
                Height = width;
            }

            return CheckValidity();
        }

        /// <summary>
        /// Check whether all properties are equal but does not check the type.
        /// </summary>
        /// <param name="other">other <see cref="LantavoPageSize"/> or descended object.</param>
        public bool ContentEqualsWithoutTypeCheck(LantavoPageSize other)
        {
            return ContentEqualsWithOptionalTypeCheck(other, doTypeCheck: false);
        }

        /// <summary>
        /// <para>
        /// Check whether all own properties are equal to the provided one.
        /// </para>
        /// </summary>
        /// <param name="other"><see cref="LantavoPageSize"/> or descended object.</param>
        /// <param name="doTypeCheck">if set to <c>true</c> checks the type(s) and if
        /// different returns<c>false</c>.</param>
        private bool ContentEqualsWithOptionalTypeCheck(LantavoPageSize other, bool doTypeCheck)
        {
            // Id and the base list entry state are not compared here, only the four fields below.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Without the type check, a LantavoPageSizeHelper and a plain page size with the same
            // values compare equal.
            if (doTypeCheck && GetType() != other.GetType()) return false;
            if (Width != other.Width) return false;
            if (Height != other.Height) return false;
            if (GroupId != other.GroupId) return false;
            if (ShortName != other.ShortName) return false;
            // IMPORTANT: only check the properties listed in Operations-Operations-CheckParameters.ods
            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Invariant culture keeps the decimal point fixed, for example Width=210.5, whatever
            // the UI culture.
            return string.Format(CultureInfo.InvariantCulture,
                "{0}, Height={1}, Width={2}, GroupId={3}, ShortName='{4}'",
                base.ToString(), Height, Width, GroupId, ShortName ?? "<n.a.>");
        }

        #endregion
    }
}
