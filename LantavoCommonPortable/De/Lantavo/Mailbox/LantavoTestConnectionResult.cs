/*
 * Immutable result of a connection test, matching the ILantavoServerMailboxModule.TestConnection
 * tuple without its Uri: a success flag and the mailbox error, both set once.
 */
using De.Lantavo.Common;

namespace De.Lantavo.Mailbox;

public class LantavoTestConnectionResult
{
    public bool ConnectionAttemptSuccessful { get; private set; }
    public LantavoMailboxError ConnectionException { get; private set; }

    public LantavoTestConnectionResult( bool connectionAttemptSuccessful, LantavoMailboxError connectionException )
    {
        ConnectionAttemptSuccessful = connectionAttemptSuccessful;
        ConnectionException = connectionException;
    }
}
