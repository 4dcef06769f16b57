/*
 * Plain data record with public fields tying a parent to a required achievement.
 */
namespace GalsaNia.BW.Game.Core.Achievements{
    public class RequiredAchievement
    {
        public int id;
        public int parent_id;
        public int achievement_id;//(required type select)
        public bool users_value;
    }
}
