// Stand-in for Physics2D, PhysicsScene2D and RaycastHit2D (Unity): gravity and the queries, by world boxes and layer masks. Written from the project's callers.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    // One scene's physics: queries see only that scene's colliders.
    public struct PhysicsScene2D
    {
        readonly int handle;

        internal PhysicsScene2D(int handle)
        {
            this.handle = handle;
        }

        public RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return PhysicsWorld.Raycast(handle, origin, direction, distance, layerMask);
        }

        // Fills results with up to its length of the colliders touching the circle; returns how many.
        public int OverlapCircle(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            int count = 0;
            foreach (Collider2D c in PhysicsWorld.Colliders(handle))
            {
                if (count < results.Length && PhysicsWorld.InMask(c, layerMask) && (c.Box.Clamp(point) - point).sqrMagnitude <= radius * radius)
                {
                    results[count++] = c;
                }
            }
            return count;
        }
    }

    public static class PhysicsSceneExtensions2D
    {
        public static PhysicsScene2D GetPhysicsScene2D(this Scene scene)
        {
            return new PhysicsScene2D(scene.handle);
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        // The two colliders pass through each other (no landing, no contacts) until ignore is false again.
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            PhysicsWorld.Ignore(collider1, collider2, ignore);
        }
    }
}
