/*
 * Carries a sender id, a receiver name, the message text and a last message id.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class SendMessageRequest
    {
        public int userId { get; set; }

        public string receiverName { get; set; }

        public string message { get; set; }

        public int lastMessage { get; set; }
    }
}
