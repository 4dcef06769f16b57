using System.Collections.Generic;

using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Core.Resources
{
    /// <summary>
    /// Performs the necessary save/load operations to allow for the serialization of GameState/GameLog objects.
    /// Note: The log data is reset (cleared) before loading occurs; this is so that
    /// multiple calls to "Load" don't accrue log data.
    /// </summary>
    internal class GameLogLoader : IMapLoader
    {
        public GameLogLoader(GameLog log)
        {
            _log = log;
        }

        #region IMapLoader Members

        /// <summary>
        /// Round numbers, might and team indices missing from the XML load as 0.
        /// </summary>
        public void LoadMap(IGraphSerializer element)
        {
            // Reset GameLog data before trying to load serialized log data.
            _log.Reset();

            var rounds = new List<RoundLog>();
            foreach (var roundNode in element.GetChildNodes("round"))
            {
                var round = new RoundLog();
                round.Round = roundNode.GetAttribute("round", 0);
                round.OverallMight = roundNode.GetAttribute("overallMight", 0);

                // Update team data in round log
                foreach (var teamStateNode in roundNode.GetChildNodes("teamState"))
                {
                    var teamState = new TeamState();
                    teamState.BuildingsConquered = teamStateNode.GetAttribute("buildingsConquered", 0);
                    // The attribute names are case-sensitive and must match SaveMap exactly;
                    // "BuildingsDestroyed" and "BuildingsLost" are capitalised in both.
                    teamState.BuildingsDestroyed = teamStateNode.GetAttribute("BuildingsDestroyed", 0);
                    teamState.BuildingsLost = teamStateNode.GetAttribute("BuildingsLost", 0);
                    teamState.Might = teamStateNode.GetAttribute("might", 0);
                    teamState.UnitCount = teamStateNode.GetAttribute("unitCount", 0);
                    teamState.UnitsDestroyed = teamStateNode.GetAttribute("unitsDestroyed", 0);
                    teamState.UnitsLost = teamStateNode.GetAttribute("unitsLost", 0);
                    // A repeated team index within one round overwrites the earlier entry instead
                    // of adding a second one.
                    int team = teamStateNode.GetAttribute("team", 0);
                    round.TeamStates[team] = teamState;
                }

                rounds.Add(round);
            }

            // Update the GameLog object using the list of round log data.
            _log.Load(rounds);
        }

        /// <summary>
        /// Writes one "round" child per logged round, each holding one "teamState" child per team,
        /// in the attribute layout LoadMap reads back.
        /// </summary>
        public void SaveMap(IGraphSerializer element)
        {
            foreach (var roundLog in _log.Rounds)
            {
                // Serialize "round" log
                var roundNode = element.CreateChildNode("round");
                roundNode.SetAttribute("round", roundLog.Round);
                roundNode.SetAttribute("overallMight", roundLog.OverallMight);

                foreach (var pair in roundLog.TeamStates)
                {
                    // Serialize "teamState" log data.
                    // Note: The team number is a dictionary key and must be handled separately.
                    var teamStateNode = roundNode.CreateChildNode("teamState");
                    teamStateNode.SetAttribute("team", pair.Key);

                    var teamState = pair.Value;
                    teamStateNode.SetAttribute("buildingsConquered", teamState.BuildingsConquered);
                    teamStateNode.SetAttribute("BuildingsDestroyed", teamState.BuildingsDestroyed);
                    teamStateNode.SetAttribute("BuildingsLost", teamState.BuildingsLost);
                    teamStateNode.SetAttribute("might", teamState.Might);
                    teamStateNode.SetAttribute("unitCount", teamState.UnitCount);
                    teamStateNode.SetAttribute("unitsDestroyed", teamState.UnitsDestroyed);
                    teamStateNode.SetAttribute("unitsLost", teamState.UnitsLost);
                } // foreach - teamState serialization
            } // foreach - round serialization
        }

        #endregion

        private GameLog _log;
    }
}
