/*
 * Wraps a page size group together with the main group object it belongs to, so visibility,
 * activity, validity, equality and copying take both levels into account. The helper owns its main
 * group instance and listens to its PropertyChanged. It keeps MainGroupId equal to that instance's
 * Id whenever the object is replaced or its Id changes. IsVisible and IsActive read as the AND of
 * the group's own flag and the main group's, and the main group's flag changes are re-raised so
 * bindings on the helper see the combined value move. Equality and copy overrides switch to helper
 * overloads when the other side is also a helper, and otherwise use the plain group logic.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Specific class that represents page size groups to which page-sizes can relate to.
    /// </summary>
    [DataContract]
    public class LantavoPageSizeGroupHelper : LantavoPageSizeGroup, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Main group to which this group belongs.
        /// </summary>
        private LantavoPageSizeMainGroup _pageSizeMainGroup;

        /// <summary>
        /// Main group to which this group belongs.
        /// </summary>
        public const string PageSizeMainGroupPropertyName = "PageSizeMainGroup";

        #endregion

        #region Public Properties
        
        /// <summary>
        /// Assigning null never leaves the property null, because a fresh default main group takes
        /// its place.
        /// </summary>
        [DataMember]
        public LantavoPageSizeMainGroup PageSizeMainGroup
        {
            get { return _pageSizeMainGroup; }
            set
            {
                if (ReferenceEquals(value, _pageSizeMainGroup)) return;
                if (_pageSizeMainGroup != null)
                {
                    _pageSizeMainGroup.PropertyChanged -= PageSizeMainGroup_PropertyChanged;
                }
                // The combined flags are captured before the swap because the getters read the
                // main group, and comparing before and after decides which events fire. Example:
                // own IsVisible is true, the old main group is visible and the new one is hidden.
                // The value goes from true to false, so "IsVisible" is raised.
                var wasVisible = IsVisible;
                var wasActive = IsActive;
                _pageSizeMainGroup = value;
                if (_pageSizeMainGroup == null)
                {
                    _pageSizeMainGroup = new LantavoPageSizeMainGroup();
                }
                if (_pageSizeMainGroup != null)
                {
                    MainGroupId = _pageSizeMainGroup.Id;
                    _pageSizeMainGroup.PropertyChanged += PageSizeMainGroup_PropertyChanged;
                }

                OnPropertyChanged(PageSizeMainGroupPropertyName);
                if (wasVisible != IsVisible) OnPropertyChanged("IsVisible");
                if (wasActive != IsActive) OnPropertyChanged("IsActive");

            }
        }

        /// <inheritdoc />
        public override bool IsVisible
        {
            get
            {
                return PageSizeMainGroup != null ? base.IsVisible && PageSizeMainGroup.IsVisible
                    : base.IsVisible;
            }
            set
            {
                // Writes only the group's own flag, so the getter can still return false while the
                // main group is hidden.
                base.IsVisible = value;
            }
        }

        /// <inheritdoc />
        public override bool IsActive
        {
            get
            {
                return PageSizeMainGroup != null ? base.IsActive && PageSizeMainGroup.IsActive
                    : base.IsActive;
            }
            set
            {
                base.IsActive = value;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles changes in the PageSizeMainGroup object.
        /// </summary>
        /// <param name="sender">sender object.</param>
        /// <param name="e">information about the current property change.</param>
        private void PageSizeMainGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "IsVisible":
                        // The combined getters include the main group's flags, so its IsVisible
                        // and IsActive changes are re-raised under the same names here.
                        OnPropertyChanged("IsVisible");
                        break;
                    case "IsActive":
                        OnPropertyChanged("IsActive");
                        break;
                    // Keeps the ID link in step when the attached main group's Id changes later.
                    case "Id":
                        if (_pageSizeMainGroup != null)
                        {
                            MainGroupId = _pageSizeMainGroup.Id;
                        }
                        else
                        {
                            MainGroupId = 0;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from listeners of the re-raised events are traced here and do not
                // propagate back into the main group code that raised the original event.
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Constructor

        public LantavoPageSizeGroupHelper() : base()
        {
            // The field is set directly, bypassing the setter, so no events fire and MainGroupId
            // is not synced. The starting main group is marked active, so the combined IsActive
            // then follows the group's own flag.
            _pageSizeMainGroup = new LantavoPageSizeMainGroup() { IsActive = true};
            _pageSizeMainGroup.PropertyChanged += PageSizeMainGroup_PropertyChanged;
        }

        public LantavoPageSizeGroupHelper(LantavoPageSizeGroup pageSizeGroup)
            : this()
        {
            if (pageSizeGroup == null) throw new ArgumentNullException(nameof(pageSizeGroup));
            // Calls the LantavoPageSizeGroup implementation directly with ignoreId false, copying
            // the group's fields including MainGroupId. The main group object from the default
            // constructor is kept.
            base.CopyContentFrom(pageSizeGroup, false);
        }

        public LantavoPageSizeGroupHelper(
            LantavoPageSizeGroup pageSizeGroup, LantavoPageSizeMainGroup pageSizeMainGroup)
            : this(pageSizeGroup)
        {
            if (pageSizeGroup == null) throw new ArgumentNullException(nameof(pageSizeGroup));
            if (pageSizeMainGroup == null) throw new ArgumentNullException(nameof(pageSizeMainGroup));
            // The main group's content is copied into the helper's own instance rather than
            // storing the passed object, so the subscription from the default constructor stays
            // attached. MainGroupId is then taken from the source, replacing the value copied from
            // pageSizeGroup.
            _pageSizeMainGroup.CopyContentFrom(pageSizeMainGroup, false);
            MainGroupId = pageSizeMainGroup.Id;
        }

        #endregion

        #region Base Class Overrides

        /// <inheritdoc />
        public override bool CheckValidity()
        {
            // Valid only if both the group itself and its main group pass their checks.
            if(!base.CheckValidity()) return false;
            if (PageSizeMainGroup == null || !PageSizeMainGroup.CheckValidity()) return false;
            return true;
        }

        /// <summary>
        /// Checks whether group is visible and active.
        /// </summary>
        /// <param name="tagType">if set, the group must have this TagType; <c>null</c>
        /// accepts any TagType.</param>
        public bool IsActiveVisibleGroup(LantavoTagType? tagType = null)
        {
            // The group must be visible and active in the combined sense and match the optional
            // tag type. Neither its Id nor its MainGroupId may be the reserved unknown value 1.
            // Example: a visible, active group with Id 1 returns false.
            if (IsVisible && IsActive)
            {
                if(tagType == null || TagType == tagType.Value)
                {
                    if (PageSizeMainGroup.IsVisible && PageSizeMainGroup.IsActive)
                        return Id != GroupUnknownId && MainGroupId != LantavoPageSizeMainGroup.MainGroupUnknownId;
                }
            }
            return false;
        }
        #endregion
        #region Override Equals Functions

        /// <inheritdoc />
        public override bool ValueEquals(LantavoPageSizeGroup other, bool ignoreId, bool ignoreIsActive)
        {
            // When the other object is a helper, its main group is compared as well. A plain group
            // is compared on group fields only.
            var otherClass = other as LantavoPageSizeGroupHelper;
            if (otherClass != null)
            {
                return ValueEquals(otherClass, ignoreId, ignoreIsActive);
            }
            return base.ValueEquals(other, ignoreId, ignoreIsActive);
        }

        /// <inheritdoc />
        public override bool ContentEquals(LantavoPageSizeGroup other)
        {
            var otherClass = other as LantavoPageSizeGroupHelper;
            if (otherClass != null)
            {
                return ContentEquals(otherClass);
            }
            // For a plain group no type check is made, so a helper and a plain group with equal
            // MainGroupId and DisplayName compare equal.
            return ContentEqualsWithoutTypeCheck(other);
        }

        /// <inheritdoc />
        public override bool CopyContentFrom(LantavoPageSizeGroup sourceEntry, bool ignoreId)
        {
            // From a helper source the main group content is copied too. From a plain group only
            // the group fields change, and the current main group object stays as it is.
            var sourceClass = sourceEntry as LantavoPageSizeGroupHelper;
            if (sourceClass != null)
            {
                return CopyContentFrom(sourceClass, ignoreId);
            }
            return base.CopyContentFrom(sourceEntry, ignoreId);
        }

        public bool ValueEquals(LantavoPageSizeGroupHelper other, bool ignoreId, bool ignoreIsActive)
        {
            if (other == null) return false;
            // The cast selects the LantavoPageSizeGroup overload of the base method, and the main
            // groups are then compared with the same ignore flags.
            return base.ValueEquals((LantavoPageSizeGroup)other, ignoreId, ignoreIsActive)
                && PageSizeMainGroup.ValueEquals(other.PageSizeMainGroup, ignoreId, ignoreIsActive);
        }

        /// <summary>
        /// Check whether all properties are equal.
        /// </summary>
        /// <param name="other"><see cref="LantavoPageSizeGroupHelper"/> object.</param>
        public bool ContentEquals(LantavoPageSizeGroupHelper other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (GetType() != other.GetType()) return false;
            return base.ContentEquals((LantavoPageSizeGroup)other) 
                && PageSizeMainGroup.ContentEquals(other.PageSizeMainGroup);
        }

        /// <summary>
        /// <para>
        /// Sets all own properties identical to the corresponding properties of the
        /// provided <see cref="LantavoPageSizeGroupHelper"/> object.
        /// </para>
        /// </summary>
        /// <param name="sourceEntry"><see cref="LantavoPageSizeGroupHelper"/> object.</param>
        /// <param name="ignoreId">if set to <c>true</c> the ID property is ignored for
        /// copying.</param>        
        public bool CopyContentFrom(LantavoPageSizeGroupHelper sourceEntry, bool ignoreId)
        {
            if (sourceEntry == null) return false;
            // Because of the short-circuit, the main group is not copied when copying the group
            // fields fails.
            return base.CopyContentFrom((LantavoPageSizeGroup)sourceEntry, ignoreId)
                && PageSizeMainGroup.CopyContentFrom(sourceEntry.PageSizeMainGroup, ignoreId);
        }
        #endregion
    }
}
