using System.Collections.Generic;
using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Threading.Tasks;
using System;
using De.Lantavo.Common.HostObjects;
using De.Lantavo.Client.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Functions to interact with accounting on server side.
    /// </summary>
    public interface ILantavoUserAccountingController : ILantavoAuthenticationProvider, ILantavoSecurePrintingValidationProvider, ILantavoController
    {
        /// <summary>
        /// Receive the log on state of the guest user. If the guest use is logged in <see cref="LantavoAuthenticationContainer.AccessToken"/> of
        /// the return <see cref="LantavoAuthenticationContainer"/> instance will be empty and <see cref="LantavoAuthenticationTypeProvider.Override"/> of
        /// <see cref="LantavoAuthenticationContainer.AuthenticationType"/> returns a string that informs about the guest user state.
        /// </summary>
        bool GuestUserIsActive { get; }

        /// <summary>
        /// Allows/denies automatic login of the guest user. If set to true the log in process is terminated the next time someone interacts with the 
        /// printers front panel.
        /// </summary>
        bool IsAutomaticGuestUsageAllowedByClient { get; set; }

        /// <summary>
        /// Allows/denies automatic login of the windows user of the app that is currently running (vending-client e.g.)
        /// </summary>
        bool IsAutomaticCurrentWindowsUserUsageAllowedByClient { get; set; }

        /// <summary>
        /// Retrieve a list of all available users.
        /// </summary>
        ObservableCollection<LantavoUser> AllUsers { get; }

        /// <summary>
        /// Retrieve all users that are not deleted.
        /// </summary>
        ObservableCollection<LantavoUser> ActiveUsers { get; }

        /// <summary>
        /// Retrieves all users that are neither deleted nor disabled (do not see o.O) 
        /// </summary>
        ObservableCollection<LantavoUser> VisibleUsers { get; }

        /// <summary>
        /// Retrieve a list of all available roles.
        /// </summary>
        ObservableCollection<LantavoRole> AvailableRoles { get; }

        /// <summary>
        /// Retrieve a list of all not deleted roles.
        /// </summary>
        ObservableCollection<LantavoRole> ActiveRoles { get; }

        /// <summary>
        /// Retrieve a list of all available features.
        /// </summary>
        ObservableCollection<LantavoFeature> AvailableFeatures { get; }

        /// <summary>
        /// Retrieve the list of available accounting fields.
        /// </summary>
        ObservableCollection<LantavoAccountingFieldContainer> AccountingFields { get; }

        /// <summary>
        /// Dictionary that maps domain group names to role names.
        /// </summary>
        Dictionary<string, string> DomainGroupToRoleDictionary { get; }

        /// <summary>
        /// Dictionary that maps domain attributes to user attributes.
        /// </summary>
        Dictionary<string, string> DomainAttributeToPropertyDictionary { get; }

        /// <summary>
        /// Contains a list of available domain groups.
        /// </summary>
        Collection<string> DomainGroups { get; }

        /// <summary>
        /// Enforce printing on secured documents
        /// </summary>
        bool EnforceSecuredPrint { get; }

        /// <summary>
        /// Automatically clear accounting after each print job
        /// </summary>
        bool ClearAccountingAfterSubmitPrint { get; }

        /// <summary>
        /// Automatically clear accounting after each copy job
        /// </summary>
        bool ClearAccountingAfterSubmitCopy { get; }

        /// <summary>
        /// Automatically clear accounting after each scan job
        /// </summary>
        bool ClearAccountingAfterSubmitScan { get; }

        /// <summary>
        /// Gets the polling interval of the domain server
        /// </summary>
        int DomainServerPollingInterval { get; }

        /// <summary>
        /// Gets the domain server name of the active domain.
        /// </summary>
        string DomainServerName { get; }

        /// <summary>
        /// Gets the container of the active domain.
        /// </summary>
        string DomainContainer { get; }

        /// <summary>
        /// Gets the user name of the service user for the domain server.
        /// </summary>
        string DomainUserName { get; }

        /// <summary>
        /// Gets the password of the service user for the domain server.
        /// </summary>
        string DomainPassword { get; }

        /// <summary>
        /// Gets ssl usage of the domain server
        /// </summary>
        LantavoSslUsage DomainSslUsage { get; }

        /// <summary>
        /// Current connection state to the domain server.
        /// </summary>
        LantavoConnectionState DomainConnectionState { get; }

        bool DomainAllowAuthenticateByCard { get; }

        ICollection<LantavoAccountingTierInfo> AccountingTierInfos { get; }

        /// <summary>
        /// Raised when the <see cref="AvailableFeatures"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> AvailableFeaturesUpdatedSuccessfully;

        /// <summary>
        /// Raised when the <see cref="AvailableRoles"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> AvailableRolesUpdatedSuccessfully;

        /// <summary>
        /// Raised when the <see cref="VisibleUsers"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> UsersUpdatedSuccessfully;

        /// <summary>
        /// Raised when the <see cref="AllUsers"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> AllUsersUpdatedSuccessfully;

        /// <summary>
        /// Raised when the <see cref="VisibleUsers"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> VisibleUsersUpdatedSuccessfully;

        event EventHandler<EventArgs> ActiveUsersUpdatedSuccessfully;

        /// <summary>
        /// Raised when the <see cref="AccountingFields"/> value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> AccountingFieldsUpdatedSuccessfully;

        /// <summary>
        /// Raised when a user must authenticate.
        /// </summary>
        event EventHandler<EventArgs> UserAuthenticationRequired;

        /// <summary>
        /// Raised when the domain attributes value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> DomainAttributeToPropertyDictionaryUpdated;

        /// <summary>
        /// Raised when the domain group value has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> DomainGroupToRoleDictionaryUpdated;

        /// <summary>
        /// Raised when the domain groups has changed successfully.
        /// </summary>
        event EventHandler<EventArgs> DomainGroupsUpdated;

        /// <summary>
        /// Raised when the domain settings have changed.
        /// </summary>
        event EventHandler<EventArgs> DomainSettingsUpdated;

        event EventHandler<EventArgs> AccountingTiersUpdated;

        /// <summary>
        /// Saves and deletes a list of users asynchronously and raises the <see cref="UsersUpdatedSuccessfully"/> event.
        /// </summary>
        /// <param name="itemsToBeSaved">User to be saved.</param>
        /// <param name="itemsToBeDeleted">User to be deleted.</param>
        Task<IEnumerable<(int, bool)>> SaveOrDeleteUsersAsync(IEnumerable<LantavoUser> itemsToBeSaved, IEnumerable<LantavoUser> itemsToBeDeleted);

        /// <summary>
        /// Returns authenticated user
        /// </summary>
        /// <param name="credentials">The user credentials</param>
        Task<LantavoAuthenticationContainer> AuthenticateUserAsync(LantavoCredential credentials);

        /// <summary>
        /// Handshake variant of authentication: the request wraps the credential and the response
        /// wraps the authentication container.
        /// </summary>
        Task<LantavoAuthenticationHandshakeContainer<LantavoAuthenticationContainer>> RequestUserAuthenticationAsync(
            LantavoAuthenticationHandshakeContainer<LantavoCredential> authenticationRequest);

        /// <summary>
        /// Returns if a specified user is authenticated
        /// </summary>
        /// <param name="credentials">The user credentials</param>
        Task<bool> TryAuthenticateUserAsync(LantavoCredential credentials);

        /// <summary>
        /// Returns authenticated user as json
        /// </summary>
        /// <param name="credentials">The user credentials</param>
        Task<string> TryAuthenticateUser2Async(LantavoCredential credentials);

        /// <summary>
        /// Logs out the current user and might log on a guest user
        /// </summary>
        Task DisconnectCurrentUserAsync(bool doGuestLogIn);

        /// <summary>
        /// Logs out the user with the given authentication token. Returns true when that user was
        /// logged out.
        /// </summary>
        Task<bool> DisconnectUserAsync(Guid authenticationToken);

        /// <summary>
        /// Saves and deletes a list of roles asynchronously and raises the <see cref="AvailableRolesUpdatedSuccessfully"/> event.
        /// </summary>
        /// <param name="itemsToBeSaved">Roles to be saved.</param>
        /// <param name="itemsToBeDeleted">Roles to be deleted.</param>
        Task<IEnumerable<(int, bool)>> SaveOrDeleteRolesAsync(IEnumerable<LantavoRole> itemsToBeSaved, IEnumerable<LantavoRole> itemsToBeDeleted);
        /// <summary>
        /// Saves and deletes accounting items for the given tag id. Returns one (int, bool) tuple
        /// per item.
        /// </summary>
        Task<IEnumerable<(int, bool)>> SaveOrDeleteAccountingItemsAsync(IEnumerable<LantavoAccountingItem> itemsToBeSaved,
            IEnumerable<LantavoAccountingItem> itemsToBeDeleted, int tagId);

        /// <summary>
        /// Authenticates a number in asynchronously and raises the <see cref="AccountingFieldsUpdatedSuccessfully"/> event.
        /// </summary>
        /// <param name="credentials">Number that identifies the item</param>
        Task<LantavoAccountingItem> AuthenticateAccountingItemAsync(LantavoCredential credentials);

        /// <summary>
        /// Installs a certificate
        /// </summary>
        /// <param name="path">Path to a certificate file</param>
        Task<bool> InstallCertificateAsync(string path);

        /// <summary>
        /// Installs a certificate from its raw bytes rather than a file path.
        /// </summary>
        Task<bool> InstallCertificateAsync(byte[] rawData);

        /// <summary>
        /// Checks the domain connection by the provided setting
        /// </summary>
        Task<bool> CheckDomainConnectionAsync(LantavoDomainSetting domainSetting);

        /// <summary>
        /// Stores the user accounting setting. Returns true on success.
        /// </summary>
        Task<bool> UpdateSettingAsync(LantavoUserAccountingSetting setting);

        /// <summary>
        /// Returns the accounting tiers for a month. A null month is allowed.
        /// </summary>
        IEnumerable<LantavoAccountingTierInfo> GetAccountingTiers(DateTime? month);
        IEnumerable<LantavoAccountingTierEntry> GetAccountingTierEntries(bool getDefaultEntries);
        IEnumerable<DateTime> GetAccountingTierMonthsWithData();
        /// <summary>
        /// Tier changes are applied here. The Eula methods read and set approval of the accounting
        /// tier EULA.
        /// </summary>
        bool ApplyAccountingTierChanges(LantavoAccountingTiersChanges tierChanges);
        bool IsAccountingTierEulaApproved();
        bool ApproveAccountingTierEula();
    }
}
