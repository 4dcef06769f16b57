using GalsaNia.BW.Game.Core.League;
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
	/// <summary>
	/// Response from the WebService. It will contain information about the league and its members.
	/// </summary>
	public class GetLeagueDetailsResponse
	{
		/// <summary>
		/// Gets or sets the league.
		/// </summary>
		/// <value>The league.</value>
		public OnlineLeague league { get; set; }
		
		/// <summary>
		/// Gets or sets the member.
		/// </summary>
		/// <value>The member.</value>
		public OnlineProfile[] member { get; set; }
	}
}
