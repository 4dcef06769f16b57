/*
 * Wraps a Steam session. The constructor initialises it and logs any failure instead of throwing,
 * which leaves the wrapper inert. GrantAchievement only sets the achievement and marks stats
 * dirty; the next Update pumps Steam, stores stats once and clears the flag.
 */
using System;
using GalsaNia.BW.Game.Core.Utils;
using ManagedSteam;

namespace GalsaNia.BW.Game.SteamAPI
{
    public class SteamManager
    {
        public SteamManager()
        {
            try
            {
                _instance = Steam.Initialize();
                _instance.ExceptionThrown += LogException;
            }
            catch(Exception e)
            {
                LogException(e);
            }
        }

        private void LogException(Exception e)
        {
            Logger.Log(e.Message, LogLevel.Log);
        }

        public void Update()
        {
            if(_instance != null)
            {
                _instance.Update();
                // Storing is batched, so several grants between two updates lead to a single
                // StoreStats call.
                if(_updateStats)
                {
                    _instance.Stats.StoreStats();
                    _updateStats = false;
                }
            }
        }

        public void GrantAchievement(string id)
        {
            if (_instance != null)
            {
                _instance.Stats.SetAchievement(id);
                _updateStats = true;
            }
        }

        private ManagedSteam.Steam _instance;
        private bool _updateStats = false;
    }
}
