// Stand-in for Mirror's NetworkClient (Mirror): the host's local client; a connect to any other address fails on the next network tick. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror;

public static class NetworkClient
{
    static readonly Dictionary<Type, (Action<NetworkMessage> handler, bool requireAuthentication)> handlers =
        new Dictionary<Type, (Action<NetworkMessage>, bool)>();
    static bool failPending;

    public static Action OnConnectedEvent;
    public static Action OnDisconnectedEvent;
    public static bool isLoadingScene;

    public static bool active { get; private set; }
    public static bool isConnected { get; private set; }
    public static bool ready { get; private set; }
    public static NetworkConnectionToServer connection { get; private set; }
    public static NetworkIdentity localPlayer { get; internal set; }

    public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
    {
        handlers[typeof(T)] = (msg => handler((T)msg), requireAuthentication);
    }

    public static void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
    {
        if (connection == null || !isConnected)
        {
            Debug.LogError("NetworkClient Send when not connected to a server");
            return;
        }
        // The channelId is ignored here; every message goes through the in-process queue in order,
        // whereas Mirror sends it on the given transport channel.
        connection.Send(message);
    }

    internal static void Receive(NetworkMessage message)
    {
        if (connection == null)
        {
            return;
        }
        Type type = message.GetType();
        if (!handlers.TryGetValue(type, out var entry))
        {
            Debug.LogWarning($"Unknown message id: {type.FullName}. This can happen if no handler was registered for this message.");
            return;
        }
        if (entry.requireAuthentication && !connection.isAuthenticated)
        {
            Debug.LogWarning($"Disconnecting from server: received {type.FullName} that required authentication, but the client has not authenticated yet");
            Disconnect();
            return;
        }
        try
        {
            // Here an exception from a handler is only logged and the connection stays open;
            // Mirror disconnects when handling a message throws.
            entry.handler(message);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // No game server of this process listens at any address: the failure is reported on the next network tick.
    public static void Connect(string address)
    {
        NetworkServer.Hook();
        active = true;
        connection = new NetworkConnectionToServer();
        failPending = true;
    }

    // Host mode: the client side of the server's connection 0; spawned objects start on the client side.
    internal static void ConnectHost()
    {
        NetworkServer.Hook();
        active = true;
        connection = new NetworkConnectionToServer();
        NetworkServer.ConnectLocal();
        foreach (NetworkIdentity identity in NetworkServer.spawned.Values.ToArray())
        {
            identity.StartClientSide();
        }
    }

    internal static void ConnectLocalServer()
    {
        NetworkServer.OnConnectedEvent?.Invoke(NetworkServer.localConnection);
        if (NetworkServer.localConnection == null)
        {
            return;
        }
        isConnected = true;
        OnConnectedEvent?.Invoke();
    }

    internal static void Tick()
    {
        if (failPending)
        {
            failPending = false;
            OnTransportDisconnected();
        }
    }

    public static bool Ready()
    {
        if (ready)
        {
            Debug.LogError("NetworkClient is already ready. It shouldn't be called twice.");
            return false;
        }
        if (connection == null || !isConnected)
        {
            Debug.LogError("Ready() called with invalid connection object: conn=null");
            return false;
        }
        ready = true;
        connection.isReady = true;
        NetworkConnectionToClient server = NetworkServer.localConnection;
        MessageQueue.Post(() => NetworkServer.OnClientReady(server));
        return true;
    }

    public static bool AddPlayer()
    {
        if (connection == null || !isConnected)
        {
            Debug.LogError("AddPlayer requires a valid NetworkClient.connection.");
            return false;
        }
        if (!ready)
        {
            Debug.LogError("AddPlayer requires a ready NetworkClient.");
            return false;
        }
        if (connection.identity != null)
        {
            Debug.LogError("NetworkClient.AddPlayer: a PlayerController was already added. Did you call AddPlayer twice?");
            return false;
        }
        NetworkConnectionToClient server = NetworkServer.localConnection;
        MessageQueue.Post(() => NetworkServer.OnAddPlayer(server));
        return true;
    }

    public static void Disconnect()
    {
        if (connection == null)
        {
            return;
        }
        if (NetworkServer.localConnection != null)
        {
            NetworkServer.OnTransportDisconnected(NetworkServer.localConnection);
        }
        else
        {
            OnTransportDisconnected();
        }
    }

    internal static void OnTransportDisconnected()
    {
        if (!active)
        {
            return;
        }
        failPending = false;
        OnDisconnectedEvent?.Invoke();
        isConnected = false;
        ready = false;
        active = false;
        connection = null;
        localPlayer = null;
    }

    // Forgets handlers and state; host objects get OnStopClient. Tests may call it to reset.
    public static void Shutdown()
    {
        foreach (NetworkIdentity identity in NetworkServer.spawned.Values.ToArray())
        {
            identity.StopClientSide();
        }
        handlers.Clear();
        failPending = false;
        active = false;
        isConnected = false;
        ready = false;
        isLoadingScene = false;
        connection = null;
        localPlayer = null;
        OnConnectedEvent = null;
        OnDisconnectedEvent = null;
    }
}
