using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Decay.Dialogue;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Lets the local client start a dialogue with this NPC in two ways: by clicking or tapping it from
/// any distance, or by pressing Interact while inside its trigger.
/// </summary>
public class NPCInteraction : NetworkBehaviour
{
    public LayerMask playerLayer;
    public LayerMask npcLayer;
    public TextMeshPro nameTagTextMeshPro;
    public Sprite npcPortraitSprite;
    [SyncVar(hook = nameof(OnNameTagChanged))]
    public string characterName;
    public DialogueData dialogueData;

    private bool playerInRange;
    InputAction interactAction;
    float lastClickTime;

    void Awake()
    {
        if (nameTagTextMeshPro != null)
        {
            // Shows the serialized name at once; OnNameTagChanged keeps the tag in step with later
            // synced values.
            nameTagTextMeshPro.text = characterName;
        }

        if(npcPortraitSprite == null)
        {
            // Try to load sprite from sprite renderer on the children as Portrait
            SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
            if (sr != null)
            {
                // Fallback portrait: the first child SpriteRenderer's sprite, used only when none
                // was assigned.
                npcPortraitSprite = sr.sprite;
            }
        }
    }

    private void OnNameTagChanged(string oldValue, string newValue)
    {
        if (nameTagTextMeshPro != null)
        {
            nameTagTextMeshPro.text = newValue;
        }
    }

    public override void OnStartClient()
    {
        // Subscribed only on clients. The project-wide action outlives this NPC, so OnDestroy must
        // unsubscribe.
        interactAction = InputSystem.actions.FindAction("Interact");
        interactAction.performed += InteractAction_performed;
    }

    private void InteractAction_performed(InputAction.CallbackContext context)
    {
        if (UIGroupManager.Instance.IsAnyFocussed(out _))
            return; // Only when no other UI is focussed

        InputControl control = context.control;
        InputBinding binding = context.action.GetBindingForControl(control).Value;
        // The binding path decides the mode. Pointer or touch input skips the range check, and any
        // other input requires range.
        bool isPointer = binding.effectivePath.Contains("Pointer") || binding.effectivePath.Contains("Touch");

        if (isPointer)
        {
            // Check whether the player is actually clicking the NPC
            Vector3 worldMousePosition = Camera.main.ScreenToWorldPoint(Mouse.current.position.ReadValue());
            worldMousePosition.z = 0;

            var physicsScene2D = gameObject.scene.GetPhysicsScene2D();
            // A zero direction turns this into a point query at the cursor, and only colliders on
            // npcLayer can be hit.
            RaycastHit2D hit = physicsScene2D.Raycast(worldMousePosition, Vector2.zero, Mathf.Infinity, npcLayer);
            if (hit.collider != null && hit.collider.gameObject == gameObject)
            {
                // we clicked exactly this NPC
            }
            else
            {
                return; // skip if we clicked somewhere else
            }

            // For touch the event runs twice: started & performed but started phase does not have the correct hit.collider reference.
            // Therefore double checking is not possible and would create the targeting aimation twice. However for touch no doubleclick check is required.
            // Mouse (still tested): Again duplicate call. However this time it also triggers two rays in the scene view. Both have the correct raycast result.
            float timeSinceLastClick = Time.time - lastClickTime;
            lastClickTime = Time.time;
            // Each call records its time, so only a call within 0.3s of the previous one passes.
            // For example, calls at 1.0s and 1.2s let the second through.
            if (timeSinceLastClick > 0.3f)
            {
                return; // Only register completed clicked: The first click is recognized in startphase but the second click has to have happened in 0.3s
            }
        }
        else if (!playerInRange)
        {
            // Keyboard and gamepad interaction needs the player inside this NPC's trigger.
            return; // No click and player not in range -> nothing to do
        }

        // spawn dialogue panel for character
        NetworkIdentity playerIdentity = NetworkClient.localPlayer;
        // The dialogue is started by the server through a command on the local player, which must
        // carry PlayerDialogueServerHandler.
        playerIdentity.GetComponent<PlayerDialogueServerHandler>().CmdRequestStartDialogue(netIdentity);
    }

    void OnDestroy()
    {
        if(interactAction != null)
        {
            interactAction.performed -= InteractAction_performed;
            interactAction = null;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {        
        // This is one flag, not a count, so any player-layer collider leaving clears it even if
        // another one is still inside.
        if (playerLayer.ContainsLayer(other.gameObject.layer))
        {
            playerInRange = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (playerLayer.ContainsLayer(other.gameObject.layer))
        {
            playerInRange = false;
        }
    }

    internal DialogueData GetDialogueForPlayer(QuestManager questManager)
    {
        return dialogueData;
    }
}
