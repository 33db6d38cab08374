// Stand-in for Mirror's NetworkTime and 2D rigidbody sync components (Mirror): the frame clock, and velocities read from the body. Written from the project's callers.
using UnityEngine;

namespace Mirror;

public static class NetworkTime
{
    public static double time => Time.time;
}

// The velocity points the way TargetSpriteDirection reads it: against the body's (it negates the body's own to match).
public class NetworkRigidbodyReliable2D : NetworkBehaviour
{
    public Vector2 velocity => TryGetComponent(out Rigidbody2D body) ? body.linearVelocity * -1f : Vector2.zero;
}

public class NetworkRigidbodyUnreliable2D : NetworkBehaviour
{
    public Vector2 velocity => TryGetComponent(out Rigidbody2D body) ? body.linearVelocity * -1f : Vector2.zero;
}
