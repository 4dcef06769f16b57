/*
 * Holds a boolean result together with a league id in one response.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer;

public class JoinLeagueResponse
{
    public bool result { get; set; }
    public int league_id { get; set; }
}
