/*
 * Request body for creating an open multiplayer game from players, map identifier and data, name
 * and response time limit, and the response carrying the new game's id.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class CreateOpenGameRequest
    {
        public OnlineGamePlayer[] players { get; set; }
        public string mapGuid { get; set; }
        public string mapData { get; set; }
        public string name { get; set; }
        public int maxResponseTime { get; set; }
    }

    public class CreateOpenGameResponse
    {
        public int id;
    }
}
