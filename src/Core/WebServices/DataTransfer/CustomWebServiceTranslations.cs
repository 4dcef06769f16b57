/*
 * Plain data classes for web service messages: leaving a game by id, requesting achievement data
 * with a hidden flag, and the returned statistics, categories, achievements, open achievements and
 * leagues. Each class only holds public fields or settable properties for the values its message
 * carries.
 */
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Achievements;
using GalsaNia.BW.Game.Core.League;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer {
    public class LeaveGameRequest {
        public int gameId;
    }

    public class LeaveGameResponse {
        public bool success;
    }

    public class GetAchievementDataRequest
    {
        public bool hidden { get; set; }
    }

    public class GetAchievementDataResponse
    {
        public Stat[] statistics { get; set; }
        public UserStat[] user_statistics { get; set; }
        public Category[] categories { get; set; }
        public Achievement[] achievements { get; set; }
        public UserAchievement[] user_achievements { get; set; }
        public Achievement[] user_open_achievements { get; set; }
    }

    public class GetMyLeaguesResponse {
        public OnlineLeague[] myLeagues { get; set; }
    }
}
