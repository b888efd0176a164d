using System;
using System.Collections.Generic;
using System.ComponentModel;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Mailbox;

/// <summary>
/// Not every OS Mailbox has properties. So reducing it to what is common.
/// </summary>
/// <remarks>
/// INotifyPropertyChanged should be no problem as long as there will be no updates within the mailboxes themselves
/// </remarks>
public interface ILantavoServerMailboxModule : INotifyPropertyChanged
{
    LantavoMailboxInfo MailboxInfo { get; }
    
    LantavoDeviceType DeviceType { get; }
    
    bool Initialized { get; }
    
    bool UseSecureFileShredding { get; set; }
    
    /// <summary>
    /// Raised when the module needs sign-in; FinishAuthentication with the same request id
    /// completes it.
    /// </summary>
    event EventHandler<LantavoAuthenticationNeededEventArgs> AuthenticationNeeded;
    
    event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;
    /// <summary>
    /// Download and upload results arrive through these events rather than as return values.
    /// </summary>
    event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

    /// <summary>
    /// Can be used when authentication is finished
    /// </summary>
    Tuple<bool, string, string> FinishAuthentication( Guid requestId, string authorizationCode, bool canceled );

    LantavoMailboxObject GetRoot( Guid customId );

    /// <summary>
    /// Returns the parent page for every page
    /// </summary>
    Tuple<LantavoMailboxObject, Uri, LantavoMailboxError> GetParent( ILantavoFileInfoBasic sourceFileInfoBasic, Guid customId );

    /// <remarks>
    /// Client has a Guid, because while waiting for the results the same call might come from another thread,
    /// and the client needs a way to identify the result.
    /// </remarks>
    Tuple<IEnumerable<LantavoMailboxObject>, Uri, LantavoMailboxError> GetChildren( ILantavoFileInfoBasic sourceFileInfoBasic,
                                                                            Guid customId );

    string GetServerFullPath( ILantavoFileInfoBasic sourceFileInfoBasic );

    /// <summary>
    /// The callback reports whether a later transfer step is still needed after the download.
    /// </summary>
    void DownloadFile( LantavoMailboxRequest mailboxRequest, Guid? interactionId, Action<bool> callbackProcessTransferNeeded );

    /// <summary>
    /// Prepares the necessary steps for an upload within this mailbox (local and network).
    /// </summary>
    LantavoMailboxUploadHelper PrepareFileUpload( string fileDestinationFolder, string fileName,
                                              string outputFileTypeExtension, bool doIncrementFileName );

    void UploadFile( LantavoMailboxRequest mailboxRequest );

    void Initialize();
    void EmptyMailbox();
    void DeleteMailbox();

    /// <summary>
    /// Returns true if it was successful
    /// by casting the LantavoMailboxModuleWrapper to a ILantavoServerMailboxModuleWrapper the client could cast to a LantavoServerMailboxModuleWrapper
    /// and call the simple wrapper method TestConnection or TestPath
    /// </summary>
    Tuple<bool, Uri, LantavoMailboxError> TestConnection( LantavoMailboxRequest mailboxRequest );

    /// <summary>
    /// Same values as LantavoPathTestResult plus a Uri, so a wrapper can build that result type
    /// from this tuple.
    /// </summary>
    Tuple<bool, string, Uri, LantavoMailboxError, string, string, int> TestPath( LantavoMailboxRequest mailboxRequest );

    /// <summary>
    /// Zips the mailbox into the given archive. Returns true if it was successful.
    /// </summary>
    bool ZipMailbox( string destinationArchiveName );
}
