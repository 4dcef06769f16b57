/*
 * Bundles a player's per-game data as public fields with no logic; it keeps both a savegame id and
 * a savegame object, and nothing here keeps the two in step.
 */
namespace GalsaNia.BW.Game.Core.Model
{
    public class OnlineGamePlayer
    {
        public int playerId;
        public int userId;
        public int savegameId;
        public OnlineGameSavegame savegame;
        public int gameId;
        public int team;
        public string name;
        public string color;
        public string state;
        public bool receive_mails;
        public string last_message;
        public int alliance;
        public int gameValue;
        public int rating;
    }
}
