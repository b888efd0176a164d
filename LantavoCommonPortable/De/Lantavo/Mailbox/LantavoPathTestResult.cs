/*
 * Immutable result of a path test that can be built from the tuple returned by
 * ILantavoServerMailboxModule.TestPath. The constructor takes that tuple's values in the same
 * order with the Uri left out, and all values are set once.
 */
using De.Lantavo.Common;

namespace De.Lantavo.Mailbox;

public class LantavoPathTestResult
{
    public bool FileAlreadyExists { get; private set; }
    public string SuggestedFileName { get; private set; }
    
    /// <summary>
    /// Despite its name, this holds a LantavoMailboxError value, not a thrown exception.
    /// </summary>
    public LantavoMailboxError MailboxException { get; private set; }

    public string NextBestFileName { get; private set; }

    public string NewNamingSchema { get; private set; }

    public int NamingSchemaCounter { get; private set; }

    public LantavoPathTestResult( bool fileAlreadyExists, string suggestedFileName, LantavoMailboxError mailboxException, string nextBestFileName, string newNamingSchema, int namingSchemaCounter )
    {
        FileAlreadyExists = fileAlreadyExists;
        SuggestedFileName = suggestedFileName;
        MailboxException = mailboxException;
        NextBestFileName = nextBestFileName;
        NewNamingSchema = newNamingSchema;
        NamingSchemaCounter = namingSchemaCounter;
    }
}
