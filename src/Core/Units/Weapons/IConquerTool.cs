namespace GalsaNia.BW.Game.Core.Units.Weapons
{
    /// <summary>
    /// A tool that conquers, with the power it conquers with for a unit.
    /// </summary>
    public interface IConquerTool
    {
        int GetPower(Unit unit);
    }
}
