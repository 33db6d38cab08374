/*
 * Server-authoritative health for a damageable 2D body: the server changes currentHealth, the
 * SyncVar replicates it, and clients draw it as a bar fill each frame. TakeDamage clamps health at
 * zero and starts a timed knockback on monsters. It then tells clients to show a damage number and
 * knock back their own player, fires OnTakeDamage, and calls Die on reaching zero. Damage is
 * ignored while knocked back or already at zero. Heal caps health at maxHealth.
 */
using Mirror;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Rigidbody2D))]
public class TargetHealth : NetworkBehaviour
{
    [SyncVar, HideInInspector] public float currentHealth;
    public float maxHealth = 100;
    public UnityEvent<NetworkIdentity, float> OnTakeDamage = new UnityEvent<NetworkIdentity, float>();
    public UnityEvent OnDeath = new UnityEvent();

    [SyncVar, HideInInspector] public bool isKnockback;
    protected float knockbackDuration = 0.25f;
    protected float verticalBounceForce = 4f;
    protected float horizontalBounceForce = 4f;

    public Image healthBarFill;
    protected Coroutine knockbackCoroutine;

    protected Rigidbody2D rigidbody;
    protected NumberSpawner numberSpawner;

    /// <summary>
    /// When a subclass returns false, the server-side knockback in TakeDamage is skipped.
    /// </summary>
    public virtual bool IsMonster
    {
        get => true;
    }

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody2D>();
        numberSpawner = GetComponent<NumberSpawner>();
    }

    public override void OnStartServer()
    {
        // Health starts full on the server only; clients receive it through the SyncVar.
        currentHealth = maxHealth;
    }

    private void Update()
    {
        if (!isClient)
            return;

        // Example: 25 of 100 gives a fill of 0.25.
        var barAmount = currentHealth / maxHealth;
        healthBarFill.fillAmount = barAmount;
    }


    [Server]
    public void Heal(float healAmount)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void TargetHealth::Heal(System.Single)' called when server was not active");
            return;
        }
        currentHealth += healAmount;
        // Example: 90 plus 25 with maxHealth 100 stays at 100, yet clients still show 25 healed.
        currentHealth = Mathf.Min(currentHealth, maxHealth);
        RpcHeal(healAmount);
    }

    [Server]
    public void TakeDamage(NetworkIdentity attacker, float damageAmount, Vector3 damagerOrigin)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void TargetHealth::TakeDamage(Mirror.NetworkIdentity,System.Single,UnityEngine.Vector3)' called when server was not active");
            return;
        }

        // Zero health means already dead, so later hits cannot run Die or OnDeath again.
        if (currentHealth <= 0f) return;

        // A hit during knockback is dropped entirely: no health loss, no RPC and no event.
        if (isKnockback) return;

        currentHealth -= damageAmount;
        // Example: 30 health taking 50 damage becomes 0, not -20.
        currentHealth = Mathf.Max(currentHealth, 0);

        // Points away from the damage origin; only x is used. An offset of (3, 4, 0) normalizes to
        // x = 0.6.
        Vector3 direction = (transform.position - damagerOrigin).normalized;

        if (IsMonster)
        {
            if (knockbackCoroutine != null)
                StopCoroutine(knockbackCoroutine);

            knockbackCoroutine = StartCoroutine(HandleKnockback(direction.x));
        }

        RpcOnTakeDamage(damageAmount, direction.x);

        OnTakeDamage?.Invoke(attacker, damageAmount);

        if (currentHealth <= 0)
            Die();
    }

    IEnumerator HandleKnockback(float knockbackX)
    {
        isKnockback = true;

        // With the defaults, x = 0.6 gives a velocity of (2.4, 4) for 0.25 seconds, after which
        // the velocity is set to zero.
        float xForce = knockbackX * horizontalBounceForce;
        float yForce = verticalBounceForce;

        rigidbody.linearVelocity = new Vector2(xForce, yForce);

        yield return new WaitForSeconds(knockbackDuration);

        rigidbody.linearVelocity = Vector2.zero;

        isKnockback = false;
    }

    [ClientRpc]
    void RpcOnTakeDamage(float damageAmount, float knockbackX)
    {
        // Only the client that owns this player object runs knockback locally, while every client
        // spawns the damage number.
        if (isLocalPlayer)
        {
            if (knockbackCoroutine != null)
                StopCoroutine(knockbackCoroutine);

            knockbackCoroutine = StartCoroutine(HandleKnockback(knockbackX));
        }

        SpawnDamageNumber(damageAmount, transform.position);
    }

    [ClientRpc]
    void RpcHeal(float healAmount)
    {
        SpawnHealNumber(healAmount, transform.position);
    }

    [Server]
    void Die()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void TargetHealth::Die()' called when server was not active");
            return;
        }

        RpcOnDeath();

        // Listeners to OnDeath run on the server after the death RPC has been sent.
        OnDeath?.Invoke();
    }

    [ClientRpc]
    void RpcOnDeath()
    {

    }

    protected virtual void SpawnDamageNumber(float damageAmount, Vector3 position)
    {
        // The amount is rounded up for display, e.g. 12.1 shows as 13, at this object's current
        // position.
        numberSpawner.SpawnNumber("damage", Mathf.CeilToInt(damageAmount), transform.position);
    }

    protected virtual void SpawnHealNumber(float healAmount, Vector3 position)
    {
        numberSpawner.SpawnNumber("heal", Mathf.CeilToInt(healAmount), transform.position);
    }
}
