/*
 * Plain data holder pairing a name with one RequiredAchievement child.
 */
using GalsaNia.BW.Game.Core.Resources.Serialization;

namespace GalsaNia.BW.Game.Core.Achievements
{
    public class RequiredAchievementBundle
    {
        public string name;
        public RequiredAchievement child;
    }
}
