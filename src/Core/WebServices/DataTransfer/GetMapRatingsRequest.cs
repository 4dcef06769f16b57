/*
 * Request payload for map ratings, carrying a single integer id.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetMapRatingsRequest
    {
        public int id;
    }
}
