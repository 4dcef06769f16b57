/*
 * Holds one integer stat value for a user, with its own id.
 */
namespace GalsaNia.BW.Game.Core.Achievements
{
    public class UserStat
    {
        public int id;
        public int stat_id;
        public int user_id;
        public int value;
    }
}
