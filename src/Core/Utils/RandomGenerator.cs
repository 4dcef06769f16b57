using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Utils
{
    /// <summary>
    /// Marsaglia's multiply-with-carry generator. Its whole state is Z and W, so a game saved and
    /// loaded, replayed or played on two machines rolls the same numbers.
    /// </summary>
    public class RandomGenerator : IRandomSource
    {
        public RandomGenerator()
        {
            Reseed(362436069, 521288629);
        }

        public uint Z { get; set; }

        public uint W { get; set; }

        public void Reseed(uint z, uint w)
        {
            Z = z;
            W = w;
        }

        /// <summary>
        /// The next 32 random bits; each half steps its own generator.
        /// </summary>
        public uint NextUInt()
        {
            Z = 36969 * (Z & 65535) + (Z >> 16);
            W = 18000 * (W & 65535) + (W >> 16);
            return (Z << 16) + W;
        }

        public double NextDouble(double min, double max)
        {
            // (n + 1) / (2^32 + 2) lies strictly between 0 and 1.
            double unit = (NextUInt() + 1.0) / 4294967298.0;
            return min + (max - min) * unit;
        }

        public T GetItem<T>(IList<T> items)
        {
            return items[(int)(NextUInt() % (uint)items.Count)];
        }
    }
}
