// Stand-in for Unity's Physics and Physics2D queries (UnityEngine): there is no physics scene here,
// so a ray or point query answers that nothing was hit.
namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.direction = direction.normalized; }

        public Vector3 direction { get; private set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point) { return null; }
    }
}
