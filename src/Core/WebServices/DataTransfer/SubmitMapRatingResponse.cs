/*
 * Holds the success flag returned after submitting a map rating.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class SubmitMapRatingResponse
    {
        public bool result;
    }
}
