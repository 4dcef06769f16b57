
namespace GalsaNia.BW.Game.Core.Units.UnitEventArgs
{
	/// <summary>
	/// This event represents a team change. It can happen when capturing unit.
	/// </summary>
	public class UnitChangedEventArgs : UnitEventArgs
	{
		/// <summary>
		/// The team the unit is assigned to BEFORE the change.
		/// Use Unit.Team to get the new team.
		/// </summary>
		public int OldTeam;

		/// <summary>
		/// The caller passes the team as it was before the change. The unit itself already carries
		/// the new one.
		/// </summary>
		public UnitChangedEventArgs(Unit unit, int oldTeam)
			: base(unit)
		{
			OldTeam = oldTeam;
		}
	}
}
