/*
 * Holds one chat line with its sender, text, target and local creation time, and fixes its type
 * when built: the three-argument constructor derives it from sender and target, and the
 * one-argument constructor always makes a system message.
 */
using System;

namespace GalsaNia.BW.Game.Core.Chat
{
    public class ChatMessage
    {
        public string sender { get; private set; }

        public string message { get; private set; }

        public string target { get; private set; }

        public DateTime time { get; private set; }

        public MessageType messageType { get; private set; }

        public enum MessageType
        {
            ChannelMessage,
            DirectMessage,
            SystemMessage
        }

        /// <summary>
        /// A sender of "System" wins over the target; otherwise a target starting with "#" is a
        /// channel and anything else is a direct message, so ("player1", "hi", "#lobby") is a
        /// ChannelMessage. A null target throws at StartsWith unless the sender is "System".
        /// </summary>
        public ChatMessage(string sender, string message, string target)
        {
            MessageType type;

            if(sender == "System")
            {
                type = MessageType.SystemMessage;
            }
            else if(target.StartsWith("#"))
            {
                type = MessageType.ChannelMessage;
            }
            else
            {
                type = MessageType.DirectMessage;
            }

            this.sender = sender;
            this.message = message;
            this.target = target;

            this.messageType = type;

            this.time = DateTime.Now;
        }


        public ChatMessage(string message)
        {
            this.sender = "System";
            this.message = message;

            this.messageType = MessageType.SystemMessage;

            this.time = DateTime.Now;
        }
    }
}
