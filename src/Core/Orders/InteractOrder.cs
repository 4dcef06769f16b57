/*
 * Order subtype with no members of its own; both constructors only hand off to Order's
 * constructors.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Orders
{
    public class InteractOrder : Order
    {
        public InteractOrder()
        {

        }

        public InteractOrder(IOrderExecuter executer) : base(executer)
        {
        }
    }
}
