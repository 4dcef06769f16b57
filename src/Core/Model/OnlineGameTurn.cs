/*
 * A data record for one turn from the game service; getTurns_onComplete parses its turnData as an
 * XML list of orders.
 */
namespace GalsaNia.BW.Game.Core.Model
{
    public class OnlineGameTurn
    {
        public int turnId;
        public int gameId;
        public int playerId;
        public int minOrderId;
        public int maxOrderId;
        public string turnData;
    }
}
