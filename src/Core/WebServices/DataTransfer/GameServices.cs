/*
 * Request and response data for game web service calls, grouped by call: fetching turns, setting
 * an in-game message and listing the player's leagues. They hold data only, with no behavior, and
 * most carry it in public fields.
 */
using GalsaNia.BW.Game.Core.Model;
using GalsaNia.BW.Game.Core.Actions;
using GalsaNia.BW.Game.Core.League;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    #region IGameService_GetTurns

    public class GetTurnsRequest
    {
        public int lastKnownTurn;
    }

    public class GetTurnsResponse
    {
        public OnlineGameTurn[] turns;
        public int pollCooldown;
    }

    #endregion

    #region IGameService_SetIngameMessage

    public class SetIngameMessageRequest
    {
        public int gameId;
        public bool receiveMails;
        public string message;
    }

    public class SetIngameMessageResponse
    {
        public bool result;
    }

    #endregion

    #region IGameService_GetLeagues

    /// <summary>
    /// get all leagues the player participates in
    /// </summary>
    public class GetLeaguesRequest
    {
    }

    /// <summary>
    /// contains all leagues the player participates in
    /// </summary>
    public class GetLeaguesResponse
    {
        /// <summary>
        /// Unlike the other messages here, this one exposes its data as a property rather than a
        /// public field.
        /// </summary>
        public OnlineLeague[] leagues { get; set; }
    }

    #endregion


}
