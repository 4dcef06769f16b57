/*
 * Wraps the player web service for the signed-in user's community data: messages, watchlist,
 * viewed profiles and profile updates. The constructor hooks completion and error callbacks onto
 * the service calls. Public methods only fire requests, so cached state changes later, when a
 * callback runs. init must run before the user-bound calls, and shutdown clears the cache so init
 * can run again. Avatar image files on disk are also counted here.
 */
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.WebServices;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Utils;
using UnityEngine;
using GalsaNia.BW.Game.Core.Messaging;
using System.IO;

namespace GalsaNia.BW.Game.Core.Community
{
    public class CommunityManager
    {
        public bool initialized
        {
            get;
            private set;
        }

        /// <summary>
        /// Service facade taken from the application in the constructor; every request goes through
        /// its PlayerService.
        /// </summary>
        RemoteServices _web = null;
        GameApplication _app;

        OnlineUser _currentUser = null;
        OnlineProfile _currentProfile = null;
        public OnlineUser CurrentUser { get { return _currentUser; } }
        public OnlineProfile CurrentlyViewedProfile { get { return _currentProfile; } }
        /// <summary>
        /// Raised after each completed profile fetch, with the fetched profile as the event
        /// argument.
        /// </summary>
        public EventHandler<ProfileEventArgs> OnCurrentProfileChanged;

        /// <summary>
        /// Keyed by watchlist entry id. It is null until the first watchlist response arrives, and
        /// again after shutdown.
        /// </summary>
        Dictionary<int, WatchlistEntry> _watchlist;
        public Dictionary<int, WatchlistEntry>.ValueCollection GetCurrentUserWatchlist { get { return _watchlist.Values; } }
        MessageBundle[] _messages;

        /// <summary>
        /// Twenty language codes; like the limits below, they are readonly and fixed once the
        /// manager is built.
        /// </summary>
        public readonly string[] SupportedLanguages = new string[] { "eng-uk", "ger", "fre", "spa", "ita", "pol", "rus", "dut", "tur", "por", "cze", "swe", "nor", "fin", "dan", "ara", "chi", "jpn", "kor", "hin" };
        public readonly int MaxUserLanguages = 3;
        public readonly int MaxRatingCommentLength = 250;
        public readonly int MaxJoinedLeagues = 2;
        public readonly int CreateLeagueRequiredRank = 1;

        // set while loading profile avatar at stage SelectHangar
        public int backgroundImageCount = 1;
        /// <summary>
        /// Each count starts at 1 and keeps that value until countAvatarImages runs with a non-null
        /// path.
        /// </summary>
        public int motiveImageCount = 1;
        public int foregroundImageCount = 1;
        public int leagueAvatarImageCount = 1;

        public CommunityManager(GameApplication gameApp)
        {
            _app = gameApp;
            _web = gameApp.Web;

            // getMessage, discardMessage and deleteMessage get only error handlers here, and the
            // two watchlist edits get only completion handlers, so their results or failures
            // respectively go unobserved by this class.
            _web.PlayerService.getGlobalMessages.onComplete += getGlobalMessages_onComplete;
            _web.PlayerService.getGlobalMessages.onError += onError;

            _web.PlayerService.getMessages.onComplete += getMessages_onComplete;
            _web.PlayerService.getMessages.onError += onError;

            _web.PlayerService.getMessage.onError += onError;

            _web.PlayerService.discardMessage.onError += onError;

            _web.PlayerService.deleteMessage.onError += onError;

            _web.PlayerService.getWatchlist.onComplete += getWatchlist_onComplete;
            _web.PlayerService.getWatchlist.onError += onError;

            _web.PlayerService.addUserToWatchlist.onComplete += addUserToWatchlist_onComplete;
            _web.PlayerService.removeUserFromWatchlist.onComplete += removeUserFromWatchlist_onComplete;

            _web.PlayerService.getProfile.onComplete += getProfile_onComplete;
            _web.PlayerService.getProfile.onError += onError;

            _web.PlayerService.getProfileByName.onComplete += getProfile_onComplete;
            _web.PlayerService.getProfileByName.onError += onError;

            _web.PlayerService.updateProfile.onComplete += updateProfile_onComplete;
            _web.PlayerService.updateProfile.onError += onError;

            initialized = false;
        }

        // count png's inside the Avatars folder
        public void countAvatarImages(string assetsPath)
        {
            if (assetsPath != null)
            {
                // Only .png files directly inside each folder are counted; Directory.GetFiles
                // throws if a folder does not exist.
                backgroundImageCount = Directory.GetFiles(Path.Combine(assetsPath, "Images/Avatars/background"), "*.png").Length;
                motiveImageCount = Directory.GetFiles(Path.Combine(assetsPath, "Images/Avatars/motive"), "*.png").Length;
                foregroundImageCount = Directory.GetFiles(Path.Combine(assetsPath, "Images/Avatars/foreground"), "*.png").Length;
                leagueAvatarImageCount = Directory.GetFiles(Path.Combine(assetsPath, "Images/Avatars/league"), "*.png").Length;
            }
        }

        public void init(OnlineUser user)
        {
            // A second call logs a notice and keeps the first user. A first call immediately
            // requests that user's messages and watchlist, whose responses fill the caches later.
            if (initialized == false)
            {
                _currentUser = user;
                _web.PlayerService.GetMessages(_currentUser.userId);
                _web.PlayerService.GetWatchlist(_currentUser.userId);
                UnityEngine.Debug.Log("CommunityManager  initialized for user " + _currentUser.userId + "!");
                initialized = true;
            }
            else
                UnityEngine.Debug.Log("Notice: CommunityManager is already initialized!");
        }

        public void GetGlobalMessages()
        {
            // The current localization and the application version select which global messages
            // the service returns.
            Debug.Log("Getting " + _app.I18n.Localization + " messages for version " + GameApplication.Version);
            _web.PlayerService.GetGlobalMessages(GameApplication.Version.ToString(), _app.I18n.Localization);
        }
        private void getGlobalMessages_onComplete(GetGlobalMessagesResponse response)
        {
        }

        public void GetMessages()
        {
            // Calls gated on initialized only log a notice before init, and no request is sent.
            if (initialized)
                _web.PlayerService.GetMessages(_currentUser.userId);
            else
                UnityEngine.Debug.Log("Notice: Call aborted. CommunityManager not initialized!");
        }
        private void getMessages_onComplete(GetMessagesResponse response)
        {
            // Replaces the whole cached message bundle array with the latest response.
            _messages = response.messageBundle;
        }

        public void GetMessage(int msgId)
        {
            if (initialized)
                _web.PlayerService.GetMessage(_currentUser.userId, msgId);
            else
                UnityEngine.Debug.Log("Notice: Call aborted. CommunityManager not initialized!");
        }

        public void SendMessage(string receiverName, string message, int lastMessage)
        {
            if (initialized)
                _web.PlayerService.SendMessage(_currentUser.userId, receiverName, message, lastMessage);
            else
                UnityEngine.Debug.Log("Notice: Call aborted. CommunityManager not initialized!");
        }

        public void DeleteMessage(int msgId)
        {
            if (initialized)
                _web.PlayerService.DeleteMessage(_currentUser.userId, msgId);
            else
                UnityEngine.Debug.Log("Notice: Call aborted. CommunityManager not initialized!");
        }

        public void GetWatchlist()
        {
            // Unlike the message calls, this one does not check initialized, so it needs
            // _currentUser to be set by init first; the same holds for the watchlist edits and
            // UpdateProfile.
            _web.PlayerService.GetWatchlist(_currentUser.userId);
        }
        private void getWatchlist_onComplete(GetWatchlistResponse response)
        {
            Debug.Log("Got a watchlist with " + response.watchlist.Length + " entries!");
            // Each response replaces the dictionary with a fresh one. Dictionary.Add throws if the
            // response holds two entries with the same id.
            _watchlist = new Dictionary<int, WatchlistEntry>();
            for (int i = 0; i < response.watchlist.Length; i++)
            {
                _watchlist.Add(response.watchlist[i].id, response.watchlist[i]);
            }
        }

        public void AddUserToWatchlist(string friendName)
        {
            _web.PlayerService.AddUserToWatchlist(_currentUser.userId, friendName);
        }
        public void RemoveUserFromWatchlist(string friendName)
        {
            _web.PlayerService.RemoveUserFromWatchlist(_currentUser.userId, friendName);
        }
        private void addUserToWatchlist_onComplete(SetWatchlistResponse response)
        {
            // Needs a watchlist to have arrived first, and Dictionary.Add throws if the entry id
            // is already present.
            _watchlist.Add(response.entry.id, response.entry);
        }
        private void removeUserFromWatchlist_onComplete(SetWatchlistResponse response)
        {
            // Removing an id that is not in the dictionary changes nothing.
            _watchlist.Remove(response.entry.id);
        }

        public void GetProfile(int userId)
        {
            _web.PlayerService.GetProfile(userId);
        }
        public void GetProfile(string username)
        {
            _web.PlayerService.GetProfileByName(username);
        }
        /// <summary>
        /// Both GetProfile overloads complete here, so whichever response arrives last becomes the
        /// viewed profile.
        /// </summary>
        private void getProfile_onComplete(OnlineProfile response)
        {
            _currentProfile = response;
            if (OnCurrentProfileChanged != null)
                OnCurrentProfileChanged(this, new ProfileEventArgs(response));
        }

        private void ClearCurrentProfile()
        {
            _currentProfile = null;
        }

        public void UpdateProfile(string avatar_id, string realname, string languages, string hometown)
        {
            _web.PlayerService.UpdateProfile(_currentUser.userId, avatar_id, realname, languages, hometown);
        }
        private void updateProfile_onComplete(OnlineUser response)
        {
            // The user object returned by the server replaces the cached one, so later calls use
            // its userId.
            _currentUser = response;
        }

        // general services error handling
        private void onError(JsonRpcError error)
        {
            // Every hooked service failure is only logged; no cached state is rolled back.
            Logger.Log(error);
        }


        public void shutdown()
        {
            // Clears all cached data and resets initialized so init can run again; a call while
            // not initialized only logs a notice.
            if (initialized == true)
            {
                UnityEngine.Debug.Log("CommunityManager shutting down for user " + _currentUser.userId + "!");
                _messages       = null;
                _watchlist      = null;
                _currentUser    = null;
                _currentProfile = null;
                initialized = false;
            }
            else
                UnityEngine.Debug.Log("Notice: Shutdown of CommunityManager failed. CommunityManager is not initialized!");
        }
    }
}
