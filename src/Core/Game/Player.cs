/*
 * Describes one participant, with team and player type fixed at construction; HasAlly is false
 * whenever AlliedTeams is unset or lacks the team.
 */
using System;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Game
{
    public class Player
    {
        public int Team { get; private set; }
        public string Name { get; set; }
        public Pixelpracht.Drawing.Color Color { get; set; }
        public PlayerType PlayerType { get; private set; }

        public int[] AlliedTeams { get; set; }

        public Player(int team, PlayerType type)
        {
            Team = team;
            PlayerType = type;
        }

        internal bool HasAlly(int team2)
        {
            return AlliedTeams != null && AlliedTeams.Contains(team2);
        }
    }
}
