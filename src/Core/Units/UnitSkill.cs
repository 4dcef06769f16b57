/*
 * Holds a skill's display text, icon and passive flag, plus an optional callback. Execute runs
 * that callback to produce the order for the skill.
 */
using GalsaNia.BW.Game.Core.Orders;

namespace GalsaNia.BW.Game.Core.Units
{
public class UnitSkill : IUnitSkill
{
	public delegate Order ExecuteSkill();
	private ExecuteSkill _callback;

	public string Title { get; private set; }

	public string Text { get; private set; }

	public string Icon { get; private set; }

	public bool Passive { get; private set; }


	public UnitSkill (string title, string text, string icon, bool passive, ExecuteSkill callback)
	{
		Title = title;
		Text = text;
		Icon = icon;
		Passive = passive;
		_callback = callback;
	}

	/// <summary>
	/// Without a callback, executing the skill produces no order and returns null.
	/// </summary>
	public Order Execute ()
	{
		if (_callback != null) {
			return _callback ();
		} else {
			// simple skills do not need an order
			return null;
		}
	}
}
}
