/*
 * Immutable result of ILantavoServerMailboxModule.PrepareFileUpload: all five values are set once
 * in the constructor and can only be read afterwards. They describe an optional temporary file
 * path, plus the final file name, final full path and mailbox id for the upload.
 */
namespace De.Lantavo.Mailbox;

public class LantavoMailboxUploadHelper
{
    public bool TemporaryFilePathNeeded { get; private set; }
    public string TemporaryFullFilePath { get; private set; }
    public string FinalFileNameWithExtension { get; private set; }
    public string FinalFullFilePath { get; private set; }
    public int FinalMailboxId { get; private set; }
    public LantavoMailboxUploadHelper( bool tempFilePathNeeded, string tempFullFilePath, string finalFileNameWithExtension, string finalFullFilePath, int finalMailboxId )
    {
        TemporaryFilePathNeeded = tempFilePathNeeded;
        TemporaryFullFilePath = tempFullFilePath;
        FinalFileNameWithExtension = finalFileNameWithExtension;
        FinalFullFilePath = finalFullFilePath;
        FinalMailboxId = finalMailboxId;
    }
}
