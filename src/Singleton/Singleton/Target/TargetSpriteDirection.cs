/*
 * Sets 2D facing from the server: every LateUpdate estimates horizontal velocity, reduces it to a
 * sign and stores that in a SyncVar. Its hook flips every child SpriteRenderer, and a CustomFlip
 * component takes over where one is present. A grace period limits how often facing can change.
 * GetDirection reports the current facing as left or right.
 */
using Mirror;
using UnityEngine;


public class TargetSpriteDirection : NetworkBehaviour
{
    private const float FLIP_GRACE_SECONDS = .1f;
    private double lastFlipTime;

    [SyncVar(hook = nameof(OnFaceDirectionChanged))]
    private int lastDirection;

    [ServerCallback]
    void LateUpdate()
    {
        if (!NetworkServer.active)
            return;

        // Facing is frozen while a PlayerHealth on this object reports knockback.
        if (GetComponent<PlayerHealth>()?.isKnockback ?? false) return;

        Vector2 velocity;

        bool hasAuthority = isLocalPlayer && authority;

        // Is Rb 2d unreliable?
        if (!hasAuthority && TryGetComponent(out NetworkRigidbodyUnreliable2D rbu2d))
        {
            velocity = rbu2d.velocity;
        }
        // Is Rb 2d reliable?
        else if (!hasAuthority && TryGetComponent(out NetworkRigidbodyReliable2D rbr2d))
        {
            velocity = rbr2d.velocity;
        }
        else
        {
            // This branch negates the Rigidbody2D velocity and the call below negates it again, so
            // a body moving right at x = 2 passes +2. The network rigidbody velocities are negated
            // only once, so x = 2 from them passes -2.
            velocity = GetComponent<Rigidbody2D>().linearVelocity * -1f;
        }

        UpdateSpriteDirection(velocity.x * -1f);
    }



    private void OnFaceDirectionChanged(int oldDirection, int direction)
    {
        // The initial value of 0 flips nothing, so sprites keep their authored facing until the
        // first change.
        if (direction < 0)
        {
            // Flip sprites in children
            foreach (var spr in GetComponentsInChildren<SpriteRenderer>())
            {
                if (spr.TryGetComponent<CustomFlip>(out var cf))
                {
                    cf.FlipX(true);
                }
                else
                {
                    spr.flipX = true;
                }
            }
        }
        else if (direction > 0)
        {
            // Unflip sprites in children
            foreach (var spr in GetComponentsInChildren<SpriteRenderer>())
            {
                if (spr.TryGetComponent<CustomFlip>(out var cf))
                {
                    cf.FlipX(false);
                }
                else
                {
                    spr.flipX = false;
                }
            }
        }
    }

    private void UpdateSpriteDirection(float direction)
    {
        // Ignore if zero
        if (direction == 0)
            return;

        // Normalize
        if (direction > 0)
        {
            direction = 1f;
        }
        else
        {
            direction = -1f;
        }

        if (lastDirection == direction)
            return;

        // Need to wait
        if (Time.time - lastFlipTime < FLIP_GRACE_SECONDS)
            return;

        lastDirection = (int)direction;
        lastFlipTime = Time.time;
    }

    public Vector2 GetDirection()
    {
        // A direction of 0, meaning never set, counts as right.
        if (lastDirection < 0) return Vector2.left;
        return Vector2.right;
    }
}
