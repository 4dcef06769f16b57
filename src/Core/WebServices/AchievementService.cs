/*
 * Wraps three remote achievement methods as JSON-RPC calls through the base service queue. Each
 * method has one AsyncCall object, created in the constructor with its method name and URL and
 * reused for every request.
 */
using GalsaNia.BW.Game.Core.Achievements;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.WebServices;

public class AchievementService : BaseService
{
    public AsyncCall<SyncUserStatsResponse> syncUserStats;
    public AsyncCall<SetAchievementResponse> setAchievement;
    public AsyncCall<GetAchievementDataResponse> getData;

    public AchievementService(JsonRpcMessageQueue queue, string url) : base(queue, url)
    {
        syncUserStats = new AsyncCall<SyncUserStatsResponse>("syncUserStats", url);
        setAchievement = new AsyncCall<SetAchievementResponse>("setAchievement", url);
        getData = new AsyncCall<GetAchievementDataResponse>("getData", url);
    }

    public void SyncUserStats(UserStat[] userStats)
    {
        // The request object becomes the single parameter of the JSON-RPC call.
        CallJsonRpc(syncUserStats, new SyncUserStatsRequest{userStats = userStats});
    }

    public void GetData(bool hidden)
    {
        // The flag is sent in the request as hidden.
        CallJsonRpc(getData, new GetAchievementDataRequest{hidden = hidden});
    }

    public void SetAchievement(int achievementId, int userId)
    {
        CallJsonRpc(setAchievement, new SetAchievementRequest{achievementId = achievementId});
    }
}
