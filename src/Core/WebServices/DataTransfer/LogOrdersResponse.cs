/*
 * The response to logging orders; it carries only a success flag.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class LogOrdersResponse
    {
        public bool success;
    }
}
