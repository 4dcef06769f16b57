namespace GalsaNia.BW.Game.Core.Units
{
	/// <summary>
	/// Unit properties.
	/// </summary>
	public class UnitProperties
	{
	}
}
