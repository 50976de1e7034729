/*
 * Integer tile coordinate, made directly or by rounding a world vector. ==, both Equals overloads
 * and GetHashCode all compare x, y and z, so equal positions act as one key in hash sets and
 * dictionaries.
 */
using UnityEngine;

namespace BraraVan.Base
{
    /// <summary>
    /// A tile position on the level grid, x and z across the floor and y up.
    /// </summary>
    public struct Position3 : IPosition, System.IEquatable<Position3>
    {
        /// <summary>
        /// The four directions keep y at 0, so adding one moves a single tile across the floor,
        /// e.g. (2, 1, 5) + forward = (2, 1, 6).
        /// </summary>
        public static readonly Position3 zero = new Position3(0, 0, 0);
        public static readonly Position3 forward = new Position3(0, 0, 1);
        public static readonly Position3 right = new Position3(1, 0, 0);
        public static readonly Position3 back = new Position3(0, 0, -1);
        public static readonly Position3 left = new Position3(-1, 0, 0);

        public int x;
        public int y;
        public int z;

        public Position3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Each axis is rounded on its own, e.g. (1.4, 0.2, 2.6) gives (1, 0, 3).
        /// </summary>
        public static Position3 RoundedVector(Vector3 v)
        {
            return new Position3(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
        }

        /// <summary>
        /// Counts the vertical step too, e.g. from (0, 0, 0) to (2, 1, -3) is 2 + 1 + 3 = 6.
        /// </summary>
        public int GetManhattanDistanceTo(Position3 other)
        {
            return System.Math.Abs(x - other.x) + System.Math.Abs(y - other.y) + System.Math.Abs(z - other.z);
        }

        public static Position3 operator +(Position3 a, Position3 b)
        {
            return new Position3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static bool operator ==(Position3 a, Position3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Position3 a, Position3 b)
        {
            return !(a == b);
        }

        public bool Equals(Position3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // A null or a value of any other type gives false.
            return obj is Position3 && this == (Position3)obj;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }
}
