/*
 * Keeps one PlayerAgent per team for players of type LocalAI, hooks it to mission and game
 * processor events, and drives whichever agent owns the current turn. When the game starts it
 * makes sure each LocalAI team has an agent, puts each unit with a known behavior that is in no
 * squad into its own active squad, and then enables the shared event feed. Turn start picks the
 * agent from the dictionary; turn end, mission end and game stop drop it again. Update calls Act
 * on that agent only while AutoAct is set and the order dispatcher is empty.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Missions;
using GalsaNia.BW.Game.Core.Units;
using UnityEngine;

namespace GalsaNia.BW.Game.Core.AI
{
	public class AiManager
	{
		private readonly Game.GameInstance _game;
		private readonly GameProcessor _processor;
		private readonly GameEventFeed _eventFeed;

		/// <summary>
		/// Maps a team number to its agent. Clear empties it, so agents last from game start until
		/// the mission ends or the game stops.
		/// </summary>
		private Dictionary<int, PlayerAgent> _aiPlayers = new Dictionary<int, PlayerAgent>();
		public bool AutoAct = true;
		private PlayerAgent _activeAiPlayer;

		public AiManager(Game.GameInstance game)
		{
			_game = game;
			_game.Mission.MissionEnded += OnMissionEnded;

			_processor = _game.Processor;
			_processor.GameStopped += OnGameEnded;
			_processor.GameStarted += OnGameStarted;
			_processor.TurnStarted += OnTurnStarted;
			_processor.TurnEnded += OnTurnEnded;

			// The single feed is handed to every agent made by CreatePlayerAgent. The handlers
			// added below react to game events on behalf of all teams.
			_eventFeed = new GameEventFeed(_game, false);
			_eventFeed.Add(new UnitReceivedHandler(this));
			_eventFeed.Add(new UnitLevelUpHandler(this, _game.Random));
			_eventFeed.Add(new WakeOnAttackHandler(this));
			_eventFeed.Add(new UpdateSquadDistributionAfterMoveOrder(this));
		}

		private void OnMissionEnded(object sender, MissionEndEventArgs e)
		{
			Clear();
		}

		public void Clear()
		{
			_aiPlayers.Clear();
			_activeAiPlayer = null;
		}

		private void OnTurnStarted(object sender, GameProcessorEventArgs e)
		{
			if (e.Player.PlayerType == PlayerType.LocalAI)
			{
				// The dictionary indexer throws if no agent was created for this team, so this
				// depends on VerifyAiInitialized or CreatePlayerAgent having run first.
				_activeAiPlayer = _aiPlayers[e.Player.Team];
				_activeAiPlayer.StartTurn();
			}
		}

		private void OnTurnEnded(object sender, PlayerEventArgs e)
		{
			if (_activeAiPlayer != null)
			{
				_activeAiPlayer = null;
			}
		}

		private void OnGameStarted(object sender, System.EventArgs e)
		{
			VerifyAiInitialized();
			_eventFeed.Enabled = true;
		}

		private void OnGameEnded(object sender, System.EventArgs e)
		{
			Clear();
		}

		private void VerifyAiInitialized()
		{
			foreach (var player in _processor.GetPlayers())
			{
				if (player.PlayerType == PlayerType.LocalAI)
				{
					var ai = GetPlayerAgent(player.Team);
					if (ai == null)
					{
						ai = CreatePlayerAgent(player.Team);
					}

					// The counter gives each squad a name unique within the team. Team 2's first
					// two unbound units get squads "T2_Unbound0" and "T2_Unbound1".
					var c = 0;
					// The lazy sequence is copied to a list first, so squads added by the loop
					// below don't change the squads it is still searching.
					var unboundUnits = SquadlessUnitsOfTeam(player.Team).ToList();
					foreach (var unit in unboundUnits)
					{
						var squad = ai.CreateSquad("T" + player.Team + "_Unbound" + c++);
						squad.State = Squad.SquadState.Active;
						EnlistUnit(ai, squad, unit);
					}
				}
			}
		}

		/// <summary>
		/// Yields units of the team that belong to no squad of the team's agent and for which
		/// BehaviorFactory has a known behavior. For each unit it scans every squad's members in
		/// turn.
		/// </summary>
		private IEnumerable<Unit> SquadlessUnitsOfTeam(int team)
		{
			foreach (var unit in _game.Units.GetUnitsOfTeam(team))
			{
				var squadMember = GetPlayerAgent(team);
				UnitAgent unitAgent = null;
				if (squadMember != null)
				{
					foreach (var squad in squadMember.Squads)
					{
						unitAgent = squad.Members.FirstOrDefault(ua => ua.Unit == unit);
						if (unitAgent != null)
							break;
					}
				}

				if (unitAgent == null && BehaviorFactory.HasKnownBehavior(unit))
				{
					yield return unit;
				}
			}
		}

		public PlayerAgent CreatePlayerAgent(int team)
		{
			var agentPerspective = new PlayerPerspective(_game, team);
			var playerAgent = new PlayerAgent(agentPerspective, _eventFeed);
			// Replaces any agent already stored for the team.
			_aiPlayers[team] = playerAgent;
			return playerAgent;
		}

		public PlayerAgent GetPlayerAgent(int team)
		{
			if (!_aiPlayers.ContainsKey(team))
			{
				return null;
			}

			return _aiPlayers[team];
		}

		public PlayerAgent ActivePlayerAgent
		{
			get { return _activeAiPlayer; }
		}

		public IEnumerable<PlayerAgent> PlayerAgents
		{
			get { return _aiPlayers.Values; }
		}

		/// <summary>
		/// Looks up the unit by id and drops the returned agent.
		/// </summary>
		public void EnlistUnit(PlayerAgent player, Squad squad, int unitId)
		{
			EnlistUnit(player, squad, _game.Units.GetUnit(unitId));
		}

		public UnitAgent EnlistUnit(PlayerAgent playerAi, Squad squad, Unit unit)
		{
			var unitPerspective = new UnitPerspective(_game, unit, squad, playerAi);
			var unitAgent = new UnitAgent(unitPerspective);
			unitAgent.Behavior.Set(BehaviorFactory.CreateBehavior(unitPerspective, squad));
			squad.Add(unitAgent);

			return unitAgent;
		}

		/// <summary>
		/// Moves a unit that already has an agent into the named squad. A unit without one is
		/// enlisted into the squad GetSquad returns. Nothing happens if the unit's team has no AI
		/// agent.
		/// </summary>
		public void ChangeSquad(Unit unit, string squadName)
		{
			var aiPlayer = GetPlayerAgent(unit.Team);
			if (aiPlayer != null)
			{
				var agent = aiPlayer.GetUnitAgent(unit);
				if (agent != null)
				{
					aiPlayer.ChangeSquad(agent, squadName);
				}
				else
				{
					var targetSquad = aiPlayer.GetSquad(squadName);
					EnlistUnit(aiPlayer, targetSquad, unit);
				}
			}
		}

		public void Act()
		{
			if (_activeAiPlayer != null)
			{
				_activeAiPlayer.Act();
			}
		}

		public void Update()
		{
			if (AutoAct)
			{
				// Act runs only once all dispatched orders have drained, so each call starts from
				// a settled state.
				if (_game.OrderDispatcher.IsEmpty == true)
					Act();
			}
		}
	}
}
