using System;

namespace GalsaNia.BW.Game.Core.Game {
    /// <summary>
    /// Eventargs that only contain a player. 
    /// </summary>
    public class PlayerEventArgs : EventArgs {
        /// <summary>
        /// Settable, so a handler can replace the player.
        /// </summary>
        public Player Player { get; set; }

        public PlayerEventArgs(Player player) : base() {
            Player = player;
        }
    }
}
