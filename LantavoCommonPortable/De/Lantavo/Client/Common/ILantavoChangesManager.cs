namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The client's manager of server-pushed changes. Controllers register their refetch helpers
    /// through <see cref="ILantavoChangesManagerBase{T}"/> of <c>LantavoChanges</c>, and the
    /// server callback reaches it as <c>ILantavoServiceCallbackChanges</c>.
    /// </summary>
    public interface ILantavoChangesManager
    {
    }
}
