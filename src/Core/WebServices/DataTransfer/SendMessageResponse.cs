/*
 * Holds a send result: a success flag, a wasResponse flag and the last message id.
 */
namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class SendMessageResponse
    {
        public bool result { get; set; }

        public bool wasResponse { get; set; }

        public int lastMessageId { get; set; }
    }
}
