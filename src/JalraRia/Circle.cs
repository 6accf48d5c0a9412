using UnityEngine;

namespace JalraRia
{
    /// <summary>
    /// A circle on the ground plane (x and z; the height of the center is ignored).
    /// </summary>
    public struct Circle
    {
        public Vector3 Center;
        public float Radius;

        /// <summary>
        /// True when the two circles overlap or touch.
        /// </summary>
        public bool Intersects(Circle other)
        {
            float dx = Center.x - other.Center.x;
            float dz = Center.z - other.Center.z;
            float radii = Radius + other.Radius;
            return dx * dx + dz * dz <= radii * radii;
        }
    }
}
