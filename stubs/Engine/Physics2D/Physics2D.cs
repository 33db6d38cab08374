// Stand-in for Physics2D, PhysicsScene2D and RaycastHit2D (Unity): gravity and the queries, by world boxes and layer masks. Written from the project's callers.
using System.Collections.Generic;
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
    }

    public static class PhysicsSceneExtensions2D
    {
        public static PhysicsScene2D GetPhysicsScene2D(this Scene scene)
        {
            return new PhysicsScene2D(scene.handle);
        }
    }

    // The static queries stand for the default physics scene, which here holds every loaded scene.
    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        // The two colliders pass through each other (no landing, no contacts) until ignore is false again.
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            PhysicsWorld.Ignore(collider1, collider2, ignore);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (Collider2D c in PhysicsWorld.Colliders(null))
            {
                if (PhysicsWorld.InMask(c, layerMask) && (c.Box.Clamp(point) - point).sqrMagnitude <= radius * radius)
                {
                    hits.Add(c);
                }
            }
            return hits.ToArray();
        }
    }
}
