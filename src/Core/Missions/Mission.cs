/*
 * Holds a mission's targets and badges, forwards target updates as MissionTargetChanged, and ends
 * the mission at most once between resets. The constructor subscribes to the processor's start and
 * stop events: start resets every target unless the game was just loaded, and stop clears all
 * targets and badges. Adding a target initializes it with the processor and unit manager and
 * listens to its Changed and StateChanged events. On every state change the teams of fulfilled
 * winning-condition targets are gathered and, if any exist, the mission ends as a success for
 * them. IMissionEnd answers per team whether it won.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Missions
{
    public class Mission
    {
        public event EventHandler<MissionTargetEventArgs> MissionTargetChanged;
        public event EventHandler<MissionEndEventArgs> MissionEnded;

        private GameProcessor _processor;
        private UnitManager _units;
        private List<MissionTarget> _missionTargets;
        private IMissionEnd _missionEnd;

        public BadgeManager Badges { get; private set; }

        public Mission(GameProcessor processor, UnitManager units)
        {
            Badges = new BadgeManager();

            _units = units;
            _processor = processor;
            _processor.GameStarted += Processor_GameStarted;
            _processor.GameStopped += Processor_GameStopped;
            _missionTargets = new List<MissionTarget>();
        }

        public void AddMissionTarget(MissionTarget target)
        {
            // The target is initialized before its handlers are attached, so events raised during
            // Init are not forwarded.
            target.Init(_processor, _units);
            _missionTargets.Add(target);
            target.Changed += OnTargetChanged;
            target.StateChanged += OnTargetStateChanged;
        }

        public void RemoveMissionTarget(MissionTarget target)
        {
            target.Deinit();
            _missionTargets.Remove(target);
            target.Changed -= OnTargetChanged;
            target.StateChanged -= OnTargetStateChanged;
        }

        private void OnTargetChanged(object sender, EventArgs e)
        {
            // A content change is reported with the flags false, true, while a state change uses
            // true, false.
            if (MissionTargetChanged != null)
                MissionTargetChanged(this, new MissionTargetEventArgs(sender as MissionTarget, false, true));
        }

        private void OnTargetStateChanged(object sender, EventArgs e)
        {
            if (MissionTargetChanged != null)
                MissionTargetChanged(this, new MissionTargetEventArgs(sender as MissionTarget, true, false));

            // Winning conditions
            var teams = MissionTargets.Where(mt => mt.IsWinningCondition && mt.Fullfilled).Select(mt => mt.Team).ToArray();
            // Any single fulfilled winning-condition target is enough; a team appears once for
            // each such target it owns.
            if(teams.Any()) {
                EndMission(new MissionSucceded(teams));
            }
        }

        /// <summary>
        /// A mission ends once: after the first end, later calls are ignored until the next reset.
        /// </summary>
        public void EndMission(IMissionEnd missionEnd) {
            if (_missionEnd != null)
                return;
            _missionEnd = missionEnd;
            if(MissionEnded != null)
                MissionEnded(this, new MissionEndEventArgs(missionEnd));
        }

        public void Clear()
        {
            Badges.Reset();
            // The copy is needed because RemoveMissionTarget removes from the list, and changing a
            // List while enumerating it throws.
            foreach (var target in _missionTargets.ToArray())
            {
                RemoveMissionTarget(target);
            }
        }

        public IEnumerable<MissionTarget> MissionTargets
        {
            // Callers get the live list, so it reflects later additions and removals.
            get { return _missionTargets; }
        }

        private void Processor_GameStarted(object sender, EventArgs e)
        {
            // A game resumed from a save keeps the target states it read.
            if (!((GameProcessorEventArgs)e).IsAfterLoad)
                Reset();
        }

        private void Processor_GameStopped(object sender, EventArgs e)
        {
            Clear();
        }

        private void Reset()
        {
            // Clearing the stored end lets EndMission raise MissionEnded again in the new game.
            _missionEnd = null;
            foreach (var target in MissionTargets)
            {
                target.Reset();
            }
        }

        public interface IMissionEnd
        {
            bool IsTeamVictorious(int team);
        }
    }

    public class MissionFailed : Mission.IMissionEnd
    {
        /// <summary>
        /// Every team not in this list counts as victorious.
        /// </summary>
        private int[] _failingTeams;

        public MissionFailed(int failingTeam)
        {
            _failingTeams = new[] { failingTeam };
        }

        public MissionFailed(IEnumerable<int> failingTeams)
        {
            _failingTeams = failingTeams.ToArray();
        }

        public bool IsTeamVictorious(int team)
        {
            // Example: with failing team 2, team 1 is victorious and team 2 is not.
            return !_failingTeams.Contains(team);
        }
    }

    public class MissionSucceded : Mission.IMissionEnd
    {
        private int[] _winningTeams;

        public MissionSucceded(int winningTeam)
        {
            _winningTeams = new[] { winningTeam };
        }

        public MissionSucceded(IEnumerable<int> winningTeams)
        {
            _winningTeams = winningTeams.ToArray();
        }

        public bool IsTeamVictorious(int team)
        {
            // Only the listed teams win; with winners 1 and 3, team 2 is not victorious.
            return _winningTeams.Contains(team);
        }
    }
}
