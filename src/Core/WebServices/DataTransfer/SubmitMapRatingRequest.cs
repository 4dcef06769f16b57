/*
 * Carries a map id, revision, rating and comment for submitting a map rating.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class SubmitMapRatingRequest
    {
        public int id;
        public int rating;
        public int revision;
        public string comment;
    }
}
