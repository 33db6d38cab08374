using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Server-side check of a player's physics state against speed limits taken from PlayerMovement and
/// JumpController. On clients it also smooths non-local copies toward the synced position.
/// </summary>
[RequireComponent(typeof(PlayerMovement))]
[RequireComponent(typeof(Rigidbody2D))]
public class MovementValidator : NetworkBehaviour
{
    [Header("Movement Validation")]
    [Tooltip("Maximum allowed distance between client and server positions before correction")]
    [SerializeField]
    private float maxPositionDifference = 2.0f;

    [Tooltip("Speed at which to correct client position")]
    [SerializeField]
    private float correctionSpeed = 10f;

    [Tooltip("Time in seconds between server validation checks")]
    [SerializeField]
    private float validationInterval = 0.2f;

    [Tooltip("Number of suspicious movements before taking action")]
    [SerializeField]
    private int suspiciousMovementThreshold = 5;

    [Tooltip("Time window to count suspicious movements")]
    [SerializeField]
    private float suspiciousTimeWindow = 5f;

    // References
    private PlayerMovement playerMovement;
    private Rigidbody2D rb;
    private JumpController jumpController;

    // Server state
    private Vector3 lastValidPosition;
    private Vector2 lastValidVelocity;
    private float lastValidationTime;
    private List<float> suspiciousTimestamps = new List<float>();

    [SyncVar(hook = nameof(OnServerPositionChanged))]
    private Vector3 serverPosition;

    // Limits based on game physics
    private float maxAllowedHorizontalSpeed;
    private float maxAllowedUpwardSpeed;
    private float maxAllowedFallingSpeed;

    // Client prediction
    private Vector3 targetPosition;
    private Vector2 targetVelocity;
    private bool needsCorrection;

    public delegate void PositionValidatedHandler(Vector3 position, Vector2 velocity, bool isGrounded);
    public event PositionValidatedHandler OnPositionValidated;

    private void Awake()
    {
        playerMovement = GetComponent<PlayerMovement>();
        rb = GetComponent<Rigidbody2D>();
        jumpController = GetComponent<JumpController>();

        // Calculate max allowed speeds based on game physics
        maxAllowedHorizontalSpeed = playerMovement.speed;
        // Limits are read once in Awake, so later changes to speed or jumpForce are not picked up.
        maxAllowedUpwardSpeed = jumpController.jumpForce;
        // With gravity y of -9.81 the falling limit is 9.81, and falls faster than 10.79 (with the
        // 10% buffer) are flagged.
        maxAllowedFallingSpeed = Mathf.Abs(Physics2D.gravity.y); // Assuming terminal velocity is ~gravity

        // The lambda finds the guard and reads the connection id each time it fires, not here in
        // Awake.
        OnPositionValidated += (position, velocity, isGrounded) => FindObjectOfType<NetworkMovementGuard>().RegisterPlayerPosition(connectionToClient.connectionId, position, velocity, isGrounded);
    }

    // Server start
    public override void OnStartServer()
    {
        base.OnStartServer();
        lastValidPosition = transform.position;
        lastValidVelocity = rb.linearVelocity;
        FindObjectOfType<NetworkMovementGuard>().OnPlayerConnected(connectionToClient);

        // Stopping first keeps a single validation loop if OnEnable already started one.
        StopAllCoroutines();
        StartCoroutine(ServerValidationRoutine());
    }

    // Active again (after a death): the server's validation loop runs again
    private void OnEnable()
    {
        if (isServer)
        {
            // Deactivating the object stops its coroutines, so the loop has to be started again
            // here.
            StartCoroutine(ServerValidationRoutine());
        }
    }

    // Client start
    public override void OnStartClient()
    {
        base.OnStartClient();
        targetPosition = transform.position;
    }

    private void Update()
    {
        // Skip if this is the host (server is authoritative)
        if (isServer && isClient) return;

        // Handle client correction
        if (isClient && needsCorrection && !isLocalPlayer)
        {
            // This approaches the target exponentially. At 60 fps with correctionSpeed 10, each
            // frame closes about a sixth of the remaining gap, so it never lands exactly and
            // relies on the 0.05 cutoff below.
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * correctionSpeed);

            if (rb != null)
            {
                rb.linearVelocity = Vector2.Lerp(rb.linearVelocity, targetVelocity, Time.deltaTime * correctionSpeed);
            }

            // Once close enough, stop corrections
            if (Vector3.Distance(transform.position, targetPosition) < 0.05f)
            {
                needsCorrection = false;
            }
        }

    }

    private void OnServerPositionChanged(Vector3 oldPos, Vector3 newPos)
    {
        // Skip for local player - they are authoritative for position
        if (isLocalPlayer) return;

        // Update correction target for non-local players
        if (isClient)
        {
            targetPosition = newPos;
            // Only the position target comes from the server; the velocity target is this body's
            // own velocity when the hook fires.
            targetVelocity = rb.linearVelocity;
            needsCorrection = true;
        }
    }

    // SERVER VALIDATION CODE

    [Server]
    private IEnumerator ServerValidationRoutine()
    {
        while (true)
        {
            // At the default 0.2 s this runs about five times a second.
            yield return new WaitForSeconds(validationInterval);
            ValidateMovement();
        }
    }

    [Server]
    private void ValidateMovement()
    {
        if (!authority) return;

        // On the first pass lastValidationTime is 0, so timeDelta spans the whole time since start
        // and the distance check is loose.
        float timeDelta = Time.time - lastValidationTime;
        lastValidationTime = Time.time;

        Vector3 currentPosition = transform.position;
        Vector2 currentVelocity = rb.linearVelocity;
        bool isGrounded = jumpController.IsGrounded;

        // Broadcast validated state
        OnPositionValidated?.Invoke(currentPosition, currentVelocity, isGrounded);

        // ----- Process movement validation -----

        // Check horizontal movement
        float horizontalSpeed = Mathf.Abs(currentVelocity.x);

        // For a speed limit of 5, anything above 5.5 is flagged.
        if (horizontalSpeed > maxAllowedHorizontalSpeed * 1.1f) // 10% buffer
        {
            HandleSuspiciousMovement($"Horizontal speed hack detected: {horizontalSpeed:F2} > {maxAllowedHorizontalSpeed:F2}");
        }

        // Check vertical movement
        float verticalSpeed = currentVelocity.y;

        // Check upward movement
        if (verticalSpeed > 0)
        {
            // Allow for jump velocity
            if (verticalSpeed > maxAllowedUpwardSpeed * 1.1f) // 10% buffer
            {
                HandleSuspiciousMovement($"Upward speed hack detected: {verticalSpeed:F2} > {maxAllowedUpwardSpeed:F2}");
            }
        }
        else // Downward movement
        {
            if (Mathf.Abs(verticalSpeed) > maxAllowedFallingSpeed * 1.1f) // 10% buffer
            {
                HandleSuspiciousMovement($"Falling speed hack detected: {Mathf.Abs(verticalSpeed):F2} > {maxAllowedFallingSpeed:F2}");
            }
        }

        // Check for position jumps (teleporting)
        // Calculate maximum possible distance traveled in time delta
        // Consider jumps and falls which can have higher speeds than horizontal movement
        float maxPossibleHorizontalDistance = maxAllowedHorizontalSpeed * timeDelta;
        // The vertical allowance follows the sign of the previous check's velocity, so a jump that
        // starts between checks is measured against the falling limit.
        float maxPossibleVerticalDistance = lastValidVelocity.y > 0
            ? maxAllowedUpwardSpeed * timeDelta
            : maxAllowedFallingSpeed * timeDelta;

        // Calculate the diagonal maximum distance using Pythagorean theorem
        float maxPossibleDistance = Mathf.Sqrt(
            maxPossibleHorizontalDistance * maxPossibleHorizontalDistance +
            maxPossibleVerticalDistance * maxPossibleVerticalDistance
        ) + 0.1f; // Small buffer for floating point errors

        // Example: horizontal 5, upward 10 and a 0.2 s gap give sqrt(1² + 2²) + 0.1 ≈ 2.34 m
        // allowed.
        float actualDistance = Vector3.Distance(lastValidPosition, currentPosition);

        if (actualDistance > maxPossibleDistance)
        {
            HandleSuspiciousMovement($"Position jump detected: {actualDistance:F2}m vs max {maxPossibleDistance:F2}m");
        }

        // Check for impossible directional changes
        // Occurs when moving up without jumping
        if (currentVelocity.y > 0 && !isGrounded && lastValidVelocity.y <= 0 && !jumpController.HasJumpedVeryRecently)
        {
            HandleSuspiciousMovement("Impossible upward movement without jumping");
        }

        // Update last valid state
        lastValidPosition = transform.position;
        // This is read after any correction above. A flagged pass therefore keeps the previous
        // position as the baseline and takes the clamped velocity as the new one.
        lastValidVelocity = rb.linearVelocity;

        // Assigning the SyncVar sends the position to clients, where the hook starts smoothing.
        serverPosition = transform.position;
    }

    [Server]
    private void HandleSuspiciousMovement(string reason)
    {
        // A single pass can record up to four events, so two bad passes can reach the default
        // threshold of five.
        Debug.LogWarning($"Player {connectionToClient.connectionId} suspicious movement: {reason}");

        // Record this suspicious event
        suspiciousTimestamps.Add(Time.time);

        // Clean up old timestamps outside our window
        suspiciousTimestamps.RemoveAll(t => t < Time.time - suspiciousTimeWindow);

        // Check if we've hit our threshold
        if (suspiciousTimestamps.Count >= suspiciousMovementThreshold)
        {
            // Take action against suspected cheater
            TakeActionAgainstCheating(reason);
        }

        // Always correct their position with the server-authoritative version
        CorrectClientPosition();
    }

    /// <summary>
    /// Clearing the timestamps restarts the count, so the next action needs a full threshold of new
    /// events inside the window.
    /// </summary>
    [Server]
    private void TakeActionAgainstCheating(string reason)
    {
        // Log the cheat attempt
        suspiciousTimestamps.Clear();
        Debug.LogWarning($"Player {connectionToClient.connectionId} suspicious movement: {reason}");

        // Force correct position and velocity
        CorrectClientPosition();

        // Show warning message to player
        ShowWarningToPlayer("You are moving too fast! Resetting position.");
    }

    [Server]
    private void ShowWarningToPlayer(string message)
    {
        // Send a system message to the player
        GetComponent<ChatMessaging>().SendSystemError(message);
    }

    /// <summary>
    /// Resets to the last accepted position and clamps velocity to the same limits the checks use,
    /// but without the 10% buffer.
    /// </summary>
    [Server]
    private void CorrectClientPosition()
    {
        // Force correct the position
        rb.position = lastValidPosition;
        transform.position = lastValidPosition;

        // Project velocity into valid ranges
        Vector2 correctedVelocity = new();

        // Clamp horizontal velocity
        if (Mathf.Abs(rb.linearVelocity.x) > maxAllowedHorizontalSpeed)
        {
            // The sign keeps the direction: -8 with a limit of 5 becomes -5.
            correctedVelocity.x = Mathf.Sign(rb.linearVelocity.x) * maxAllowedHorizontalSpeed;
        }
        else
        {
            correctedVelocity.x = rb.linearVelocity.x;
        }

        // Clamp vertical velocity
        if (rb.linearVelocity.y > maxAllowedUpwardSpeed)
        {
            correctedVelocity.y = maxAllowedUpwardSpeed;
        }
        else if (rb.linearVelocity.y < -maxAllowedFallingSpeed)
        {
            correctedVelocity.y = -maxAllowedFallingSpeed;
        }
        else
        {
            correctedVelocity.y = rb.linearVelocity.y;
        }

        // Apply corrections
        rb.linearVelocity = correctedVelocity;

        // Update synchronized position for clients
        serverPosition = lastValidPosition;

        // Notify clients of correction
        TargetForcePosition(connectionToClient, lastValidPosition, correctedVelocity);
    }

    /// <summary>
    /// Mirror delivers this only to the owning client; other clients follow the SyncVar instead.
    /// </summary>
    [TargetRpc]
    private void TargetForcePosition(NetworkConnectionToClient target, Vector3 position, Vector2 correctedVelocity)
    {
        // If this is the local player receiving correction
        if (isLocalPlayer)
        {
            // For local player, apply correction immediately
            transform.position = position;

            if (rb != null)
            {
                rb.position = position;
                rb.linearVelocity = correctedVelocity;
            }

            Debug.Log($"Position corrected by server. New velocity: {correctedVelocity}");
        }
    }
}
