namespace GalsaNia.BW.Game.Core.Units.Properties
{
    /// <summary>
    /// Marks what can spread an aura (units and map objects).
    /// </summary>
    public interface IAuraSource
    {
    }
}
