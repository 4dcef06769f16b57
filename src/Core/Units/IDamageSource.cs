namespace GalsaNia.BW.Game.Core.Units
{
    /// <summary>
    /// Whatever deals damage, and the team it fights for.
    /// </summary>
    public interface IDamageSource
    {
        int GetTeam();
    }
}
