using UnityEngine;

namespace BraraVan.Base.Helpers.Randomness
{
    public static class Probabilities
    {
        /// <summary>
        /// Scales the weights into shares that sum to 1.
        /// </summary>
        public static float[] Normalize(float[] weights)
        {
            float sum = 0f;
            foreach (var w in weights)
                sum += w;

            var shares = new float[weights.Length];
            for (int i = 0; i < weights.Length; i++)
                shares[i] = weights[i] / sum;
            return shares;
        }

        /// <summary>
        /// Picks an index with the chance of its share, using the engine's Random. Rounding that
        /// leaves the sum just below 1 falls to the last index with a share.
        /// </summary>
        public static int GetRandomIndex(float[] shares)
        {
            float r = Random.value;
            int last = 0;
            for (int i = 0; i < shares.Length; i++)
            {
                if (shares[i] <= 0f)
                    continue;
                last = i;
                r -= shares[i];
                if (r < 0f)
                    return i;
            }
            return last;
        }
    }
}
