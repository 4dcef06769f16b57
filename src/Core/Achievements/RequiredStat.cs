/*
 * Plain data record pairing a stat's required value with the user's current value.
 */
namespace GalsaNia.BW.Game.Core.Achievements
{
    public class RequiredStat
    {
        public int id;
        public int parent_id;
        public int stat_id;
        public int req_value;
        public int users_value;
    }
}
