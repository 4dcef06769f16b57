/*
 * Turns a list of integers into a repeatable pseudo-random float between 0 and 1.
 */
using GalsaNia.BW.Game.Core.Utils;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.MathUtils
{
    public class Scrambler
    {
        /// <summary>
        /// Takes numbers, scrambles those
        /// </summary>
        public static float Scramble(params int[] input)
        {
            uint hash = 0u;
            for (int i = 0; i < input.Length; i++)
            {
                // Each input is mixed on its own and the results are summed, so input order does
                // not change the output.
                uint v = unchecked((uint)input[i] * (214013) + 2531011);
                v ^= v << 13;
                v ^= v >> 17;
                v ^= v << 5;
                hash += v;
            }

            // Keeps the low 15 bits, 0 to 32767, so the result spans 0.0 to 1.0 inclusive.
            return (float)((hash & 32767) / 32767d);
        }
    }
}
