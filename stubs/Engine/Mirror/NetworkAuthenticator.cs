// Stand-in for Mirror's NetworkAuthenticator (Mirror): the base a game's authenticator overrides; Accept/Reject tell the manager. Written from the project's callers.
using UnityEngine;
using UnityEngine.Events;

namespace Mirror;

public abstract class NetworkAuthenticator : MonoBehaviour
{
    public UnityEvent<NetworkConnectionToClient> OnServerAuthenticated = new UnityEvent<NetworkConnectionToClient>();
    public UnityEvent OnClientAuthenticated = new UnityEvent();

    public virtual void OnStartServer()
    {
    }

    public virtual void OnStopServer()
    {
    }

    public virtual void OnStartClient()
    {
    }

    public virtual void OnStopClient()
    {
    }

    // A client connected: wait for its credentials (a message), then ServerAccept or ServerReject.
    public virtual void OnServerAuthenticate(NetworkConnectionToClient conn)
    {
    }

    // Connected to the server: send the credentials, then ClientAccept or ClientReject on the answer.
    public virtual void OnClientAuthenticate()
    {
    }

    protected void ServerAccept(NetworkConnectionToClient conn) => OnServerAuthenticated.Invoke(conn);

    protected void ServerReject(NetworkConnectionToClient conn) => conn.Disconnect();

    protected void ClientAccept() => OnClientAuthenticated.Invoke();

    protected void ClientReject()
    {
        if (NetworkClient.connection != null)
        {
            NetworkClient.connection.isAuthenticated = false;
            NetworkClient.connection.Disconnect();
        }
    }
}
