using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.Units
{
	/// <summary>
	/// Something a unit can do or has, shown with its title, text and icon.
	/// </summary>
	public interface IUnitSkill
	{
		string Title { get; }

		string Text { get; }

		string Icon { get; }

		bool Passive { get; }

		/// <summary>
		/// The order that uses the skill, or null when it needs none.
		/// </summary>
		Order Execute();
	}
}
