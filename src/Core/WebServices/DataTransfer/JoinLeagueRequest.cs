/*
 * Holds a user id, a league id and an optional password in one request.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer;

public class JoinLeagueRequest
{
    public int user_id { get; set; }
    public int league_id { get; set; }

    //Login data
    public string? password { get; set; }
}
