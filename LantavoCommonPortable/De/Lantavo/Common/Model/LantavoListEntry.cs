/*
 * Defines the shared shape of preset list entries, two static comparers for them, and a generic
 * base class that holds the common fields with change notification. Derived entries supply their
 * own equality and copy logic through the abstract members and call ValueEqualsBase and
 * CopyContentFromBase for the common part. The interface members taking ILantavoListEntry forward
 * to those typed members only when the argument is of the same entry type T; otherwise they return
 * false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>An entry of a preset list (id, name, visibility, owner).</summary>
    public interface ILantavoListEntry : ILantavoIdAndTagType, INotifyPropertyChanged, ILantavoLocalizedDisplayName
    {
        /// <summary>
        /// Redeclares Id with a getter and a setter, hiding the member of the same name inherited
        /// from ILantavoIdAndTagType.
        /// </summary>
        new int Id { get; set; }
        string DisplayName { get; set; }
        string UserSid { get; set; }
        bool IsVisible { get; set; }
        bool IsActive { get; set; }
        bool IsPrivate { get; }
        bool Deleted { get; set; }
        string MetaData { get; set; }
        int SortOrder { get; set; }

        bool CheckValidity();
        bool ContentEquals(ILantavoListEntry other);
        /// <summary>
        /// With ignoreId true, the target keeps its own Id.
        /// </summary>
        bool CopyContentFrom(ILantavoListEntry sourceEntry, bool ignoreId = false);
    }

    /// <summary>Comparers of list entries.</summary>
    public static class LantavoListEntry
    {
        /// <summary>Equal when the ids are equal.</summary>
        public static readonly IEqualityComparer<ILantavoListEntry> IdComparer = new IdEqualityComparer();

        /// <summary>Orders by sort order, then by display name (case-insensitive), then by id.</summary>
        public static readonly IComparer<ILantavoListEntry> SortComparer = Comparer<ILantavoListEntry>.Create((x, y) =>
        {
            // Null sorts before any entry, and the same instance compares as equal at once.
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            var result = x.SortOrder.CompareTo(y.SortOrder);
            // Names are compared only when sort orders tie. For example, "alpha" comes before
            // "Beta" because case is ignored.
            if (result == 0) result = StringComparer.OrdinalIgnoreCase.Compare(x.DisplayName, y.DisplayName);
            // When sort order and name both tie, the id decides, so two distinct entries compare
            // as equal only when their ids also match.
            return result != 0 ? result : x.Id.CompareTo(y.Id);
        });

        private sealed class IdEqualityComparer : IEqualityComparer<ILantavoListEntry>
        {
            /// <summary>
            /// Only Id is compared, not the runtime type, so entries of different types with the
            /// same id count as equal.
            /// </summary>
            public bool Equals(ILantavoListEntry x, ILantavoListEntry y) => ReferenceEquals(x, y) || (x != null && y != null && x.Id == y.Id);
            /// <summary>
            /// Hashes on the same Id that Equals uses; null hashes to 0.
            /// </summary>
            public int GetHashCode(ILantavoListEntry obj) => obj?.Id ?? 0;
        }
    }

    /// <summary>
    /// Base of the preset list entries: the common fields, their comparison and copy; derived entries
    /// add their setting.
    /// </summary>
    [DataContract]
    public abstract partial class LantavoListEntry<T, TIconKey> : ILantavoListEntry where T : LantavoListEntry<T, TIconKey>
    {
        private int _id;
        private string _displayName;
        private string _userSid;
        /// <summary>
        /// A new entry starts visible and active.
        /// </summary>
        private bool _isVisible = true;
        private bool _isActive = true;
        private bool _deleted;
        private string _metaData;
        private int _sortOrder;
        private TIconKey _iconKey;
        private LantavoTagType _tagType;
        private string _description;

        [DataMember] public int Id { get => _id; set => Set(ref _id, value, nameof(Id)); }
        [DataMember] public string DisplayName { get => _displayName; set => Set(ref _displayName, value, nameof(DisplayName)); }
        [DataMember] public string Description { get => _description; set => Set(ref _description, value, nameof(Description)); }
        /// <summary>Owner of a private entry; empty for a public one.</summary>
        [DataMember] public string UserSid { get => _userSid; set { if (Set(ref _userSid, value, nameof(UserSid))) OnPropertyChanged(nameof(IsPrivate)); } }
        [DataMember] public virtual bool IsVisible { get => _isVisible; set => Set(ref _isVisible, value, nameof(IsVisible)); }
        [DataMember] public virtual bool IsActive { get => _isActive; set => Set(ref _isActive, value, nameof(IsActive)); }
        [DataMember] public bool Deleted { get => _deleted; set => Set(ref _deleted, value, nameof(Deleted)); }
        [DataMember] public string MetaData { get => _metaData; set => Set(ref _metaData, value, nameof(MetaData)); }
        [DataMember] public int SortOrder { get => _sortOrder; set => Set(ref _sortOrder, value, nameof(SortOrder)); }
        [DataMember] public TIconKey IconKey { get => _iconKey; set => Set(ref _iconKey, value, nameof(IconKey)); }
        [DataMember] public LantavoTagType TagType { get => _tagType; set => Set(ref _tagType, value, nameof(TagType)); }

        public bool IsPrivate => !string.IsNullOrEmpty(UserSid);

        /// <summary>An entry is valid when it has a display name.</summary>
        public virtual bool CheckValidity() => !string.IsNullOrWhiteSpace(DisplayName);

        /// <summary>Corrects what can be corrected (trims the display name), then checks validity.</summary>
        public virtual bool CorrectAndCheckValidity()
        {
            // Null stays null. A name of only spaces becomes empty, so the check below fails.
            DisplayName = DisplayName?.Trim();
            return CheckValidity();
        }

        /// <summary>
        /// T is the concrete entry type itself, so derived classes compare and copy their own type
        /// without casts.
        /// </summary>
        public abstract bool ValueEquals(T other, bool ignoreId, bool ignoreIsActive);

        public abstract bool ContentEquals(T other);

        public abstract bool CopyContentFrom(T sourceEntry, bool ignoreId);

        /// <summary>
        /// Returns false for null or for an entry of another type.
        /// </summary>
        bool ILantavoListEntry.ContentEquals(ILantavoListEntry other) => other is T t && ContentEquals(t);

        bool ILantavoListEntry.CopyContentFrom(ILantavoListEntry sourceEntry, bool ignoreId) => sourceEntry is T t && CopyContentFrom(t, ignoreId);

        /// <summary>Compares the common fields (type, id unless ignored, names, flags).</summary>
        protected bool ValueEqualsBase(T other, bool ignoreId, bool ignoreIsActive)
        {
            // The exact runtime types must match, so an instance of a subclass of T never equals a
            // plain T.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (GetType() != other.GetType()) return false;
            if (!ignoreId && Id != other.Id) return false;
            if (!ignoreIsActive && IsActive != other.IsActive) return false;
            // MetaData and IconKey are not part of this comparison.
            return DisplayName == other.DisplayName
                   && Description == other.Description
                   && UserSid == other.UserSid
                   && IsVisible == other.IsVisible
                   && Deleted == other.Deleted
                   && SortOrder == other.SortOrder
                   && EqualityComparer<LantavoTagType>.Default.Equals(TagType, other.TagType);
        }

        /// <summary>Copies the common fields; false when there is no source.</summary>
        protected bool CopyContentFromBase(T sourceEntry, bool ignoreId)
        {
            // Copying from itself returns true without touching any field.
            if (sourceEntry == null) return false;
            if (ReferenceEquals(this, sourceEntry)) return true;
            // Each setter raises PropertyChanged only for a value that differs, so copying equal
            // content raises no events. IconKey is not copied here.
            if (!ignoreId) Id = sourceEntry.Id;
            DisplayName = sourceEntry.DisplayName;
            Description = sourceEntry.Description;
            UserSid = sourceEntry.UserSid;
            IsVisible = sourceEntry.IsVisible;
            IsActive = sourceEntry.IsActive;
            Deleted = sourceEntry.Deleted;
            MetaData = sourceEntry.MetaData;
            SortOrder = sourceEntry.SortOrder;
            TagType = sourceEntry.TagType;
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Returns whether the value changed; the UserSid setter uses this to decide whether to
        /// announce IsPrivate.
        /// </summary>
        private bool Set<TValue>(ref TValue field, TValue value, string propertyName)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Uses the invariant culture so the Id is formatted the same on every machine, for example
        /// "&lt;type name&gt; Id=5, DisplayName='Draft'".
        /// </summary>
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} Id={1}, DisplayName='{2}'", GetType().Name, Id, DisplayName);
    }
}
