// Stand-in for the Unity engine's Vector3: only the members that XEvaluation calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A point or direction in three dimensions.
    /// </summary>
    public struct Vector3
    {
        /// <summary>
        /// The coordinates.
        /// </summary>
        public float x, y, z;

        /// <summary>
        /// Creates a vector from its coordinates.
        /// </summary>
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// The Euclidean length of a vector.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns>Its length.</returns>
        public static float Magnitude(Vector3 vector)
        {
            return (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);
        }
    }
}
