/*
 * Result of a set-watchlist call: a flag and a watchlist entry.
 */
using GalsaNia.BW.Game.Core.Messaging;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
	public class SetWatchlistResponse
	{
		public bool result { get; set; }
		public WatchlistEntry entry { get; set; }
	}
}
