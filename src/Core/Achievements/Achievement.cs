/*
 * Plain data record of one achievement: id, name, description, points, category id, hidden flag,
 * and the required stat and achievement bundles.
 */
namespace GalsaNia.BW.Game.Core.Achievements
{
    public class Achievement
    {
        public int id;
        public string name;
        public string description;
        public int points;
        public int cat_id;
        public bool hidden;
        public RequiredStatBundle[] childStats;
        public RequiredAchievementBundle[] child_achievements;
    }
}
