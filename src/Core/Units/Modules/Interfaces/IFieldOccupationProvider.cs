using GalsaNia.BW.Game.Core.Layers;

namespace GalsaNia.BW.Game.Core.Units.Modules.Interfaces
{
    /// <summary>
    /// A part of a unit that says how its field looks to another unit's movement.
    /// </summary>
    public interface IFieldOccupationProvider
    {
        void GetOccupationFlags(Unit unit, Hex field, ref NavLayer.FieldOccupationFlags occupation);

        MovementModule.PathPruning GetPathPruning(Unit unit);
    }
}
