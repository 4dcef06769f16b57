/*
 * Holds one round's statistics: a TeamState of counters per team, and a combined might total that
 * UpdateMight recomputes from the unit manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Utils;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Game
{
    public class TeamState
    {
        public int UnitCount { get; set; }

        public int UnitsDestroyed { get; set; }
        public int UnitsLost { get; set; }

        public int BuildingsConquered { get; set; }
        public int BuildingsDestroyed { get; set; }
        public int BuildingsLost { get; set; }

        public int Might { get; set; }

        public TeamState() { }

        /// <summary>
        /// Copies all seven counters into a new, independent snapshot.
        /// </summary>
        public TeamState(TeamState state)
        {
            UnitCount = state.UnitCount;
            UnitsDestroyed = state.UnitsDestroyed;
            UnitsLost = state.UnitsLost;
            BuildingsConquered = state.BuildingsConquered;
            BuildingsDestroyed = state.BuildingsDestroyed;
            BuildingsLost = state.BuildingsLost;
            Might = state.Might;
        }

    }


    public class RoundLog
    {
        /// <summary>
        /// Keyed by team number; readonly fixes only the dictionary instance, not its contents.
        /// </summary>
        public readonly Dictionary<int, TeamState> TeamStates;
        public int OverallMight;
        public int Round;

        public RoundLog()
        {
            TeamStates = new Dictionary<int, TeamState>();
        }
        public void UpdateMight(UnitManager unitMgr)
        {
            // Reset first so the total reflects only current values; for example, teams with might
            // 5 and 7 give 12. Only teams already in the dictionary are counted.
            OverallMight = 0;
            foreach (var kw in TeamStates)
            {
                kw.Value.UnitCount = unitMgr.GetUnitsOfTeam(kw.Key).Count();
                kw.Value.Might = unitMgr.GetTeamMight(kw.Key);
                OverallMight += kw.Value.Might;
            }
        }
    }

}
