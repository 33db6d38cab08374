// Stand-in for Mirror's NetworkManager (Mirror): starts and stops host, server and client, and calls the virtual callbacks a game overrides. Written from the project's callers.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror;

public enum NetworkManagerMode
{
    Offline,
    ServerOnly,
    ClientOnly,
    Host
}

public enum HeadlessStartOptions
{
    DoNothing,
    AutoStartServer
}

public class NetworkManager : MonoBehaviour
{
    public bool dontDestroyOnLoad = true;
    public string networkAddress = "localhost";
    public GameObject playerPrefab;
    public bool autoCreatePlayer = true;
    public NetworkAuthenticator authenticator;
    public HeadlessStartOptions headlessStartMode = HeadlessStartOptions.DoNothing;

    AsyncOperation loading;
    bool loadingForServer;
    SceneOperation clientSceneOperation;

    public static NetworkManager singleton { get; private set; }
    public static string networkSceneName { get; protected set; } = "";
    public NetworkManagerMode mode { get; private set; }
    public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

    public virtual void Awake()
    {
        InitializeSingleton();
    }

    // Run headless (-batchmode), the manager starts what headlessStartMode says by itself.
    public virtual void Start()
    {
        if (Application.isBatchMode && headlessStartMode == HeadlessStartOptions.AutoStartServer)
        {
            StartServer();
        }
    }

    public virtual void OnDestroy()
    {
        if (ReferenceEquals(singleton, this))
        {
            StopClient();
            StopServer();
            singleton = null;
        }
    }

    void InitializeSingleton()
    {
        if (singleton != null && !ReferenceEquals(singleton, this))
        {
            Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
            Destroy(gameObject);
            return;
        }
        if (!ReferenceEquals(singleton, this) && dontDestroyOnLoad && transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
        singleton = this;
        Transport.active = GetComponent<Transport>();
        NetworkServer.Hook();
    }

    // ---- starting and stopping ----
    public void StartHost()
    {
        if (NetworkServer.active || NetworkClient.active)
        {
            Debug.LogWarning("Server or Client already started.");
            return;
        }
        mode = NetworkManagerMode.Host;
        SetupServer();
        NetworkClient.ConnectHost();
        NetworkServer.SpawnObjects();
        StartHostClient();
        OnStartHost();
    }

    // The dedicated server: server only, no local client.
    public void StartServer()
    {
        if (NetworkServer.active)
        {
            Debug.LogWarning("Server already started.");
            return;
        }
        mode = NetworkManagerMode.ServerOnly;
        SetupServer();
        NetworkServer.SpawnObjects();
    }

    // No game server of this process is reachable: OnClientDisconnect follows on the next network tick.
    // With this process's server already running, the client joins it as the host client.
    public void StartClient()
    {
        if (NetworkClient.active)
        {
            Debug.LogWarning("Client already started.");
            return;
        }
        InitializeSingleton();
        if (NetworkServer.active)
        {
            mode = NetworkManagerMode.Host;
            NetworkClient.ConnectHost();
            StartHostClient();
            return;
        }
        mode = NetworkManagerMode.ClientOnly;
        StartClientSide();
        NetworkClient.Connect(networkAddress);
        OnStartClient();
    }

    public void StopHost()
    {
        OnStopHost();
        StopClient();
        StopServer();
    }

    public void StopClient()
    {
        if (mode == NetworkManagerMode.Offline || mode == NetworkManagerMode.ServerOnly)
        {
            return;
        }
        NetworkClient.Disconnect();
    }

    public void StopServer()
    {
        if (!NetworkServer.active)
        {
            return;
        }
        if (mode == NetworkManagerMode.Host)
        {
            StopClient();
        }
        if (authenticator != null)
        {
            authenticator.OnServerAuthenticated.RemoveListener(OnServerAuthenticated);
            authenticator.OnStopServer();
        }
        OnStopServer();
        NetworkServer.Shutdown();
        mode = NetworkManagerMode.Offline;
        networkSceneName = "";
        loading = null;
    }

    void SetupServer()
    {
        InitializeSingleton();
        NetworkServer.aoi = GetComponent<InterestManagement>();
        if (authenticator != null)
        {
            authenticator.OnStartServer();
            authenticator.OnServerAuthenticated.AddListener(OnServerAuthenticated);
        }
        NetworkServer.Listen();
        NetworkServer.OnConnectedEvent = OnServerConnectInternal;
        NetworkServer.OnDisconnectedEvent = OnServerDisconnect;
        OnStartServer();
    }

    void StartHostClient()
    {
        networkAddress = "localhost";
        StartClientSide();
        // before connecting, so the handlers registered there see the first messages
        OnStartClient();
        NetworkClient.ConnectLocalServer();
    }

    void StartClientSide()
    {
        if (authenticator != null)
        {
            authenticator.OnStartClient();
            authenticator.OnClientAuthenticated.AddListener(OnClientAuthenticated);
        }
        NetworkClient.OnConnectedEvent = OnClientConnectInternal;
        NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
        NetworkClient.RegisterHandler<SceneMessage>(OnClientSceneInternal, false);
    }

    // ---- server side ----
    void OnServerConnectInternal(NetworkConnectionToClient conn)
    {
        if (authenticator != null)
        {
            authenticator.OnServerAuthenticate(conn);
        }
        else
        {
            OnServerAuthenticated(conn);
        }
    }

    // After the server accepts an extra connection, its (remote, default) client gets ready and asks for a player.
    void OnServerAuthenticated(NetworkConnectionToClient conn)
    {
        conn.isAuthenticated = true;
        if (!string.IsNullOrEmpty(networkSceneName) && !conn.isLocal)
        {
            conn.Send(new SceneMessage { sceneName = networkSceneName });
        }
        OnServerConnect(conn);
        if (!conn.isLocal)
        {
            // Both steps are queued at once, even right after a SceneMessage. A Mirror client
            // sends ReadyMessage and AddPlayerMessage itself, and only once its scene has loaded
            // or it has connected.
            MessageQueue.Post(() => NetworkServer.OnClientReady(conn));
            if (autoCreatePlayer)
            {
                MessageQueue.Post(() => NetworkServer.OnAddPlayer(conn));
            }
        }
    }

    internal void OnServerAddPlayerInternal(NetworkConnectionToClient conn)
    {
        if (autoCreatePlayer && playerPrefab == null)
        {
            Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
            return;
        }
        if (autoCreatePlayer && playerPrefab.GetComponent<NetworkIdentity>() == null)
        {
            Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab.");
            return;
        }
        if (conn.identity != null)
        {
            Debug.LogError("There is already a player for this connection.");
            return;
        }
        OnServerAddPlayer(conn);
    }

    public virtual void OnStartServer()
    {
    }

    public virtual void OnStopServer()
    {
    }

    public virtual void OnStartHost()
    {
    }

    public virtual void OnStopHost()
    {
    }

    public virtual void OnServerConnect(NetworkConnectionToClient conn)
    {
    }

    public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        NetworkServer.DestroyPlayerForConnection(conn);
    }

    public virtual void OnServerReady(NetworkConnectionToClient conn)
    {
        NetworkServer.SetClientReady(conn);
    }

    public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        GameObject player = Instantiate(playerPrefab);
        player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
        NetworkServer.AddPlayerForConnection(conn, player);
    }

    // ---- scenes ----
    static bool IsLoaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded || SceneManager.GetSceneByPath(scene).isLoaded;

    // A normal (single-mode) scene change; other connections get a SceneMessage, the host client shares the server's scene.
    // When loaded: scene objects spawn, OnServerSceneChanged, then the host client's OnClientSceneChanged.
    public virtual void ServerChangeScene(string newSceneName)
    {
        // Unlike Mirror, clients are not first set not-ready, and no OnServerChangeScene callback
        // runs before the load.
        if (string.IsNullOrWhiteSpace(newSceneName))
        {
            Debug.LogError("ServerChangeScene empty scene name");
            return;
        }
        networkSceneName = newSceneName;
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if (!conn.isLocal)
            {
                conn.Send(new SceneMessage { sceneName = newSceneName });
            }
        }
        loadingForServer = true;
        loading = SceneManager.LoadSceneAsync(newSceneName);
        if (loading == null)
        {
            FinishLoadScene();
        }
    }

    // Called each network tick: finishes a scene load this manager started.
    internal void UpdateScene()
    {
        if (loading != null && loading.isDone)
        {
            FinishLoadScene();
        }
    }

    void FinishLoadScene()
    {
        loading = null;
        if (!loadingForServer)
        {
            NetworkClient.isLoadingScene = false;
            OnClientSceneChanged();
            return;
        }
        loadingForServer = false;
        NetworkServer.SpawnObjects();
        OnServerSceneChanged(networkSceneName);
        if (NetworkClient.isConnected)
        {
            clientSceneOperation = SceneOperation.Normal;
            OnClientSceneChanged();
        }
    }

    void OnClientSceneInternal(SceneMessage msg)
    {
        if (!NetworkClient.isConnected)
        {
            return;
        }
        if (string.IsNullOrWhiteSpace(msg.sceneName))
        {
            Debug.LogError("ClientChangeScene empty scene name");
            return;
        }
        OnClientChangeScene(msg.sceneName, msg.sceneOperation, msg.customHandling);
        if (msg.customHandling)
        {
            return;
        }
        // host mode: the server already holds the scene (and unloads it itself); only a missing scene is loaded
        clientSceneOperation = msg.sceneOperation;
        // A Normal operation here loads a missing scene additively, where a Mirror client outside
        // the host loads it in single mode. UnloadAdditive never unloads anything on this side.
        if (msg.sceneOperation != SceneOperation.UnloadAdditive && !IsLoaded(msg.sceneName))
        {
            NetworkClient.isLoadingScene = true;
            loadingForServer = false;
            loading = SceneManager.LoadSceneAsync(msg.sceneName, LoadSceneMode.Additive);
            if (loading != null)
            {
                return;
            }
            NetworkClient.isLoadingScene = false;
        }
        OnClientSceneChanged();
    }

    public virtual void OnServerSceneChanged(string sceneName)
    {
    }

    public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
    {
    }

    public virtual void OnClientSceneChanged()
    {
        if (NetworkClient.connection == null || !NetworkClient.connection.isAuthenticated)
        {
            return;
        }
        if (!NetworkClient.ready)
        {
            NetworkClient.Ready();
        }
        if (clientSceneOperation == SceneOperation.Normal && autoCreatePlayer && NetworkClient.localPlayer == null)
        {
            NetworkClient.AddPlayer();
        }
    }

    // ---- client side ----
    void OnClientConnectInternal()
    {
        if (authenticator != null)
        {
            authenticator.OnClientAuthenticate();
        }
        else
        {
            OnClientAuthenticated();
        }
    }

    void OnClientAuthenticated()
    {
        NetworkClient.connection.isAuthenticated = true;
        OnClientConnect();
    }

    void OnClientDisconnectInternal()
    {
        if (mode == NetworkManagerMode.ServerOnly || mode == NetworkManagerMode.Offline)
        {
            return;
        }
        OnClientDisconnect();
        if (authenticator != null)
        {
            authenticator.OnClientAuthenticated.RemoveListener(OnClientAuthenticated);
            authenticator.OnStopClient();
        }
        mode = mode == NetworkManagerMode.Host ? NetworkManagerMode.ServerOnly : NetworkManagerMode.Offline;
        OnStopClient();
        NetworkClient.Shutdown();
    }

    public virtual void OnStartClient()
    {
    }

    public virtual void OnStopClient()
    {
    }

    public virtual void OnClientConnect()
    {
        if (!NetworkClient.ready)
        {
            NetworkClient.Ready();
        }
        if (autoCreatePlayer)
        {
            NetworkClient.AddPlayer();
        }
    }

    public virtual void OnClientDisconnect()
    {
    }
}
