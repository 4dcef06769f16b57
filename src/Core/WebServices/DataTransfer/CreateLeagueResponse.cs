/*
 * Holds the success flag and the created league returned by league creation.
 */
using GalsaNia.BW.Game.Core.League;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class CreateLeagueResponse
    {
        public bool result { get; set; }
        public OnlineLeague league { get; set; }
    }
}
