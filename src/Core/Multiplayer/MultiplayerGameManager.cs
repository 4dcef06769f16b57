/*
 * Coordinates online play over asynchronous web-service calls. The constructor subscribes handlers
 * to each call's completion and error callbacks, and the public methods only send requests whose
 * results arrive later in those handlers. Login first requests an access token, stores it on the
 * local profile and then logs in by email and token. A successful login initializes the community
 * and achievement services, raises LoginChanged and requests the profile. Entering a game replaces
 * any current online game, finds the local player, and either loads that player's savegame or
 * starts the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.WebServices;
using GalsaNia.BW.Game.Core.Network;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;
using GalsaNia.BW.Game.Core.Model;
using Pixelpracht.Drawing;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Resources;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.Multiplayer
{
	public class MultiplayerGameManager
	{
		#region Events

		public event EventHandler OpenGamesChanged;

		
		public event EventHandler LoginChanged;

		
		public event EventHandler<LoginFailedEventArgs> LoginFailed;

		
		public event EventHandler ProfileChanged;

		public event EventHandler<OnlineGameErrorEventArgs> OnlineGameError;

		#endregion

		#region Fields
		RemoteServices _web;

        GameApplication _app;

		/// <summary>
		/// Holds the games from the last getGames response and stays null until RefreshGames has
		/// completed once.
		/// </summary>
		OnlineGameDescriptor[] _myGames;

		/// <summary>
		/// User of the online account.
		/// </summary>
		OnlineUser _currentUser;

		/// <summary>
		/// The game, its descriptor and the local player are set together in enterGame_onComplete
		/// and cleared together in LeaveOnlineGame.
		/// </summary>
		OnlineGame _currentOnlineGame;

		OnlineGameDescriptor _currentGameDescriptor;

		OnlineGamePlayer _currentOnlineGamePlayer;

		/// <summary>
		/// Replaced only by a profile whose user ID matches the current user.
		/// </summary>
		OnlineProfile _currentUserOnlineProfile;

		#endregion

		#region Properties

		public OnlineUser CurrentUser
		{
			get 
			{ 
				return _currentUser; 
			}
		}

		public OnlineProfile CurrentOnlineProfile
		{
			get
			{
				return _currentUserOnlineProfile;
			}
		}

		public OnlineGameDescriptor[] RunningGames
		{
			get
			{
				return _myGames;
			}
		}

		public bool IsOnlineGameRunning
		{
			get
			{
				return _currentOnlineGame != null;
			}
		}

		public OnlineGame CurrentOnlineGame
		{
			get
			{
				return _currentOnlineGame;
			}
		}

		public OnlineGamePlayer CurrentPlayer
		{
			get
			{
				return _currentOnlineGamePlayer;
			}
		}
		#endregion

        /// <summary>
        /// Subscribes its handlers once per instance; because delegates are multicast, a second
        /// manager on the same RemoteServices would add another set of handlers, and each callback
        /// would then run twice.
        /// </summary>
        public MultiplayerGameManager(GameApplication gameApp)
		{
			_app = gameApp;
			_web = gameApp.Web;

			_web.PortalService.getAccessToken.onComplete += new AsyncCall<GetAccessTokenResponse>.AsyncCallComplete(getAccessToken_onComplete);
			// An RPC error from the access-token call goes to onError, which only logs it, so
			// LoginFailed is not raised in that case.
			_web.PortalService.getAccessToken.onError += new AsyncCall<GetAccessTokenResponse>.AsyncCallError(onError);

			_web.PlayerService.login.onComplete += new AsyncCall<OnlineUser>.AsyncCallComplete(login_onComplete);
			_web.PlayerService.login.onError += new AsyncCall<OnlineUser>.AsyncCallError(login_onError);

			_web.PlayerService.loginByToken.onComplete += new AsyncCall<OnlineUser>.AsyncCallComplete(loginByToken_onComplete);
			_web.PlayerService.loginByToken.onError += new AsyncCall<OnlineUser>.AsyncCallError(loginByToken_onError);

			_web.GameService.createGame.onComplete += new AsyncCall<CreateGameResponse>.AsyncCallComplete(createGame_onComplete);
			_web.GameService.createGame.onError += new AsyncCall<CreateGameResponse>.AsyncCallError(onError);

			_web.GameService.getGames.onComplete += new AsyncCall<GetGamesResponse>.AsyncCallComplete(getGames_onComplete);
			_web.GameService.getGames.onError += new AsyncCall<GetGamesResponse>.AsyncCallError(onError);

			_web.GameService.enterGame.onComplete += new AsyncCall<EnterGameResponse>.AsyncCallComplete(enterGame_onComplete);
			_web.GameService.enterGame.onError += new AsyncCall<EnterGameResponse>.AsyncCallError(onError);

			_web.GameService.abortGame.onComplete += new AsyncCall<AbortGameResponse>.AsyncCallComplete(abortGame_onComplete);
			_web.GameService.abortGame.onError += new AsyncCall<AbortGameResponse>.AsyncCallError(onError);

			_web.GameService.setIngameMessage.onComplete += new AsyncCall<SetIngameMessageResponse>.AsyncCallComplete(setIngameMessage_onComplete);
			_web.GameService.setIngameMessage.onError += new AsyncCall<SetIngameMessageResponse>.AsyncCallError(onError);

			_web.GameService.getPlayers.onComplete += new AsyncCall<GetPlayersResponse>.AsyncCallComplete(getPlayers_onComplete);
			_web.GameService.getPlayers.onError += new AsyncCall<GetPlayersResponse>.AsyncCallError(onError);
			
			_web.PlayerService.getProfile.onComplete += new AsyncCall<OnlineProfile>.AsyncCallComplete(getProfile_onComplete);
			_web.PlayerService.getProfile.onError += new AsyncCall<OnlineProfile>.AsyncCallError(onError);
		}

		/// <summary>
		/// The rejected token is cleared and saved, so AutoLogin stops at its guard instead of
		/// retrying it.
		/// </summary>
		private void loginByToken_onError(JsonRpcError error)
		{
			_app.Profiles.CurrentProfile.LastLoginToken = null;
			_app.Profiles.SaveProfile();
			FireLoginFailed(error.code);
		}

		private void login_onError(JsonRpcError error)
		{
			FireLoginFailed(error.code);
		}

		/// <summary>
		/// On success the token is stored on the profile in memory and saved later in
		/// loginByToken_onComplete. AutoLogin then logs in with the email that Login stored.
		/// </summary>
		private void getAccessToken_onComplete(GetAccessTokenResponse response)
		{
			Logger.Log("GetAccessToken onComplete: " + response.success, LogLevel.Log);

			if(response.success)
			{
				_app.Profiles.CurrentProfile.LastLoginToken = response.access_token;
				AutoLogin();
			}
			else
			{
				// An unsuccessful response reports code 100, while RPC errors pass on the server's
				// error code.
				FireLoginFailed(100);
			}
		}

		/// <summary>
		/// Raises LoginFailed only when a handler is subscribed.
		/// </summary>
		private void FireLoginFailed(int errorCode)
		{
			if(LoginFailed != null)
			{
				LoginFailed(this, new LoginFailedEventArgs(errorCode));
			}
		}

		/// <summary>
		/// Returns without a request when a user is already logged in or when either the saved
		/// email or the saved token is missing. Otherwise it sends a token login together with the
		/// game version.
		/// </summary>
		public void AutoLogin()
		{
			if (_currentUser != null)
			{
				return;
			}

			if (_app.Profiles.CurrentProfile.LastEmail == null ||
                _app.Profiles.CurrentProfile.LastLoginToken == null)
			{
				return;
			}

			_web.PlayerService.LoginByToken(_app.Profiles.CurrentProfile.LastEmail, _app.Profiles.CurrentProfile.LastLoginToken, GameApplication.Version);
		}

		/// <summary>
		/// Only the email is stored; the password goes to the token request and is not kept.
		/// </summary>
		public void Login(string email, string password)
		{
			_app.Profiles.CurrentProfile.LastEmail = email;
			_web.PortalService.GetAccessToken(email, password);
		}

		/// <summary>
		/// Clears the user and the saved token, so AutoLogin returns early until Login runs again.
		/// The cached online profile and any running online game are left untouched.
		/// </summary>
		public void Logout()
		{
			_currentUser = null;
			_app.Community.shutdown();
			_app.Achievements.shutdown();
			_app.Profiles.CurrentProfile.LastLoginToken = null;
			_app.Profiles.SaveProfile();

			if (LoginChanged != null)
			{
				LoginChanged(this, EventArgs.Empty);
			}
		}

		private void login_onComplete(OnlineUser response)
		{
			_currentUser = response;
			// Community and achievements are initialised whether or not something listens to
			// LoginChanged.
			GameApplication.Instance.Community.init(_currentUser);
			GameApplication.Instance.Achievements.init(_currentUser.userId);
			if (LoginChanged != null)
			{
				LoginChanged(this, EventArgs.Empty);
			}
			RefreshProfile();
		}

		/// <summary>
		/// Same steps as login_onComplete, but it also saves the profile, which persists the token
		/// stored in getAccessToken_onComplete.
		/// </summary>
		private void loginByToken_onComplete(OnlineUser response)
		{
			_currentUser = response;
            _app.Profiles.SaveProfile();

			GameApplication.Instance.Community.init(_currentUser);
			GameApplication.Instance.Achievements.init(_currentUser.userId);
			if (LoginChanged != null)
			{
				LoginChanged(this, EventArgs.Empty);
			}
			RefreshProfile();
		}

		/// <summary>
		/// Does nothing when no user is logged in; the result arrives in getProfile_onComplete.
		/// </summary>
		public void RefreshProfile()
		{
			if (_currentUser != null)
			{
				_web.PlayerService.GetProfile(_currentUser.userId);
			}
		}

		private void getProfile_onComplete(OnlineProfile response)
		{
			// Drops responses for other users and any response that arrives after Logout, because
			// _currentUser is null by then.
			if (_currentUser != null && response.user.userId == _currentUser.userId)
			{
				_currentUserOnlineProfile = response;
				if (ProfileChanged != null)
				{
					ProfileChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Loads the map data by GUID first; the create request is sent from the callback with the
		/// data packed as Base64, so it goes out only once the repository delivers the map.
		/// </summary>
		public void CreateGame(string name, Guid mapGuid, OnlineGamePlayer[] players, int maxResponseTime)
		{
			_app.MapRepository.GetMapDataByGuid(mapGuid, delegate(MapData mapData)
			{
				_web.GameService.CreateGame(name, mapGuid, ResourceManager.PackBase64(mapData.Data), players, maxResponseTime);
			});
		}

		public void CreateOpenGame(string name, Guid mapGuid, OnlineGamePlayer[] players, int maxResponseTime)
		{
			_app.MapRepository.GetMapDataByGuid(mapGuid, delegate(MapData mapData)
			{
				_web.GameService.CreateOpenGame(name, mapGuid, ResourceManager.PackBase64(mapData.Data), players, maxResponseTime);
			});
		}

		private void createGame_onComplete(CreateGameResponse response)
		{
		}

		/// <summary>
		/// Call this only while an online game is running, because the game ID is read from
		/// _currentOnlineGame.
		/// </summary>
		public void SetIngameMessage(bool receiveMails, string message)
		{
			_web.GameService.SetIngameMessage(_currentOnlineGame.getGameId(), receiveMails, message);
		}

		private void setIngameMessage_onComplete(SetIngameMessageResponse response)
		{
			Debug.Log("Message set? " + response.result);
		}

		/// <summary>
		/// Also needs a running online game for its game ID.
		/// </summary>
		public void GetPlayers()
		{
			_web.GameService.GetPlayers(_currentOnlineGame.getGameId());
		}

		private void getPlayers_onComplete(GetPlayersResponse response)
		{
		}

		public void EnterGame(int gameId)
		{
			_web.GameService.EnterGame(gameId);
		}

		/// <summary>
		/// LeaveOnlineGame runs first so the previous game is closed and its player is cleared.
		/// Otherwise a stale player from an earlier game would remain whenever the current user is
		/// not among the new players.
		/// </summary>
		private void enterGame_onComplete(EnterGameResponse response)
		{
			LeaveOnlineGame();
			_currentGameDescriptor = response.game;
			int gameId = _currentGameDescriptor.gameId;
			_currentOnlineGame = new OnlineGame(this, _app.Game, _currentGameDescriptor, _app.Web, _app.Resources);

			// If several entries share the user's ID, the last one wins.
			foreach (OnlineGamePlayer player in response.players)
			{
				if (_currentUser.userId == player.userId)
				{
					_currentOnlineGamePlayer = player;
				}
			}

			bool loadingSaveGameSucceeded = false;

			// A player's savegame takes priority, and the map starts fresh only when that player
			// has none.
			if (_currentOnlineGamePlayer != null && _currentOnlineGamePlayer.savegame != null)
			{
				loadingSaveGameSucceeded = LoadSaveGame(_currentOnlineGamePlayer.savegame);
			}

			if (!loadingSaveGameSucceeded)
			{
				IGraphSerializer mapData = null;
				// When the response carries no map data, startMap receives null.
				if (response.mapData != null)
				{
					mapData = ResourceManager.UnpackBase64(response.mapData, "battleworldsmap");
				}
				
				startMap(response, mapData);
			}
		}

		/// <summary>
		/// Builds one Player per participant: the entry matching the current user becomes
		/// LocalHuman and all others become Remote. AlliedTeams collects the team of every other
		/// entry on the same team, for example two entries on team 2 each get AlliedTeams [2].
		/// </summary>
		private void startMap(EnterGameResponse response, IGraphSerializer mapData)
		{
			List<Player> onlinePlayers = new List<Player>();

			foreach (OnlineGamePlayer player in response.players)
			{
				PlayerType type = _currentUser.userId == player.userId ? PlayerType.LocalHuman : PlayerType.Remote;

				Player localPlayer = new Player(player.team, type);
				localPlayer.Name = player.name;
				localPlayer.AlliedTeams = response.players.Where(each => each.team == player.team && each.playerId != player.playerId).Select(each => each.team).ToArray();
				localPlayer.Color = Pixelpracht.Drawing.Color.FromHexString(player.color);
				onlinePlayers.Add(localPlayer);
			}

			// Under default unchecked arithmetic, the uint cast would turn a negative game ID into
			// a large value.
			_app.StateHandler.StartOnlineGame(mapData, onlinePlayers , (uint)response.game.gameId);
		}

		/// <summary>
		/// Needs _currentGameDescriptor, which is set only while an entered game is current.
		/// </summary>
		public void AbortOnlineGame()
		{
			_web.GameService.AbortGame(_currentGameDescriptor.gameId);
		}

		/// <summary>
		/// On success the mission ends as failed for the team of the last local human player.
		/// </summary>
		private void abortGame_onComplete(AbortGameResponse response)
		{
			if (response.success)
			{
				MissionFailed missioLost = new MissionFailed(_app.Game.Processor.LastLocalHuman.Team);
				_app.Game.Mission.EndMission(missioLost);
			}
		}

		/// <summary>
		/// Does nothing when no game is running; otherwise it closes the game and clears the
		/// descriptor and the player.
		/// </summary>
		public void LeaveOnlineGame()
		{
			if (_currentOnlineGame != null)
			{
				_currentGameDescriptor = null;
				_currentOnlineGame.Close();
				_currentOnlineGame = null;
				_currentOnlineGamePlayer = null;
			}
		}

		public bool IsSending()
		{
			if (_currentOnlineGame == null)
			{
				return false;
			}

			return _currentOnlineGame.IsSending();
		}

		/// <summary>
		/// Unpacks the Base64 data and passes its savegame child node to the state handler. It
		/// returns true whenever it completes, so enterGame_onComplete starts the map only when
		/// there is no savegame.
		/// </summary>
		bool LoadSaveGame(OnlineGameSavegame savegame)
		{
			IGraphSerializer savegameData = ResourceManager.UnpackBase64(savegame.data, "battleworldsdata");
			_app.StateHandler.LoadOnlineGame(savegameData.GetChildNode("savegame"));
			return true;
		}
		

		public void OnOnlineGameError(string errorMessage)
		{
			if (OnlineGameError != null)
			{
				OnlineGameError(this, new OnlineGameErrorEventArgs(errorMessage));
			}
		}

		public void RefreshGames()
		{
			_web.GameService.GetGames();
		}

		/// <summary>
		/// Keeps only myGames from the response; listeners read the list through RunningGames.
		/// </summary>
		private void getGames_onComplete(GetGamesResponse response)
		{
			_myGames = response.myGames;

			if (OpenGamesChanged != null)
			{
				OpenGamesChanged(this, EventArgs.Empty);
			}
		}

		private void onError(JsonRpcError error)
		{
			Logger.Log(error);
		}

		/// <summary>
		/// Passes the frame time to the running online game and does nothing between games.
		/// </summary>
		internal void Update(float dtime)
		{
			if (_currentOnlineGame != null)
			{
				_currentOnlineGame.Update(dtime);
			}
		}

		/// <summary>
		/// Sums UnitsDestroyed for the current player's team over all logged rounds; for example,
		/// rounds with 2, 0 and 3 give 5. Returns 0 when there is no current player or no round has
		/// been logged.
		/// </summary>
		internal int GetCurrentGameValue()
		{
			int result = 0;
			if (_currentOnlineGamePlayer == null)
			{
				return result;
			}
			if (!_app.Game.GameLog.Rounds.Any<RoundLog>())
			{
				return result;
			}
			return _app.Game.GameLog.Rounds.Select(delegate(RoundLog r)
			{
				return r.TeamStates[_currentOnlineGamePlayer.team].UnitsDestroyed;
			}).Sum();
		}
	}
}
