/*
 * Event data naming a container unit and the unit loaded into it; the container is also passed on
 * as the base Unit.
 */
namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
    public class LoadedUnitEventArgs : UnitEventArgs
    {
        public Unit ContainerUnit;
        public Unit LoadedUnit;

        public LoadedUnitEventArgs(Unit container, Unit loadedUnit) : base(container)
        {
            ContainerUnit = container;
            LoadedUnit = loadedUnit;
        }
    }
}
