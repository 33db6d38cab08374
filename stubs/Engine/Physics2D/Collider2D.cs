// Stand-in for the 2D colliders and PhysicsMaterial2D (Unity): axis-aligned world boxes from position, offset, size or radius and scale, with a friction. Written from the project's callers.
namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;

        static Collider2D()
        {
            PhysicsWorld.Touch();
        }

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        /// <summary>
        /// Unity's bounds enclose the rotated shape; here they come from the unrotated Box.
        /// </summary>
        public Bounds bounds
        {
            get { return new Bounds(Box.Center, Box.max - Box.min); }
        }

        // World box (rotation ignored).
        internal Aabb Box
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 center = (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y);
                Vector2 half = HalfSize(new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y)));
                return new Aabb(center - half, center + half);
            }
        }

        internal abstract Vector2 HalfSize(Vector2 scale);
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 HalfSize(Vector2 scale)
        {
            return new Vector2(size.x * scale.x, size.y * scale.y) * 0.5f;
        }
    }

    /// <summary>
    /// The capsule is treated as a plain box of its size, unlike Unity's rounded ends, so its
    /// corners overlap and take ray hits where Unity's would not.
    /// </summary>
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 HalfSize(Vector2 scale)
        {
            return new Vector2(size.x * scale.x, size.y * scale.y) * 0.5f;
        }
    }

    /// <summary>
    /// The circle is likewise handled as its bounding square in every query.
    /// </summary>
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2 HalfSize(Vector2 scale)
        {
            float r = radius * Mathf.Max(scale.x, scale.y);
            return new Vector2(r, r);
        }
    }

    internal struct Aabb
    {
        public Vector2 min;
        public Vector2 max;

        public Aabb(Vector2 min, Vector2 max)
        {
            this.min = min;
            this.max = max;
        }

        public Vector2 Center
        {
            get { return (min + max) * 0.5f; }
        }

        // Touching edges count as overlapping (with a hair of slack for a body resting on the ground).
        public bool Overlaps(Aabb o)
        {
            const float e = 1e-4f;
            return min.x <= o.max.x + e && max.x >= o.min.x - e && min.y <= o.max.y + e && max.y >= o.min.y - e;
        }

        public bool Contains(Vector2 p)
        {
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
        }

        static float Axis(Vector2 v, int axis)
        {
            return axis == 0 ? v.x : v.y;
        }

        public Vector2 Clamp(Vector2 p)
        {
            return new Vector2(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y));
        }

        // Slab test; a ray starting inside hits at distance 0 (Unity's queriesStartInColliders).
        public bool Raycast(Vector2 origin, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = dir * -1f;
            if (Contains(origin))
            {
                return true;
            }
            float tMin = 0f;
            float tMax = maxDistance;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = Axis(origin, axis);
                float d = Axis(dir, axis);
                float lo = Axis(min, axis);
                float hi = Axis(max, axis);
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                float side = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    side = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = axis == 0 ? new Vector2(side, 0f) : new Vector2(0f, side);
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            distance = tMin;
            return true;
        }
    }
}
