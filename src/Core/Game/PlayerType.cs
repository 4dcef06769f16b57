namespace GalsaNia.BW.Game.Core.Game
{
    /// <summary>
    /// Who plays a player: a person at this machine, the computer, or someone online. Saves store
    /// the number, so the order is fixed.
    /// </summary>
    public enum PlayerType
    {
        LocalHuman,
        LocalAI,
        Remote
    }
}
