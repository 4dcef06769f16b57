/*
 * A request body sending a list of orders with a turn id, a closeTurn flag and a gameValue.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class LogOrdersRequest
    {
        public int turnId;

        public bool closeTurn;

        public int gameValue;

        public Model.OnlineGameOrder[] orders;
    }
}
