/*
 * Defines the data contracts exchanged with the server: claims, the update package check result,
 * preview and scanner status, and the mailbox request, response, error and type objects. Each
 * immutable contract has two constructors. A private parameterless constructor marked
 * [JsonConstructor] lets the JSON serializer create it, and a public constructor builds it in
 * code, with private setters keeping it fixed afterwards. A mailbox request carries either a
 * source file object or a test path object. Its MailboxId is taken from whichever of the two is
 * set, and the response echoes the mailbox id and request type it answers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common
{
    /// <summary>
    /// A right the server grants a connection or a user: a claim type and the resource it is about.
    /// </summary>
    [DataContract]
    public class LantavoClaim
    {
        /// <summary>
        /// The serializer creates instances through this constructor without the public
        /// constructor's arguments; the same pattern is repeated on each contract below that has
        /// one.
        /// </summary>
        [JsonConstructor]
        private LantavoClaim()
        {
        }

        /// <summary>Claim type whose resource is the authentication token of a user.</summary>
        public const string AuthenticationClaimType = "http://lantavo/claims/authentication";

        /// <summary>Claim type whose resource is the server's program version.</summary>
        public const string VersionClaimType = "http://lantavo/claims/version";

        /// <summary>Claim type whose resource is the key of a feature the server allows (LantavoFeature.Resource).</summary>
        public const string AllowedFeatureClaimType = "http://lantavo/claims/allowedfeature";

        /// <summary>
        /// Neither argument is checked. Resource is typed object so that it can hold a token, a
        /// version or a feature key, as the constants above describe.
        /// </summary>
        public LantavoClaim(string claimType, object resource)
        {
            ClaimType = claimType;
            Resource = resource;
        }

        [DataMember] public string ClaimType { get; private set; }

        [DataMember] public object Resource { get; private set; }

        public override string ToString() => $"{ClaimType}: {Resource}";
    }

    /// <summary>
    /// Result of checking a software update package.
    /// </summary>
    [DataContract]
    public class LantavoUpdatePackageStatus
    {
        [JsonConstructor]
        private LantavoUpdatePackageStatus()
        {
        }

        public LantavoUpdatePackageStatus(bool verified, string versionNumber, List<string> comments, List<string> localizedComments)
        {
            Verified = verified;
            VersionNumber = versionNumber;
            // Null lists are replaced with empty ones, so objects built by this constructor never
            // expose null comment lists. Deserialized objects hold whatever the data carried.
            Comments = comments ?? new List<string>();
            LocalizedComments = localizedComments ?? new List<string>();
        }

        [DataMember] public bool Verified { get; private set; }
        [DataMember] public string VersionNumber { get; private set; }
        [DataMember] public List<string> Comments { get; private set; }
        [DataMember] public List<string> LocalizedComments { get; private set; }
    }

    /// <summary>
    /// Size and resolution of the preview image the scan service holds.
    /// </summary>
    [DataContract]
    public class LantavoPreviewInfoResponse
    {
        /// <summary>
        /// All setters are public and there is no constructor, so the sender fills these fields one
        /// by one; unset numbers stay 0 and IsComplete stays false.
        /// </summary>
        [DataMember] public int WidthPixel { get; set; }
        [DataMember] public int HeightPixel { get; set; }
        [DataMember] public double ResolutionDpi { get; set; }
        [DataMember] public int PageNumber { get; set; }
        [DataMember] public bool IsComplete { get; set; }
    }

    /// <summary>
    /// What the scanner reports about itself.
    /// </summary>
    [DataContract]
    public class LantavoScannerStatus
    {
        [DataMember] public LantavoScannerHardwareStateValue HardwareState { get; set; }
        [DataMember] public int ErrorCode { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public bool DocumentInserted { get; set; }
        [DataMember] public bool ButtonPressed { get; set; }

        /// <summary>
        /// Example: HardwareState Error, ErrorCode 5, Message "Jam" gives "Error (5) Jam".
        /// </summary>
        public override string ToString() => $"{HardwareState} ({ErrorCode}) {Message}";
    }

    /// <summary>
    /// State of the scanner hardware as carried in <see cref="LantavoScannerStatus"/>.
    /// </summary>
    [DataContract]
    public enum LantavoScannerHardwareStateValue
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Ready,
        [EnumMember] Busy,
        [EnumMember] Error,
    }

    #region mailbox

    /// <summary>
    /// Where a scan file goes in a mailbox; sent to have the path tested before the upload.
    /// </summary>
    [DataContract]
    public class LantavoMailboxTestPathObject
    {
        [JsonConstructor]
        private LantavoMailboxTestPathObject()
        {
        }

        /// <summary>
        /// Values are stored as given; neither the naming schema nor the counter is checked here.
        /// </summary>
        public LantavoMailboxTestPathObject(int mailboxId, string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName, string namingSchema, int namingSchemaCounter)
        {
            MailboxId = mailboxId;
            FileDestinationFolder = fileDestinationFolder;
            FileName = fileName;
            OutputFileTypeExtension = outputFileTypeExtension;
            DoIncrementFileName = doIncrementFileName;
            NamingSchema = namingSchema;
            NamingSchemaCounter = namingSchemaCounter;
        }

        [DataMember] public int MailboxId { get; private set; }
        [DataMember] public string FileDestinationFolder { get; private set; }
        [DataMember] public string FileName { get; private set; }
        [DataMember] public string OutputFileTypeExtension { get; private set; }
        [DataMember] public bool DoIncrementFileName { get; private set; }
        [DataMember] public string NamingSchema { get; private set; }
        [DataMember] public int NamingSchemaCounter { get; private set; }
    }

    /// <summary>
    /// A request to a mailbox; every request gets its own id so that its answer can be matched.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoFileInfoBasic))]
    [KnownType(typeof(LantavoMailboxObject))]
    public class LantavoMailboxRequest
    {
        [JsonConstructor]
        private LantavoMailboxRequest()
        {
        }

        /// <summary>
        /// SourceMailboxObject is declared as the interface ILantavoFileInfoBasic. The KnownType
        /// attributes on the class name LantavoFileInfoBasic and LantavoMailboxObject so that the
        /// data contract serializer can carry those concrete types in that member.
        /// </summary>
        public LantavoMailboxRequest(LantavoMailboxRequestType requestType, ILantavoFileInfoBasic sourceMailboxObject)
        {
            // Each constructor draws a new Guid, so two requests built in code never share an id
            // even when every other field matches; a deserialized request keeps the id from the
            // data.
            RequestId = Guid.NewGuid();
            RequestType = requestType;
            SourceMailboxObject = sourceMailboxObject;
        }

        /// <summary>
        /// Each constructor sets only one of SourceMailboxObject and TestPathObject; the other
        /// stays null.
        /// </summary>
        public LantavoMailboxRequest(LantavoMailboxRequestType requestType, LantavoMailboxTestPathObject testPathObject)
        {
            RequestId = Guid.NewGuid();
            RequestType = requestType;
            TestPathObject = testPathObject;
        }

        [DataMember] public Guid RequestId { get; private set; }
        [DataMember] public LantavoMailboxRequestType RequestType { get; private set; }
        [DataMember] public ILantavoFileInfoBasic SourceMailboxObject { get; private set; }
        /// <summary>
        /// MailboxId below prefers this object's mailbox id, then SourceMailboxObject's, and is 0
        /// when both are null.
        /// </summary>
        [DataMember] public LantavoMailboxTestPathObject TestPathObject { get; private set; }
        /// <summary>
        /// This is the only member of the request with a public setter, so the recipient can be
        /// added after construction.
        /// </summary>
        [DataMember] public string CurrentRecipientEmailAddress { get; set; }

        /// <summary>
        /// The mailbox the request goes to.
        /// </summary>
        public int MailboxId => TestPathObject?.MailboxId ?? SourceMailboxObject?.MailboxId ?? 0;

        /// <summary>
        /// Prints the request type followed by the Guid in its default hyphenated form.
        /// </summary>
        public override string ToString() => $"{RequestType} {RequestId}";
    }

    /// <summary>
    /// The answer of a mailbox to a request.
    /// </summary>
    [DataContract]
    public class LantavoMailboxResponse
    {
        [JsonConstructor]
        private LantavoMailboxResponse()
        {
        }

        /// <summary>
        /// Only the mailbox and request type are fixed here. The remaining members have public
        /// setters and stay null, false or 0 until the answering side sets them.
        /// </summary>
        public LantavoMailboxResponse(int mailboxId, LantavoMailboxRequestType requestType)
        {
            MailboxId = mailboxId;
            RequestType = requestType;
        }

        [DataMember] public int MailboxId { get; private set; }
        [DataMember] public LantavoMailboxRequestType RequestType { get; private set; }
        [DataMember] public LantavoMailboxObject MailboxObject { get; set; }
        [DataMember] public IEnumerable<LantavoMailboxObject> MailboxObjects { get; set; }
        [DataMember] public bool PathExists { get; set; }
        [DataMember] public string SuggestedUniqueName { get; set; }
        [DataMember] public string OriginalFilePath { get; set; }
        [DataMember] public string NewNamingSchema { get; set; }
        [DataMember] public int NewNamingSchemaCounter { get; set; }
    }

    /// <summary>
    /// A failure of a mailbox request.
    /// </summary>
    [DataContract]
    public class LantavoMailboxError
    {
        [JsonConstructor]
        private LantavoMailboxError()
        {
        }

        public LantavoMailboxError(LantavoMailboxErrorType errorType, string message, int mailboxId)
        {
            ErrorType = errorType;
            Message = message;
            MailboxId = mailboxId;
        }

        [DataMember] public LantavoMailboxErrorType ErrorType { get; private set; }
        [DataMember] public string Message { get; private set; }
        [DataMember] public int MailboxId { get; private set; }

        /// <summary>
        /// Example: NonSpecificError, "timeout", mailbox 3 gives "NonSpecificError (mailbox 3):
        /// timeout".
        /// </summary>
        public override string ToString() => $"{ErrorType} (mailbox {MailboxId}): {Message}";
    }

    /// <summary>
    /// The fields a mailbox type needs set up.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoMailboxSetupFields
    {
        /// <summary>
        /// A mailbox type combines these bits with |; for example, DisplayName | RootFolder is 3,
        /// and NamingSchema is the highest bit at 128.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] DisplayName = 1,
        [EnumMember] RootFolder = 2,
        [EnumMember] UserName = 4,
        [EnumMember] Password = 8,
        [EnumMember] ServerName = 16,
        [EnumMember] Port = 32,
        [EnumMember] EmailAddress = 64,
        [EnumMember] NamingSchema = 128,
    }

    /// <summary>
    /// What a mailbox type can do.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoMailboxActions
    {
        [EnumMember] None = 0,
        [EnumMember] Read = 1,
        [EnumMember] Write = 2,
        [EnumMember] Clean = 4,
        [EnumMember] Transfer = 8,
        [EnumMember] TestConnection = 16,
    }

    /// <summary>
    /// A kind of mailbox the server offers (local folder, network share, e-mail, cloud…).
    /// </summary>
    [DataContract]
    public class LantavoMailboxType
    {
        [JsonConstructor]
        private LantavoMailboxType()
        {
        }

        /// <summary>
        /// The logo array reference is stored as passed, so later changes to the caller's array
        /// show through MailboxLogo.
        /// </summary>
        public LantavoMailboxType(string displayName, string localizationKey, int mailboxTypeId, LantavoMailboxGroup group, LantavoMailboxSetupFields requiredFields, LantavoMailboxSetupFields optionalFields, LantavoMailboxActions supportedMailboxActions, int defaultPort, byte[] mailboxLogo)
        {
            DisplayName = displayName;
            LocalizationKey = localizationKey;
            MailboxTypeId = mailboxTypeId;
            Group = group;
            RequiredFields = requiredFields;
            OptionalFields = optionalFields;
            SupportedMailboxActions = supportedMailboxActions;
            DefaultPort = defaultPort;
            MailboxLogo = mailboxLogo;
        }

        [DataMember] public string DisplayName { get; private set; }
        [DataMember] public string LocalizationKey { get; private set; }
        [DataMember] public int MailboxTypeId { get; private set; }
        [DataMember] public LantavoMailboxGroup Group { get; private set; }
        [DataMember] public LantavoMailboxSetupFields RequiredFields { get; private set; }
        [DataMember] public LantavoMailboxSetupFields OptionalFields { get; private set; }
        [DataMember] public LantavoMailboxActions SupportedMailboxActions { get; private set; }
        [DataMember] public int DefaultPort { get; private set; }
        [DataMember] public byte[] MailboxLogo { get; private set; }

        /// <summary>
        /// Each Can… property tests one bit with HasFlag. For Read | TestConnection (17), CanBeRead
        /// and CanTestConnection are true and the other three are false; None makes all five false.
        /// </summary>
        public bool CanBeRead => SupportedMailboxActions.HasFlag(LantavoMailboxActions.Read);
        public bool CanBeWritten => SupportedMailboxActions.HasFlag(LantavoMailboxActions.Write);
        public bool CanBeCleaned => SupportedMailboxActions.HasFlag(LantavoMailboxActions.Clean);
        public bool CanBeTransfered => SupportedMailboxActions.HasFlag(LantavoMailboxActions.Transfer);
        public bool CanTestConnection => SupportedMailboxActions.HasFlag(LantavoMailboxActions.TestConnection);

        /// <summary>
        /// Returns null when DisplayName is not set.
        /// </summary>
        public override string ToString() => DisplayName;
    }

    #endregion mailbox
}
