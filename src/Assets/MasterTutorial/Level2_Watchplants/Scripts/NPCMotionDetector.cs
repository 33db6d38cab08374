/*
 * Watches players inside a trigger zone on the server and raises events when they enter, leave,
 * move sideways too fast or jump near the detector. The trigger callbacks keep the set of players
 * inside the zone. A repeating check started in OnStartServer walks that set every 0.1 seconds.
 * Listeners subscribe to the UnityEvents, and the fast-walk and jump events fire again on every
 * tick while the condition still holds.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider2D))]
public class NPCMotionDetector : NetworkBehaviour
{
    [Header("Detection Settings")]
    public float movementSpeedThreshold = 2f;
    public float jumpDetectionHeight = 2f;  // How close vertically a jumping player must be

    [Header("Events")]
    public UnityEvent<PlayerMovement> onFastWalkDetected;
    public UnityEvent<PlayerMovement> onJumpNearDetected;
    public UnityEvent<PlayerMovement> onDetectionZoneEnter;
    public UnityEvent<PlayerMovement> onDetectionZoneExit;

    // Track players currently inside trigger
    private System.Collections.Generic.HashSet<PlayerMovement> detectedPlayers = new System.Collections.Generic.HashSet<PlayerMovement>();

    public override void OnStartServer()
    {
        base.OnStartServer();
        InvokeRepeating(nameof(CheckPlayersInZone), 0.1f, 0.1f); // run check every 0.1s
    }

    [Server]
    void CheckPlayersInZone()
    {
        foreach (var player in detectedPlayers)
        {
            if (player == null) continue;

            Vector2 velocity;
            // A host's own player is moved by its local Rigidbody2D, so its real velocity is read
            // there. Every other player is read from the synced NetworkRigidbodyUnreliable2D.
            if (player.isLocalPlayer && player.authority)
                velocity = player.GetComponent<Rigidbody2D>().linearVelocity; // Use actual velocity for local player with auth
            else
                velocity = player.GetComponent<NetworkRigidbodyUnreliable2D>().velocity; // use networked velocity

            // Check walking too fast
            if (Mathf.Abs(velocity.x) >= movementSpeedThreshold)
            {
                // Only horizontal speed counts. With the default threshold of 2, a velocity of
                // (-2.5, 0) fires and (1.9, 5) does not.
                onFastWalkDetected?.Invoke(player);
            }

            // Check jumping near
            if (player.TryGetComponent<JumpController>(out var jumpController))
            {
                if (jumpController.HasJumpedVeryRecently)
                {
                    if (Mathf.Abs(player.transform.position.y - transform.position.y) <= jumpDetectionHeight) // player vertically close to detector
                    {
                        onJumpNearDetected?.Invoke(player);
                    }
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!isServer) return;
        if (!other.TryGetComponent<PlayerMovement>(out PlayerMovement playerMovement)) return;

        // The HashSet ignores a player who is already inside, but the enter event is still raised
        // again.
        detectedPlayers.Add(playerMovement);
        onDetectionZoneEnter?.Invoke(playerMovement);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!isServer) return;
        if (!other.TryGetComponent<PlayerMovement>(out PlayerMovement playerMovement)) return;

        detectedPlayers.Remove(playerMovement);
        onDetectionZoneExit?.Invoke(playerMovement);
    }
}
