/*
 * Handles jumping for a 2D body. Ground checks are short raycasts from the collider's bottom
 * within the object's own physics scene. A jump sets the upward velocity, and a cancel halves it
 * while rising. A grounded body that wants to jump down while standing on a platform instead
 * ignores that platform for half a second.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class JumpController : MonoBehaviour
{
    private const float GROUND_CHECK_DISTANCE = 0.1f;
    private const float VERY_RECENT_JUMP_SECONDS = 0.5f;
    private const float DROP_THROUGH_SECONDS = 0.5f;

    public float jumpForce = 8f;

    public LayerMask groundLayers;
    [Tooltip("Ground layers that can be dropped through by jumping down")]
    public LayerMask platformLayers;

    public float JumpVariation { get; set; }

    private new Rigidbody2D rigidbody;
    private Collider2D ownCollider;
    private bool wantsToJumpDown;
    private bool isJumping;
    private float lastJumpTime = float.NegativeInfinity;

    // Standing on ground (not while moving upwards)
    public bool IsGrounded => rigidbody.linearVelocity.y <= 0.01f && CastDown(groundLayers);

    public bool IsJumping => isJumping;

    public bool HasJumpedVeryRecently => Time.time - lastJumpTime < VERY_RECENT_JUMP_SECONDS;

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        ownCollider = GetComponent<Collider2D>();
    }

    void Update()
    {
        // isJumping clears once the body lands.
        if (isJumping && IsGrounded)
        {
            isJumping = false;
        }
    }

    public void TryJump()
    {
        if (!IsGrounded) return;

        if (wantsToJumpDown)
        {
            RaycastHit2D platform = CastDown(platformLayers);
            if (platform)
            {
                // A drop-through leaves the velocity unchanged and does not set isJumping or
                // lastJumpTime.
                StartCoroutine(DropThrough(platform.collider));
                return;
            }
        }

        // With jumpForce 8 and JumpVariation 0.5, the body leaves the ground at 8.5 upward, with
        // its horizontal speed kept.
        rigidbody.linearVelocity = new Vector2(rigidbody.linearVelocity.x, jumpForce + JumpVariation);
        isJumping = true;
        lastJumpTime = Time.time;
    }

    public void TryCancelJump()
    {
        if (rigidbody.linearVelocity.y > 0)
        {
            // Only a rising jump is cut: 6 becomes 3. Falling is left alone.
            rigidbody.linearVelocity = new Vector2(rigidbody.linearVelocity.x, rigidbody.linearVelocity.y * 0.5f);
        }
    }

    public void SetWantsToJumpDown(bool wantsToJumpDown)
    {
        this.wantsToJumpDown = wantsToJumpDown;
    }

    private RaycastHit2D CastDown(LayerMask layers)
    {
        Bounds bounds = ownCollider.bounds;
        // The ray starts 0.1 above the collider's bottom and runs 0.2, so it reaches 0.1 below the
        // feet.
        Vector2 origin = new Vector2(bounds.center.x, bounds.min.y + GROUND_CHECK_DISTANCE);
        // Casting in the object's own physics scene keeps other loaded scenes' colliders out of
        // the check.
        return gameObject.scene.GetPhysicsScene2D().Raycast(origin, Vector2.down, GROUND_CHECK_DISTANCE * 2, layers);
    }

    private IEnumerator DropThrough(Collider2D platform)
    {
        // Only the pair formed by this collider and that platform is ignored, and it is restored
        // after 0.5 seconds.
        Physics2D.IgnoreCollision(ownCollider, platform, true);
        yield return new WaitForSeconds(DROP_THROUGH_SECONDS);
        Physics2D.IgnoreCollision(ownCollider, platform, false);
    }
}
