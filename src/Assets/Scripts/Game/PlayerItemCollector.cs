/*
 * Lets the local player pick up the closest world item within trigger range, with the server
 * checking the request and clients playing a fly-to-player animation. Trigger callbacks keep a
 * nearby-item list on both server and client. Input sends a command, and the server checks it
 * against its own list and the inventory. It marks the item, tells clients to animate it, then
 * after the same duration tries to add it. On success the network object is destroyed; otherwise a
 * cancel RPC clears the flag so clients put the item back.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerItemCollector : NetworkBehaviour
{
    private const float ITEM_PICKUP_DURATION = 0.6f;
    private readonly List<WorldItem> nearbyPickups = new();

    private InputAction pickupAction;

    public override void OnStartLocalPlayer()
    {
        pickupAction = InputSystem.actions.FindAction("Pickup");
        pickupAction.performed += OnPickupInput;
    }

    private void OnDestroy()
    {
        // Only the local player subscribed in OnStartLocalPlayer, so other instances have nothing
        // to remove.
        if (!isLocalPlayer) return;

        if (pickupAction != null)
        {
            pickupAction.performed -= OnPickupInput;
            pickupAction = null;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.TryGetComponent(out WorldItem pickup)) return;
        nearbyPickups.Add(pickup);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.TryGetComponent(out WorldItem pickup)) return;
        nearbyPickups.Remove(pickup);
    }

    [ClientRpc]
    private void RpcPlayPickupAnimation(NetworkIdentity itemNetId, NetworkIdentity playerNetId)
    {
        // Either identity can be missing on a client where that object is not spawned.
        if (!itemNetId || !playerNetId) return;
        if (!itemNetId.TryGetComponent(out WorldItem item)) return;
        if (!playerNetId.TryGetComponent(out PlayerItemCollector player)) return;

        item.isBeingPickedUp = true;
        player.StartCoroutine(player.AnimatePickupAndFinalize(item));
    }

    private IEnumerator AnimatePickupAndFinalize(WorldItem item)
    {
        // Drops the item from this client's candidates so later presses pick something else.
        nearbyPickups.Remove(item);

        Vector3 start = item.transform.position;
        float t = 0f;

        // The peak is fixed 1.5 units above where the player stood when the animation began.
        Vector3 peak = transform.position + Vector3.up * 1.5f;

        while (t < 1f && item)
        {
            // With the 0.6 s duration at 60 fps, each frame adds about 0.028, so t reaches 1 after
            // about 36 frames.
            t += Time.deltaTime / ITEM_PICKUP_DURATION;

            Vector3 from = transform.position;
            Vector3 step1 = Vector3.Lerp(start, peak, t);
            Vector3 step2 = Vector3.Lerp(peak, from, t);

            // Nesting the lerps traces a curved path from start, bent toward the peak, ending at
            // the player's current position so the item follows a moving player; at t = 0.5 it
            // sits at a quarter start, half peak and a quarter player.
            item.transform.position = Vector3.Lerp(step1, step2, t);
            item.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
            item.transform.rotation = Quaternion.Euler(0, 0, 180f * t);

            yield return null;
        }

        // The server may still refuse the item (a full inventory): then it is put back as it was
        while (item && item.isBeingPickedUp)
        {
            yield return null;
        }

        if (item)
        {
            item.transform.position = start;
            item.transform.localScale = Vector3.one;
            item.transform.rotation = Quaternion.identity;
        }
    }

    [ClientRpc]
    private void RpcCancelPickupAnimation(NetworkIdentity itemNetId)
    {
        if (itemNetId && itemNetId.TryGetComponent(out WorldItem item))
        {
            item.isBeingPickedUp = false;
        }
    }

    public void OnPickupInput(InputAction.CallbackContext ctx)
    {
        if (UIGroupManager.Instance.IsAnyFocussed(out _)) return;
        if (!isLocalPlayer || !ctx.performed || nearbyPickups.Count == 0) return;

        // Squared distance gives the same order as distance without a square root.
        var closest = nearbyPickups
            .OrderBy(p => (p.transform.position - transform.position).sqrMagnitude)
            .First();

        CmdRequestPickup(closest.netIdentity);
    }

    [Command]
    private void CmdRequestPickup(NetworkIdentity itemNetId)
    {
        if (itemNetId == null || !itemNetId.TryGetComponent(out WorldItem pickup))
        {
            Debug.LogWarning($"Pickup with ID {itemNetId} not found.");
            return;
        }

        if (pickup.isBeingPickedUp)
        {
            Debug.LogWarning($"Pickup with ID {itemNetId} is already being picked up.");
            return;
        }

        // Uses the server's own trigger list, so a client cannot claim an item the server does not
        // see nearby.
        if (!nearbyPickups.Contains(pickup))
        {
            Debug.LogWarning($"Pickup with ID {itemNetId} is not near the player.");
            return;
        }

        // Only an early check; the actual add in FinalizePickup can still fail.
        if (!GetComponent<PlayerInventory>().FindEmptySlot(out _))
        {
            Debug.LogWarning("No empty slots available in inventory.");
            return;
        }

        // Set before the delay so a second request during the wait is rejected by the check above.
        pickup.isBeingPickedUp = true;

        RpcPlayPickupAnimation(itemNetId, netIdentity);
        StartCoroutine(WaitAndFinalizePickup(pickup));
    }

    private IEnumerator WaitAndFinalizePickup(WorldItem pickup)
    {
        // Matches the client animation length so the item disappears as the animation ends.
        yield return new WaitForSeconds(ITEM_PICKUP_DURATION);

        FinalizePickup(pickup);
    }

    private void FinalizePickup(WorldItem pickup)
    {
        if (pickup == null)
        {
            Debug.LogWarning($"Pickup went null during pickup process.");
            return;
        }

        if (!connectionToClient.identity.TryGetComponent(out PlayerInventory inventory))
        {
            Debug.LogWarning($"PlayerInventory not found on player {connectionToClient.identity}");
            return;
        }

        if (!inventory.AddItem(pickup.itemId))
        {
            pickup.isBeingPickedUp = false;
            RpcCancelPickupAnimation(pickup.netIdentity);
            return;
        }
        // Network destruction removes the item on every client and ends their waiting loops.
        NetworkServer.Destroy(pickup.gameObject);
    }
}
