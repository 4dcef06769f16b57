/*
 * Request payload for creating an online game: players, map identity and data, game name and
 * maximum response time.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class CreateGameRequest
    {
        public OnlineGamePlayer[] players { get; set; }
        public string mapGuid { get; set; }
        public string mapData { get; set; }
        public string name { get; set; }
        public int maxResponseTime { get; set; }
    }
}
