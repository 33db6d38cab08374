/*
 * Drives a networked monster: the server builds a state machine from the monster's data asset,
 * whose states chase or flee the current target and whose transitions compare target distance
 * against detectionRange. Each server Update ticks that machine, rescans observers for the nearest
 * reachable player every scanInterval seconds, and cancels jumps once grounded. Movement sets
 * horizontal velocity with a hysteretic direction, reverses after being stuck, and jumps toward
 * targets above or below. Damage records the last attacker; death destroys the object and, if an
 * attacker exists, raises the static kill event for it. monsterData and monsterName sync to
 * clients, whose hooks apply the sprite and name text.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityHFSM;

[RequireComponent(typeof(JumpController))]
public class MonsterController : NetworkBehaviour
{
    /// <summary>
    /// Counted in consecutive MoveTowardsPlayer calls that moved under 0.0001 units; reaching 500
    /// flips the speed for one call.
    /// </summary>
    private const int MAX_STUCK_COUNT = 500;
    private const float START_JUMP_TOWARDS_DISTANCE = 4f; // Only try to jump towards a player if they are within this range
    /// <summary>
    /// Static, so one subscriber hears kills from every monster, receiving the monster id and the
    /// rewarded player.
    /// </summary>
    public static event MonsterKilledDelegate OnMonsterKilled;
    public delegate void MonsterKilledDelegate(string monsterType, NetworkIdentity killer);
    public static void ReportMonsterKilled(string monsterType, NetworkIdentity killer)
    {
        OnMonsterKilled?.Invoke(monsterType, killer);
    }

    /// <summary>
    /// Assigned on the server in OnStartServer; the hook writes it into the child TextMeshPro.
    /// </summary>
    [SyncVar(hook = nameof(OnNameChanged))]
    public string monsterName;

    /// <summary>
    /// Sent over the network as its id; the hook reruns InitMonsterData so the receiving side also
    /// gets max health and sprite.
    /// </summary>
    [SyncVar(hook = nameof(OnMonsterDataChanged))]
    public MonsterData monsterData;

    private Rigidbody2D rigidbody;
    private JumpController jumpController;
    private TargetHealth targetHealth;
    private TextMeshPro nameTextMesh;

    public float detectionRange = 8f;
    /// <summary>
    /// Seconds between calls to ScanForPlayers.
    /// </summary>
    private float scanInterval = 1;

    private StateMachine fsm;
    private Transform currentTarget;

    private Vector3 lastPosition;
    private int countStuckAtSamePosition;
    private float scanTimer = 0f;
    public NetworkIdentity killRewardPlayer;

    // hysteretic horizontal direction bookkeeping
    private float lastDirectionChangePosition;
    /// <summary>
    /// 0 before the first move, then 1 or -1; while 0 no direction change is held back.
    /// </summary>
    private int currentDirection;
    /// <summary>
    /// Minimum horizontal travel since the last turn before another turn is allowed.
    /// </summary>
    private const float MIN_DIRECTION_CHANGE_DISTANCE = 2f; // world units

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        nameTextMesh = GetComponentInChildren<TextMeshPro>();
        targetHealth = GetComponent<TargetHealth>();
        jumpController = GetComponent<JumpController>();

        // setup the jumping to be more "jumping" like for the monster
        jumpController.JumpVariation = -3;

        // track death
        targetHealth.OnDeath.AddListener(OnDeath);
        targetHealth.OnTakeDamage.AddListener(OnTakeDamage);
    }

    /// <summary>
    /// Overwritten on every hit, so the reward goes to whoever hit last before death.
    /// </summary>
    private void OnTakeDamage(NetworkIdentity attacker, float damageAmount)
    {
        killRewardPlayer = attacker;
    }

    private void OnDeath()
    {
        // remove the monster from the scene
        Destroy(gameObject);

        // Unity's Destroy takes effect after the current frame, so monsterData and
        // killRewardPlayer are still readable here.
        if (!killRewardPlayer)
        {
            Debug.LogError("MonsterController: No player to reward for the kill.");
            return;
        }

        ReportMonsterKilled(monsterData.monsterId, killRewardPlayer);
    }

    /// <summary>
    /// Called on the server by the spawner before network spawn and on clients through the SyncVar
    /// hook. Health is set before the sprite checks, so a missing Sprite child or renderer only
    /// logs and skips the visuals.
    /// </summary>
    internal void InitMonsterData(MonsterData monsterType)
    {
        monsterData = monsterType;
        targetHealth.maxHealth = monsterData.maxHealth;

        // Apply visuals
        Transform spriteTransform = transform.Find("Sprite");

        // make sure the Sprite object is there
        if (spriteTransform == null)
        {
            Debug.LogError("MonsterController: No Sprite GameObject found in the monster prefab.");
            return;
        }

        // make sure the SpriteRenderer component is there
        SpriteRenderer spriteRenderer = spriteTransform.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("MonsterController: No SpriteRenderer found on the monster prefab.");
            return;
        }

        spriteRenderer.sprite = monsterData.monsterSprite;
    }

    private void OnNameChanged(string oldName, string newName)
    {
        nameTextMesh.text = newName;
    }

    private void OnMonsterDataChanged(MonsterData oldMonsterData, MonsterData newMonsterData)
    {
        InitMonsterData(newMonsterData);
    }

    /// <summary>
    /// Needs monsterData already assigned; the spawner does so before NetworkServer.Spawn.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        monsterName = monsterData.monsterName;

        // Create the state machine
        fsm = new StateMachine();

        // Create states
        foreach (var state in monsterData.stateConfig.states)
        {
            switch (state.action)
            {
                case MonsterActionType.MoveTowardsPlayer:
                    // Each state's logic runs once per fsm.OnLogic call, which happens in Update.
                    fsm.AddState(state.stateName, onLogic: (s) => MoveTowardsPlayer(monsterData.moveSpeed));
                    break;
                case MonsterActionType.FleeFromPlayer:
                    // Negated speed flips the velocity sign, so the same steering code moves away
                    // from the target.
                    fsm.AddState(state.stateName, onLogic: (s) => MoveTowardsPlayer(-monsterData.moveSpeed));
                    break;
                default:
                    // Other actions get an empty state; nothing here sets velocity while in it.
                    fsm.AddState(state.stateName);
                    break;
            }
        }

        // Create transitions
        foreach (var trans in monsterData.stateConfig.transitions)
        {
            // Each condition is captured per transition and rechecked whenever the machine runs
            // its logic.
            fsm.AddTransition(trans.fromState, trans.toState, t => EvaluateCondition(trans.condition));
        }

        // startState must name one of the states added above.
        fsm.SetStartState(monsterData.stateConfig.startState);
        fsm.Init();

        // initialize directional hysteresis state
        lastDirectionChangePosition = transform.position.x;
    }

    /// <summary>
    /// fsm.OnLogic runs before lastPosition is overwritten, so the stuck check in MoveTowardsPlayer
    /// compares against the previous frame's position.
    /// </summary>
    private void Update()
    {
        // Update server-side state machines
        if (!isServer) return;

        fsm.OnLogic();

        scanTimer += Time.deltaTime;

        // Resetting to zero drops leftover time, so scans drift slightly later than exactly once
        // per interval.
        if (scanTimer >= scanInterval)
        {
            ScanForPlayers();
            scanTimer = 0;
        }

        // did we not move?
        lastPosition = transform.position;

        // stop jump?
        if (jumpController.IsGrounded)
        {
            if (jumpController.IsJumping)
            {
                jumpController.TryCancelJump();
            }
        }
    }

    /// <summary>
    /// Keeps the current target while it stays in range; otherwise picks the nearest observer
    /// within detectionRange. Example with range 8: players at 3 and 6 units pick the one at 3; a
    /// single player at 9 leaves no target.
    /// </summary>
    private void ScanForPlayers()
    {
        if (currentTarget != null)
        {
            // A non-jumper drops a target more than 2 units above or below and waits for the next
            // scan before choosing another.
            if (!monsterData.canJump && Mathf.Abs(currentTarget.position.y - transform.position.y) > 2)
            {
                currentTarget = null;
                return;
            }

            if (DistanceToTarget > detectionRange)
            {
                currentTarget = null;
            }
            else
            {
                return;
            }
        }

        Transform nearestPlayer = null;
        float nearestDistance = float.PositiveInfinity;

        // Observers are the connections that currently see this monster; connections without a
        // player object are skipped.
        foreach (var player in netIdentity.observers.Values)
        {
            if (player.identity == null)
            {
                continue;
            }

            Transform playerTransform = player.identity.transform;

            if (!monsterData.canJump)
            {
                if (Mathf.Abs(playerTransform.position.y - transform.position.y) > 2)
                {
                    // skip this player; it is too high for a non-jumping monster.
                    continue;
                }
            }

            float distance = Vector3.Distance(transform.position, playerTransform.position);
            if (distance <= detectionRange && distance < nearestDistance)
            {
                nearestPlayer = playerTransform;
                nearestDistance = distance;
            }
        }

        currentTarget = nearestPlayer;
    }

    /// <summary>
    /// Returns early without a target or during knockback, leaving the current velocity untouched.
    /// </summary>
    [Server]
    private void MoveTowardsPlayer(float speed)
    {
        if (currentTarget == null)
        {
            return;
        }

        // prevent control while knocked back
        if (targetHealth?.isKnockback == true)
        {
            return;
        }

        Vector2 myPos = transform.position;
        Vector2 targetPos = currentTarget.position;

        // detect if we're stuck, flip direction if so
        bool needsToReverseDirection = false;
        // Only counts frames with essentially no movement; any real movement resets the counter.
        if (Vector2.Distance(myPos, lastPosition) < 0.0001f)
        {
            countStuckAtSamePosition++;
            if (countStuckAtSamePosition >= MAX_STUCK_COUNT)
            {
                // Reverses only for this call; the counter restarts for the next stuck period.
                speed = -speed;
                needsToReverseDirection = true;
                countStuckAtSamePosition = 0;
            }
        }
        else
        {
            countStuckAtSamePosition = 0;
        }

        // figure out desired direction from target
        int desiredDirection = Mathf.Sign(targetPos.x - myPos.x) > 0 ? 1 : -1;

        // hysteretic direction change
        bool hasDesiredDirectionChange = currentDirection != 0 && desiredDirection != currentDirection;
        // Mathf.Sign returns 1 for zero, so a target at the same x counts as rightward. Example:
        // turned right at x=10; at x=11 the target is left, |11-10|=1<2, so it keeps going right;
        // at x=12.5 the gap is 2.5, so it turns left and records 12.5.
        var isTooCloseToLastDirectionChange = false;
        if (hasDesiredDirectionChange)
        {
            // has the position changed significantly enough from the last direction change?
            isTooCloseToLastDirectionChange = Mathf.Abs(myPos.x - lastDirectionChangePosition) < MIN_DIRECTION_CHANGE_DISTANCE;
        }

        var direction = 0;
        if (isTooCloseToLastDirectionChange)
        {
            direction = currentDirection;
        }
        else
        {
            direction = desiredDirection;
            // allow demanded direction to be changed if we're not trying to go back the other way.
            if (currentDirection != direction)
            {
                currentDirection = direction;
                lastDirectionChangePosition = myPos.x;
            }
        }

        // apply movement using the hysteretic direction
        rigidbody.linearVelocity = new Vector2(direction * speed, rigidbody.linearVelocity.y);

        // Horizontal velocity is already set; non-jumpers stop here.
        if (!monsterData.canJump)
        {
            return;
        }

        // A jump is considered only when the target is over 1 unit higher or lower.
        bool shouldJumpUp = targetPos.y > myPos.y + 1;
        bool shouldJumpDown = targetPos.y < myPos.y - 1;

        // True when the target is within 4 units horizontally. Example: dx 3 and dy 2 tries to
        // jump up; dx 5 with the same height gets no jump.
        bool hasXPathBlocked = Mathf.Abs(targetPos.x - myPos.x) < START_JUMP_TOWARDS_DISTANCE;

        // After a stuck reversal it always tries a jump, jumping down if the target is lower.
        if (needsToReverseDirection || (hasXPathBlocked && (shouldJumpDown || shouldJumpUp)))
        {
            jumpController.SetWantsToJumpDown(shouldJumpDown);
            jumpController.TryJump();
        }
    }

    /// <summary>
    /// Infinity without a target, so PlayerTooFar is true and PlayerTooClose false.
    /// </summary>
    private float DistanceToTarget =>
        currentTarget == null
            ? float.PositiveInfinity
            : Vector2.Distance(currentTarget.position, transform.position);

    private bool EvaluateCondition(MonsterConditionType condition)
    {
        switch (condition)
        {
            // Uses the same range as scanning, so a kept target is usually "too close" unless it
            // sits exactly at detectionRange.
            case MonsterConditionType.PlayerTooClose: return DistanceToTarget < detectionRange;
            case MonsterConditionType.PlayerTooFar: return DistanceToTarget > detectionRange;
            default: return false;
        }
    }
}
