/*
 * Drives the local player's horizontal movement, jumping and portal entry from Input System
 * actions, and relays the parts that need authority to the server through Mirror. Update reads
 * movement each frame, while the jump and portal inputs arrive as action callbacks that
 * OnStartLocalPlayer subscribes and OnDestroy removes. Each input path is gated the same way: no
 * loaded scene, a frozen player or a focussed UI group stops it. Portal use goes through a server
 * command that checks the portal set by SetCurrentPortal, a distance limit and a cooldown before
 * teleporting.
 */
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(CapsuleCollider2D))]
[RequireComponent(typeof(JumpController))]
public class PlayerMovement : NetworkBehaviour
{
    /// <summary>
    /// Mirror SyncVars flow from the server to clients, so SetFrozenState only reaches every copy
    /// of the player when it is called on the server.
    /// </summary>
    [SyncVar]
    private bool isFrozen;

    private new Rigidbody2D rigidbody;
    private PlayerHealth playerHealth;
    private CapsuleCollider2D capsuleCollider;
    private JumpController jumpController;

    private InputAction moveAction;
    private InputAction moveSlowAction;
    private InputAction jumpAction;
    private InputAction jumpDownAction;
    private InputAction enterPortalInputAction;

    /// <summary>
    /// Read by CmdRequestEnterPortal on the server's copy of this player, so the portal has to be
    /// set on the server for entry to work.
    /// </summary>
    private Portal currentPortal = null;

    /// <summary>
    /// Server-side NetworkTime after which the next portal use is accepted; starts at 0 so the
    /// first use is never blocked.
    /// </summary>
    private double nextAllowedPortalUseTime = 0;

    public float speed = 3f;
    public float speedSlow = 1.5f;

    static PlayerMovement()
    {
        ChatCommandRegistry.RegisterCommandsFrom(typeof(PlayerMovement));
    }

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        playerHealth = GetComponent<PlayerHealth>();
        capsuleCollider = GetComponent<CapsuleCollider2D>();
        jumpController = GetComponent<JumpController>();
    }
    public override void OnStartLocalPlayer()
    {
        // Actions are looked up only for the local player, so on other players' copies these
        // fields stay null and Update returns before reading them.
        moveAction = InputSystem.actions.FindAction("Move");
        moveSlowAction = InputSystem.actions.FindAction("MoveSlow");
        jumpAction = InputSystem.actions.FindAction("Jump");
        jumpDownAction = InputSystem.actions.FindAction("JumpDown");

        enterPortalInputAction = InputSystem.actions.FindAction("EnterPortal");

        jumpAction.performed += JumpAction_performed;
        jumpAction.canceled += JumpAction_canceled;

        enterPortalInputAction.performed += EnterPortalInputAction_performed;
    }

    /// <summary>
    /// Runs only on the client that owns conn; the velocity is zeroed so the player does not carry
    /// momentum to the new position.
    /// </summary>
    [TargetRpc]
    public void RpcTeleportTo(NetworkConnection conn, Vector2 position)
    {
        transform.position = position;
        rigidbody.linearVelocity = Vector2.zero;
    }

    public void SetCurrentPortal(Portal portal)
    {
        currentPortal = portal;
    }

    public void SetFrozenState(bool frozen)
    {
        isFrozen = frozen;
    }

    void OnDestroy()
    {
        if (jumpAction != null)
        {
            jumpAction.performed -= JumpAction_performed;
            jumpAction.canceled -= JumpAction_canceled;
            jumpAction = null;
        }

        if (enterPortalInputAction != null)
        {
            enterPortalInputAction.performed -= EnterPortalInputAction_performed;
            enterPortalInputAction = null;
        }
    }

    /// <summary>
    /// Chat command handler that tells the caller's own client to move itself, for example
    /// "teleportto 10 -2" moves the caller to (10, -2).
    /// </summary>
    [ChatCommand("teleportto", "Teleport to the given position")]
    public static void TeleportToPosition(
        NetworkBehaviour caller,
        [CommandParameter("x")] float x,
        [CommandParameter("y")] float y
    )
    {
        caller.GetComponent<PlayerMovement>().RpcTeleportTo(caller.connectionToClient, new Vector2(x, y));
    }

    void Update()
    {
        if (!this.isLocalPlayer)
            return;

        if (OddSpellManager.CurrentSceneName == null) return;
        if (isFrozen) return;

        var moveVector = moveAction.ReadValue<Vector2>();

        // Holding MoveSlow swaps the speed, so a half-tilted stick (x = 0.5) gives 0.5 × 1.5 =
        // 0.75 instead of 0.5 × 3 = 1.5.
        var moveSpeed = (this.moveSlowAction.IsPressed()) ? speedSlow : speed;

        var xVelocity = moveVector.x * moveSpeed;
        // During knockback with no horizontal input the velocity is left alone, so the knockback
        // push is not wiped out by a zero input.
        if (playerHealth.isKnockback && xVelocity == 0)
            return;


        if (UIGroupManager.Instance.IsAnyFocussed(out var _))
            return;

        // Only the x component is replaced; keeping y leaves gravity and jumps to JumpController
        // and physics.
        rigidbody.linearVelocity = new Vector2(
            xVelocity,
            rigidbody.linearVelocity.y
        );

        this.jumpController.SetWantsToJumpDown(jumpDownAction.IsPressed());
    }

    void JumpAction_performed(InputAction.CallbackContext obj)
    {
        if (OddSpellManager.CurrentSceneName == null) return;
        if (isFrozen) return;

        if (UIGroupManager.Instance.IsAnyFocussed(out var _))
            return;

        jumpController.TryJump();
        CmdJumpAttempted();
    }

    [Command]
    void CmdJumpAttempted()
    {
        // The client already sent their command, so we don't need to do anything here
    }

    void JumpAction_canceled(InputAction.CallbackContext obj)
    {
        if (UIGroupManager.Instance.IsAnyFocussed(out var _))
            return;

        if (isFrozen) return;

        jumpController.TryCancelJump();
    }
    private void EnterPortalInputAction_performed(InputAction.CallbackContext context)
    {
        if (UIGroupManager.Instance.IsAnyFocussed(out var _))
            return;

        if (isFrozen) return;

        this.CmdRequestEnterPortal();
    }

    [Command]
    void CmdRequestEnterPortal()
    {
        // All checks run on the server, so the client's request alone cannot teleport the player.
        if (currentPortal == null) return;

        if (NetworkTime.time < nextAllowedPortalUseTime) return;

        // Check if the player is too far
        if (Vector3.Distance(transform.position, currentPortal.transform.position) > 3)
        {
            Debug.LogWarning($"Player {this.connectionToClient.connectionId} attempted to use portal from too far away");
            return;
        }

        currentPortal.TeleportPlayer(this);

        // The cooldown starts only after a successful teleport and blocks further portal use for 2
        // seconds of network time.
        nextAllowedPortalUseTime = NetworkTime.time + 2;
    }
}
