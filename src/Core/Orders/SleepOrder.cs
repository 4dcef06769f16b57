/*
 * Defines an order that adds nothing to the base Order class.
 */
namespace GalsaNia.BW.Game.Core.Orders
{
    public class SleepOrder : Order
    {
        public SleepOrder()
        {
        }

        public SleepOrder(IOrderExecuter executer)
            : base(executer)
        {
        }
    }
}
