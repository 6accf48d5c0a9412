// Stand-in for Unity's colliders and rigidbodies (UnityEngine): there is no physics simulation, so
// they keep their values and no collision or trigger message is ever sent by the engine.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class BoxCollider : Collider { }

    public class Collider2D : Behaviour { }

    public class PolygonCollider2D : Collider2D { }

    public class Rigidbody : Component
    {
        public bool detectCollisions = true;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
    }
}
