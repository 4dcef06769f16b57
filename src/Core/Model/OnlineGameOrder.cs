/*
 * Holds one order as an id and its data string.
 */
namespace GalsaNia.BW.Game.Core.Model
{
	public class OnlineGameOrder
	{
		public int orderId;
		public string orderData;
	}
}
