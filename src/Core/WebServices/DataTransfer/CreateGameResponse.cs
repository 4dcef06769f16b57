/*
 * Response payload returning the integer id of the created game.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class CreateGameResponse
    {
        public int id;
    }
}
