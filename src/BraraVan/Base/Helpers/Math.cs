using UnityEngine;

namespace BraraVan.Base.Helpers
{
    public static class Math
    {
        /// <summary>
        /// Turns the vector around the axis by the angle in degrees.
        /// </summary>
        public static Vector3 Rotate(Vector3 vector, Vector3 axis, float degrees)
        {
            return Quaternion.AngleAxis(degrees, axis) * vector;
        }
    }
}
