/*
 * Empty class with only a parameterless constructor and no state.
 */
namespace GalsaNia.BW.Game.Core.Units
{
    public class BaseUnit
    {
        public BaseUnit()
        {
        }
    }
}
