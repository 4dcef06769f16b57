/*
 * Holds a single static string that any code can read or overwrite; it is shared by the whole
 * process.
 */
namespace GalsaNia.BW.Game.Core.WebServices
{
    public class SessionCookie
    {
        public static string ASPXAUTH { get; set; }
    }
}
