/*
 * On the server, deals the monster's touchDamage to any collider carrying PlayerHealth that stays
 * in the trigger, at most once per damageCooldown for each collider. Leaving the trigger clears
 * that collider's timer, so re-entering can hit at once.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

[DisallowMultipleComponent]
public class MonsterHurtTrigger : NetworkBehaviour
{
    private float damageCooldown = 1.0f;
    readonly Dictionary<Collider2D, float> lastDamageTimes = new Dictionary<Collider2D, float>();
    private int touchDamage = 0;

    public override void OnStartServer()
    {
        // Read once at server start, so it relies on monsterData being set before spawn.
        touchDamage = GetComponent<MonsterController>().monsterData.touchDamage;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!isServer) return;

        // A touchDamage of 0 disables all contact damage.
        if (!other.TryGetComponent(out PlayerHealth playerHealth) ||
            touchDamage == 0)
            return;

        // A missing entry yields 0, so the first contact hits once Time.time is at least
        // damageCooldown; at Time.time 0.5 it waits until 1.0.
        lastDamageTimes.TryGetValue(other, out float lastTime);
        if (Time.time - lastTime >= damageCooldown)
        {
            var otherNetIdentity = other.GetComponent<NetworkIdentity>();
            playerHealth.TakeDamage(otherNetIdentity, touchDamage, transform.position);
            lastDamageTimes[other] = Time.time;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!isServer) return;
        lastDamageTimes.Remove(other);
    }
}
