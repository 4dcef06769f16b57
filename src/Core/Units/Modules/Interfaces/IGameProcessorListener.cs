using GalsaNia.BW.Game.Core.Game;

namespace GalsaNia.BW.Game.Core.Units.Modules.Interfaces
{
    /// <summary>
    /// A part of a unit that acts when a turn starts or ends.
    /// </summary>
    public interface IGameProcessorListener
    {
        /// <summary>
        /// isAfterLoad is set when the turn resumes from a save game.
        /// </summary>
        void TurnStarted(Player player, bool isAfterLoad);

        void TurnEnded(Player player);
    }
}
