/*
 * Wraps a page size together with a LantavoPageSizeGroupHelper, which in turn holds the main
 * group, so visibility, activity, validity, equality and copying reflect the whole chain. The
 * helper owns its group helper, listens to its PropertyChanged and keeps GroupId equal to that
 * object's Id. IsVisible and IsActive combine the own flag with the group helper's, which already
 * includes the main group's flag. A hidden main group therefore hides the page size. Comparison
 * and copy overrides switch to helper overloads when both sides are helpers, and otherwise work on
 * page size fields alone.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    [DataContract]
    public class LantavoPageSizeHelper : LantavoPageSize, INotifyPropertyChanged
    {
        /// <summary>
        /// Group to which this page size belongs.
        /// </summary>
        private LantavoPageSizeGroupHelper _pageSizeGroupHelper;

        /// <summary>
        /// Group to which this page size belongs.
        /// </summary>
        public const string PageSizeGroupHelperPropertyName = "PageSizeGroupHelper";

        #region Public Properties
        
        /// <summary>
        /// Assigning null puts a new default group helper in its place, so the property is never
        /// left null by this setter.
        /// </summary>
        [DataMember]
        public LantavoPageSizeGroupHelper PageSizeGroupHelper
        {
            get { return _pageSizeGroupHelper; }
            set
            {
                if (ReferenceEquals(value, _pageSizeGroupHelper)) return;
                if (_pageSizeGroupHelper != null)
                {
                    _pageSizeGroupHelper.PropertyChanged -= PageSizeGroupHelper_PropertyChanged;
                }
                // Captured before the swap because the combined getters read the group helper. The
                // IsVisible and IsActive events fire only if the combined value actually changes.
                var wasVisible = IsVisible;
                var wasActive = IsActive;
                _pageSizeGroupHelper = value;
                if (_pageSizeGroupHelper == null)
                {
                    _pageSizeGroupHelper = new LantavoPageSizeGroupHelper();
                }
                if (_pageSizeGroupHelper != null)
                {
                    GroupId = _pageSizeGroupHelper.Id;
                    _pageSizeGroupHelper.PropertyChanged += PageSizeGroupHelper_PropertyChanged;
                }

                OnPropertyChanged(PageSizeGroupHelperPropertyName);
                if (wasVisible != IsVisible) OnPropertyChanged("IsVisible");
                if (wasActive != IsActive) OnPropertyChanged("IsActive");

            }
        }

        /// <inheritdoc />
        public override bool IsVisible
        {
            get
            {
                // Example: own IsVisible is true and the group is visible, but the main group is
                // hidden. The group helper then reads false, so this getter reads false too.
                return PageSizeGroupHelper != null ? base.IsVisible && PageSizeGroupHelper.IsVisible
                    : base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
            }
        }

        /// <inheritdoc />
        public override bool IsActive
        {
            get
            {
                return PageSizeGroupHelper != null ? base.IsActive && PageSizeGroupHelper.IsActive
                    : base.IsActive;
            }
            set
            {
                // Sets only the page size's own flag, so the combined getter may still return
                // false.
                base.IsActive = value;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles changes in the PageSizeGroupHelper object.
        /// </summary>
        /// <param name="sender">sender object.</param>
        /// <param name="e">information about the current property change.</param>
        private void PageSizeGroupHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "IsVisible":
                        // Re-raised because the combined getters depend on the group helper, which
                        // itself forwards its main group's flag changes. A change anywhere in the
                        // chain therefore reaches listeners here.
                        OnPropertyChanged("IsVisible");
                        break;
                    case "IsActive":
                        OnPropertyChanged("IsActive");
                        break;
                    // Keeps GroupId in step when the attached group's Id changes later.
                    case "Id":
                        if (_pageSizeGroupHelper != null)
                        {
                            GroupId = _pageSizeGroupHelper.Id;
                        }
                        else
                        {
                            GroupId = 0;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Listener exceptions are traced and swallowed so they do not reach the group
                // helper that raised the event.
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion
        #region Constructor

        public LantavoPageSizeHelper()
            : base()
        {
            // Set through the field, not the setter, so GroupId is not synced and no events fire.
            // The group helper starts active.
            _pageSizeGroupHelper = new LantavoPageSizeGroupHelper() { IsActive = true };
            _pageSizeGroupHelper.PropertyChanged += PageSizeGroupHelper_PropertyChanged;
        }

        public LantavoPageSizeHelper(LantavoPageSize pageSize) :
            this()
        {
            if (pageSize == null) throw new ArgumentNullException("pageSize");
            // Uses the LantavoPageSize implementation to copy Width, Height, GroupId, ShortName
            // and the base fields. The default group helper is kept.
            base.CopyContentFrom(pageSize, false);
        }

        public LantavoPageSizeHelper(LantavoPageSize pageSize, LantavoPageSizeGroupHelper pageSizeGroupHelper) :
            this(pageSize)
        {
            if (pageSize == null) throw new ArgumentNullException("pageSize");
            if (pageSizeGroupHelper == null) throw new ArgumentNullException("pageSizeGroupHelper");
            // The group helper's content, including its main group, is copied into the existing
            // instance. GroupId is then taken from the source helper's Id.
            _pageSizeGroupHelper.CopyContentFrom(pageSizeGroupHelper, false);
            GroupId = pageSizeGroupHelper.Id;
        }

        public LantavoPageSizeHelper(LantavoPageSize pageSize, LantavoPageSizeGroup pageSizeGroup, LantavoPageSizeMainGroup pageSizeMainGroup) :
            this(pageSize)
        {
            if (pageSize == null) throw new ArgumentNullException("pageSize");
            if (pageSizeGroup == null) throw new ArgumentNullException("pageSizeGroup");
            if (pageSizeMainGroup == null) throw new ArgumentNullException("pageSizeMainGroup");
            ((LantavoListEntry<LantavoPageSizeGroup, LantavoPageSizeGroupIconKey>)_pageSizeGroupHelper).CopyContentFrom(pageSizeGroup, false);
            // After the group fields are copied into the nested helper, the main group content
            // goes into that helper's own main group object.
            _pageSizeGroupHelper.PageSizeMainGroup.CopyContentFrom(pageSizeMainGroup, false);
            GroupId = pageSizeGroup.Id;
            // These Id assignments must follow the copies. Copying pageSizeGroup set the nested
            // MainGroupId to that group's value, and this line replaces it with the passed main
            // group's Id.
            _pageSizeGroupHelper.MainGroupId = pageSizeMainGroup.Id;
        }

        #endregion

        #region Base Class Overrides

        /// <inheritdoc />
        public override bool CheckValidity()
        {
            // Valid only when the page size and its group helper, and through it the main group,
            // pass their checks.
            if(!base.CheckValidity()) return false;
            if (PageSizeGroupHelper == null || !PageSizeGroupHelper.CheckValidity()) return false;
            return true;
        }

        /// <summary>
        /// Checks whether page size is visible and active.
        /// </summary>
        /// <param name="tagType">if set, the page size must have this TagType; <c>null</c>
        /// accepts any TagType.</param>
        public bool IsActiveVisibleGroup(LantavoTagType? tagType)
        {
            // Requires combined visibility and activity, a matching tag type if one is given, a
            // visible and active group helper, and a GroupId other than the reserved value 1. The
            // main group's Id is not tested here. Example: GroupId 1 returns false even when every
            // flag is true.
            if (IsVisible && IsActive)
            {
                if (tagType == null || TagType == tagType.Value)
                {
                    if (PageSizeGroupHelper.IsVisible && PageSizeGroupHelper.IsActive)
                        return GroupId != LantavoPageSizeGroup.GroupUnknownId;
                }
            }
            return false;
        }

        #endregion

        #region Override Equals Functions

        /// <inheritdoc />
        public override bool ValueEquals(LantavoPageSize other, bool ignoreId, bool ignoreIsActive)
        {
            // Helper against helper also compares the group helpers and, through them, the main
            // groups. Against a plain page size, only page size fields count.
            var otherClass = other as LantavoPageSizeHelper;
            if (otherClass != null)
            {
                return ValueEquals(otherClass, ignoreId, ignoreIsActive);
            }
            return base.ValueEquals(other, ignoreId, ignoreIsActive);
        }

        /// <inheritdoc />
        public override bool ContentEquals(LantavoPageSize other)
        {
            var otherClass = other as LantavoPageSizeHelper;
            if (otherClass != null)
            {
                return ContentEquals(otherClass);
            }
            // No type check for plain page sizes, so a helper and a plain page size with equal
            // Width, Height, GroupId and ShortName compare equal.
            return ContentEqualsWithoutTypeCheck(other);
        }

        /// <inheritdoc />
        public override bool CopyContentFrom(LantavoPageSize sourceEntry, bool ignoreId)
        {
            // From a helper source the group helper content is copied as well. A plain source
            // updates only the page size fields.
            var sourceClass = sourceEntry as LantavoPageSizeHelper;
            if (sourceClass != null)
            {
                return CopyContentFrom(sourceClass, ignoreId);
            }
            return base.CopyContentFrom(sourceEntry, ignoreId);
        }

        public bool ValueEquals(LantavoPageSizeHelper other, bool ignoreId, bool ignoreIsActive)
        {
            if (other == null) return false;
            // The cast picks the LantavoPageSize overload of the base method, which compares the
            // size fields before the group helpers are compared.
            return base.ValueEquals((LantavoPageSize)other, ignoreId, ignoreIsActive)
                && PageSizeGroupHelper.ValueEquals(other.PageSizeGroupHelper, ignoreId, ignoreIsActive);
        }

        /// <summary>
        /// Check whether all properties are equal.
        /// </summary>
        /// <param name="other"><see cref="LantavoPageSizeHelper"/> object.</param>
        public bool ContentEquals(LantavoPageSizeHelper other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (GetType() != other.GetType()) return false;
            return base.ContentEquals((LantavoPageSize)other)
                && PageSizeGroupHelper.ContentEquals(other.PageSizeGroupHelper);
        }

        /// <summary>
        /// <para>
        /// Sets all own properties identical to the corresponding properties of the
        /// provided <see cref="LantavoPageSizeHelper"/> object.
        /// </para>
        /// </summary>
        /// <param name="sourceEntry"><see cref="LantavoPageSizeHelper"/> object.</param>
        /// <param name="ignoreId">if set to <c>true</c> the ID property is ignored for
        /// copying.</param>        
        public bool CopyContentFrom(LantavoPageSizeHelper sourceEntry, bool ignoreId)
        {
            if (sourceEntry == null) return false;
            // Because of the short-circuit, the group helper is not copied if copying the page
            // size fields fails.
            return base.CopyContentFrom((LantavoPageSize)sourceEntry, ignoreId)
                && PageSizeGroupHelper.CopyContentFrom(sourceEntry.PageSizeGroupHelper, ignoreId);
        }
        #endregion
    }
}
