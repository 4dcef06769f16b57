/*
 * Response payload carrying the watchlist as an array of entries.
 */
using GalsaNia.BW.Game.Core.Messaging;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetWatchlistResponse
    {
        public WatchlistEntry[] watchlist { get; set; }
    }
}
