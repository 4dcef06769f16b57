/*
 * A response with two arrays of online game descriptors, myGames and openGames.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetGamesResponse
    {
        public Model.OnlineGameDescriptor[] myGames { get; set; }

        public Model.OnlineGameDescriptor[] openGames { get; set; }
    }
}
