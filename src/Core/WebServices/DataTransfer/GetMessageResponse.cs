/*
 * Holds an optional message and an optional last message, either of which may be null.
 */
using GalsaNia.BW.Game.Core.Messaging;

namespace GalsaNia.BW.Game.Core.WebServices.DataTransfer;

public class GetMessageResponse
{
    public Message? message { get; set; }

    public Message? last_message { get; set; }
}
