namespace BraraVan.Base.Helpers.Randomness
{
    /// <summary>
    /// 3D simplex noise: smooth pseudo-random values that depend only on the point.
    /// </summary>
    public static class SimplexNoise
    {
        private const float F3 = 1f / 3f;
        private const float G3 = 1f / 6f;

        private static readonly int[][] grad3 =
        {
            new[] { 1, 1, 0 }, new[] { -1, 1, 0 }, new[] { 1, -1, 0 }, new[] { -1, -1, 0 },
            new[] { 1, 0, 1 }, new[] { -1, 0, 1 }, new[] { 1, 0, -1 }, new[] { -1, 0, -1 },
            new[] { 0, 1, 1 }, new[] { 0, -1, 1 }, new[] { 0, 1, -1 }, new[] { 0, -1, -1 }
        };

        private static readonly int[] perm = CreatePermutation();

        private static int[] CreatePermutation()
        {
            // A fixed shuffle, so the noise is the same in every run.
            var rng = new System.Random(0);
            var p = new int[512];
            for (int i = 0; i < 256; i++)
                p[i] = i;
            for (int i = 255; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            for (int i = 0; i < 256; i++)
                p[i + 256] = p[i];
            return p;
        }

        /// <summary>
        /// The noise at the point, scaled from -1..1 to 0..1.
        /// </summary>
        public static float NormalizedNoise(float x, float y, float z)
        {
            float n = (Noise(x, y, z) + 1f) * 0.5f;
            return n < 0f ? 0f : n > 1f ? 1f : n;
        }

        public static float Noise(float x, float y, float z)
        {
            // Skews the input space to find the simplex cell, then unskews back.
            float s = (x + y + z) * F3;
            int i = (int)System.Math.Floor(x + s);
            int j = (int)System.Math.Floor(y + s);
            int k = (int)System.Math.Floor(z + s);
            float t = (i + j + k) * G3;
            float x0 = x - (i - t), y0 = y - (j - t), z0 = z - (k - t);

            // The second and third corners of the simplex, by the order of the offsets.
            int i1, j1, k1, i2, j2, k2;
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }

            int ii = i & 255, jj = j & 255, kk = k & 255;
            float n = Corner(x0, y0, z0, perm[ii + perm[jj + perm[kk]]])
                + Corner(x0 - i1 + G3, y0 - j1 + G3, z0 - k1 + G3, perm[ii + i1 + perm[jj + j1 + perm[kk + k1]]])
                + Corner(x0 - i2 + 2f * G3, y0 - j2 + 2f * G3, z0 - k2 + 2f * G3, perm[ii + i2 + perm[jj + j2 + perm[kk + k2]]])
                + Corner(x0 - 1f + 3f * G3, y0 - 1f + 3f * G3, z0 - 1f + 3f * G3, perm[ii + 1 + perm[jj + 1 + perm[kk + 1]]]);
            // Scales the sum of the four corners to about -1..1.
            return 32f * n;
        }

        private static float Corner(float x, float y, float z, int hash)
        {
            float t = 0.6f - x * x - y * y - z * z;
            if (t < 0f)
                return 0f;
            var g = grad3[hash % 12];
            t *= t;
            return t * t * (g[0] * x + g[1] * y + g[2] * z);
        }
    }
}
