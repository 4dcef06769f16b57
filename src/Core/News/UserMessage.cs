/*
 * News entry holding two messaging Message objects, message and last_message, as plain settable
 * properties.
 */
using GalsaNia.BW.Game.Core.Messaging;

namespace GalsaNia.BW.Game.Core.News {
    public class UserMessage : NewsMessage {
        public Message message {
            get;
            set;
        }

        public Message last_message {
            get;
            set;
        }

        public UserMessage() {

        }
    }
}
