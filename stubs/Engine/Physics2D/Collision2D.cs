// Stand-in for Collision2D and ContactPoint2D (Unity): what OnCollisionEnter2D receives. Written from the project's callers.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Collider2D otherCollider, ContactPoint2D contact)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            contacts = new[] { contact };
        }

        // The incoming collider (the other object's).
        public Collider2D collider { get; }
        // The receiving object's own collider.
        public Collider2D otherCollider { get; }
        public ContactPoint2D[] contacts { get; }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }
}
