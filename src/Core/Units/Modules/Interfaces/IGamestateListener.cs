using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Units.Modules.Interfaces
{
    /// <summary>
    /// A part of a unit that keeps state in the unit's node of a save game.
    /// </summary>
    public interface IGamestateListener
    {
        void LoadGameState(IGraphSerializer unitNode);

        void SaveGameState(IGraphSerializer unitNode);
    }
}
