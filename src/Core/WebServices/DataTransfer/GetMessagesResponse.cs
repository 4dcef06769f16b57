/*
 * Wraps the array of message bundles returned when fetching messages.
 */
using GalsaNia.BW.Game.Core.Messaging;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer
{
    public class GetMessagesResponse
    {
        public MessageBundle[] messageBundle { get; set; }
    }
}
