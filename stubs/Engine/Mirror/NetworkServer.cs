// Stand-in for Mirror's NetworkServer (Mirror): the in-process server of host mode: connections, handlers, spawning, observers. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Mirror;

public enum RemovePlayerOptions
{
    KeepActive,
    Unspawn,
    Destroy
}

public static class NetworkServer
{
    static readonly Dictionary<Type, (Action<NetworkConnectionToClient, NetworkMessage> handler, bool requireAuthentication)> handlers =
        new Dictionary<Type, (Action<NetworkConnectionToClient, NetworkMessage>, bool)>();
    static uint nextNetId = 1;
    static ulong nextSceneId = 1;
    static readonly Dictionary<string, int> addressIds = new Dictionary<string, int>();
    static bool hooked;

    public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
    public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
    public static InterestManagement aoi;
    public static Action<NetworkConnectionToClient> OnConnectedEvent;
    public static Action<NetworkConnectionToClient> OnDisconnectedEvent;

    public static bool active { get; private set; }
    public static NetworkConnectionToClient localConnection { get; private set; }

    // Subscribes once to the frame loop's network tick and to scene loads (subscriptions survive EngineLoop.Reset).
    internal static void Hook()
    {
        if (!hooked)
        {
            hooked = true;
            EngineLoop.NetworkTick += Tick;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
    }

    /// <summary>
    /// maxConns is ignored, so connections are never refused for being too many, and no transport
    /// is started. Mirror starts the transport and rejects connections past the limit.
    /// </summary>
    public static void Listen(int maxConns = 100)
    {
        Hook();
        active = true;
    }

    static void Tick()
    {
        NetworkClient.Tick();
        if (NetworkManager.singleton != null)
        {
            NetworkManager.singleton.UpdateScene();
        }
        if (!active)
        {
            return;
        }
        foreach (NetworkIdentity identity in spawned.Values.ToArray())
        {
            identity.CheckSyncVars();
        }
        if (aoi != null)
        {
            aoi.Tick();
        }
    }

    // ---- messages ----
    public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
    {
        handlers[typeof(T)] = ((conn, msg) => handler(conn, (T)msg), requireAuthentication);
    }

    public static void SendToAll<T>(T message, int channelId = 0, bool sendToReadyOnly = false) where T : struct, NetworkMessage
    {
        // channelId is not passed on to conn.Send; Mirror sends on the given transport channel.
        foreach (NetworkConnectionToClient conn in connections.Values.ToArray())
        {
            if (!sendToReadyOnly || conn.isReady)
            {
                conn.Send(message);
            }
        }
    }

    internal static void Receive(NetworkConnectionToClient conn, NetworkMessage message)
    {
        if (!active || !conn.connected)
        {
            return;
        }
        Type type = message.GetType();
        if (!handlers.TryGetValue(type, out var entry))
        {
            Debug.LogWarning($"Unknown message id: {type.FullName} for connection: {conn}. This can happen if no handler was registered for this message.");
            return;
        }
        if (entry.requireAuthentication && !Authenticated(conn, type.FullName))
        {
            return;
        }
        try
        {
            entry.handler(conn, message);
        }
        catch (Exception e)
        {
            Debug.LogError($"Disconnecting {conn} to prevent exploits from an Exception in MessageHandler: {e.GetType().Name} {e.Message}\n{e.StackTrace}");
            conn.Disconnect();
        }
    }

    // ---- connections ----
    // Host-facing: another player connecting from elsewhere. It is connected at once (OnServerConnect or the
    // authenticator's OnServerAuthenticate run); what the server sends it lands in its receivedMessages.
    // Its connection id follows the place it connects from, as a transport that takes the id from the remote end:
    // the same place gets its id again, a new place the next one.
    public static NetworkConnectionToClient AddExtraConnection(string address)
    {
        if (!active)
        {
            Debug.LogError("AddExtraConnection: the server is not active.");
            return null;
        }
        if (!addressIds.TryGetValue(address, out int id))
        {
            addressIds[address] = id = addressIds.Count + 1;
        }
        var conn = new NetworkConnectionToClient(id, address);
        connections[id] = conn;
        OnConnectedEvent?.Invoke(conn);
        return conn;
    }

    internal static void ConnectLocal()
    {
        localConnection = new NetworkConnectionToClient(0, "localhost");
        connections[0] = localConnection;
    }

    internal static void OnTransportDisconnected(NetworkConnectionToClient conn)
    {
        if (!conn.connected)
        {
            return;
        }
        conn.connected = false;
        conn.isReady = false;
        connections.Remove(conn.connectionId);
        foreach (NetworkIdentity identity in spawned.Values)
        {
            identity.observers.Remove(conn.connectionId);
        }
        if (OnDisconnectedEvent != null)
        {
            OnDisconnectedEvent(conn);
        }
        else
        {
            DestroyPlayerForConnection(conn);
        }
        if (conn.isLocal)
        {
            localConnection = null;
            NetworkClient.OnTransportDisconnected();
        }
    }

    // What a client's ready and add-player messages do; both need an authenticated connection.
    internal static void OnClientReady(NetworkConnectionToClient conn)
    {
        if (!Authenticated(conn, "ReadyMessage"))
        {
            return;
        }
        if (NetworkManager.singleton != null && NetworkManager.singleton.mode != NetworkManagerMode.Offline)
        {
            NetworkManager.singleton.OnServerReady(conn);
        }
        else
        {
            SetClientReady(conn);
        }
    }

    internal static void OnAddPlayer(NetworkConnectionToClient conn)
    {
        if (Authenticated(conn, "AddPlayerMessage") && NetworkManager.singleton != null)
        {
            NetworkManager.singleton.OnServerAddPlayerInternal(conn);
        }
    }

    static bool Authenticated(NetworkConnectionToClient conn, string message)
    {
        if (!active || !conn.connected)
        {
            return false;
        }
        if (!conn.isAuthenticated)
        {
            Debug.LogWarning($"Disconnecting connection: {conn}. Received message {message} that required authentication, but the user has not authenticated yet");
            conn.Disconnect();
            return false;
        }
        return true;
    }

    public static void SetClientReady(NetworkConnectionToClient conn)
    {
        conn.isReady = true;
        foreach (NetworkIdentity identity in spawned.Values.ToArray())
        {
            if (aoi == null || identity.connectionToClient == conn || aoi.OnCheckObserver(identity, conn))
            {
                AddObserver(identity, conn);
            }
        }
    }

    static void AddObserver(NetworkIdentity identity, NetworkConnectionToClient conn)
    {
        if (identity.observers.ContainsKey(conn.connectionId))
        {
            return;
        }
        identity.observers[conn.connectionId] = conn;
        if (conn.isLocal && aoi != null)
        {
            aoi.SetHostVisibility(identity, true);
        }
    }

    // ---- players ----
    public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
    {
        if (player == null || !player.TryGetComponent(out NetworkIdentity identity))
        {
            Debug.LogWarning($"AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to {player}");
            return false;
        }
        if (conn.identity != null)
        {
            Debug.Log("AddPlayer: player object already exists");
            return false;
        }
        conn.identity = identity;
        identity.connectionToClient = conn;
        if (conn.isLocal && NetworkClient.connection != null)
        {
            NetworkClient.localPlayer = identity;
            NetworkClient.connection.identity = identity;
        }
        if (!conn.isReady)
        {
            SetClientReady(conn);
        }
        if (!identity.isServer)
        {
            Spawn(player, conn);
        }
        else if (NetworkClient.active)
        {
            identity.StartClientSide();
        }
        RebuildAll();
        return true;
    }

    public static void RemovePlayerForConnection(NetworkConnectionToClient conn, RemovePlayerOptions options = RemovePlayerOptions.KeepActive)
    {
        NetworkIdentity identity = conn.identity;
        if (identity == null)
        {
            return;
        }
        if (options == RemovePlayerOptions.Unspawn)
        {
            UnSpawn(identity.gameObject);
        }
        else if (options == RemovePlayerOptions.Destroy)
        {
            Destroy(identity.gameObject);
        }
        identity.connectionToClient = null;
        conn.identity = null;
        RebuildAll();
    }

    public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
    {
        foreach (NetworkIdentity identity in spawned.Values.ToArray())
        {
            if (identity.connectionToClient == conn && identity != conn.identity)
            {
                Destroy(identity.gameObject);
            }
        }
        if (conn.identity != null)
        {
            Destroy(conn.identity.gameObject);
            conn.identity = null;
        }
    }

    // ---- spawning ----
    // OnStartServer on every spawn; OnStartClient and OnStartLocalPlayer once per object (host client).
    // Spawn activates the object and UnSpawn leaves it inactive, so its coroutines stop in between.
    public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
    {
        if (!active)
        {
            Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server.");
            return;
        }
        if (obj == null || !obj.TryGetComponent(out NetworkIdentity identity))
        {
            Debug.LogError($"SpawnObject {obj} has no NetworkIdentity. Please add a NetworkIdentity to {obj}");
            return;
        }
        if (identity.isServer)
        {
            Debug.LogWarning($"{obj} with netId={identity.netId} was already spawned.");
            return;
        }
        if (ownerConnection != null)
        {
            identity.connectionToClient = ownerConnection;
        }
        obj.SetActive(true);
        identity.netId = nextNetId++;
        identity.isServer = true;
        spawned[identity.netId] = identity;
        identity.observers.Clear();
        identity.OnSpawn();
        identity.ForEach(b => b.OnStartServer());
        if (!identity.isServer)
        {
            return;
        }
        RebuildObservers(identity, true);
        // No spawn message goes to any observer, so only this process's host client starts the
        // object. Mirror sends spawn messages to each observing connection.
        if (NetworkClient.active)
        {
            identity.StartClientSide();
        }
    }

    public static void UnSpawn(GameObject obj)
    {
        if (obj != null && obj.TryGetComponent(out NetworkIdentity identity))
        {
            Unspawn(identity, false);
            obj.SetActive(false);
        }
    }

    // OnStopServer; when destroyed also OnStopClient, and the connection and local client forget it as their player.
    static void Unspawn(NetworkIdentity identity, bool destroyed)
    {
        if (identity.isServer)
        {
            identity.ForEach(b => b.OnStopServer());
            spawned.Remove(identity.netId);
            identity.isServer = false;
            identity.netId = 0;
            identity.observers.Clear();
        }
        if (!destroyed)
        {
            return;
        }
        identity.StopClientSide();
        NetworkConnectionToClient conn = identity.connectionToClient;
        if (conn != null && ReferenceEquals(conn.identity, identity))
        {
            conn.identity = null;
        }
        if (ReferenceEquals(NetworkClient.localPlayer, identity))
        {
            identity.destroyedAsLocalPlayer = true;
            NetworkClient.localPlayer = null;
            if (NetworkClient.connection != null)
            {
                NetworkClient.connection.identity = null;
            }
        }
    }

    public static void Destroy(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        if (obj.TryGetComponent(out NetworkIdentity identity))
        {
            Unspawn(identity, true);
        }
        Object.Destroy(obj);
    }

    internal static void OnIdentityDestroyed(NetworkIdentity identity) => Unspawn(identity, true);

    // Spawns the scene objects (NetworkIdentities that scene builders made): the active ones, and the inactive ones
    // of the active scene, which Spawn activates as Mirror does. Scenes loaded while the server runs get theirs spawned too.
    public static bool SpawnObjects()
    {
        if (!active)
        {
            return false;
        }
        foreach (NetworkIdentity identity in Object.FindObjectsOfType<NetworkIdentity>())
        {
            SpawnSceneObject(identity);
        }
        OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
        return true;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!active)
        {
            return;
        }
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            foreach (NetworkIdentity identity in root.GetComponentsInChildren<NetworkIdentity>(true))
            {
                SpawnSceneObject(identity);
            }
        }
    }

    static void SpawnSceneObject(NetworkIdentity identity)
    {
        if (identity == null || identity.isServer)
        {
            return;
        }
        Transform parent = identity.transform.parent;
        if (parent != null && !parent.gameObject.activeInHierarchy)
        {
            return;
        }
        if (identity.sceneId == 0)
        {
            // Scene ids come from a counter at first spawn, so they follow spawn order; Mirror's
            // are fixed in the editor for each scene object.
            identity.sceneId = nextSceneId++;
        }
        Spawn(identity.gameObject);
    }

    // ---- observers ----
    public static void RebuildObservers(NetworkIdentity identity, bool initialize)
    {
        if (identity == null || !identity.isServer)
        {
            return;
        }
        var newObservers = new HashSet<NetworkConnectionToClient>();
        if (aoi != null)
        {
            aoi.OnRebuildObservers(identity, newObservers);
        }
        else
        {
            newObservers.UnionWith(connections.Values);
        }
        if (identity.connectionToClient != null)
        {
            newObservers.Add(identity.connectionToClient);
        }
        bool hostSaw = localConnection != null && identity.observers.ContainsKey(0);
        // Connections that gain or lose the object get no spawn or destroy message, unlike in
        // Mirror. Only the host's visibility is passed on to the interest management.
        identity.observers.Clear();
        foreach (NetworkConnectionToClient conn in newObservers)
        {
            if (conn != null && conn.isReady && conn.connected)
            {
                identity.observers[conn.connectionId] = conn;
            }
        }
        bool hostSees = localConnection != null && identity.observers.ContainsKey(0);
        if (aoi != null && (initialize || hostSaw != hostSees))
        {
            aoi.SetHostVisibility(identity, hostSees);
        }
    }

    internal static void RebuildAll()
    {
        foreach (NetworkIdentity identity in spawned.Values.ToArray())
        {
            RebuildObservers(identity, false);
        }
    }

    // Stops the server: disconnects every connection (OnServerDisconnect runs), unspawns everything;
    // spawned prefabs are destroyed, scene objects reset and deactivated. Tests may call it to reset.
    public static void Shutdown()
    {
        if (active)
        {
            foreach (NetworkConnectionToClient conn in connections.Values.ToArray())
            {
                if (!conn.isLocal)
                {
                    conn.Disconnect();
                }
            }
            localConnection?.Disconnect();
            foreach (NetworkIdentity identity in spawned.Values.ToArray())
            {
                if (identity.sceneId != 0)
                {
                    Unspawn(identity, true);
                    identity.gameObject.SetActive(false);
                }
                else
                {
                    Destroy(identity.gameObject);
                }
            }
        }
        active = false;
        handlers.Clear();
        connections.Clear();
        spawned.Clear();
        localConnection = null;
        aoi = null;
        OnConnectedEvent = null;
        OnDisconnectedEvent = null;
        addressIds.Clear();
    }
}
