namespace GalsaNia.BW.Game.Core
{
	/// <summary>
	/// The six sides of a hex, clockwise from the top. Code casts these to 0..5 (neighbours,
	/// street bits, the opposite side as (d + 3) % 6), so the order is fixed.
	/// </summary>
	public enum SegmentDirection
	{
		North,
		NorthEast,
		SouthEast,
		South,
		SouthWest,
		NorthWest,
		None
	}

	/// <summary>
	/// The six corners of a hex, clockwise from the top left, and its centre. HexGrid.CORNERS is
	/// indexed by the corners; MapTopography keeps the centre in the slot before them, so it is -1.
	/// </summary>
	public enum CornerDirection
	{
		NorthWest,
		NorthEast,
		East,
		SouthEast,
		SouthWest,
		West,
		Center = -1
	}

	/// <summary>
	/// How a segment meets its neighbours.
	/// </summary>
	[System.Flags]
	public enum SegmentConnection
	{
		Concave = 1,
		Convex = 2,
		Vexcave = 4,
		Cavex = 8,
		Terminal = 16
	}
}
