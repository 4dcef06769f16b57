using GalsaNia.BW.Game.Core.AI.Intel;
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.AI.Behavior
{
	/// <summary>
	/// A node of a unit's behaviour tree: it plans, says how urgent (Priority) and how good
	/// (Rating) its plan is, adds its effect to a forecast and gives the order that carries it out.
	/// </summary>
	public interface IBehaviorTreeNode
	{
		int Priority { get; }

		float Rating { get; }

		Order Act();

		void Plan();

		void Simulate(Forecast forecast);
	}
}
