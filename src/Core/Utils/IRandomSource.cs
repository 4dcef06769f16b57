using System.Collections.Generic;

namespace GalsaNia.BW.Game.Core.Utils
{
    /// <summary>
    /// The game's source of chance: damage rolls, choices.
    /// </summary>
    public interface IRandomSource
    {
        /// <summary>
        /// A value from min to max.
        /// </summary>
        double NextDouble(double min, double max);

        /// <summary>
        /// One item of the list, picked by chance.
        /// </summary>
        T GetItem<T>(IList<T> items);
    }
}
