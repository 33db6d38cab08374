// Stand-in for Unity's 2D physics step (Unity): moves bodies, lands them on static colliders, raises trigger and collision messages. Written from the project's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        const float Skin = 0.001f;

        sealed class Contact
        {
            public Collider2D a;
            public Collider2D b;
            public bool trigger;
        }

        static Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();

        static PhysicsWorld()
        {
            EngineLoop.PhysicsStep += Step;
        }

        // Touching this type runs the static constructor above once.
        internal static void Touch()
        {
        }

        // Live, active, enabled colliders; in one scene when a handle is given.
        internal static List<Collider2D> Colliders(int? sceneHandle)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c != null && c.isActiveAndEnabled && (sceneHandle == null || c.gameObject.scene.handle == sceneHandle.Value))
                {
                    list.Add(c);
                }
            }
            return list;
        }

        internal static void Ignore(Collider2D a, Collider2D b, bool ignore)
        {
            if (ignore)
            {
                ignored.Add(Key(a, b));
            }
            else
            {
                ignored.Remove(Key(a, b));
            }
        }

        internal static bool InMask(Collider2D c, int layerMask)
        {
            return (layerMask & (1 << c.gameObject.layer)) != 0;
        }

        internal static RaycastHit2D Raycast(int sceneHandle, Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            float length = direction.magnitude;
            Vector2 dir = length > 0f ? direction / length : Vector2.zero;
            RaycastHit2D best = default;
            foreach (Collider2D c in Colliders(sceneHandle))
            {
                if (InMask(c, layerMask) && c.Box.Raycast(origin, dir, distance, out float d, out Vector2 normal)
                    && (best.collider == null || d < best.distance))
                {
                    best = new RaycastHit2D { collider = c, point = origin + dir * d, normal = normal, distance = d };
                }
            }
            return best;
        }

        static bool IsStatic(Rigidbody2D body)
        {
            return body == null || body.bodyType == RigidbodyType2D.Static;
        }

        static bool IsDynamic(Rigidbody2D body)
        {
            return body != null && body.bodyType == RigidbodyType2D.Dynamic;
        }

        /// <summary>
        /// Every collider is taken as its axis-aligned box, whatever its shape or rotation, where
        /// Unity tests the collider's real shape.
        /// </summary>
        static void Step()
        {
            float dt = Time.deltaTime;
            List<Collider2D> all = Colliders(null);
            int n = all.Count;
            Rigidbody2D[] bodies = new Rigidbody2D[n];
            for (int i = 0; i < n; i++)
            {
                bodies[i] = all[i].attachedRigidbody;
            }
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body != null && body.gameObject.activeInHierarchy && body.bodyType != RigidbodyType2D.Static)
                {
                    Move(body, all, bodies, dt);
                }
            }

            // Pairs touching now: a trigger needs a moving body on one side, a collision a dynamic one.
            Aabb[] boxes = new Aabb[n];
            for (int i = 0; i < n; i++)
            {
                boxes[i] = all[i].Box;
            }
            Dictionary<(int, int), Contact> now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    Collider2D a = all[i];
                    Collider2D b = all[j];
                    Rigidbody2D ra = bodies[i];
                    Rigidbody2D rb = bodies[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if ((ra != null && ra == rb)
                        || (trigger ? IsStatic(ra) && IsStatic(rb) : !IsDynamic(ra) && !IsDynamic(rb))
                        || !boxes[i].Overlaps(boxes[j]) || a.gameObject.scene.handle != b.gameObject.scene.handle
                        || ignored.Contains(Key(a, b)))
                    {
                        continue;
                    }
                    now[Key(a, b)] = new Contact { a = a, b = b, trigger = trigger };
                }
            }

            Dictionary<(int, int), Contact> before = contacts;
            contacts = now;
            foreach (KeyValuePair<(int, int), Contact> pair in now)
            {
                Contact c = pair.Value;
                bool was = before.TryGetValue(pair.Key, out Contact old) && old.trigger == c.trigger;
                if (c.trigger)
                {
                    Send(c.a, c.b, was ? "OnTriggerStay2D" : "OnTriggerEnter2D");
                }
                else if (!was)
                {
                    // Only OnCollisionEnter2D is sent here, once when a solid pair starts
                    // touching. Unity also sends OnCollisionStay2D while the pair keeps touching
                    // and OnCollisionExit2D when it parts.
                    SendCollision(c.a, c.b);
                    SendCollision(c.b, c.a);
                }
            }
            foreach (KeyValuePair<(int, int), Contact> pair in before)
            {
                if (pair.Value.trigger && !now.ContainsKey(pair.Key))
                {
                    Send(pair.Value.a, pair.Value.b, "OnTriggerExit2D");
                }
            }
        }

        static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID();
            int y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        /// <summary>
        /// Only dynamic bodies are stopped, and only by static solid colliders: by falling onto
        /// their top or by moving into their sides. Moving up into one, or into another body, is
        /// not blocked, and bounciness is not applied. Unity's solver blocks contact from any side,
        /// separates bodies from each other and applies a material's bounciness.
        /// </summary>
        static void Move(Rigidbody2D body, List<Collider2D> all, Rigidbody2D[] bodies, float dt)
        {
            Vector2 v = body.linearVelocity;
            bool dynamic = body.bodyType == RigidbodyType2D.Dynamic;
            if (dynamic)
            {
                v += Physics2D.gravity * (body.gravityScale * dt);
            }
            Vector2 pos = body.position;
            Vector2 next = pos + v * dt;

            // Landing: a solid collider of this body crosses the top of a static solid collider from above.
            if (dynamic && v.y < 0f)
            {
                bool landed = false;
                float landY = 0f;
                float friction = 0f;
                Vector2 move = next - pos;
                foreach ((Collider2D own, Collider2D ground) in SolidPairs(body, all, bodies))
                {
                    Aabb box = own.Box;
                    Aabb g = ground.Box;
                    if (box.min.y >= g.max.y - Skin && box.min.y + move.y < g.max.y
                        && box.min.x + move.x < g.max.x && box.max.x + move.x > g.min.x)
                    {
                        float y = pos.y + g.max.y - box.min.y;
                        if (!landed || y > landY)
                        {
                            landed = true;
                            landY = y;
                            friction = Mathf.Sqrt(Friction(own) * Friction(ground));
                        }
                    }
                }
                // Resting on the ground: friction slows the body, as Unity's contact solver does before it moves it.
                if (landed)
                {
                    next.y = landY;
                    v.y = 0f;
                    v.x -= Mathf.Sign(v.x) * Mathf.Min(Mathf.Abs(v.x), friction * -Physics2D.gravity.y * body.gravityScale * dt);
                    next.x = pos.x + v.x * dt;
                }
            }
            // Walls: a solid collider of this body stops at the side of a static solid collider it walks into.
            if (dynamic && v.x != 0f)
            {
                float dx = next.x - pos.x;
                float dy = next.y - pos.y;
                foreach ((Collider2D own, Collider2D wall) in SolidPairs(body, all, bodies))
                {
                    Aabb box = own.Box;
                    Aabb g = wall.Box;
                    if (box.min.y + dy >= g.max.y - Skin || box.max.y + dy <= g.min.y + Skin)
                    {
                        continue;
                    }
                    if (dx > 0f && box.max.x <= g.min.x + Skin && box.max.x + dx > g.min.x)
                    {
                        dx = g.min.x - box.max.x;
                        v.x = 0f;
                    }
                    else if (dx < 0f && box.min.x >= g.max.x - Skin && box.min.x + dx < g.max.x)
                    {
                        dx = g.max.x - box.min.x;
                        v.x = 0f;
                    }
                }
                next.x = pos.x + dx;
            }
            body.linearVelocity = v;
            body.position = next;
        }

        // Each solid collider of this body with each static solid collider of its scene that it doesn't ignore.
        static IEnumerable<(Collider2D, Collider2D)> SolidPairs(Rigidbody2D body, List<Collider2D> all, Rigidbody2D[] bodies)
        {
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].isTrigger || bodies[i] != body)
                {
                    continue;
                }
                for (int j = 0; j < all.Count; j++)
                {
                    if (!all[j].isTrigger && IsStatic(bodies[j]) && all[j].gameObject.scene.handle == all[i].gameObject.scene.handle
                        && !ignored.Contains(Key(all[i], all[j])))
                    {
                        yield return (all[i], all[j]);
                    }
                }
            }
        }

        // A collider's friction: its material's, else Unity's default material's.
        static float Friction(Collider2D c)
        {
            return c.sharedMaterial != null ? c.sharedMaterial.friction : 0.4f;
        }

        // Both objects hear of each other (and a body's object of its child colliders).
        static void Send(Collider2D a, Collider2D b, string message)
        {
            SendTo(a, message, b);
            SendTo(b, message, a);
        }

        static void SendTo(Collider2D receiver, string message, object arg)
        {
            if (receiver == null)
            {
                return;
            }
            receiver.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiver.gameObject)
            {
                body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        static void SendCollision(Collider2D receiver, Collider2D other)
        {
            if (receiver == null || other == null)
            {
                return;
            }
            Aabb r = receiver.Box;
            Aabb o = other.Box;
            Vector2 lo = new Vector2(Mathf.Max(r.min.x, o.min.x), Mathf.Max(r.min.y, o.min.y));
            Vector2 hi = new Vector2(Mathf.Min(r.max.x, o.max.x), Mathf.Min(r.max.y, o.max.y));
            Vector2 away = r.Center - o.Center;
            Vector2 normal = hi.x - lo.x < hi.y - lo.y
                ? new Vector2(away.x >= 0f ? 1f : -1f, 0f)
                : new Vector2(0f, away.y >= 0f ? 1f : -1f);
            ContactPoint2D contact = new ContactPoint2D { point = (lo + hi) * 0.5f, normal = normal };
            SendTo(receiver, "OnCollisionEnter2D", new Collision2D(other, receiver, contact));
        }
    }
}
