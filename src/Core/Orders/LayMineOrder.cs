/*
 * Marks a field interaction as mine laying. It adds no data, so it serializes exactly like
 * FieldInteractOrder under its own type name.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class LayMineOrder : FieldInteractOrder
    {
        public LayMineOrder()
        {
        }

        public LayMineOrder(Unit executer, Hex targetField) : base(executer, targetField)
        { }
    }
}
