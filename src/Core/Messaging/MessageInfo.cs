/*
 * Holds a message record's ids plus its read, discarded and deleted flags.
 */
namespace GalsaNia.BW.Game.Core.Messaging
{
    public class MessageInfo
    {
        public int id, user_id, msg_id;
        public bool read, discarded, deleted;
    }
}
