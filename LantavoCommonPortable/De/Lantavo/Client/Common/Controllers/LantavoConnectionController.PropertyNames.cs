namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Required valued for test without WCF service
    /// </summary>
    public static class LantavoConnectionController
    {
        /// <summary>
        /// Property names used in change notifications for the logon state and the server status
        /// text, so tests can run without the WCF service.
        /// </summary>
        public const string IsLoggedOnPropertyName = "IsLoggedOn";
        public const string ServerStatusTextTuplePropertyName = "ServerStatusTextTuple";

    }
}
