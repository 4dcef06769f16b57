/*
 * Carries league data as public fields only, with no behavior, for other code to fill and read.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.League
{
    public class OnlineLeague
    {
        public int id;
        public string name;
        public string password;
        public string image;
        public int playerCount;
        public string owner;
        public double average_skill;
    }
}
