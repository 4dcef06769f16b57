/*
 * Keeps per-round statistics for each player's team by listening to game processor and unit
 * manager events. A new RoundLog is appended when a fresh game starts and at every round end. Unit
 * deaths and facility team changes add to counters in the latest round, and might totals are
 * recomputed whenever units change. Stopping the game clears all rounds, and Load replaces them
 * with saved ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Units;
using System.Xml.Serialization;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using UnitEventArgs = GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Game
{
    public class GameLog
    {
        GameProcessor _processor;
        UnitManager _units;
        /// <summary>
        /// Kept ordered by Round, so the last entry is always the current round.
        /// </summary>
        List<RoundLog> _rounds;

        public GameLog(GameProcessor processor, UnitManager units)
        {
            _processor = processor;
            _processor.GameStarted += new EventHandler<GameProcessorEventArgs>(Processor_GameStarted);
            _processor.GameStopped += new EventHandler<EventArgs>(Processor_GameStopped);
            _processor.RoundEnded += new EventHandler<EventArgs>(Processor_RoundEnded);

            _units = units;
            _units.OnUnitDied += new EventHandler<UnitEventArgs.DieEventArgs>(Units_OnUnitDied);
            _units.OnUnitChangedTeam += new EventHandler<UnitEventArgs.UnitChangedEventArgs>(Units_OnUnitChangedTeam);
            _units.OnUnitRemoved += new EventHandler<UnitEventArgs.UnitEventArgs>(Units_OnUnitRemoved);

            _rounds = new List<RoundLog>();
        }

        public void Log()
        {
            string msg;
            foreach (RoundLog round in _rounds)
            {
                msg = "Round " + round.Round + ": ";
                // Writes one log line per round, listing each team's losses, conquests and might.
                msg += String.Join(", ", round.TeamStates
                        .Select(ts => "Team " + ts.Key + ": Units Lost: " + ts.Value.UnitsLost + ", Units Conquered: " + ts.Value.BuildingsConquered + ", Might: " + ts.Value.Might).ToArray());
                Logger.Log(msg, LogLevel.Log);
            }
        }

        public IEnumerable<RoundLog> Rounds
        {
            get { return _rounds; }
        }

        public RoundLog CurrentRound
        {
            get { return _rounds.LastOrDefault(); }
        }

        public void NextRound()
        {
            RoundLog currentLog = new RoundLog();
            // Round numbers continue from the last entry, so after loading rounds 1 to 4 the next
            // one is 5; with no rounds it starts at 1.
            if (_rounds.Count > 0)
                currentLog.Round = this.CurrentRound.Round + 1;
            else
                currentLog.Round = 1;

            TeamState state;
            foreach (Player player in _processor.GetPlayers())
            {
                state = new TeamState();
                state.UnitCount = _units.GetUnitsOfTeam(player.Team).Count();
                // Dictionary.Add throws if two players report the same team.
                currentLog.TeamStates.Add(player.Team, state);
            }

            _rounds.Add(currentLog);

            // Runs after the new round is added, so its might and unit counts are filled right
            // away.
            UpdateMight();
        }

        void Processor_GameStarted(object sender, GameProcessorEventArgs e)
        {
            Logger.Log("LOG STARTED!", LogLevel.Log);
            // Loaded games get their rounds from Load, so a round is opened only on a fresh start.
            if (!e.IsAfterLoad)
                NextRound();
        }

        void Processor_GameStopped(object sender, EventArgs e)
        {
            Reset();
        }

        void Processor_RoundEnded(object sender, EventArgs e)
        {
            NextRound();
        }

        void Units_OnUnitDied(object sender, UnitEventArgs.DieEventArgs e)
        {
            int team = e.Unit.Team;

            if (team == 0) // don't log neutral units
                return;

            // Needs a current round containing the dying unit's team, or the indexer throws. A
            // kill is credited only when the source's team also has a state in this round.
            TeamState ts = this.CurrentRound.TeamStates[team];
            TeamState enemyTs = null;
            if (this.CurrentRound.TeamStates.ContainsKey(e.Source.GetTeam()))
                enemyTs = this.CurrentRound.TeamStates[e.Source.GetTeam()];

            if (e.Unit.Tags.Has("facility"))
            {
                // Facilities count only as buildings, never toward units lost or destroyed.
                ts.BuildingsLost++;
                if (enemyTs != null)
                    enemyTs.BuildingsDestroyed++;
                return;
            }

            if (e.Unit.Tags.Has("mine"))
                return; // don't track mines

            // handle units
            ts.UnitsLost++;
            if (enemyTs != null)
                enemyTs.UnitsDestroyed++;
        }

        void Units_OnUnitChangedTeam(object sender, UnitEventArgs.UnitChangedEventArgs e)
        {
            Unit u = e.Unit;

            // just log facilities
            if (!u.Tags.Has("facility") || this.CurrentRound == null)
            {
                // Non-facility changes, and changes before any round exists, only refresh might.
                UpdateMight();
                return;
            }


            int team = u.Team;
            int oldTeam = e.OldTeam;

            // Neutral team 0 neither gains nor loses a building. For example, team 2 capturing a
            // neutral facility only raises team 2's BuildingsConquered.
            if (team != 0)
                this.CurrentRound.TeamStates[team].BuildingsConquered++;

            if (oldTeam != 0)
                this.CurrentRound.TeamStates[oldTeam].BuildingsLost++;

            UpdateMight();
        }

        void UpdateMight()
        {
            // Does nothing before the first round. Only the latest round is refreshed, so earlier
            // rounds keep their recorded values.
            if (_rounds.Count > 0)
                _rounds.Last().UpdateMight(_units);
        }

        void Units_OnUnitRemoved(object sender, UnitEventArgs.UnitEventArgs e)
        {
            UpdateMight();
        }

        public void Reset()
        {
            _rounds.Clear();
        }

        public void Load(IEnumerable<RoundLog> rounds)
        {
            Logger.Log("LOG LOADED!", LogLevel.Log);

            // Sorted by Round so that CurrentRound and NextRound see the highest round last.
            _rounds = rounds.OrderBy(elem => elem.Round).ToList();
        }
    }
}
