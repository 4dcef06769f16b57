/*
 * Request payload naming the game to enter by its integer id.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class EnterGameRequest
    {
        public int gameId { get; set; }
    }
}
