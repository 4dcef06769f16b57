/*
 * Pairs a Message with its MessageInfo in two public fields.
 */
namespace GalsaNia.BW.Game.Core.Messaging
{
    public class MessageBundle
    {
        public Message message;
        public MessageInfo info;
    }
}
