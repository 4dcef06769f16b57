/*
 * Carries a league's name, image and password for a league creation request.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class CreateLeagueRequest
    {
        public string name { get; set; }
        public string image { get; set; }
        public string password { get; set; }
    }
}
