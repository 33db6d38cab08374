// Stand-in for Mirror's connections and messages (Mirror): in-process connections that hand messages straight to the other side's handlers. Written from the project's callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror;

public interface NetworkMessage
{
}

public enum SceneOperation : byte
{
    Normal,
    LoadAdditive,
    UnloadAdditive
}

public struct SceneMessage : NetworkMessage
{
    public string sceneName;
    public SceneOperation sceneOperation;
    public bool customHandling;
}

public abstract class NetworkConnection
{
    public readonly int connectionId;
    public bool isReady;
    public bool isAuthenticated;
    public object authenticationData;

    protected NetworkConnection(int connectionId)
    {
        this.connectionId = connectionId;
    }

    public NetworkIdentity identity { get; internal set; }

    public virtual string address => "localhost";

    // To the handler registered on the other side, through the MessageQueue.
    public void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
    {
        Deliver(message);
    }

    internal abstract void Deliver(NetworkMessage message);

    public abstract void Disconnect();

    public override string ToString() => $"connection({connectionId})";
}

// The server's side of a client: id 0 is the host's own client, others are extra in-process players.
public class NetworkConnectionToClient : NetworkConnection
{
    readonly string remoteAddress;
    internal bool connected = true;

    // Host-facing: what the server sent to this extra connection (another player's client), in order.
    public readonly List<NetworkMessage> receivedMessages = new List<NetworkMessage>();

    internal NetworkConnectionToClient(int connectionId, string address) : base(connectionId)
    {
        remoteAddress = address;
    }

    public override string address => remoteAddress;

    internal bool isLocal => ReferenceEquals(this, NetworkServer.localConnection);

    internal override void Deliver(NetworkMessage message)
    {
        if (!connected)
        {
            return;
        }
        if (isLocal)
        {
            MessageQueue.Post(() => NetworkClient.Receive(message));
        }
        else
        {
            receivedMessages.Add(message);
        }
    }

    // Host-facing: this connection's (remote) client sends a message to the server's handler (see MessageQueue).
    public void SendFromClient<T>(T message) where T : struct, NetworkMessage
    {
        MessageQueue.Post(() => NetworkServer.Receive(this, message));
    }

    public override void Disconnect() => NetworkServer.OnTransportDisconnected(this);
}

// The host client's side of its server.
public class NetworkConnectionToServer : NetworkConnection
{
    internal NetworkConnectionToServer() : base(0)
    {
    }

    internal override void Deliver(NetworkMessage message)
    {
        NetworkConnectionToClient server = NetworkServer.localConnection;
        if (NetworkClient.isConnected && server != null)
        {
            MessageQueue.Post(() => NetworkServer.Receive(server, message));
        }
    }

    public override void Disconnect() => NetworkClient.Disconnect();
}

// Message delivery: a message sent from outside any handler is handled before Send returns; one sent while a
// handler runs is handled right after that handler returns, in the order sent, as over a network.
static class MessageQueue
{
    static readonly Queue<Action> queue = new Queue<Action>();
    static bool pumping;

    internal static void Post(Action deliver)
    {
        queue.Enqueue(deliver);
        if (pumping)
        {
            return;
        }
        pumping = true;
        try
        {
            while (queue.Count > 0)
            {
                Action next = queue.Dequeue();
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        finally
        {
            pumping = false;
        }
    }
}
