/*
 * Holds an online user's profile, match counts and watchlist and blocklist flags.
 */
namespace GalsaNia.BW.Game.Core.Model
{
	public class OnlineProfile
	{
		public OnlineUser user;
		public OnlineMPStats mp_stats;
		public int finished_matches;
		public int played_matches;
		public int won_matches;
		public bool on_watchlist;
		public bool on_blocklist;
	}
}
