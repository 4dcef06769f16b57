/*
 * Holds three integers: a record id, an achievement id and a user id.
 */
using GalsaNia.BW.Game.Core.Actions;

namespace GalsaNia.BW.Game.Core.Achievements
{
	public class UserAchievement
	{
		public int id;
		public int achievement_id;
		public int user_id;
	}
}
