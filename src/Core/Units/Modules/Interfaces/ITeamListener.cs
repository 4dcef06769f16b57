namespace GalsaNia.BW.Game.Core.Units.Modules.Interfaces
{
    /// <summary>
    /// A part of a unit that acts when the unit changes team.
    /// </summary>
    public interface ITeamListener
    {
        void ChangeTeam(int oldTeam, int newTeam);
    }
}
