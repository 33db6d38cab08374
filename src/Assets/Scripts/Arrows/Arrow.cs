/*
 * Drives a networked projectile. Initialize aims and launches it. On the server, the first
 * qualifying trigger or solid collision marks it as hit, tells every client through RpcOnHit to
 * freeze and show the impact, then despawns it after a short delay. Both collision callbacks share
 * the hasHit flag, so each arrow reacts only once.
 */
using UnityEngine;
using Mirror;

public class Arrow : NetworkBehaviour
{
    [Header("References")]
    [SerializeField] Rigidbody2D rb;
    [SerializeField] SpriteRenderer spriteRenderer;
    [SerializeField] TrailRenderer trailRenderer;
    [SerializeField] GameObject hitEffectPrefab;
    [SerializeField] AudioClip hitSound;

    [Header("Settings")]
    [SerializeField] LayerMask targetLayerMask;
    
    /// <summary>
    /// Owner, damage and hit state are SyncVars, so values the server sets on them are copied to
    /// clients.
    /// </summary>
    [SyncVar]
    NetworkIdentity owner;
    [SyncVar]
    int damage;
    [SyncVar]
    bool hasHit = false;

    public void Initialize(NetworkIdentity owner, Vector2 direction, float speed, int damage)
    {
        this.owner = owner;
        this.damage = damage;

        // Set rotation to match direction
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        
        // Apply velocity
        rb.linearVelocity = direction * speed;
    }

    [ServerCallback]
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!NetworkServer.active) return;
        // Both callbacks check and set this flag, so a second contact after the first hit does
        // nothing.
        if (hasHit) return;

        // Check if the hit object is in our target layer mask
        if ((1 << collision.gameObject.layer & targetLayerMask) == 0) return;
        if (collision.GetComponent<NetworkIdentity>() == owner) return;

        // An object in the mask without TargetHealth is ignored here, and the arrow keeps flying
        // through it.
        TargetHealth health = collision.GetComponent<TargetHealth>();
        if (health != null)
        {
            health.TakeDamage(owner, damage, transform.position);
            hasHit = true;
            RpcOnHit(collision.transform.position);
            StartCoroutine(DestroyArrow(0.1f));
        }
    }

    [ServerCallback]
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (!NetworkServer.active) return;
        if (hasHit) return;

        hasHit = true;
        
        // Get the collision point
        Vector3 hitPoint = collision.contacts[0].point;
        
        RpcOnHit(hitPoint);
        StartCoroutine(DestroyArrow(0.1f));
    }

    /// <summary>
    /// Runs on every client; it is virtual so subclasses can add to the impact after calling this
    /// version.
    /// </summary>
    [ClientRpc]
    protected virtual void RpcOnHit(Vector3 position)
    {
        // Stop physics
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            // Kinematic keeps forces such as gravity from moving the stopped arrow again.
            rb.bodyType = RigidbodyType2D.Kinematic;
        }

        // Hide sprite
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = false;
        }

        // Stop trail
        if (trailRenderer != null)
        {
            trailRenderer.emitting = false;
        }

        // Spawn hit effect
        if (hitEffectPrefab != null)
        {
            GameObject effect = Instantiate(hitEffectPrefab, position, Quaternion.identity);
            Destroy(effect, 1f);
        }

        // Play hit sound
        if (hitSound != null)
        {
            AudioSource.PlayClipAtPoint(hitSound, position);
        }
    }

    /// <summary>
    /// Despawning waits for the delay, and only the server calls NetworkServer.Destroy.
    /// </summary>
    System.Collections.IEnumerator DestroyArrow(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (isServer)
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
