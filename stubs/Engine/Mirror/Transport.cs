// Stand-in for Mirror's Transport, PortTransport and TelepathyTransport (Mirror): the manager's active transport and the port of one that has a port. Written from the project's callers.
using UnityEngine;

namespace Mirror;

public abstract class Transport : MonoBehaviour
{
    public static Transport active;
}

public interface PortTransport
{
    ushort Port { get; set; }
}

public class TelepathyTransport : Transport, PortTransport
{
    public ushort port = 7777;

    public ushort Port { get => port; set => port = value; }
}
