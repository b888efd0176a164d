using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Something the user accounting keeps by id: users, roles, features, accounting items.
    /// </summary>
    public interface ILantavoAccountingItem
    {
        long Id { get; }

        string DisplayName { get; }

        bool IsActive { get; }

        bool IsDeleted { get; }
    }

    /// <summary>
    /// Compares accounting items by id only.
    /// </summary>
    public sealed class LantavoAccountingItemIdComparer<T> : IEqualityComparer<T> where T : class, ILantavoAccountingItem
    {
        public bool Equals(T x, T y) => ReferenceEquals(x, y) || (x != null && y != null && x.Id == y.Id);

        public int GetHashCode(T obj) => obj?.Id.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Base of the accounting items with secrets: the server and client halves of the
    /// authentication secret with their salts.
    /// </summary>
    [DataContract]
    public abstract class LantavoPasswordAccountingBase : ILantavoAccountingItem, INotifyPropertyChanged
    {
        private string _displayName;
        private bool _isActive = true;

        [DataMember] public long Id { get; set; }

        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { if (_displayName != value) { _displayName = value; OnPropertyChanged(nameof(DisplayName)); } }
        }

        [DataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { if (_isActive != value) { _isActive = value; OnPropertyChanged(nameof(IsActive)); } }
        }

        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public byte[] ServerAuthenticationSecret { get; set; }
        [DataMember] public byte[] ServerAuthenticationSalt { get; set; }
        [DataMember] public byte[] ClientAuthenticationSecret { get; set; }
        [DataMember] public byte[] ClientAuthenticationSalt { get; set; }

        protected bool SecuredContentEquals(LantavoPasswordAccountingBase other, bool ignoreId)
        {
            return other != null
                && GetType() == other.GetType()
                && (ignoreId || Id == other.Id)
                && DisplayName == other.DisplayName
                && IsActive == other.IsActive
                && IsDeleted == other.IsDeleted
                && Password == other.Password
                && LantavoNewToolsPortable.ArraysEqual(ServerAuthenticationSecret, other.ServerAuthenticationSecret)
                && LantavoNewToolsPortable.ArraysEqual(ServerAuthenticationSalt, other.ServerAuthenticationSalt)
                && LantavoNewToolsPortable.ArraysEqual(ClientAuthenticationSecret, other.ClientAuthenticationSecret)
                && LantavoNewToolsPortable.ArraysEqual(ClientAuthenticationSalt, other.ClientAuthenticationSalt);
        }

        protected void SecuredCopyContentFrom(LantavoPasswordAccountingBase other, bool ignoreId)
        {
            if (!ignoreId) Id = other.Id;
            DisplayName = other.DisplayName;
            IsActive = other.IsActive;
            IsDeleted = other.IsDeleted;
            Password = other.Password;
            ServerAuthenticationSecret = other.ServerAuthenticationSecret?.ToArray();
            ServerAuthenticationSalt = other.ServerAuthenticationSalt?.ToArray();
            ClientAuthenticationSecret = other.ClientAuthenticationSecret?.ToArray();
            ClientAuthenticationSalt = other.ClientAuthenticationSalt?.ToArray();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public override string ToString() => $"{GetType().Name} {Id}: {DisplayName}";
    }

    /// <summary>
    /// A feature a role may grant, named by its resource.
    /// </summary>
    [DataContract]
    public class LantavoFeature : ILantavoAccountingItem
    {
        public const string PresetAdmin = "PresetAdmin";
        public const string PresetSetup = "PresetSetup";

        public static readonly IEqualityComparer<LantavoFeature> IdComparer = new LantavoAccountingItemIdComparer<LantavoFeature>();

        public LantavoFeature()
        {
        }

        public LantavoFeature(string resource)
        {
            Resource = resource;
            DisplayName = resource;
        }

        [DataMember] public long Id { get; set; }
        [DataMember] public string Resource { get; set; }

        /// <summary>The key features are named by in the program: the resource.</summary>
        public string Key => Resource;
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public bool IsActive { get; set; } = true;
        [DataMember] public bool IsDeleted { get; set; }

        public bool ContentEquals(LantavoFeature other, bool ignoreId)
        {
            return other != null && (ignoreId || Id == other.Id) && Resource == other.Resource && DisplayName == other.DisplayName
                && IsActive == other.IsActive && IsDeleted == other.IsDeleted;
        }

        public void CopyContentFrom(LantavoFeature other, bool ignoreId)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (!ignoreId) Id = other.Id;
            Resource = other.Resource;
            DisplayName = other.DisplayName;
            IsActive = other.IsActive;
            IsDeleted = other.IsDeleted;
        }

        public override string ToString() => Resource;
    }

    /// <summary>
    /// A role: a named set of features.
    /// </summary>
    [DataContract]
    public class LantavoRole : ILantavoAccountingItem, INotifyPropertyChanged
    {
        public static readonly IEqualityComparer<LantavoRole> IdComparer = new LantavoAccountingItemIdComparer<LantavoRole>();

        private bool _isActive = true;

        public LantavoRole()
        {
            Features = new List<LantavoFeature>();
        }

        [DataMember] public long Id { get; set; }
        [DataMember] public string DisplayName { get; set; }

        [DataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { if (_isActive != value) { _isActive = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive))); } }
        }

        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public List<LantavoFeature> Features { get; set; }

        /// <summary>
        /// Compares names, flags and (unless ignored) the ids of the features.
        /// </summary>
        public bool ContentEquals(LantavoRole other, bool ignoreId, bool ignoreFeatures)
        {
            return other != null && (ignoreId || Id == other.Id) && DisplayName == other.DisplayName && IsActive == other.IsActive
                && IsDeleted == other.IsDeleted
                && (ignoreFeatures || Features.Select(x => x.Id).OrderBy(x => x).SequenceEqual(other.Features.Select(x => x.Id).OrderBy(x => x)));
        }

        public void CopyContentFrom(LantavoRole other, bool ignoreId, bool ignoreFeatures)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (!ignoreId) Id = other.Id;
            DisplayName = other.DisplayName;
            IsActive = other.IsActive;
            IsDeleted = other.IsDeleted;
            if (!ignoreFeatures && !ReferenceEquals(other, this))
            {
                Features = other.Features.ToList();
            }
        }

        /// <summary>
        /// Points the features to the instances of the given list (same id); unknown ones stay.
        /// </summary>
        public void UpdateFeatureReferences(IEnumerable<LantavoFeature> availableFeatures)
        {
            var byId = availableFeatures.GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.First());
            Features = Features.Select(x => byId.TryGetValue(x.Id, out var known) ? known : x).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// A user of the server.
    /// </summary>
    [DataContract]
    public class LantavoUser : LantavoPasswordAccountingBase
    {
        public static readonly IEqualityComparer<LantavoUser> IdComparer = new LantavoAccountingItemIdComparer<LantavoUser>();

        public LantavoUser()
        {
            Roles = new List<LantavoRole>();
        }

        /// <summary>Security id of the user; owner key of private presets and jobs.</summary>
        [DataMember] public string Sid { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public string Language { get; set; }
        [DataMember] public string CardNumber { get; set; }
        [DataMember] public bool AllowAuthenticateByCard { get; set; }
        [DataMember] public bool IsDomainUser { get; set; }
        [DataMember] public List<LantavoRole> Roles { get; set; }

        /// <summary>
        /// The resources of all features of all active roles.
        /// </summary>
        public IEnumerable<string> FeatureResources => Roles.Where(x => x.IsActive && !x.IsDeleted).SelectMany(x => x.Features).Select(x => x.Resource).Distinct();

        public bool ContentEquals(LantavoUser other, bool ignoreId, bool ignoreRoles)
        {
            return SecuredContentEquals(other, ignoreId)
                && Sid == other.Sid && FirstName == other.FirstName && LastName == other.LastName && Email == other.Email
                && Language == other.Language && CardNumber == other.CardNumber && AllowAuthenticateByCard == other.AllowAuthenticateByCard
                && IsDomainUser == other.IsDomainUser
                && (ignoreRoles || Roles.Select(x => x.Id).OrderBy(x => x).SequenceEqual(other.Roles.Select(x => x.Id).OrderBy(x => x)));
        }

        public void CopyContentFrom(LantavoUser other, bool ignoreId, bool ignoreRoles)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (ReferenceEquals(other, this)) return;
            SecuredCopyContentFrom(other, ignoreId);
            Sid = other.Sid;
            FirstName = other.FirstName;
            LastName = other.LastName;
            Email = other.Email;
            Language = other.Language;
            CardNumber = other.CardNumber;
            AllowAuthenticateByCard = other.AllowAuthenticateByCard;
            IsDomainUser = other.IsDomainUser;
            if (!ignoreRoles)
            {
                Roles = other.Roles.ToList();
            }
        }

        /// <summary>
        /// Points the roles to the instances of the given list (same id); unknown ones stay.
        /// </summary>
        public void UpdateRoleReferences(IEnumerable<LantavoRole> availableRoles)
        {
            var byId = availableRoles.GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.First());
            Roles = Roles.Select(x => byId.TryGetValue(x.Id, out var known) ? known : x).ToList();
        }
    }

    /// <summary>
    /// A value a job may be booked on (a project, a department…), in the field of its tag.
    /// </summary>
    [DataContract]
    public class LantavoAccountingItem : LantavoPasswordAccountingBase
    {
        public static readonly IEqualityComparer<LantavoAccountingItem> IdComparer = new LantavoAccountingItemIdComparer<LantavoAccountingItem>();

        [DataMember] public int TagId { get; set; }

        /// <summary>The tag of the field the item belongs to.</summary>
        public int AccountingTagId => TagId;

        /// <summary>The value written to the job; the display name when none is set.</summary>
        [DataMember] public string Value { get; set; }

        public LantavoAccountingTag AccountingTag { get; set; }

        public bool ContentEquals(LantavoAccountingItem other, bool ignoreId)
        {
            return SecuredContentEquals(other, ignoreId) && TagId == other.TagId && Value == other.Value;
        }

        public void CopyContentFrom(LantavoAccountingItem other, bool ignoreId)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (ReferenceEquals(other, this)) return;
            SecuredCopyContentFrom(other, ignoreId);
            TagId = other.TagId;
            Value = other.Value;
        }
    }

    /// <summary>
    /// Name of an accounting field.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTag
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string DisplayName { get; set; }

        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// An accounting field: its tag, how it may be filled and the values it offers.
    /// </summary>
    [DataContract]
    public class LantavoAccountingFieldContainer : INotifyPropertyChanged
    {
        private LantavoAccountingFieldRestriction _restriction;
        private string _displayName;

        public LantavoAccountingFieldContainer()
        {
            Items = new ObservableCollection<LantavoAccountingItem>();
        }

        [DataMember] public int TagId { get; set; }

        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { if (_displayName != value) { _displayName = value; OnPropertyChanged(nameof(DisplayName)); } }
        }

        [DataMember]
        public LantavoAccountingFieldRestriction Restriction
        {
            get { return _restriction; }
            set { if (_restriction != value) { _restriction = value; OnPropertyChanged(nameof(Restriction)); } }
        }

        [DataMember] public ObservableCollection<LantavoAccountingItem> Items { get; set; }

        /// <summary>
        /// Takes over the other field, keeping this instance and the items that stay (same id),
        /// so views bound to them keep them. Tells of nothing itself: the caller raises the
        /// item events when all fields are merged.
        /// </summary>
        public LantavoAccountingFieldContainerMergeResult Merge(LantavoAccountingFieldContainer other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            var activeBefore = ActiveItems.Select(x => x.Id).ToList();
            var result = new LantavoAccountingFieldContainerMergeResult
            {
                ContainerUpdated = TagId != other.TagId || DisplayName != other.DisplayName || Restriction != other.Restriction
            };
            TagId = other.TagId;
            DisplayName = other.DisplayName;
            Restriction = other.Restriction;
            foreach (var gone in Items.Where(x => other.Items.All(y => y.Id != x.Id)).ToList())
            {
                Items.Remove(gone);
                result.ItemsUpdated = true;
            }
            foreach (var item in other.Items)
            {
                var existing = Items.FirstOrDefault(x => x.Id == item.Id);
                if (existing == null)
                {
                    Items.Add(item);
                    result.ItemsUpdated = true;
                }
                else if (!existing.ContentEquals(item, false))
                {
                    existing.CopyContentFrom(item, false);
                    result.ItemsUpdated = true;
                }
            }
            result.ActiveItemsUpdated = !activeBefore.SequenceEqual(ActiveItems.Select(x => x.Id));
            return result;
        }

        public void OnItemsUpdatedSuccessfully() => OnPropertyChanged(nameof(Items));

        public void OnActiveItemsUpdatedSuccessfully() => OnPropertyChanged(nameof(ActiveItems));

        /// <summary>The items that are active and not deleted.</summary>
        public List<LantavoAccountingItem> ActiveItems => Items.Where(x => x.IsActive && !x.IsDeleted).ToList();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// What changed when accounting fields were merged.
    /// </summary>
    public class LantavoAccountingFieldContainerMergeResult
    {
        /// <summary>Tag, name or restriction of the field changed.</summary>
        public bool ContainerUpdated { get; set; }

        /// <summary>Items were added, removed or changed.</summary>
        public bool ItemsUpdated { get; set; }

        /// <summary>The set of active items changed.</summary>
        public bool ActiveItemsUpdated { get; set; }
    }

    /// <summary>
    /// One accounting value of a job: the tag of the field and the value.
    /// </summary>
    [DataContract]
    public class LantavoAccountingValue : INotifyPropertyChanged
    {
        private string _value;

        [DataMember] public int TagId { get; set; }

        [DataMember]
        public string Value
        {
            get { return _value; }
            set { if (_value != value) { _value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value))); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString() => $"{TagId}={Value}";
    }

    /// <summary>
    /// The accounting data of a job: who it is booked on and the values of the accounting fields.
    /// </summary>
    [DataContract]
    public class LantavoAccountingSetting : INotifyPropertyChanged
    {
        private string _userSid;
        private bool _valid = true;

        public LantavoAccountingSetting()
        {
            AccountingValues = new ObservableCollection<LantavoAccountingValue>();
        }

        [DataMember]
        public string UserSid
        {
            get { return _userSid; }
            set { if (_userSid != value) { _userSid = value; OnPropertyChanged(nameof(UserSid)); } }
        }

        [DataMember] public ObservableCollection<LantavoAccountingValue> AccountingValues { get; set; }

        /// <summary>
        /// Whether the required accounting fields are filled; recomputed by Refresh.
        /// </summary>
        public bool Valid
        {
            get { return _valid; }
            private set { if (_valid != value) { _valid = value; OnPropertyChanged(nameof(Valid)); } }
        }

        /// <summary>Set after deserialization so Refresh can check the fields.</summary>
        public ILantavoProviders Providers { get; set; }

        /// <summary>
        /// The fields that must be filled; without them every setting is valid.
        /// </summary>
        public Func<IEnumerable<int>> RequiredTagIds { get; set; }

        /// <summary>
        /// Checks the required fields again.
        /// </summary>
        public void Refresh()
        {
            var required = RequiredTagIds?.Invoke() ?? Enumerable.Empty<int>();
            Valid = required.All(tag => AccountingValues.Any(x => x.TagId == tag && !string.IsNullOrWhiteSpace(x.Value)));
        }

        public void ClearContent()
        {
            UserSid = null;
            AccountingValues.Clear();
            Refresh();
        }

        public void CopyContentFrom(LantavoAccountingSetting other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (ReferenceEquals(other, this)) return;
            UserSid = other.UserSid;
            AccountingValues.Clear();
            foreach (var value in other.AccountingValues)
            {
                AccountingValues.Add(new LantavoAccountingValue { TagId = value.TagId, Value = value.Value });
            }
            Refresh();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            AccountingValues ??= new ObservableCollection<LantavoAccountingValue>();
            _valid = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// One price tier of the metered accounting.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTierEntry
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public double FromSquareMeters { get; set; }
        [DataMember] public double PricePerSquareMeter { get; set; }
        [DataMember] public bool IsDefault { get; set; }
    }

    /// <summary>
    /// How much was printed in one tier in one month.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTierInfo
    {
        [DataMember] public int TierId { get; set; }
        [DataMember] public DateTime Month { get; set; }
        [DataMember] public double SquareMeters { get; set; }
        [DataMember] public double Costs { get; set; }
    }

    /// <summary>
    /// Tiers to add, change and remove in one go.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTiersChanges
    {
        public LantavoAccountingTiersChanges()
        {
            Tiers = new List<LantavoAccountingTierEntry>();
            RemovedTierIds = new List<int>();
        }

        [DataMember] public List<LantavoAccountingTierEntry> Tiers { get; set; }
        [DataMember] public List<int> RemovedTierIds { get; set; }
    }

    /// <summary>
    /// Domain membership of the server.
    /// </summary>
    [DataContract]
    public class LantavoDomainInformation
    {
        [JsonConstructor]
        private LantavoDomainInformation()
        {
        }

        public LantavoDomainInformation((bool? isInDomain, string name) information)
        {
            IsInDomain = information.isInDomain;
            Name = information.name;
        }

        [DataMember] public bool? IsInDomain { get; private set; }
        [DataMember] public string Name { get; private set; }
    }

    /// <summary>
    /// A request and its answer, matched by the handshake id.
    /// </summary>
    [DataContract]
    public class LantavoAuthenticationHandshakeContainer<T>
    {
        public LantavoAuthenticationHandshakeContainer()
        {
        }

        public LantavoAuthenticationHandshakeContainer(Guid handshakeId, T content)
        {
            HandshakeId = handshakeId;
            Payload = content;
        }

        [DataMember] public Guid HandshakeId { get; set; }
        [DataMember] public T Payload { get; set; }
        [DataMember] public byte[] Salt { get; set; }
    }

    /// <summary>
    /// Counters of the scanner. It tells of a merge, so that views bound to it follow the server.
    /// </summary>
    [DataContract]
    public class LantavoScanCounter : INotifyPropertyChanged
    {
        [DataMember] public long Count { get; set; }
        [DataMember] public long ColorCount { get; set; }
        [DataMember] public long MonoCount { get; set; }
        [DataMember] public double ColorArea { get; set; }
        [DataMember] public double MonoArea { get; set; }
        [DataMember] public double RunLength { get; set; }

        /// <summary>
        /// Takes over the values of the other counter.
        /// </summary>
        public void Merge(LantavoScanCounter other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            Count = other.Count;
            ColorCount = other.ColorCount;
            MonoCount = other.MonoCount;
            ColorArea = other.ColorArea;
            MonoArea = other.MonoArea;
            RunLength = other.RunLength;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
