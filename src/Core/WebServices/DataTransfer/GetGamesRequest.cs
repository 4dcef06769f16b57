/*
 * An empty request body for fetching game lists; it has no fields.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetGamesRequest
    {
    }
}
