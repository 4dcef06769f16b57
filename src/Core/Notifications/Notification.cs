/*
 * Carries one notification's message text and sound name to listeners.
 */
namespace GalsaNia.BW.Game.Core.Notifications
{
    public class Notification
    {
        public string Message { get; set; }
        public string Sound { get; set; }
    }
}
