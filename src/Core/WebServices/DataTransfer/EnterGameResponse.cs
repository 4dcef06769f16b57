/*
 * Response payload for entering a game: its descriptor, its map data as a string, and its players.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class EnterGameResponse
    { 
        public OnlineGameDescriptor game { get; set; }
        public string mapData { get; set; }
        public OnlineGamePlayer[] players { get; set; }  
    }
}
