/*
 * A networked portal that moves players to another scene. On the server, an empty labelText is
 * filled in from the destination scene's file name. The SyncVar hook then copies it to the label
 * on clients. Server-side trigger events record the portal as the player's current portal on entry
 * and clear it on exit. This only happens for players who observe the portal. TeleportPlayer later
 * starts a coroutine that notifies the client and hands the move to OddSpellManager.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Mirror;
using TMPro;
using UnityEngine;


[RequireComponent(typeof(AudioSource))]
public class Portal : NetworkBehaviour
{
    [Scene]
    [Tooltip("Which scene to send player from here")]
    public string destinationScene;
    [Tooltip("Where to spawn player in Destination Scene")]
    public Vector2 startPosition;
    [Tooltip("Reference to child label")]
    public TMP_Text label;
    [SyncVar(hook = nameof(OnLabelTextChanged))]
    public string labelText;

    AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        if (label.text != null)
        {
            label.text = labelText;
        }
    }
    public void OnLabelTextChanged(string oldValue, string newValue)
    {
        // Reads the field, which already holds the new value when the hook runs.
        label.text = labelText;
    }

    public override void OnStartServer()
    {
        // Set destination scene name on Portal "label"
        if (string.IsNullOrEmpty(labelText))
        {
            // Format to discard path and extension
            labelText = System.IO.Path.GetFileNameWithoutExtension(destinationScene).Replace("_", " ");
            // Adds a space before each uppercase or digit run inside a word. For example,
            // "Assets/Scenes/ForestLevel2.unity" becomes "ForestLevel2" and then "Forest Level 2".
            // After the underscore step, "Dark_Cave" keeps "Cave" intact because its capital
            // starts a word.
            labelText = Regex.Replace(labelText, @"\B[A-Z0-9]+", @" $0");
            // Collapses the double spaces that the two earlier steps can produce, and trims the
            // ends.
            labelText = Regex.Replace(labelText, @"\s+", @" ").Trim();

        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only the player's capsule collider counts, so other colliders on the same object cannot
        // trigger the portal.
        if (other is not CapsuleCollider2D)
        {
            return;
        }

        if (isServer &&
            other.TryGetComponent(out PlayerMovement player))
        {
            // Ignores players to whom this portal is not networked.
            if (!netIdentity.observers.ContainsValue(player.connectionToClient))
            {
                return;
            }

            // Activate teleport targets at our side and the other side
            player.SetCurrentPortal(this);
        }
    }
    public void TeleportPlayer(PlayerMovement player)
    {
        StartCoroutine(SendPlayerToNewScene(player.gameObject));
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (isServer && other is CapsuleCollider2D && other.TryGetComponent(out PlayerMovement player))
        {
            if (!netIdentity.observers.ContainsValue(player.connectionToClient))
            {
                return;
            }
            // Deactivate teleport targets at our side and the other side
            player.SetCurrentPortal(null);
        }
    }
    [Server]
    IEnumerator SendPlayerToNewScene(GameObject player)
    {
        // only send if has connection (is player)
        if (!player.TryGetComponent(out NetworkIdentity identity))
        {
            yield break;
        }

        // Only objects owned by a client connection are moved; other networked objects are
        // skipped.
        if (identity.connectionToClient == null)
        {
            yield break;
        }

        // The client is told about the teleport before the scene move starts.
        identity.connectionToClient.Send(new TeleportedMessage());

        yield return OddSpellManager.SendPlayerToNewScene(
            player,
            this.gameObject.scene,
            this.destinationScene,
            this.startPosition);
    }
}
