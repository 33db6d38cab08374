/*
 * Runs a server-side plant that closes when the NPCMotionDetector on the same object reports a
 * player walking fast or jumping close. It rewards players who leave its zone while it is open.
 * The state cycles from Open to Closing for ClosingTime, then Closed for ClosedTime, then Open
 * again, driven by a timer in Update on the server only. The state is a SyncVar, so its hook swaps
 * the sprite on clients, and OnStartClient applies the starting sprite. Points are kept in the
 * player's flag system under the quest1 keys.
 */
using Mirror;
using UnityEngine;

public enum WatchplantState
{
    Open,
    Closing,
    Closed
}

public class Watchplant : NetworkBehaviour
{
    public SpriteRenderer SpriteRenderer;
    public Sprite SpriteOpen;
    public Sprite SpriteClosing;
    public Sprite SpriteClosed;

    public float ClosingTime = 0.5f;
    public float ClosedTime = 4f;

    [SyncVar(hook = nameof(OnCurrentStateChanged))]
    public WatchplantState currentState;

    float timer;


    public override void OnStartServer()
    {
        base.OnStartServer();

        // The plant starts open. Detections that arrive while it is Closing or Closed change
        // nothing until the timer reopens it.
        currentState = WatchplantState.Open;

        // Subscribe to the NPCMotionDetector's events
        NPCMotionDetector detector = GetComponent<NPCMotionDetector>();
        detector.onFastWalkDetected.AddListener(OnPlayerMovementDetected);  // When a player runs too fast
        detector.onJumpNearDetected.AddListener(OnPlayerMovementDetected);  // When a player jumps too close
        detector.onDetectionZoneExit.AddListener(OnPlayerDetectionZoneExit);  // When a player leaves the detection zone
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        UpdateSpriteRenderer(currentState);
    }

    [Server]
    public void OnPlayerMovementDetected(PlayerMovement player)
    {
        if (!isServer) return;

        // Players who have completed the quest still close the plant; they just lose nothing.
        if (currentState == WatchplantState.Open)
        {
            // Check if player already completed the quest
            PlayerFlagSystem flagSystem = player.GetComponent<PlayerFlagSystem>();
            bool questCompleted = flagSystem.GetFlag("quest1.completed", false);
            if (!questCompleted)
            {
                // Check whether player already got points
                if (flagSystem.TryGetFlag("quest1.watchplants_passed", out int passed))
                {
                    // if player got removed points anyways, display damage effect
                    flagSystem.SetFlag("quest1.watchplants_passed", 0);
                    // A player who already has the passed flag loses the whole count, which is
                    // reset to 0, and sees a friendlyDamage number of 0 on their own client.
                    player.GetComponent<NumberSpawner>().SpawnNumber(player.netIdentity.connectionToClient, "friendlyDamage", 0, transform.position);
                }
            }

            // Detected player close → close watchplant and don't award points
            currentState = WatchplantState.Closing;
            timer = ClosingTime;
        }
    }

    void OnCurrentStateChanged(WatchplantState oldState, WatchplantState newState)
    {
        UpdateSpriteRenderer(newState);
    }

    void UpdateSpriteRenderer(WatchplantState state)
    {
        switch (state)
        {
            case WatchplantState.Open:
                SpriteRenderer.sprite = SpriteOpen;
                break;
            case WatchplantState.Closing:
                SpriteRenderer.sprite = SpriteClosing;
                break;
            case WatchplantState.Closed:
                SpriteRenderer.sprite = SpriteClosed;
                break;
        }
    }

    [Server]
    public void OnPlayerDetectionZoneExit(PlayerMovement player)
    {
        if (currentState != WatchplantState.Open) return;

        PlayerFlagSystem flagSystem = player.GetComponent<PlayerFlagSystem>();
        bool questCompleted = flagSystem.GetFlag("quest1.completed", false);

        if (questCompleted) return;

        // Points go only to players whose passed flag already exists. For example, a stored 2
        // becomes 3 and a heal number of 3 is shown.
        if (!flagSystem.TryGetFlag("quest1.watchplants_passed", out int passed)) return;

        // Watchplant passed without detecting player → award points
        flagSystem.SetFlag("quest1.watchplants_passed", passed + 1);

        player.GetComponent<NumberSpawner>().SpawnNumber(player.netIdentity.connectionToClient, "heal", passed + 1, transform.position);
    }

    void Update()
    {
        if (!isServer) return;

        // The timer runs down in every state, but only Closing and Closed read it. With the
        // defaults, the plant reopens 0.5 + 4 = 4.5 seconds after a detection.
        timer -= Time.deltaTime;
        switch (currentState)
        {
            case WatchplantState.Closing:
                if (timer <= 0)
                {
                    currentState = WatchplantState.Closed;
                    timer = ClosedTime;
                }
                break;
            case WatchplantState.Closed:
                if (timer <= 0)
                {
                    currentState = WatchplantState.Open;
                }
                break;
        }
    }
}
