/*
 * Base input mode whose handlers all do nothing, for subclasses to override; ExecuteOrder hands an
 * order to the OrderDispatcher queue.
 */
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.Input
{
	public class InputMode
	{
		public InputManager Manager { get; set; }
		public OrderDispatcher OrderDispatcher { get; set; }

		public InputMode() {}
		public virtual void mouseDown(InputManager.MouseFunction button) {}
		public virtual void mouseUp(InputManager.MouseFunction button) {}
		public virtual void mouseWheel(int delta) {}
		public virtual void setMouseOverHex(Hex? mouseOverHex) {}
		public virtual void Start(Hex? mouseOverHex) {}
		public virtual void Stop() {}
		
		public virtual void MiddleMouseDown() {}

		public virtual void ExecuteOrder(Order order)
		{
			// OrderDispatcher must be set before this is called.
			OrderDispatcher.Queue(order);
		}
	}
}
