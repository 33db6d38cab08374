// Stand-in for Rigidbody2D (Unity): a body the physics step moves by its velocity, with gravity when dynamic. Written from the project's callers.
namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public Vector2 linearVelocity;
        public float gravityScale = 1f;

        static Rigidbody2D()
        {
            PhysicsWorld.Touch();
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }
    }
}
