using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Game
{
    /// <summary>
    /// Basisklasse für Spielmodi.
    /// </summary>
    public abstract class GameMode
    {
        /// <summary>
        /// Each game mode defines how a turn is ended.
        /// </summary>
        public abstract void EndTurn();
    }
}
