/*
 * Request and response bodies for leaving a league; their property names become the JSON keys when
 * serialized.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class LeaveLeagueRequest
    {
        public int user_id { get; set; }
        public int league_id { get; set; }
    }

    public class LeaveLeagueResponse
    {
        public bool result { get; set; }
        public int league_id { get; set; }
    }
}
