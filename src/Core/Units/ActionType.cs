namespace GalsaNia.BW.Game.Core.Units
{
	/// <summary>
	/// The kinds of action a unit spends in a turn.
	/// </summary>
	public enum ActionType
	{
		Attack,
		Move,
		Joker,
		Repair,
		Hide
	}
}
