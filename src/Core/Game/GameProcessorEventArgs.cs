/*
 * Carries the player and a flag telling whether the event follows a load, for game processor
 * events.
 */
using System;

namespace GalsaNia.BW.Game.Core.Game
{
    public class GameProcessorEventArgs : EventArgs
    {
        public Player Player { get; set;}
        public bool IsAfterLoad { get; set; }

        public GameProcessorEventArgs(Player player, bool isAfterLoad)
        {
            Player = player;
            IsAfterLoad = isAfterLoad;
        }
    }
}
