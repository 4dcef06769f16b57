namespace GalsaNia.BW.Game.Core.Units.Properties
{
    /// <summary>
    /// How a PropertyMod changes a value. PropertySet applies them in this order.
    /// </summary>
    public enum PropertyModifierOperation
    {
        SET,
        ADD,
        MULTIPLY
    }
}
