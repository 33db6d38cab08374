using System;
using System.Collections.Generic;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Global network movement guard that tracks all players' movements on the server
/// to detect speed hacking, teleportation, or other movement exploits.
/// Should be placed on a manager object in the scene.
/// </summary>
public class NetworkMovementGuard : NetworkBehaviour
{
    /// <summary>
    /// Compared with the magnitude of the client-reported velocity, in units per second.
    /// </summary>
    [Header("Global Movement Limits")]
    [Tooltip("Maximum velocity magnitude allowed for any player")] [SerializeField]
    private float globalMaxVelocity = 20f;

    /// <summary>
    /// Compared with the change in speed magnitude divided by the time between the last two
    /// samples. For example, speed going from 2 to 8 over 0.1 s gives 60, which is above 50.
    /// </summary>
    [Tooltip("Maximum acceleration allowed between velocity checks")] [SerializeField]
    private float maxAcceleration = 50f;

    /// <summary>
    /// Used only by the cleanup pass every 30 s, so a record can stay up to about 35 s before it is
    /// removed.
    /// </summary>
    [Tooltip("Time window to track player positions for analysis")] [SerializeField]
    private float positionHistoryDuration = 5f;

    /// <summary>
    /// Enforced on every register call, which drops the oldest record.
    /// </summary>
    [Tooltip("Number of position samples to keep per player")] [SerializeField]
    private int maxPositionSamples = 20;

    [Header("Detection Settings")]
    [Tooltip("Threshold for triggering anti-gravity detection")] [SerializeField]
    private float antiGravityThreshold = 2f;

    /// <summary>
    /// When the last two samples are closer than this, every check is skipped for that update,
    /// including the speed check.
    /// </summary>
    [Tooltip("Ignore small movements below this threshold")] [SerializeField]
    private float minimumMovementThreshold = 0.05f;

    /// <summary>
    /// Bans are keyed by address and compared against server Time.time.
    /// </summary>
    [Tooltip("Time to wait before allowing a player to return after being kicked")] [SerializeField]
    private float temporaryBanDuration = 300f; // 5 minutes

    [Header("Debug")] [SerializeField] private bool enableLogging = true;
    [SerializeField] private bool visualizePositionHistory;

    // Track player movement history
    private Dictionary<int, List<PlayerPositionRecord>> playerPositionHistory =
        new Dictionary<int, List<PlayerPositionRecord>>();

    // Track temporarily banned players (address -> expiration time)
    private Dictionary<string, float> temporaryBans = new Dictionary<string, float>();

    // Player suspicion tracking (connection ID -> violation count)
    private Dictionary<int, int> cheatViolations = new Dictionary<int, int>();

    // Event for cheat detection
    public delegate void CheatDetectedHandler(int connectionId, string reason, CheatSeverity severity);

    /// <summary>
    /// Raised for every violation before any kick or correction, so subscribers see each one.
    /// </summary>
    public event CheatDetectedHandler OnCheatDetected;

    public enum CheatSeverity
    {
        Minor,
        Moderate,
        Severe
    }

    // Struct to track player position records
    private struct PlayerPositionRecord
    {
        public Vector3 position;
        public Vector2 velocity;
        public float timestamp;
        public bool isGrounded;

        public PlayerPositionRecord(Vector3 pos, Vector2 vel, float time, bool grounded)
        {
            position = pos;
            velocity = vel;
            timestamp = time;
            isGrounded = grounded;
        }
    }

    /// <summary>
    /// Without an active server at Awake the component disables itself.
    /// </summary>
    private void Awake()
    {
        if (!NetworkServer.active)
        {
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// The cleanup coroutine runs for as long as this object lives. The connect and disconnect
    /// handlers are removed again in OnStopServer so they don't pile up across server restarts.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        StartCoroutine(CleanupRoutine());

        // Register for player connect/disconnect events
        NetworkServer.OnConnectedEvent += OnPlayerConnected;
        NetworkServer.OnDisconnectedEvent += OnPlayerDisconnected;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        NetworkServer.OnConnectedEvent -= OnPlayerConnected;
        NetworkServer.OnDisconnectedEvent -= OnPlayerDisconnected;
    }

    /// <summary>
    /// The ban is checked by address before any tracking starts. An expired ban is removed here on
    /// reconnect instead of waiting for the cleanup pass.
    /// </summary>
    internal void OnPlayerConnected(NetworkConnectionToClient conn)
    {
        int connectionId = conn.connectionId;

        // Check if player is temporarily banned
        if (temporaryBans.TryGetValue(conn.address, out float banExpiration))
        {
            if (Time.time < banExpiration)
            {
                float remainingTime = banExpiration - Time.time;
                LogWarning(
                    $"Player {connectionId} attempted to connect while temporarily banned. Remaining ban time: {remainingTime:F0} seconds");
                conn.Disconnect();
                return;
            }

            // Ban expired, remove it
            temporaryBans.Remove(conn.address);
        }

        // Initialize tracking for this player
        playerPositionHistory[connectionId] = new List<PlayerPositionRecord>();
        // A fresh connection always starts with an empty history and a zero violation count.
        cheatViolations[connectionId] = 0;

        Log($"Started movement tracking for player {connectionId}");
    }

    /// <summary>
    /// Only per-connection data is dropped. A temporary ban by address outlives the connection.
    /// </summary>
    private void OnPlayerDisconnected(NetworkConnectionToClient conn)
    {
        int connectionId = conn.connectionId;

        // Clean up tracking data
        if (playerPositionHistory.ContainsKey(connectionId))
        {
            playerPositionHistory.Remove(connectionId);
        }

        if (cheatViolations.ContainsKey(connectionId))
        {
            cheatViolations.Remove(connectionId);
        }

        Log($"Stopped movement tracking for player {connectionId}");
    }

    /// <summary>
    /// Registers a new player position update from a client.
    /// </summary>
    public void RegisterPlayerPosition(int connectionId, Vector3 position, Vector2 velocity, bool isGrounded)
    {
        // History is created lazily if a position arrives for a connection that was never
        // registered.
        if (!playerPositionHistory.TryGetValue(connectionId, out var positionHistory))
        {
            positionHistory = new List<PlayerPositionRecord>();
            playerPositionHistory[connectionId] = positionHistory;
        }

        // Add new position record
        PlayerPositionRecord record = new PlayerPositionRecord(
            position,
            velocity,
            Time.time,
            isGrounded
        );

        positionHistory.Add(record);

        // Trim history if needed
        if (positionHistory.Count > maxPositionSamples)
        {
            // Only one record is removed because each call adds exactly one, so the count never
            // exceeds maxPositionSamples.
            positionHistory.RemoveAt(0);
        }

        // Analyze movement pattern for cheating
        AnalyzePlayerMovement(connectionId, positionHistory);
    }

    /// <summary>
    /// Only the last two samples are compared. Timestamps are the server's Time.time when the
    /// update was registered, so deltaTime is the interval between arrivals, not client time.
    /// </summary>
    private void AnalyzePlayerMovement(int connectionId, List<PlayerPositionRecord> history)
    {
        // The first sample after connecting, or after cleanup empties the list, produces no check.
        if (history.Count < 2) return;

        var current = history[history.Count - 1];
        var previous = history[history.Count - 2];

        // Calculate time delta
        float deltaTime = current.timestamp - previous.timestamp;
        // Two updates registered in the same frame share Time.time and give a delta of 0. This
        // return also keeps the divisions below away from near-zero deltas.
        if (deltaTime < 0.001f) return; // Too small time change

        // Calculate distance moved
        float distance = Vector3.Distance(current.position, previous.position);

        // Ignore tiny movements (reduces jitter false positives)
        if (distance < minimumMovementThreshold) return;

        // Calculate acceleration
        float velocityChange = (current.velocity.magnitude - previous.velocity.magnitude) / deltaTime;

        // Check for cheating

        // 1. Check for impossible speed
        if (current.velocity.magnitude > globalMaxVelocity)
        {
            // This checks the reported velocity, not the measured distance.
            HandleCheatDetection(connectionId,
                $"Speed hack detected: {current.velocity.magnitude:F2} > {globalMaxVelocity:F2}",
                CheatSeverity.Moderate);
        }

        // 2. Check for impossible acceleration
        if (Mathf.Abs(velocityChange) > maxAcceleration)
        {
            // Only magnitudes are compared, so a direction reversal at the same speed counts as
            // zero acceleration.
            HandleCheatDetection(connectionId,
                $"Impossible acceleration: {velocityChange:F2} > {maxAcceleration:F2}",
                CheatSeverity.Moderate);
        }

        // 3. Check for anti-gravity (changing vertical velocity while airborne)
        if (!current.isGrounded && !previous.isGrounded && deltaTime > 0.1f)
        {
            // Calculate expected vertical velocity based on gravity
            float expectedVerticalVelocity = previous.velocity.y - Physics2D.gravity.magnitude * deltaTime;
            // Example: previous y velocity 5, gravity 9.81, deltaTime 0.2 gives an expected value
            // of 3.04. Any actual value above 5.04 is flagged.
            float actualVerticalVelocity = current.velocity.y;

            // If vertical velocity is higher than expected (after accounting for gravity)
            if (actualVerticalVelocity > expectedVerticalVelocity + antiGravityThreshold)
            {
                HandleCheatDetection(connectionId,
                    $"Anti-gravity detected: {actualVerticalVelocity:F2} vs expected {expectedVerticalVelocity:F2}",
                    CheatSeverity.Moderate);
            }
        }

        // 4. Check for teleportation (excessive distance in short time)
        if (deltaTime > 0 && deltaTime < 1.0f) // Must be within 1 second to detect teleport
        {
            // Example: previous speed 4 and deltaTime 0.5 give a limit of 3. A 3.5 unit move is
            // flagged; a 1.8 unit move is not, because of the 2 unit floor.
            float maxPossibleDistance = previous.velocity.magnitude * deltaTime * 1.5f; // Allow some margin

            if (distance > maxPossibleDistance && distance > 2.0f) // Always allow 2 unit jumps for edge cases
            {
                HandleCheatDetection(connectionId,
                    $"Teleport detected: {distance:F2}m in {deltaTime:F2}s",
                    CheatSeverity.Severe);
            }
        }
    }

    /// <summary>
    /// One update can add up to four violations, one per failed check.
    /// </summary>
    private void HandleCheatDetection(int connectionId, string reason, CheatSeverity severity)
    {
        // Update violation count
        if (!cheatViolations.ContainsKey(connectionId))
        {
            cheatViolations[connectionId] = 0;
        }

        cheatViolations[connectionId]++;
        int violationCount = cheatViolations[connectionId];

        LogWarning(
            $"Player {connectionId} potential cheat: {reason} (Violation #{violationCount})");

        // Raise event for other systems to respond
        OnCheatDetected?.Invoke(connectionId, reason, severity);

        // Auto-action based on severity and repeated violations
        if (severity == CheatSeverity.Severe || violationCount >= 10)
        {
            // Kick player for severe cheating or excessive violations
            var connections = NetworkServer.connections.Values;
            // The ban is stored by address before Disconnect, so a reconnect from that address is
            // refused until it expires.
            foreach (var conn in connections)
            {
                if (conn != null && conn.connectionId == connectionId)
                {
                    // Apply temporary ban
                    temporaryBans[conn.address] = Time.time + temporaryBanDuration;
                    LogWarning($"Player {connectionId} kicked for cheating: {reason}");
                    conn.Disconnect();
                    break;
                }
            }
        }
        else if (severity == CheatSeverity.Moderate && violationCount >= 5)
        {
            // A Moderate detection from the fifth violation onward asks the player's
            // MovementValidator to correct the client position. A missing receiver method is not
            // an error under DontRequireReceiver.
            foreach (var player in FindObjectsOfType<PlayerMovement>())
            {
                if (player.connectionToClient != null && player.connectionToClient.connectionId == connectionId)
                {
                    var validator = player.GetComponent<MovementValidator>();
                    if (validator == null)
                    {
                        // The search stops at the matching player even when that player has no
                        // validator.
                        break;
                    }

                    validator.SendMessage("CorrectClientPosition", SendMessageOptions.DontRequireReceiver);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Runs every 30 s until the object is destroyed.
    /// </summary>
    private System.Collections.IEnumerator CleanupRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(30f);

            float cutoffTime = Time.time - positionHistoryDuration;

            // Cleanup old position history records
            foreach (var kvp in playerPositionHistory)
            {
                // This can leave a list empty, after which analysis waits for two new samples.
                kvp.Value.RemoveAll(record => record.timestamp < cutoffTime);
            }

            // Cleanup expired temporary bans
            var expiredBans = new List<string>();
            // Keys are collected first because removing from a dictionary while enumerating it
            // throws.
            foreach (var kvp in temporaryBans)
            {
                if (Time.time > kvp.Value)
                {
                    expiredBans.Add(kvp.Key);
                }
            }

            foreach (string address in expiredBans)
            {
                temporaryBans.Remove(address);
                Log($"Temporary ban for player {address} has expired");
            }
        }
    }

    // Debug visualization
    void OnDrawGizmos()
    {
        // Drawn only in play mode with the flag set.
        if (!visualizePositionHistory || !Application.isPlaying) return;

        foreach (var kvp in playerPositionHistory)
        {
            var history = kvp.Value;
            if (history.Count < 2) continue;

            int connectionId = kvp.Key;
            // The colour comes from Perlin noise of the connection id, so each connection keeps
            // the same colour every frame.
            Gizmos.color = new Color(
                Mathf.PerlinNoise(connectionId * 0.1f, 0),
                Mathf.PerlinNoise(connectionId * 0.1f, 1),
                Mathf.PerlinNoise(connectionId * 0.1f, 2),
                0.8f
            );

            for (int i = 1; i < history.Count; i++)
            {
                Gizmos.DrawLine(
                    history[i - 1].position,
                    history[i].position
                );

                // Draw position point
                Gizmos.DrawSphere(history[i].position, 0.1f);
            }
        }
    }

    /// <summary>
    /// Both log helpers are gated by enableLogging, including the kick warnings.
    /// </summary>
    private void Log(string message)
    {
        if (enableLogging)
            Debug.Log($"[NetworkMovementGuard] {message}");
    }

    private void LogWarning(string message)
    {
        if (enableLogging)
            Debug.LogWarning($"[NetworkMovementGuard] {message}");
    }
}
