/*
 * Holds only the server-shutdown notice, which carries a shutdown reason.
 */
namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackConnection
    {
        #region connection
        void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason);
        #endregion connection
    }
}
