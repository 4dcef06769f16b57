/*
 * Plain request and response shapes for web service calls: joining a game with a team, listing a
 * game's players, and deleting a map by id. They carry data only and hold no logic.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
	public class JoinGameRequest
	{
		public int gameId { get; set; }
		public int team { get; set; }
	}
	public class JoinGameResponse
	{
		public int gameId { get; set; }
	}

	public class GetPlayersRequest
	{
		public int gameId { get; set; }
	}

	public class GetPlayersResponse
	{
		public OnlineGamePlayer[] players { get; set; }
	}
	public class DeleteMapRequest
	{
		public int id { get; set; }
	}

	public class DeleteMapResponse
	{
		public bool success { get; set; }
	}

}
