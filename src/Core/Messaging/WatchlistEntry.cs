/*
 * Plain data record linking a user to a watched friend's ID and name.
 */
namespace GalsaNia.BW.Game.Core.Messaging
{
	public class WatchlistEntry
	{
        public int id;
        public int user_id;
        public int friend_id;
        public string friend_name;
	}
}
