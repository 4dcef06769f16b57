/*
 * Response payload holding the returned array of map ratings.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetMapRatingsResponse
    {
        public MapRating[] ratings;
    }
}
