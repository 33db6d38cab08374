/*
 * Bobs an object around its starting local position. X follows sin(t) and Y follows sin(2t), which
 * traces a figure-eight scaled by amplitude and direction.
 */
using UnityEngine;

public class WaterBobbing : MonoBehaviour
{
    public float amplitude = 0.5f;
    public float speed = 1f;
    public Vector2 direction = new Vector2(1f, 1f); // Diagonal

    private Vector3 startPos;

    void Start()
    {
        // Offsets are measured from this saved position, so the motion does not drift.
        startPos = transform.localPosition;
    }

    void Update()
    {
        float time = Time.time * speed;

        // Treat X and Y as different phases
        float xOffset = Mathf.Sin(time) * amplitude * direction.x;
        // With the default values at Time.time π/4, x is about 0.354 and y is 0.5.
        float yOffset = Mathf.Sin(time * 2f) * amplitude * direction.y;

        transform.localPosition = startPos + new Vector3(xOffset, yOffset, 0);
    }
}
