namespace GalsaNia.BW.Game.Core.Units.Modules.Interfaces
{
    /// <summary>
    /// A part of a unit that the unit can use on itself, such as switching mode.
    /// </summary>
    public interface IUnitSelfInteractionProvider
    {
        CanInteractResult CanSelfInteract();

        bool SelfInteract();
    }
}
