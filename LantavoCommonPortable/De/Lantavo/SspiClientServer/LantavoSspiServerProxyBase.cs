namespace De.Lantavo.SspiClientServer
{
  /// <summary>
  /// Server proxy for an authenticated connection to clients. Depending on the authentication scheme, typically there will be at least two parts of the handshakes between client and server. 
  /// This is an abstract base class. As the authentication message classes always need explicit versions per scenario, pre-fixing documents the intended client / server roles.
  /// The generic Christmas tree thus is rooted in "client <-> server".
  /// </summary>
  public abstract class LantavoSspiServerProxyBase<TAuthenticationRequestFromClient, TAuthenticationRequestToServer, TAuthenticationResponseFromServer, TAuthenticationResponseToClient>
  where TAuthenticationRequestFromClient : class
  where TAuthenticationRequestToServer : class
  where TAuthenticationResponseFromServer : class
  where TAuthenticationResponseToClient : class
  {
    /// <summary>
    /// Protected so only derived proxies for a concrete protocol can be constructed.
    /// </summary>
    protected LantavoSspiServerProxyBase() {}

    /// <summary>
    /// Converts a specific (transport layer / security protocol specific) application layer representation of certain client side request to a server side request
    /// </summary>
    /// <param name="authenticationRequest"> application layer representation of the request from a client </param>
    public abstract TAuthenticationRequestToServer ConvertRequestFromClientToServer(TAuthenticationRequestFromClient authenticationRequest);

    /// <summary>
    /// Converts a specific (transport layer / security protocol specific) application layer representation of certain client server response to a client side response
    /// </summary>
    /// <param name="authenticationResponse"> application layer representation of the response from a server </param>
    public abstract TAuthenticationResponseToClient ConvertResponseFromServerToClient(TAuthenticationResponseFromServer authenticationResponse);
  }
}
