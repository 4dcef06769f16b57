/*
 * Holds one message's fields as plain public data with no logic; reading, sending or ordering
 * messages happens elsewhere.
 */
using GalsaNia.BW.Game.Core.Model;

namespace GalsaNia.BW.Game.Core.Messaging
{
    public class Message
    {
        public int id;
        public int author_id;
        public string author_name;
        public int receiver_id;
        public string timestamp;
        public string message;
        public int last_message_id;
        public bool system_message;
    }
}
