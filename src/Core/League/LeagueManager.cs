/*
 * Forwards league requests to the remote league service: list all leagues, list a user's leagues,
 * join, leave, create and fetch details. Replies come back through callbacks on the service's
 * per-call objects, which the constructor subscribes to. A single shared handler writes service
 * errors to the log.
 */
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.WebServices;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;

namespace GalsaNia.BW.Game.Core.League
{
    public class LeagueManager
    {
        private RemoteServices _web;
        private GameApplication _app;

        public LeagueManager(GameApplication gameApp)
        {
            _app = gameApp;
            _web = gameApp.Web;

            // The handlers attach to the shared service objects once for each manager instance, so
            // with a second manager each reply reaches both.
            _web.LeagueService.getLeagues.onComplete += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.GetLeaguesResponse>.AsyncCallComplete(this.getLeagues_onComplete);
            _web.LeagueService.getLeagues.onError += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.GetLeaguesResponse>.AsyncCallError(this.onError);
            _web.LeagueService.getMyLeagues.onComplete += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.GetMyLeaguesResponse>.AsyncCallComplete(this.getMyLeagues_onComplete);
            _web.LeagueService.getMyLeagues.onError += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.GetMyLeaguesResponse>.AsyncCallError(this.onError);
            _web.LeagueService.leaveLeague.onComplete += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.LeaveLeagueResponse>.AsyncCallComplete(this.leaveLeague_onComplete);
            _web.LeagueService.leaveLeague.onError += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.LeaveLeagueResponse>.AsyncCallError(this.onError);
            _web.LeagueService.joinLeague.onComplete += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.JoinLeagueResponse>.AsyncCallComplete(this.joinLeague_onComplete);
            _web.LeagueService.createLeague.onComplete += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.CreateLeagueResponse>.AsyncCallComplete(this.createLeague_onComplete);
            _web.LeagueService.createLeague.onError += new GalsaNia.BW.Game.Core.Network.AsyncCall<GalsaNia.BW.Game.Core.WebServices.DataTransfer.CreateLeagueResponse>.AsyncCallError(this.onError);
        }

        public void GetLeagues()
        {
            _web.LeagueService.GetLeagues();
        }

        void getLeagues_onComplete(GalsaNia.BW.Game.Core.WebServices.DataTransfer.GetLeaguesResponse response)
        {
        }

        public void GetMyLeagues(int user_id)
        {
            _web.LeagueService.GetMyLeagues(user_id);
        }

        void getMyLeagues_onComplete(GalsaNia.BW.Game.Core.WebServices.DataTransfer.GetMyLeaguesResponse response)
        {
        }

        public void LeaveLeague(int user_id, int league_id)
        {
            _web.LeagueService.LeaveLeague(user_id, league_id);
        }

        void leaveLeague_onComplete(GalsaNia.BW.Game.Core.WebServices.DataTransfer.LeaveLeagueResponse response)
        {
        }

        public void JoinLeague(int user_id, int league_id, string password)
        {
            _web.LeagueService.JoinLeague(user_id, league_id, password);
        }

        void joinLeague_onComplete(GalsaNia.BW.Game.Core.WebServices.DataTransfer.JoinLeagueResponse response)
        {
        }

        public void CreateLeague(string name, string image, string password)
        {
            _web.LeagueService.CreateLeague(name, image, password);
        }

        void createLeague_onComplete(GalsaNia.BW.Game.Core.WebServices.DataTransfer.CreateLeagueResponse response)
        {
        }

        /// <summary>
        /// Shared by every call whose error event is hooked here; it only logs the error.
        /// </summary>
        void onError(GalsaNia.BW.Game.Core.WebServices.JsonRpcError error)
        {
            Logger.Log(error);
        }

        public void GetLeagueDetails(int league_id)
        {
            _web.LeagueService.GetLeagueDetails(league_id);
        }

        void getLeagueDetails_onComplete(GalsaNia.BW.Game.Core.WebServices.DataTransfer.GetLeagueDetailsResponse response)
        {
        }
    }
}
