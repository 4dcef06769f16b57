/*
 * Request and reply shapes for ending a game: game and winner IDs in, a success flag out.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class EndGameRequest
    {
        public int gameId;
        public int winnerId;
    }

    public class EndGameResponse
    {
        public bool success;
    }
}
