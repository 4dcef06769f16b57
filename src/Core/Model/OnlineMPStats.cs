/*
 * Plain data holder for a user's online multiplayer statistics: integer properties only, no logic.
 */
namespace GalsaNia.BW.Game.Core.Model
{
    public class OnlineMPStats
    {
        public int statsId { get; set; }
        public int userId { get; set; }
        public int points { get; set; }
        public int rank { get; set; }
        public int rating { get; set; }
        public int ranking { get; set; }
        public int finished { get; set; }
        public int won { get; set; }
        public int honorable { get; set; }
    }
}
