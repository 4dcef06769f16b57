/*
 * Turns game events into achievement and stat updates on an AchievementManager. The constructor
 * attaches handlers for mission end, unit death, unit team change, cutscene completion and three
 * web game-service completions. Online play raises counters through IncreaseStat, and two named
 * cutscenes set fixed achievements. A single-player victory is measured against the mission's
 * badge limits. Each condition that is met is passed as a string tag, with the campaign mission
 * number, to two tag switches: one sets a campaign achievement and raises a stat only on its first
 * unlock, the other grants a Steam achievement by name.
 */
#region Using Directives

using System.Linq;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Maps;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.WebServices.DataTransfer;
using UnitEventArgs = GalsaNia.BW.Game.Core.Units.UnitEventArgs;

#endregion

namespace GalsaNia.BW.Game.Core.Achievements
{
	/// <summary>
	/// Keeps no progress of its own beyond the two references; every unlock and counter goes
	/// through _manager.
	/// </summary>
	public class AchievementUnlockManager
	{
		#region private member variables

		/// <summary>
		/// Source of all state read by the handlers: mission, units, processor, multiplayer flag,
		/// campaign manager, web services and Steam manager.
		/// </summary>
		private GameApplication _game;

		/// <summary>
		/// Receives every SetAchievement and IncreaseStat call, and its userAchievements map is
		/// read to tell whether a campaign achievement is already held.
		/// </summary>
		private AchievementManager _manager;

		#endregion

		#region constructors

		/// <summary>
		/// Handlers are attached to the objects reachable through game at this moment, so
		/// Game.Mission, Game.Units, CampaignManager and Web.GameService must already be set when
		/// this runs.
		/// </summary>
		public AchievementUnlockManager(AchievementManager manager, GameApplication game)
		{
			_game = game;
			_manager = manager;

			//register to events
			_game.Game.Mission.MissionEnded += OnMissionEnded;
			_game.Game.Units.OnUnitDied += OnDestroyedUnit;
			_game.Game.Units.OnUnitChangedTeam += OnConquerBuilding;
			_game.CampaignManager.OnCutsceneCompleted += OnCutscene;
			_game.Web.GameService.createGame.onComplete += OnCreateGame;
			_game.Web.GameService.createOpenGame.onComplete += OnCreateOpenGame;
			_game.Web.GameService.joinGame.onComplete += OnJoinGame;

			Logger.Log("AchievementUnlockManager initialized!", LogLevel.Log);
		}

		#endregion

		#region callbacks

		/// <summary>
		/// Counts a unit death toward stat 47 only during an online game, and only when a local
		/// human exists and the dying unit is not on that human's team; the null test comes first
		/// so Team is never read through a null LastLocalHuman.
		/// </summary>
		private void OnDestroyedUnit(object Sender, UnitEventArgs.DieEventArgs e)
		{
			//MP stat progress
			if (_game.Game.Processor.LastLocalHuman != null && !e.Unit.IsMyTeam(_game.Game.Processor.LastLocalHuman.Team) && _game.Multiplayer.IsOnlineGameRunning)
			{
				_manager.IncreaseStat(47);
			}
		}

		/// <summary>
		/// The category test is an exact, case-sensitive match on "Buildings". The team has already
		/// changed, so the building counts when it now belongs to the local human's team.
		/// </summary>
		private void OnConquerBuilding(object Sender, UnitEventArgs.UnitChangedEventArgs e)
		{
			//MP stat progress
			if (e.Unit.Template.Category == "Buildings" && _game.Game.Processor.LastLocalHuman != null && e.Unit.IsMyTeam(_game.Game.Processor.LastLocalHuman.Team) && _game.Multiplayer.IsOnlineGameRunning)
			{
				_manager.IncreaseStat(48);
			}
		}

		/// <summary>
		/// Matches the cutscene name exactly; any other name is logged and changes nothing.
		/// </summary>
		private void OnCutscene(object Sender, CutsceneEventArgs e)
		{
			Logger.Log("AchievementManager evaluating CutsceneEvent", LogLevel.Log);

			switch (e.CutsceneName)
			{
				case "Cutscene04":
					_manager.SetAchievement(15);
					break;
				case "Cutscene08":
					_manager.SetAchievement(16);
					break;
			}
		}

		/// <summary>
		/// Online games raise stat 39 on every mission end and also stat 44 on a win. Offline wins
		/// are checked against the mission's badge limits and reported by campaign mission number.
		/// Offline losses only log.
		/// </summary>
		private void OnMissionEnded(object Sender, MissionEndEventArgs e)
		{
			Logger.Log("AchievementManager evaluating MissionEnd", LogLevel.Log);

			var missionEnd = e.MissionEnd;

			//MP completed games value
			if (_game.Multiplayer.IsOnlineGameRunning)
			{
				_manager.IncreaseStat(39);
			}

			// Looks up the first LocalHuman player from the processor, not LastLocalHuman as the
			// unit handlers do; when none is found the team becomes -1, and that value is what
			// IsTeamVictorious receives.
			var localPlayer = _game.Game.Processor.GetPlayers().FirstOrDefault(player => player.PlayerType == PlayerType.LocalHuman);

			var localTeam = localPlayer != null ? localPlayer.Team : -1;

			var localTeamVictory = missionEnd.IsTeamVictorious(localTeam);

			//check for mission specific values
			if (localTeamVictory)
			{
				// multiplayer games should unlock instantly
				if (_game.Multiplayer.IsOnlineGameRunning)
				{
					_manager.IncreaseStat(44);
				}
				else
				{
					// check if secondary missions were completed
					int missionTargetCount = 0;
					int fullfilledMissionTargetCount = 0;

					foreach (var missionTarget in _game.Game.Mission.MissionTargets)
					{
						if (missionTarget.Team == 1 && !missionTarget.IsPrimary)
						{
							missionTargetCount++;

							if (missionTarget.Fullfilled)
							{
								fullfilledMissionTargetCount++;
							}
						}
					}

					bool secondaryGoalsReached = missionTargetCount == fullfilledMissionTargetCount;

					// The limit is inclusive: with MaxRounds 20, ending in round 20 passes and
					// ending in round 21 fails.
					bool lessRoundsReached = _game.Game.Processor.CurrentRound <= _game.Game.Mission.Badges.MaxRounds;
					// Sums team 1's UnitsLost over every logged round. Rounds losing 2, 0 and 3
					// units total 5, which passes when MaxUnitsLost is 5 or more.
					bool lessUnitsLostReached = _game.Game.GameLog.Rounds.Select(r => r.TeamStates[1].UnitsLost).Sum() <= _game.Game.Mission.Badges.MaxUnitsLost;
					// Passes only when the orbital support count is zero or below.
					bool noOrbitalStrikeReached = _game.Game.Abilities.OrbitalSupportCount <= 0;
					// The mission number from the current campaign node selects the achievement in
					// both tag switches; numbers outside 1 to 13 unlock nothing.
					int missionNumber = _game.CampaignManager.GetMissionNumber(_game.StateHandler.CampaignId, _game.StateHandler.CampaignNodeId);

					// The four checks are independent, so one victory can unlock several campaign
					// achievements. Only noSupport and secondaryGoals also have Steam grants here;
					// lessRounds and lessLost are campaign-only.
					if (lessRoundsReached)
					{
						UnlockMissionAchievement(missionNumber, "lessRounds");
					}

					if (lessUnitsLostReached)
					{
						UnlockMissionAchievement(missionNumber, "lessLost");
					}

					if (noOrbitalStrikeReached)
					{
						UnlockMissionAchievement(missionNumber, "noSupport");
						UnlockMissionAchievementSteam(missionNumber, "noSupport");
					}

					if (secondaryGoalsReached)
					{
						UnlockMissionAchievement(missionNumber, "secondaryGoals");
						UnlockMissionAchievementSteam(missionNumber, "secondaryGoals");
					}

					// Every offline victory grants the primary-goals Steam achievement for the
					// mission, whatever the badge checks gave.
					UnlockMissionAchievementSteam(missionNumber, "primaryGoals");
				}
			}
		}

		/// <summary>
		/// Creating a game, creating an open game and joining a game all raise the same stat 36;
		/// the response content is not read.
		/// </summary>
		private void OnCreateGame(CreateGameResponse response)
		{
			_manager.IncreaseStat(36);
		}

		private void OnCreateOpenGame(CreateOpenGameResponse response)
		{
			_manager.IncreaseStat(36);
		}

		private void OnJoinGame(JoinGameResponse response)
		{
			_manager.IncreaseStat(36);
		}

		#endregion

		#region steam unlock methods

		/// <summary>
		/// Maps a tag and a mission number from 1 to 13 to a Steam achievement named
		/// M&lt;number&gt;_PRIMARY_GOALS, M&lt;number&gt;_SECONDARY_GOALS or
		/// M&lt;number&gt;_WITHOUT_SUPPORT. Other tags, including lessRounds and lessLost, and
		/// other mission numbers grant nothing. Unlike the campaign method, it does not check
		/// whether the achievement is already held.
		/// </summary>
		public void UnlockMissionAchievementSteam(int missionNumber, string tag)
		{
			switch (tag)
			{
				case "primaryGoals":
					switch (missionNumber)
					{
						case 1:
							_game.SteamManager.GrantAchievement("M1_PRIMARY_GOALS");
							break;
						case 2:
							_game.SteamManager.GrantAchievement("M2_PRIMARY_GOALS");
							break;
						case 3:
							_game.SteamManager.GrantAchievement("M3_PRIMARY_GOALS");
							break;
						case 4:
							_game.SteamManager.GrantAchievement("M4_PRIMARY_GOALS");
							break;
						case 5:
							_game.SteamManager.GrantAchievement("M5_PRIMARY_GOALS");
							break;
						case 6:
							_game.SteamManager.GrantAchievement("M6_PRIMARY_GOALS");
							break;
						case 7:
							_game.SteamManager.GrantAchievement("M7_PRIMARY_GOALS");
							break;
						case 8:
							_game.SteamManager.GrantAchievement("M8_PRIMARY_GOALS");
							break;
						case 9:
							_game.SteamManager.GrantAchievement("M9_PRIMARY_GOALS");
							break;
						case 10:
							_game.SteamManager.GrantAchievement("M10_PRIMARY_GOALS");
							break;
						case 11:
							_game.SteamManager.GrantAchievement("M11_PRIMARY_GOALS");
							break;
						case 12:
							_game.SteamManager.GrantAchievement("M12_PRIMARY_GOALS");
							break;
						case 13:
							_game.SteamManager.GrantAchievement("M13_PRIMARY_GOALS");
							break;
					}
					break;
				case "secondaryGoals":
					switch (missionNumber)
					{
						case 1:
							_game.SteamManager.GrantAchievement("M1_SECONDARY_GOALS");
							break;
						case 2:
							_game.SteamManager.GrantAchievement("M2_SECONDARY_GOALS");
							break;
						case 3:
							_game.SteamManager.GrantAchievement("M3_SECONDARY_GOALS");
							break;
						case 4:
							_game.SteamManager.GrantAchievement("M4_SECONDARY_GOALS");
							break;
						case 5:
							_game.SteamManager.GrantAchievement("M5_SECONDARY_GOALS");
							break;
						case 6:
							_game.SteamManager.GrantAchievement("M6_SECONDARY_GOALS");
							break;
						case 7:
							_game.SteamManager.GrantAchievement("M7_SECONDARY_GOALS");
							break;
						case 8:
							_game.SteamManager.GrantAchievement("M8_SECONDARY_GOALS");
							break;
						case 9:
							_game.SteamManager.GrantAchievement("M9_SECONDARY_GOALS");
							break;
						case 10:
							_game.SteamManager.GrantAchievement("M10_SECONDARY_GOALS");
							break;
						case 11:
							_game.SteamManager.GrantAchievement("M11_SECONDARY_GOALS");
							break;
						case 12:
							_game.SteamManager.GrantAchievement("M12_SECONDARY_GOALS");
							break;
						case 13:
							_game.SteamManager.GrantAchievement("M13_SECONDARY_GOALS");
							break;
					}
					break;
				case "noSupport":
					switch (missionNumber)
					{
						case 1:
							_game.SteamManager.GrantAchievement("M1_WITHOUT_SUPPORT");
							break;
						case 2:
							_game.SteamManager.GrantAchievement("M2_WITHOUT_SUPPORT");
							break;
						case 3:
							_game.SteamManager.GrantAchievement("M3_WITHOUT_SUPPORT");
							break;
						case 4:
							_game.SteamManager.GrantAchievement("M4_WITHOUT_SUPPORT");
							break;
						case 5:
							_game.SteamManager.GrantAchievement("M5_WITHOUT_SUPPORT");
							break;
						case 6:
							_game.SteamManager.GrantAchievement("M6_WITHOUT_SUPPORT");
							break;
						case 7:
							_game.SteamManager.GrantAchievement("M7_WITHOUT_SUPPORT");
							break;
						case 8:
							_game.SteamManager.GrantAchievement("M8_WITHOUT_SUPPORT");
							break;
						case 9:
							_game.SteamManager.GrantAchievement("M9_WITHOUT_SUPPORT");
							break;
						case 10:
							_game.SteamManager.GrantAchievement("M10_WITHOUT_SUPPORT");
							break;
						case 11:
							_game.SteamManager.GrantAchievement("M11_WITHOUT_SUPPORT");
							break;
						case 12:
							_game.SteamManager.GrantAchievement("M12_WITHOUT_SUPPORT");
							break;
						case 13:
							_game.SteamManager.GrantAchievement("M13_WITHOUT_SUPPORT");
							break;
					}
					break;
			}
		}
		#endregion 

		#region campaign unlock methods

		/// <summary>
		/// Sets the campaign achievement for a tag and a mission from 1 to 13, and raises that
		/// tag's stat, but only when userAchievements does not yet hold the ID, so replaying a
		/// mission never counts twice. IDs come in blocks of 13 as base + missionNumber - 1:
		/// secondaryGoals 47 to 59 with stat 41, lessRounds 60 to 72 with stat 42, noSupport 73 to
		/// 85 with stat 43, and lessLost 86 to 98 with stat 46. Example: lessRounds on mission 3
		/// sets 62 and raises stat 42.
		/// </summary>
		private void UnlockMissionAchievement(int missionNumber, string tag)
		{
			Logger.Log("AchievementManager evaluating MissionEnd with tag " + tag + " for mission " + missionNumber, LogLevel.Log);

			switch (tag)
			{
				case "secondaryGoals":
					if (missionNumber == 1)
					{
						// The guard covers both calls, so the stat moves only together with a
						// first unlock.
						if (!_manager.userAchievements.ContainsKey(47))
						{
							_manager.SetAchievement(47);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 2)
					{
						if (!_manager.userAchievements.ContainsKey(48))
						{
							_manager.SetAchievement(48);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 3)
					{
						if (!_manager.userAchievements.ContainsKey(49))
						{
							_manager.SetAchievement(49);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 4)
					{
						if (!_manager.userAchievements.ContainsKey(50))
						{
							_manager.SetAchievement(50);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 5)
					{
						if (!_manager.userAchievements.ContainsKey(51))
						{
							_manager.SetAchievement(51);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 6)
					{
						if (!_manager.userAchievements.ContainsKey(52))
						{
							_manager.SetAchievement(52);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 7)
					{
						if (!_manager.userAchievements.ContainsKey(53))
						{
							_manager.SetAchievement(53);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 8)
					{
						if (!_manager.userAchievements.ContainsKey(54))
						{
							_manager.SetAchievement(54);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 9)
					{
						if (!_manager.userAchievements.ContainsKey(55))
						{
							_manager.SetAchievement(55);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 10)
					{
						if (!_manager.userAchievements.ContainsKey(56))
						{
							_manager.SetAchievement(56);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 11)
					{
						if (!_manager.userAchievements.ContainsKey(57))
						{
							_manager.SetAchievement(57);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 12)
					{
						if (!_manager.userAchievements.ContainsKey(58))
						{
							_manager.SetAchievement(58);
							_manager.IncreaseStat(41);
						}
					}
					else if (missionNumber == 13)
					{
						if (!_manager.userAchievements.ContainsKey(59))
						{
							_manager.SetAchievement(59);
							_manager.IncreaseStat(41);
						}
					}

					// A mission number outside 1 to 13 falls through every branch and changes
					// nothing; the same holds in each tag below.
					break;
				case "lessRounds":
					if (missionNumber == 1)
					{
						if (!_manager.userAchievements.ContainsKey(60))
						{
							_manager.SetAchievement(60);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 2)
					{
						if (!_manager.userAchievements.ContainsKey(61))
						{
							_manager.SetAchievement(61);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 3)
					{
						if (!_manager.userAchievements.ContainsKey(62))
						{
							_manager.SetAchievement(62);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 4)
					{
						if (!_manager.userAchievements.ContainsKey(63))
						{
							_manager.SetAchievement(63);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 5)
					{
						if (!_manager.userAchievements.ContainsKey(64))
						{
							_manager.SetAchievement(64);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 6)
					{
						if (!_manager.userAchievements.ContainsKey(65))
						{
							_manager.SetAchievement(65);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 7)
					{
						if (!_manager.userAchievements.ContainsKey(66))
						{
							_manager.SetAchievement(66);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 8)
					{
						if (!_manager.userAchievements.ContainsKey(67))
						{
							_manager.SetAchievement(67);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 9)
					{
						if (!_manager.userAchievements.ContainsKey(68))
						{
							_manager.SetAchievement(68);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 10)
					{
						if (!_manager.userAchievements.ContainsKey(69))
						{
							_manager.SetAchievement(69);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 11)
					{
						if (!_manager.userAchievements.ContainsKey(70))
						{
							_manager.SetAchievement(70);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 12)
					{
						if (!_manager.userAchievements.ContainsKey(71))
						{
							_manager.SetAchievement(71);
							_manager.IncreaseStat(42);
						}
					}
					else if (missionNumber == 13)
					{
						if (!_manager.userAchievements.ContainsKey(72))
						{
							_manager.SetAchievement(72);
							_manager.IncreaseStat(42);
						}
					}

					break;
				// The stat here is 43, not the next value after 42; lessLost below uses 46.
				case "noSupport":
					if (missionNumber == 1)
					{
						if (!_manager.userAchievements.ContainsKey(73))
						{
							_manager.SetAchievement(73);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 2)
					{
						if (!_manager.userAchievements.ContainsKey(74))
						{
							_manager.SetAchievement(74);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 3)
					{
						if (!_manager.userAchievements.ContainsKey(75))
						{
							_manager.SetAchievement(75);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 4)
					{
						if (!_manager.userAchievements.ContainsKey(76))
						{
							_manager.SetAchievement(76);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 5)
					{
						if (!_manager.userAchievements.ContainsKey(77))
						{
							_manager.SetAchievement(77);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 6)
					{
						if (!_manager.userAchievements.ContainsKey(78))
						{
							_manager.SetAchievement(78);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 7)
					{
						if (!_manager.userAchievements.ContainsKey(79))
						{
							_manager.SetAchievement(79);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 8)
					{
						if (!_manager.userAchievements.ContainsKey(80))
						{
							_manager.SetAchievement(80);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 9)
					{
						if (!_manager.userAchievements.ContainsKey(81))
						{
							_manager.SetAchievement(81);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 10)
					{
						if (!_manager.userAchievements.ContainsKey(82))
						{
							_manager.SetAchievement(82);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 11)
					{
						if (!_manager.userAchievements.ContainsKey(83))
						{
							_manager.SetAchievement(83);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 12)
					{
						if (!_manager.userAchievements.ContainsKey(84))
						{
							_manager.SetAchievement(84);
							_manager.IncreaseStat(43);
						}
					}
					else if (missionNumber == 13)
					{
						if (!_manager.userAchievements.ContainsKey(85))
						{
							_manager.SetAchievement(85);
							_manager.IncreaseStat(43);
						}
					}

					break;
				case "lessLost":
					if (missionNumber == 1)
					{
						if (!_manager.userAchievements.ContainsKey(86))
						{
							_manager.SetAchievement(86);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 2)
					{
						if (!_manager.userAchievements.ContainsKey(87))
						{
							_manager.SetAchievement(87);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 3)
					{
						if (!_manager.userAchievements.ContainsKey(88))
						{
							_manager.SetAchievement(88);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 4)
					{
						if (!_manager.userAchievements.ContainsKey(89))
						{
							_manager.SetAchievement(89);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 5)
					{
						if (!_manager.userAchievements.ContainsKey(90))
						{
							_manager.SetAchievement(90);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 6)
					{
						if (!_manager.userAchievements.ContainsKey(91))
						{
							_manager.SetAchievement(91);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 7)
					{
						if (!_manager.userAchievements.ContainsKey(92))
						{
							_manager.SetAchievement(92);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 8)
					{
						if (!_manager.userAchievements.ContainsKey(93))
						{
							_manager.SetAchievement(93);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 9)
					{
						if (!_manager.userAchievements.ContainsKey(94))
						{
							_manager.SetAchievement(94);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 10)
					{
						if (!_manager.userAchievements.ContainsKey(95))
						{
							_manager.SetAchievement(95);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 11)
					{
						if (!_manager.userAchievements.ContainsKey(96))
						{
							_manager.SetAchievement(96);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 12)
					{
						if (!_manager.userAchievements.ContainsKey(97))
						{
							_manager.SetAchievement(97);
							_manager.IncreaseStat(46);
						}
					}
					else if (missionNumber == 13)
					{
						if (!_manager.userAchievements.ContainsKey(98))
						{
							_manager.SetAchievement(98);
							_manager.IncreaseStat(46);
						}
					}
					// An unknown tag such as primaryGoals matches no case, so only the log line
					// above is written.
					break;
			}
		}

		#endregion
	}
}
