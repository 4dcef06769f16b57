namespace GalsaNia.BW.Game.Core.Layers
{
	/// <summary>
	/// Prices the steps of a NavLayer flood.
	/// </summary>
	public interface INavNodeCostProvider
	{
		/// <summary>
		/// The cost of entering next from from, with combinedCost spent so far; negative when next
		/// can't be entered.
		/// </summary>
		int GetNodeEntryCost(Hex next, int combinedCost, Hex from);

		/// <summary>
		/// Whether the step from from to next may follow the step from last.
		/// </summary>
		bool Validate(Hex last, Hex from, Hex next);
	}
}
