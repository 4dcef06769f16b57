namespace GalsaNia.BW.Game.Core.Input {
using GalsaNia.BW.Game.Core.Highlights;
using GalsaNia.BW.Game.Core.Orders;
using GalsaNia.BW.Game.Core.Units;
/// <summary>
/// Basic input mode for user to interact with the application and the world.
/// Used for unselected units
/// </summary>
public class DefaultInputMode : BaseInputMode {
	private AttackRangeOverlay _attackRangeHighlight;

	public DefaultInputMode(Map map) : base(map) {
		_attackRangeHighlight = new AttackRangeOverlay(map.Highlights, map.Visibility);
	}

	public override void Stop() {
		// Passing null hides the attack range that was shown for the last hovered unit.
		_attackRangeHighlight.ShowAttackRange((Unit)null);
	}

	protected override void update() {
		base.update();
		// The range of whatever unit is under the cursor is shown; null hides it.
		_attackRangeHighlight.ShowAttackRange(mouseOverUnit);
	}
}
}
