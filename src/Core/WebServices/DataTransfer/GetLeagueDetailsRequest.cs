namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
	/// <summary>
	/// Get league details request.
	/// </summary>
	public class GetLeagueDetailsRequest
	{
		/// <summary>
		/// Gets or sets the league_id.
		/// </summary>
		/// <value>The league_id.</value>
		public int league_id { get; set; }
	}
}
