/*
 * Request and reply shapes for syncing user stats: a UserStat array in, a boolean result out.
 */
using GalsaNia.BW.Game.Core.Achievements;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class SyncUserStatsRequest
    {
        public UserStat[] userStats {get; set;}
    }

    public class SyncUserStatsResponse
    {
        public bool result {get; set; }
    }
}
