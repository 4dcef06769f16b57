/*
 * Keeps a client-side copy of one user's achievement data and sends stat increments to the
 * achievement web service. init requests all data, and getData_onComplete fills the dictionaries
 * and raises OnInitialized; until then IncreaseStat, SetAchievement and SyncUserStats do nothing.
 * Stat increments collect in localUserStats as deltas. Update calls SyncUserStats once per
 * cooldown, and the completion handler moves the sent deltas into userStats. shutdown empties
 * every collection so init can run again for another user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.WebServices;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.Achievements
{
    public class AchievementManager
    {
        /// <summary>
        /// Length of the sync interval that Update counts down by deltaTime; init also starts the
        /// countdown at this value.
        /// </summary>
        private const float COOLDOWN_TIME = 60f;
        
        public bool initialized { get; private set; }
        public Dictionary<int, Stat> stats { get; private set; }
        /// <summary>
        /// Stat values as last known from the server, keyed by stat_id.
        /// </summary>
        public Dictionary<int, UserStat> userStats { get; private set; }
        /// <summary>
        /// Increments not yet sent, keyed by stat_id and starting at zero after loading;
        /// SyncUserStats sends these deltas and its completion handler subtracts what was sent.
        /// </summary>
        public Dictionary<int, UserStat> localUserStats { get; private set; }
        public Dictionary<int, Achievement> achievements { get; private set; }
        public Dictionary<int, UserAchievement> userAchievements { get; private set; }
        /// <summary>
        /// Achievements the user has not earned yet, keyed by achievement id;
        /// setAchievement_onComplete removes entries as the server grants them.
        /// </summary>
        public Dictionary<int, Achievement> user_open_achievements { get; private set; }
        public Dictionary<int, Category> categories { get; private set; }

        /// <summary>
        /// Raised both when loading finishes and when shutdown clears the data, so handlers must
        /// read initialized to tell the two apart.
        /// </summary>
        public EventHandler OnInitialized;

        private RemoteServices _web;
        private GameApplication _app;
        private AchievementUnlockManager _unlocker;

        private int currentUserId;
        private float updateCoolDown;
        /// <summary>
        /// Copies of the deltas in the sync request now under way; null when no request is
        /// outstanding.
        /// </summary>
        private UserStat[] pendingUserStats;

        public AchievementManager(GameApplication gameApp)
        {
            _app = gameApp;

            _web = gameApp.Web;

            // These handlers stay attached for the whole life of this object, and onError serves
            // all three requests.
            _web.AchievementService.syncUserStats.onComplete += syncUserStats_onComplete;
            _web.AchievementService.syncUserStats.onError += onError;
            _web.AchievementService.getData.onComplete += getData_onComplete;
            _web.AchievementService.getData.onError += onError;
            _web.AchievementService.setAchievement.onComplete += setAchievement_onComplete;
            _web.AchievementService.setAchievement.onError += onError;

            userStats = new Dictionary<int, UserStat>();
            localUserStats = new Dictionary<int, UserStat>();
            stats = new Dictionary<int, Stat>();
            userAchievements = new Dictionary<int, UserAchievement>();
            achievements = new Dictionary<int, Achievement>();
            user_open_achievements = new Dictionary<int, Achievement>();
            categories = new Dictionary<int, Category>();

            _unlocker = new AchievementUnlockManager(this, _app);

            initialized = false;
        }

        /// <summary>
        /// When already initialized it only logs; otherwise it stores the user, restarts the sync
        /// countdown and requests the data, and initialization then finishes asynchronously in
        /// getData_onComplete.
        /// </summary>
        public void init(int userId)
        {
            if (!initialized)
            {
                currentUserId = userId;
                updateCoolDown = COOLDOWN_TIME;
                _web.AchievementService.GetData(true);
            }
            else
                Logger.Log("Notice: AchievementManager is already initialized!", LogLevel.Log);
        }

        /// Called when a mission is finished successfully
        public void UnlockMissionDoneAchievement(int missionNumber)
        {
            _unlocker.UnlockMissionAchievementSteam(missionNumber, "primaryGoals");
        }

        private void getData_onComplete(GetAchievementDataResponse response)
        {
            // Dictionary.Add throws if an id repeats, whether within the response or against data
            // already held, so each id must appear only once per load.
            foreach (Category cat in response.categories)
            {
                categories.Add(cat.id, cat);
            }
           
            foreach (Stat stat in response.statistics)
            {
                stats.Add(stat.id, stat);
            }

            foreach (UserStat userStat in response.user_statistics)
            {
                userStats.Add(userStat.stat_id, userStat);

                // Each local entry copies the server stat's ids with a value of 0, so
                // localUserStats has exactly the keys of userStats; IncreaseStat relies on this.
                UserStat st = new UserStat();
                st.id = userStat.id;
                st.stat_id = userStat.stat_id;
                st.user_id = userStat.user_id;
                st.value = 0;

                localUserStats.Add(userStat.stat_id, st);
            }

            foreach (Achievement achievement in response.achievements)
            {
                achievements.Add(achievement.id, achievement);
            }

            foreach (Achievement achievement in response.user_open_achievements)
            {
                user_open_achievements.Add(achievement.id, achievement);
            }

            foreach (UserAchievement userAchievement in response.user_achievements)
            {
                userAchievements.Add(userAchievement.achievement_id, userAchievement);
            }

            if (!initialized)
            {
                initialized = true;
                Logger.Log("AchievementManager initialized for user " + currentUserId + "!",LogLevel.Log);
                if (OnInitialized != null)
                    OnInitialized(this, new EventArgs());
            }
        }

        public void SyncUserStats()
        {
            if (initialized)
            {
                // The request gets copies rather than the live entries, so increments made while
                // it is pending stay in localUserStats and are not counted as sent.
                UserStat[] userStatsToSync = localUserStats.Values.Select(s => new UserStat { id = s.id, stat_id = s.stat_id, user_id = s.user_id, value = s.value }).ToArray<UserStat>();
                pendingUserStats = userStatsToSync;
                _web.AchievementService.SyncUserStats(userStatsToSync);
            }
            else
                Logger.Log("Notice: Call of SyncUserStats() aborted. AchievementManager not initialized!", LogLevel.Log);
        }

        /// <summary>
        /// On success the sent delta is moved: if 3 was sent and 2 more increments came meanwhile,
        /// userStats gains 3 and the local value drops from 5 to 2. When the call does not succeed,
        /// the local values stay and go out with the next sync.
        /// </summary>
        private void syncUserStats_onComplete(SyncUserStatsResponse response)
        {
            if (response.result == true && pendingUserStats != null)
            {
                foreach (UserStat sent in pendingUserStats)
                {
                    userStats[sent.stat_id].value += sent.value;
                    localUserStats[sent.stat_id].value -= sent.value;
                }
            }
            pendingUserStats = null;
        }

        /// <summary>
        /// Ignored before initialization and for stat ids the server did not return; otherwise it
        /// adds one to the unsent delta, which reaches the server at the next sync.
        /// </summary>
        public void IncreaseStat(int statId)
        {
            if (initialized)
            {
                if (userStats.ContainsKey(statId) == true)
                {
                    localUserStats[statId].value++;
                }
            }
        }

        /// <summary>
        /// Skips ids already recorded as earned. The record is added only when the server confirms,
        /// so repeated calls before that confirmation send the request again.
        /// </summary>
        public void SetAchievement(int achievementId)
        {
            if (initialized)
            {
                if (userAchievements.ContainsKey(achievementId) == false)
                {
                    _web.AchievementService.SetAchievement(achievementId, currentUserId);
                }
            }
        }

        /// <summary>
        /// result_id is the achievement id, and storing it in userAchievements makes later
        /// SetAchievement calls for it do nothing.
        /// </summary>
        private void setAchievement_onComplete(SetAchievementResponse response)
        {
            if (response.result == true)
            {
                user_open_achievements.Remove(response.result_id);
                UserAchievement ua = new UserAchievement();
                ua.id = 1;
                ua.user_id = currentUserId;
                ua.achievement_id = response.result_id;
                userAchievements[ua.achievement_id] = ua;
            }
        }

        /// <summary>
        /// Before initialization every error is taken to mean the server is unreachable, and only a
        /// notice is logged; after it, the error itself is logged.
        /// </summary>
        private void onError(JsonRpcError error)
        {
            // Did we not initialize?
            // If so, the failed initialization might have been caused
            // by the server not being available, so leave a warning:
            if (!initialized)
            {
                Logger.Log("Notice: Achievement-Server did not respond! AchievementManager has not been initialized!", LogLevel.Log);
                return;
            }
            Logger.Log(error);
        }

        /// <summary>
        /// Unsent increments in localUserStats are dropped, not synced, and clearing
        /// pendingUserStats means a sync reply arriving afterwards moves nothing.
        /// </summary>
        public void shutdown()
        {
            if (initialized)
            {
                Logger.Log("AchievementManager shutting down for user " + currentUserId +"!",LogLevel.Log);
                // These dictionaries are not really needed anymore.
                userStats = new Dictionary<int, UserStat>();
                localUserStats = new Dictionary<int, UserStat>();
                pendingUserStats = null;
                stats = new Dictionary<int, Stat>();
                userAchievements = new Dictionary<int, UserAchievement>();
                achievements = new Dictionary<int, Achievement>();
                user_open_achievements = new Dictionary<int, Achievement>();
                categories = new Dictionary<int, Category>();

                // Set initialize to false so that AchievementManager can be 
                // initialized for users without software reset: 
                initialized = false;
                // Send notification:
                if (OnInitialized != null)
                    OnInitialized(this, new EventArgs());
            }
            else
                Logger.Log("Notice: Shutdown of AchievementManager failed. AchievementManager is not initialized!", LogLevel.Log);
        }

        /// Derieved from GameApplication. Call this within the game loop.
        internal void Update(float deltaTime)
        {
            // With a cooldown of 60 and a deltaTime of 0.5 per call, the sync fires on the 120th
            // call; the cooldown is then set back to 60 rather than carried over, so any overshoot
            // below zero is lost.
            if (initialized)
            {
                updateCoolDown -= deltaTime;

                // If cooldown has expired, sync user stats and reset cooldown: 
                if (updateCoolDown <= 0f)
                {
                    /// Stat 35 = "ingame time" (see database in achievement server)
                    IncreaseStat(35);
                    // The ingame-time increment is made just before the sync, so it goes out in
                    // the same request.
                    SyncUserStats();
                    updateCoolDown = COOLDOWN_TIME;
                }
            }
        }
    }
}
