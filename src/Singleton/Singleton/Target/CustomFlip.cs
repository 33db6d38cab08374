using UnityEngine;

/// <summary>
/// Flips its object by its transform instead of SpriteRenderer.flipX, so children flip with it.
/// </summary>
public class CustomFlip : MonoBehaviour
{
    public void FlipX(bool flip)
    {
        Vector3 scale = transform.localScale;
        scale.x = Mathf.Abs(scale.x) * (flip ? -1 : 1);
        transform.localScale = scale;
    }
}
