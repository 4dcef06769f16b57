namespace GalsaNia.BW.Game.Core.Highlights
{
	/// <summary>
	/// What a highlighted hex shows; the renderer picks its texture and behaviour by it.
	/// </summary>
	public enum HighlightType
	{
		CURSOR,
		GRID,
		ACCESSABLE,
		JAMMED,
		DANGEROUS,
		SELECTED_UNIT,
		ACCESSABLE_MOUSE_OVER,
		ATTACKABLE_MOUSE_OVER,
		MOVEDIRECTION,
		ATTACK_RANGE,
		NEUTRAL,
		ATTACK_RANGE_INSTANT,
		MAPOBJECT,
		DEPLOYMENT_ZONE
	}
}
