using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Gamestate {
    /// <summary>
    /// A descriptor that holds all the necessary informationto serialize and restore a game instance.
    /// A GameDescriptor is used for serialization/deserialization into files and to transfer the entire
    /// gamestate over MP connections.
    /// </summary>
    public class GameDescriptor {
        public GameDescriptor() {

        }

        /// <summary>
        /// Stored next to the serialized state; the whole pair is needed to rebuild a game.
        /// </summary>
        public Player[] Players { get; set; }
        public IGraphSerializer GameState { get; set; }
    }
}
